namespace Ralrolio.Core.Infraestructure.Data
{
    using Ralrolio.Core.Domain;
    using Ralrolio.Core.Domain.Entities;
    using Ralrolio.Core.Domain.Exceptions;
    using Ralrolio.Core.Domain.Specification;
    using Ralrolio.Core.Infraestructure.CrossCutting;
    using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
    using Ralrolio.Core.Infraestructure.Data.Extensions;
    using EntityFramework.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    public class EFRepositoryWithTypedId<TEntity, TId> : IRepositoryWithTypedId<TEntity, TId>, IUnitOfWorkRepository
        where TEntity : EntityWithTypedId<TId>
        where TId : IComparable
    {
        /// <summary>
        /// One logger per entity type, shared by all repositories of that type.
        /// </summary>
        private static readonly ILogger log = LoggerManager.GetLogger<TEntity>();

        private EFUnitWork unitOfWork;

        /// <summary>
        /// Gets the disposable unit of work.
        /// </summary>
        /// <value>The disposable unit of work.</value>
        public virtual IUnitOfWork UnitOfWork => unitOfWork;

        /// <summary>
        /// Goes through the virtual UnitOfWork so scoped subclasses supply the ambient context; the
        /// cast throws if an override returns another IUnitOfWork type.
        /// </summary>
        private EFUnitWork EFUnitOfWork => (EFUnitWork)UnitOfWork;

        /// <summary>
        /// Leaves the unit of work null; only subclasses that override UnitOfWork can use this
        /// constructor.
        /// </summary>
        public EFRepositoryWithTypedId() { }

        /// <summary>
        /// The unitOfWork.
        /// </summary>
        /// <param name="unitOfWork">The unit of work.</param>
        public EFRepositoryWithTypedId(EFUnitWork unitOfWork)
        {
            if (unitOfWork == null)
            {
                throw new ArgumentNullException(MethodBase.GetCurrentMethod().Name);
            }

            this.unitOfWork = unitOfWork;
        }

        protected DbSet<TEntity> GetSet()
        {
            return EFUnitOfWork.Set<TEntity>();
        }

        /// <summary>
        /// Adds a *new* entity to the Repository (marks for Insertion).
        /// </summary>
        /// <param name="item">Instance of entity to store.</param>
        public void Save(TEntity item)
        {
            // A null item is only logged, never thrown, so callers get no signal that nothing was
            // added.
            if (item != null)
            {
                this.GetSet().Add(item);
                return;
            }
            log.Info(Resources.Messages.CannotAddNullEntity, typeof(TEntity).ToString());
        }

        /// <summary>
        /// Updates the state of the given entity instance (marks for Updation).
        /// </summary>
        /// <param name="item">Entity instance to Update in the database.</param>
        public void Update(TEntity item)
        {
            if (item != null)
            {
                // Attaching through Entry marks every property modified, so the update writes all
                // columns, including ones the caller did not change.
                EFUnitOfWork.Entry(item).State = EntityState.Modified;
                return;
            }
            log.Info(Resources.Messages.CannotModifyNullEntity, typeof(TEntity).ToString());
        }

        /// <summary>
        /// Performs an Insert or Update according to whether the underlying entity
        /// has been transiently instantiated, or instantiated using an SQL DataReader.
        /// </summary>
        /// <param name="item">Item.</param>
        public void SaveOrUpdate(TEntity item)
        {
            if (item != null)
            {
                // Transient entities become inserts and the rest updates; a detached entity with
                // an existing id is updated in full.
                EFUnitOfWork.Entry(item).State = item.IsTransient() ? EntityState.Added : EntityState.Modified;
                return;
            }
            log.Info(Resources.Messages.CannotRemoveNullEntity, typeof(TEntity).ToString());
        }

        /// <summary>
        /// Performs an Insert or Update according to whether the underlying entity
        /// has been transiently instantiated, or instantiated using an SQL DataReader.
        /// </summary>
        /// <param name="items">Items to add or update.</param>
        public void SaveOrUpdate(IList<TEntity> items)
        {
            if (items != null)
            {
                // Null items are skipped and logged while the rest are still marked, so a list can
                // be partly applied.
                foreach (TEntity item in items)
                {
                    if (item != null)
                    {
                        EFUnitOfWork.Entry(item).State = item.IsTransient() ? EntityState.Added : EntityState.Modified;
                        continue;
                    }
                    log.Info(Resources.Messages.CannotRemoveNullEntity, typeof(TEntity).ToString());
                }
            }
        }

        /// <summary>
        /// Adds a list of entities to the repository if none of them is null.
        /// </summary>
        /// <param name="list">Items to insert.</param>
        public void AddRange(IList<TEntity> list)
        {
            if (list != null)
            {
                // One null entry rejects the whole list: nothing is added and only a log line is
                // written.
                if (!list.Any(x => x == null))
                {
                    GetSet().AddRange(list);
                    return;
                }
                log.Info(Resources.Messages.CannotRemoveNullEntity, typeof(TEntity).ToString());
            }
        }

        /// <summary>
        /// Removes an entity from the repository (marked for deletion).
        /// </summary>
        /// <param name="item">Entity to remove.</param>
        public void Delete(TEntity item)
        {
            if (item != null)
            {
                // Attaching first lets a detached instance be removed; Remove throws on entities
                // the context does not track.
                this.Attach(item);
                this.GetSet().Remove(item);
                return;
            }
            log.Info(Resources.Messages.CannotRemoveNullEntity, typeof(TEntity).ToString());
        }

        /// <summary>
        /// Removes a range of entities from the repository (marked for deletion).
        /// </summary>
        /// <param name="list">Entity list to remove.</param>
        public void DeleteRange(IList<TEntity> list)
        {
            if (list != null)
            {
                // One null entry rejects the whole list and nothing is marked for deletion.
                if (!list.Any(x => x == null))
                {
                    AttachRange(list);
                    GetSet().RemoveRange(list);
                    return;
                }
                log.Info(Resources.Messages.CannotRemoveNullEntity, typeof(TEntity).ToString());
            }
        }

        public void Delete(TId id)
        {
            // Loads the entity first, so an unknown id throws instead of being ignored.
            TEntity instance = GetById(id);
            Delete(instance);
        }

        public void DeleteWhere(Expression<Func<TEntity, bool>> whereExpression)
        {
            // Runs as a batch delete straight against the database, skipping change tracking:
            // tracked entities stay in the context and no SaveChanges is needed.
            EFBatchOperation.For(EFUnitOfWork, this.GetSet()).Where(whereExpression).Delete();
        }

        public void Merge(TEntity item)
        {
            // Throws when no row has the item's id; otherwise copies scalar values onto the
            // tracked instance, leaving navigation properties unchanged.
            var persisted = GetById(item.Id);
            EFUnitOfWork.Entry(persisted).CurrentValues.SetValues(item);
        }

        /// <summary>
        /// Attaches the passed entity.
        /// </summary>
        /// <param name="entity">Entity to attach.</param>
        public virtual void Attach(TEntity entity)
        {
            // Attaching as Unchanged means nothing is written for this entity until its state
            // changes.
            EFUnitOfWork.Entry(entity).State = EntityState.Unchanged;
        }

        /// <summary>
        /// Attaches the passed list.
        /// </summary>
        /// <param name="list">List to attach.</param>
        public virtual void AttachRange(IList<TEntity> list)
        {
            // Throws on a null list; callers inside this class check for null first.
            foreach (var item in list)
            {
                EFUnitOfWork.Entry(item).State = EntityState.Unchanged;
            }
        }

        /// <summary>
        /// Removes (detaches) the passed entity from the entity framework context.
        /// There might be situations when you need to perform unlink an entity.
        /// This is roughly analogous to the Evict method defined in NH.
        /// </summary>
        /// <param name="entity">Entity to remove.</param>
        public virtual void Evict(TEntity entity)
        {
            EFUnitOfWork.ObjectContext.Detach(entity);
        }

        public virtual TEntity GetById(TId id)
        {
            // Null relations means no includes are added.
            return GetById(id, null);
        }

        /// <summary>
        /// Gets an instance of an entity by its identifier within a given repository.
        /// </summary>
        /// <param name="id">Identifier of the entity.</param>
        /// <returns>Instance of an entity to retrieve from the database.</returns>
        public virtual TEntity GetById(TId id, params Expression<Func<TEntity, object>>[] relations)
        {
            // ToList loads the whole table into memory before filtering by id, so cost grows with
            // table size; the int-keyed subclass filters in SQL instead.
            var entity = GetSet()
                            .AddRelations(relations)
                            .ToList()
                            .FirstOrDefault(x => x.Id.Equals(id));

            // Unlike the query methods, a missing id throws rather than returning null.
            if (entity == null)
            {
                throw new InfraestructureDataException(Resources.Messages.EntityDoesNotExist);
            }

            return entity;
        }

        /// <summary>
        /// Enumerates all items of the given type in the repository.
        /// </summary>
        /// <returns>All items that are in the repository.</returns>
        public virtual IQueryable<TEntity> GetAll()
        {
            return GetAll(null);
        }

        /// <summary>
        /// Enumerates all items of the given type in the repository.
        /// </summary>
        /// <returns>All items that are in the repository.</returns>
        public virtual IQueryable<TEntity> GetAll(params Expression<Func<TEntity, object>>[] relations)
        {
            return this.GetSet().AddRelations(relations);
        }


        /// <summary>
        /// Gets a single element of a given type matching a given specification.
        /// </summary>
        /// <returns>The single matching.</returns>
        /// <param name="specification">Specification.</param>
        public virtual TEntity GetSingleMatching(ISpecification<TEntity> specification)
        {
            return this.GetSet()
                .Where(specification.IsSatisfiedBy())
                .SingleOrDefault();
        }

        /// <summary>
        /// Gets a single element of a given type matching a given specification.
        /// </summary>
        /// <returns>The single matching.</returns>
        /// <param name="specification">Specification.</param>
        public TEntity GetSingleMatching(ISpecification<TEntity> specification, params Expression<Func<TEntity, object>>[] relations)
        {            
            // Includes are applied after the filter; the result is null when nothing matches and
            // an exception when several do.
            return this.GetSet()
                .Where(specification.IsSatisfiedBy())
                .AddRelations(relations)
                .SingleOrDefault();
        }

        /// <summary>
        /// Gets all elements of type {TEntity} that match a specified specification.
        /// </summary>
        /// <returns>A linq <see cref="IQueryable{TEntity}"/> containing requested elements.</returns>
        /// <param name="specification">Specification.</param>
        public IQueryable<TEntity> GetAllMatching(ISpecification<TEntity> specification)
        {
            return this.GetSet()
                .Where(specification.IsSatisfiedBy());
        }

        /// <summary>
        /// It allows to support specific data sources queries.
        /// For instance, if you use SQL server, you may have the need to query it with a specific SQL statement.
        /// You can then use this method, for example, in this way:
        /// ExecuteQuery("Select * from test where Id = {0}");
        /// </summary>
        /// <returns>The query.</returns>
        /// <param name="sqlQuery">Sql Query in plain text.</param>
        /// <param name="parameters">Parameters.</param>
        public IEnumerable<TEntity> ExecuteQuery(string sqlQuery, params object[] parameters)
        {
            // Values in parameters are bound to the {0}-style placeholders; text concatenated into
            // sqlQuery is sent as raw SQL.
            return this.EFUnitOfWork.ExecuteQuery<TEntity>(sqlQuery, parameters);
        }

        /// <summary>
        /// Marks the given entity to be deleted on context.SaveChanges()
        /// </summary>
        public void MarkAsDeleted(TEntity entity)
        {
            // An untracked entity is attached and then marked, so only its key has to be correct
            // for the delete.
            this.EFUnitOfWork.Entry(entity).State = EntityState.Deleted;
        }
    }
}
