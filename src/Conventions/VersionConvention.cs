/*
 * Entity Framework convention that makes every int property named Version a required concurrency
 * token.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;

namespace Ralrolio.Core.Infraestructure.Data.Conventions
{
    public class VersionConvention : Convention
    {
        public VersionConvention()
        {
            Properties<int>().Where(p => p.Name == "Version").Configure(p =>
            {
                // With DatabaseGeneratedOption.None, the database never generates Version, so the
                // application must set it.
                p.IsRequired().IsConcurrencyToken().HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            });
        }
    }
}
