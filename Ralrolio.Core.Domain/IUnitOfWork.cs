/*
 * Unit of work behind IRepositoryWithTypedId.UnitOfWork: submit changes, or toggle
 * AutoDetectChangesValidate.
 */
namespace Ralrolio.Core.Domain
{
    public interface IUnitOfWork
    {
        void SubmitChanges();

        void AutoDetectChangesValidate(bool enabled);
    }
}
