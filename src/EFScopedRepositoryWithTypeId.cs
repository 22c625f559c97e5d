/*
 * Typed-id repository whose context comes from the ambient locator, so every base operation runs
 * inside the current scope.
 */
namespace Ralrolio.Core.Infraestructure.Data
{
    using Ralrolio.Core.Domain;
    using Ralrolio.Core.Domain.Entities;
    using Mehdime.Entity;
    using System;

    public class EFScopedRepositoryWithTypeId<TEntity, TId> : EFRepositoryWithTypedId<TEntity, TId>
        where TEntity : EntityWithTypedId<TId>
        where TId : IComparable
    {
        /// <summary>
        /// Calls the base's parameterless constructor, so the base's own unitOfWork field stays
        /// null; context access depends only on the UnitOfWork override.
        /// </summary>
        public EFScopedRepositoryWithTypeId() { }

        public EFScopedRepositoryWithTypeId(IAmbientDbContextLocator ambientDbContextLocator)
        {
            this.AmbientDbContextLocator = ambientDbContextLocator;
        }

        private IAmbientDbContextLocator AmbientDbContextLocator { get; set; }

        /// <summary>
        /// Looked up on each access rather than cached, so the base's EFUnitOfWork cast follows
        /// whichever scope is current.
        /// </summary>
        public override IUnitOfWork UnitOfWork
        {
            // Get the ambient DbContext; any consumer of this UnitOfWork gets the ambient DbContext from Entity Framework.
            get { return this.AmbientDbContextLocator.Get<EFUnitWork>(); }
        }
    }
}
