// Stand-in for the DbContextScope library's AmbientDbContextLocator (outside code no registry
// serves), written from its callers: the ambient scope's context of the asked type, or null
// outside a scope.
using System.Data.Entity;

namespace Mehdime.Entity
{
    public class AmbientDbContextLocator : IAmbientDbContextLocator
    {
        public TDbContext Get<TDbContext>() where TDbContext : DbContext
        {
            DbContextScope scope = DbContextScope.Ambient;
            return scope == null ? null : scope.Get<TDbContext>();
        }
    }
}
