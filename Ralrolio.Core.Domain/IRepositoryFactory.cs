/*
 * Contract for one object that reaches any type derived from Entity through generic methods, so
 * callers need no repository per type. Reads return queries or single entities, optionally with
 * related entities named by property expressions; writes save, add, delete or mark entities as
 * deleted. Program.cs uses it through EFRepositoryFactory, saving a City and then listing cities
 * with their Country.
 */
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Specification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ralrolio.Core.Domain
{
    public interface IRepositoryFactory
    {
        /// <summary>
        /// Gives the per-type repository for what the factory does not expose, such as its
        /// UnitOfWork property.
        /// </summary>
        IRepository<TEntity> GetRepository<TEntity>() where TEntity : Entity;

        TEntity GetById<TEntity>(int id) where TEntity : Entity;

        /// <summary>
        /// Each relation names a related property to bring along with the entity, such as x =&gt;
        /// x.Country for a City.
        /// </summary>
        TEntity GetById<TEntity>(int id, params Expression<Func<TEntity, object>>[] relations) where TEntity : Entity;

        bool ExistsById<TEntity>(int id) where TEntity : Entity;

        void SaveOrUpdate<TEntity>(TEntity entity) where TEntity : Entity;

        /// <summary>
        /// Omitting the flag passes true.
        /// </summary>
        void SaveOrUpdate<TEntity>(IList<TEntity> entities, bool enableAutoDetectChangesValidate = true) where TEntity : Entity;

        /// <summary>
        /// The result is a query that callers can keep narrowing and ordering, as Program.cs does
        /// with OrderBy.
        /// </summary>
        IQueryable<TEntity> GetAll<TEntity>() where TEntity : Entity;

        IQueryable<TEntity> GetAll<TEntity>(params Expression<Func<TEntity, object>>[] relations) where TEntity : Entity;

        /// <summary>
        /// The specification supplies its filter as an expression through IsSatisfiedBy.
        /// </summary>
        IQueryable<TEntity> GetAllMatching<TEntity>(ISpecification<TEntity> specification) where TEntity : Entity;

        IQueryable<TEntity> GetAllMatching<TEntity>(ISpecification<TEntity> specification, params Expression<Func<TEntity, object>>[] relations) where TEntity : Entity;

        TEntity GetSingleMatching<TEntity>(ISpecification<TEntity> specification) where TEntity : Entity;

        TEntity GetSingleMatching<TEntity>(ISpecification<TEntity> specification, params Expression<Func<TEntity, object>>[] relations) where TEntity : Entity;

        void Delete<TEntity>(int entityId) where TEntity : Entity;

        void DeleteRange<TEntity>(IList<TEntity> list, bool enableAutoDetectChangesValidate = true) where TEntity : Entity;

        void AddRange<TEntity>(IList<TEntity> list) where TEntity : Entity;

        void DeleteWhere<TEntity>(Expression<Func<TEntity, bool>> whereExpression) where TEntity : Entity;

        int GetFirstId<TEntity>() where TEntity : Entity;

        void MarkAsDeleted<TEntity>(TEntity entity) where TEntity : Entity;

        void MarkAsDeleted<TEntity>(IList<TEntity> entityList) where TEntity : Entity;

        /// <summary>
        /// T need not derive from Entity; it only has to be a class with a parameterless
        /// constructor.
        /// </summary>
        IList<T> SqlQuery<T>(string sql, params object[] parameters) where T : class, new();
    }
}
