// Stand-in for the DbContextScope library's IDbContextFactory (outside code no registry serves),
// written from its callers.
using System.Data.Entity;

namespace Mehdime.Entity
{
    public interface IDbContextFactory
    {
        TDbContext CreateDbContext<TDbContext>() where TDbContext : DbContext;
    }
}
