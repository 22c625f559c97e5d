/*
 * Same generic-factory contract for entities whose identifier is any comparable type TTypeId, but
 * limited to lookups, listing and SaveOrUpdate: no deletes, ranges, existence checks or raw SQL.
 * Program.cs uses EFScopedRepositoryFactoryWithTypeId<int> to save a City inside a DbContextScope.
 */
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Specification;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Ralrolio.Core.Domain
{
    /// <summary>
    /// TTypeId carries the same IComparable constraint as EntityWithTypedId, so every method can
    /// name EntityWithTypedId&lt;TTypeId&gt;.
    /// </summary>
    public interface IRepositoryFactoryWithTypeId<TTypeId> where TTypeId : IComparable
    {
        IRepositoryWithTypedId<TEntity, TTypeId> GetRepository<TEntity>() where TEntity : EntityWithTypedId<TTypeId>;

        TEntity GetById<TEntity>(TTypeId id) where TEntity : EntityWithTypedId<TTypeId>;

        TEntity GetById<TEntity>(TTypeId id, params Expression<Func<TEntity, object>>[] relations) where TEntity : EntityWithTypedId<TTypeId>;

        void SaveOrUpdate<TEntity>(TEntity entity) where TEntity : EntityWithTypedId<TTypeId>;

        IQueryable<TEntity> GetAll<TEntity>() where TEntity : EntityWithTypedId<TTypeId>;

        IQueryable<TEntity> GetAll<TEntity>(params Expression<Func<TEntity, object>>[] relations) where TEntity : EntityWithTypedId<TTypeId>;

        IQueryable<TEntity> GetAllMatching<TEntity>(ISpecification<TEntity> specification) where TEntity : EntityWithTypedId<TTypeId>;

        TEntity GetSingleMatching<TEntity>(ISpecification<TEntity> specification) where TEntity : EntityWithTypedId<TTypeId>;
    }
}
