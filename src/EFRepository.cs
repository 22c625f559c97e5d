namespace Ralrolio.Core.Infraestructure.Data
{
    using Ralrolio.Core.Domain;
    using Ralrolio.Core.Domain.Entities;
    using Ralrolio.Core.Domain.Exceptions;
    using Ralrolio.Core.Infraestructure.CrossCutting;
    using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
    using Ralrolio.Core.Infraestructure.Data.Extensions;
    using Ralrolio.Core.Infraestructure.Data.Resources;
    using System;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;

    public class EFRepository<TEntity> : EFRepositoryWithTypedId<TEntity, int>, IRepository<TEntity>, IUnitOfWorkRepository where TEntity : Entity
    {
        public EFRepository(EFUnitWork unitOfWork)
            : base(unitOfWork)
        {
        }

        /// <summary>
        /// Used by scoped subclasses that supply the context through UnitOfWork.
        /// </summary>
        public EFRepository()
        { }

        /// <summary>
        /// Gets an instance of an entity by its identifier within a given repository.
        /// </summary>
        /// <param name="id">Identifier of the entity.</param>
        /// <returns>Instance of an entity to retrieve from the database.</returns>
        public override TEntity GetById(Int32 id, params Expression<Func<TEntity, object>>[] relations)
        {
            // Filters in the database, unlike the base version, which loads every row first.
            TEntity entity = GetSet()
                .AddRelations(relations)
                .FirstOrDefault(x => x.Id == id);

            if (entity == null)
            {
                throw new InfraestructureDataException(Messages.EntityDoesNotExist);
            }

            return entity;
        }

        /// <summary>
        /// Determines whether an entity with the given identifier exists in the repository.
        /// </summary>
        /// <returns>True if the entity exists.</returns>
        public Boolean ExistsById(int id)
        {
            // Runs as an EXISTS query without loading the entity.
            return GetSet().Any(x => x.Id == id);
        }

        public int GetFirstId()
        {
            // No ordering is applied, so which row comes first is up to the database; an empty
            // table yields 0.
            var entity = GetSet().FirstOrDefault();
            return entity == null ? 0 : entity.Id;
        }
    }
}
