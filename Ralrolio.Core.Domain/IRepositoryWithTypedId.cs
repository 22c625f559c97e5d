/*
 * Contract for the repository of one entity type with identifier type TId: single, list and range
 * writes, deletion by id, list or predicate, marking as deleted, and lookups by id, specification
 * or all rows. UnitOfWork gives the IUnitOfWork behind the repository, whose SubmitChanges is
 * declared there rather than here.
 */
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Specification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ralrolio.Core.Domain
{
    public interface IRepositoryWithTypedId<TEntity, TId>
        where TEntity : EntityWithTypedId<TId>
        where TId : IComparable
    {
        IUnitOfWork UnitOfWork { get; }

        void SaveOrUpdate(TEntity item);

        void SaveOrUpdate(IList<TEntity> items);

        void AddRange(IList<TEntity> list);

        void Delete(TId id);

        void DeleteRange(IList<TEntity> list);

        void DeleteWhere(Expression<Func<TEntity, bool>> whereExpression);

        void MarkAsDeleted(TEntity entity);

        TEntity GetById(TId id);

        TEntity GetById(TId id, params Expression<Func<TEntity, object>>[] relations);

        IQueryable<TEntity> GetAll();

        IQueryable<TEntity> GetAll(params Expression<Func<TEntity, object>>[] relations);

        TEntity GetSingleMatching(ISpecification<TEntity> specification);

        TEntity GetSingleMatching(ISpecification<TEntity> specification, params Expression<Func<TEntity, object>>[] relations);

        /// <summary>
        /// The only reader here without a relations overload, unlike IRepositoryFactory's
        /// GetAllMatching.
        /// </summary>
        IQueryable<TEntity> GetAllMatching(ISpecification<TEntity> specification);
    }
}
