/*
 * Builds repositories that work on the ambient context of the current scope rather than on a fixed
 * unit of work.
 */
namespace Ralrolio.Core.Infraestructure.Data
{
    using Ralrolio.Core.Domain;
    using Ralrolio.Core.Domain.Entities;
    using Mehdime.Entity;

    public class EFScopedRepositoryFactory : EFRepositoryFactory
    {
        /// <summary>
        /// The base gets null; each repository made here takes its context from the stored locator
        /// instead.
        /// </summary>
        public EFScopedRepositoryFactory(IAmbientDbContextLocator ambientDbContextLocator)
            : base(null)
        {
            this.AmbientDbContextLocator = ambientDbContextLocator;
        }

        private IAmbientDbContextLocator AmbientDbContextLocator { get; set; }

        /// <summary>
        /// A new repository per call.
        /// </summary>
        public override IRepository<TEntity> GetRepository<TEntity>()
        {
            return new EFScopedRepository<TEntity>(AmbientDbContextLocator);
        }
    }
}
