// Stand-in for EntityFramework.Utilities' EFBatchOperation (outside code no registry serves),
// written from its callers: deletes the rows that match a predicate straight in the database,
// one parameterized DELETE by key per row, without tracking them in the caller's context.
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace EntityFramework.Utilities
{
    public static class EFBatchOperation
    {
        public static EFBatchOperation<TContext, T> For<TContext, T>(TContext context, IDbSet<T> set)
            where TContext : DbContext
            where T : class
        {
            return new EFBatchOperation<TContext, T>(context, set);
        }
    }

    public class EFBatchOperation<TContext, T>
        where TContext : DbContext
        where T : class
    {
        private readonly TContext context;
        private readonly IDbSet<T> set;
        private Expression<Func<T, bool>> predicate;

        internal EFBatchOperation(TContext context, IDbSet<T> set)
        {
            this.context = context;
            this.set = set;
        }

        public EFBatchOperation<TContext, T> Where(Expression<Func<T, bool>> predicate)
        {
            this.predicate = predicate;
            return this;
        }

        public int Delete()
        {
            StoreTable table = StoreTable.For<T>(context);
            var keys = table.Columns.Where(c => c.IsKey).ToList();
            string sql = string.Format("DELETE FROM \"{0}\" WHERE {1}", table.Name,
                string.Join(" AND ", keys.Select((c, i) => string.Format("\"{0}\" = {{{1}}}", c.Name, i))));
            int deleted = 0;
            foreach (T row in set.AsNoTracking().Where(predicate).ToList())
            {
                deleted += context.Database.ExecuteSqlCommand(sql, keys.Select(k => k.ValueOf(row)).ToArray());
            }
            return deleted;
        }
    }
}
