/*
 * Hands EFUnitWork instances to the ambient-scope library whenever it asks for a DbContext,
 * resolving them from the container.
 */
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Mehdime.Entity;

namespace Ralrolio.Core.Infraestructure.Data
{
    public class DbContextFactory : IDbContextFactory
    {
        public TDbContext CreateDbContext<TDbContext>()
            where TDbContext : System.Data.Entity.DbContext
        {
            // The 'as' cast returns null when EFUnitWork cannot be assigned to the requested
            // TDbContext.
            return ContainerBootstrapper.Resolve<EFUnitWork>() as TDbContext;
        }
    }
}
