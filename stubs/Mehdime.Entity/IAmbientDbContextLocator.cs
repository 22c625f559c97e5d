// Stand-in for the DbContextScope library's IAmbientDbContextLocator (outside code no registry
// serves), written from its callers.
using System.Data.Entity;

namespace Mehdime.Entity
{
    public interface IAmbientDbContextLocator
    {
        TDbContext Get<TDbContext>() where TDbContext : DbContext;
    }
}
