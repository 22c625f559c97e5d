// Stand-in for the DbContextScope library's DbContextScope (outside code no registry serves),
// written from its callers: the scope is ambient from its creation until it is disposed, creates
// each context type once through its factory, and saves and disposes the contexts it created.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;

namespace Mehdime.Entity
{
    public class DbContextScope : IDisposable
    {
        private static readonly AsyncLocal<DbContextScope> ambient = new AsyncLocal<DbContextScope>();

        private readonly IDbContextFactory dbContextFactory;
        private readonly DbContextScope parent;
        private readonly Dictionary<Type, DbContext> dbContexts = new Dictionary<Type, DbContext>();

        public DbContextScope(IDbContextFactory dbContextFactory)
        {
            this.dbContextFactory = dbContextFactory;
            parent = ambient.Value;
            ambient.Value = this;
        }

        internal static DbContextScope Ambient => ambient.Value;

        internal TDbContext Get<TDbContext>() where TDbContext : DbContext
        {
            if (!dbContexts.TryGetValue(typeof(TDbContext), out DbContext dbContext))
            {
                dbContext = dbContextFactory.CreateDbContext<TDbContext>();
                dbContexts.Add(typeof(TDbContext), dbContext);
            }
            return (TDbContext)dbContext;
        }

        public int SaveChanges()
        {
            return dbContexts.Values.Sum(dbContext => dbContext.SaveChanges());
        }

        public void Dispose()
        {
            foreach (DbContext dbContext in dbContexts.Values)
            {
                dbContext.Dispose();
            }
            ambient.Value = parent;
        }
    }
}
