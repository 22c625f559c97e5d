/*
 * Typed-id version of the scoped factory: each repository it creates receives the same locator, so
 * every call from the base factory methods runs against the current ambient EFUnitWork.
 */
namespace Ralrolio.Core.Infraestructure.Data
{
    using Ralrolio.Core.Domain;
    using Mehdime.Entity;
    using System;

    public class EFScopedRepositoryFactoryWithTypeId<TTypeId> : EFRepositoryFactoryWithTypeId<TTypeId> where TTypeId : IComparable
    {
        /// <summary>
        /// Null goes to the base because GetRepository is overridden and never uses the base's unit
        /// of work.
        /// </summary>
        public EFScopedRepositoryFactoryWithTypeId(IAmbientDbContextLocator ambientDbContextLocator) : base(null)
        {
            this.AmbientDbContextLocator = ambientDbContextLocator;
        }
        private IAmbientDbContextLocator AmbientDbContextLocator { get; set; }

        public override IRepositoryWithTypedId<TEntity, TTypeId> GetRepository<TEntity>()
        {
            return new EFScopedRepositoryWithTypeId<TEntity, TTypeId>(this.AmbientDbContextLocator);
        }
    }
}
