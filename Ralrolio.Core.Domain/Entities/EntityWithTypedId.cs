using System;

namespace Ralrolio.Core.Domain.Entities
{
    /// <summary>
    /// Base of every entity: an identifier of type TId that only the entity itself sets.
    /// </summary>
    public abstract class EntityWithTypedId<TId> where TId : IComparable
    {
        public virtual TId Id { get; protected set; }

        /// <summary>
        /// An entity is transient while its identifier still holds the default value.
        /// </summary>
        public virtual bool IsTransient()
        {
            return Equals(Id, default(TId));
        }
    }
}
