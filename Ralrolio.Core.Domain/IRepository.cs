/*
 * Repository for Entity types, adding ExistsById and GetFirstId to the typed contract.
 */
using Ralrolio.Core.Domain.Entities;

namespace Ralrolio.Core.Domain
{
    public interface IRepository<TEntity> : IRepositoryWithTypedId<TEntity, int> where TEntity : Entity
    {
        bool ExistsById(int id);

        int GetFirstId();
    }
}
