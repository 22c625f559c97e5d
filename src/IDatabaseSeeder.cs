/*
 * Contract for a database seeder with an Order value and four data-loading steps, each usable with
 * any DbContext subtype.
 */
using System.Data.Entity;

namespace Ralrolio.Core.Infraestructure.Data
{
    public interface IDatabaseSeeder
    {
        int Order { get; }
        void RequiredData<TContext>(TContext context) where TContext : DbContext;

        void InstallData<TContext>(TContext context) where TContext : DbContext;

        void UpdateData<TContext>(TContext context) where TContext : DbContext;

        void TestOrDevelopmentData<TContext>(TContext context) where TContext : DbContext;
    }
}
