/*
 * Int-keyed entity base; SetId lets callers outside the class assign Id.
 */
namespace Ralrolio.Core.Domain.Entities
{
    public abstract class Entity : EntityWithTypedId<int>
    {
        public virtual void SetId(int id)
        {
            Id = id;
        }
    }
}
