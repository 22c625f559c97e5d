using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Specification;
using Ralrolio.Core.Infraestructure.Data.Resources;
using Ralrolio.Core.Infraestructure.CrossCutting;
using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace Ralrolio.Core.Infraestructure.Data
{
    public class EFRepositoryFactoryWithTypeId<TTypeId> : IRepositoryFactoryWithTypeId<TTypeId> where TTypeId : IComparable
    {
        /// <summary>
        /// The logger is keyed to EFRepositoryFactory, not to this generic type.
        /// </summary>
        private static readonly ILogger log = LoggerManager.GetLogger<EFRepositoryFactory>();

        /// <summary>
        /// The unitOfWork.
        /// </summary>
        private EFUnitWork unitOfWork;

        /// <summary>
        /// A null unit of work is accepted here, but GetRepository then throws
        /// ArgumentNullException from the repository constructor; scoped subclasses pass null and
        /// override GetRepository.
        /// </summary>
        public EFRepositoryFactoryWithTypeId(EFUnitWork unitOfWork)
        {
            this.unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Gets the repository.
        /// </summary>
        /// <returns>The repository.</returns>
        /// <typeparam name="TEntity">The 1st type parameter.</typeparam>
        public virtual IRepositoryWithTypedId<TEntity, TTypeId> GetRepository<TEntity>()
            where TEntity : EntityWithTypedId<TTypeId>
        {
            // A fresh repository per call; all repositories from one factory share the same unit
            // of work, so their changes are saved together.
            return new EFRepositoryWithTypedId<TEntity, TTypeId>(this.unitOfWork);
        }

        /// <summary>
        /// Gets an instance of an entity by its identifier within a given repository.
        /// </summary>
        /// <param name="id">Identifier of the entity.</param>
        /// <returns>Instance of an entity to retrieve from the database.</returns>
        /// <typeparam name="TEntity">The 1st type parameter.</typeparam>
        public TEntity GetById<TEntity>(TTypeId id) where TEntity : EntityWithTypedId<TTypeId>
        {
            // Throws when no entity has this id, since the repository GetById never returns null.
            return this.GetRepository<TEntity>().GetById(id);
        }

        /// <summary>
        /// Gets an instance of an entity by its identifier, loading the given relations.
        /// </summary>
        /// <returns>Instance of an entity to retrieve from the database.</returns>
        /// <param name="id">Identifier of the entity.</param>
        /// <param name="relations">Relations to include.</param>
        /// <typeparam name="TEntity">The 1st type parameter.</typeparam>
        public TEntity GetById<TEntity>(TTypeId id, params Expression<Func<TEntity, object>>[] relations) where TEntity : EntityWithTypedId<TTypeId>
        {
            return this.GetRepository<TEntity>().GetById(id, relations);
        }
        

        /// <summary>
        /// Performs an Insert or Update according to whether the underlying entity
        /// has been transiently instantiated, or instantiated using an SQL DataReader.
        /// </summary>
        /// <param name="entity">To insert or update.</param>
        /// <typeparam name="TEntity">The 1st type parameter.</typeparam>
        public void SaveOrUpdate<TEntity>(TEntity entity) where TEntity : EntityWithTypedId<TTypeId>
        {
            // Only marks the entity Added or Modified; nothing is written until the unit of work
            // saves.
            this.GetRepository<TEntity>().SaveOrUpdate(entity);
        }

        /// <summary>
        /// Enumerates all items of the given type in the repository.
        /// </summary>
        /// <returns>All items that are in the repository.</returns>
        /// <typeparam name="TEntity">The 1st type parameter.</typeparam>
        public IQueryable<TEntity> GetAll<TEntity>() where TEntity : EntityWithTypedId<TTypeId>
        {
            // Returns a deferred query; it runs on the shared context when enumerated, so the
            // context must still be alive then.
            return this.GetRepository<TEntity>().GetAll();
        }

        /// <summary>
        /// Enumerates all items of the given type in the repository.
        /// </summary>
        /// <returns>All items that are in the repository.</returns>
        /// <typeparam name="TEntity">The 1st type parameter.</typeparam>
        public IQueryable<TEntity> GetAll<TEntity>(params Expression<Func<TEntity, object>>[] relations) where TEntity : EntityWithTypedId<TTypeId>
        {
            return this.GetRepository<TEntity>().GetAll(relations);
        }

        /// <summary>
        /// Gets all elements of a given type matching a given specification.
        /// </summary>
        /// <returns>The matching elements.</returns>
        /// <param name="specification">Specification.</param> <typeparam name="TEntity">The 1st type parameter.</typeparam>
        public IQueryable<TEntity> GetAllMatching<TEntity>(ISpecification<TEntity> specification) where TEntity : EntityWithTypedId<TTypeId>
        {
            // The query is deferred; the specification is translated to SQL only when enumerated.
            return this.GetRepository<TEntity>().GetAllMatching(specification);
        }

        /// <summary>
        /// Gets a single element of a given type matching a given specification.
        /// </summary>
        /// <returns>The single matching.</returns>
        /// <param name="specification">Specification.</param> <typeparam name="TEntity">The 1st type parameter.</typeparam>
        public TEntity GetSingleMatching<TEntity>(ISpecification<TEntity> specification) where TEntity : EntityWithTypedId<TTypeId>
        {
            // Returns null when nothing matches and throws when more than one entity matches.
            return this.GetRepository<TEntity>().GetSingleMatching(specification);
        }
    }
}
