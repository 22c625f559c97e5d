namespace Ralrolio.Core.Infraestructure.Data
{
    using Ralrolio.Core.Domain;
    using Ralrolio.Core.Domain.Entities;
    using Mehdime.Entity;

    public class EFScopedRepository<TEntity> : EFRepository<TEntity>
        where TEntity : Entity
    {
        /// <summary>
        /// Without a locator, reading UnitOfWork throws, because the locator property stays null.
        /// </summary>
        public EFScopedRepository() { }

        /// <param name="ambientDbContextLocator">The locator used to obtain the Ambient DBContext.</param>
        public EFScopedRepository(IAmbientDbContextLocator ambientDbContextLocator)
        {            
            this.AmbientDbContextLocator = ambientDbContextLocator;
        }

        /// <summary>
        /// Gets or sets the locator used to find the underlying Ambient DBContext.
        /// The type of DbContext returned is the one being used in the repository operations.
        /// </summary>
        private IAmbientDbContextLocator AmbientDbContextLocator { get; set; }

        /// <summary>
        /// Replaces the fixed unit of work of the base; all base operations (GetSet, Entry, batch
        /// deletes) go through this getter, so they share the context of the current ambient scope.
        /// </summary>
        public override IUnitOfWork UnitOfWork
        {
            // get the ambient DbContext; any consumer of this UnitOfWork gets the ambient DbContext from Entity Framework. 
            get { return this.AmbientDbContextLocator.Get<EFUnitWork>(); }
        }
    }
}
