/*
 * EF6 context of the example, built on EFUnitWork, with sets for countries, cities and audit rows;
 * callers pass the connection string, and Program.cs passes ExampleDatabase's.
 */
using Ralrolio.Core.Domain.Entities.Audit;
using Ralrolio.Core.Infraestructure.Data;
using Ralrolio.Core.Infraestructure.Data.Initializers;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Ralrolio.Example.Data
{
    public class ExampleContext : EFUnitWork
    {
        /// <summary>
        /// Runs once per process before the first ExampleContext is made, so ValidateDatabase is
        /// the initializer for every instance.
        /// </summary>
        static ExampleContext()
        {
            Database.SetInitializer(new ValidateDatabase<ExampleContext>());
        }

        public ExampleContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }

        public DbSet<Country> Countries { get; set; }

        public DbSet<City> Cities { get; set; }

        public DbSet<Audit> Audits { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Runs EFUnitWork's model setup before the Country rule below.
            base.OnModelCreating(modelBuilder);
            // Country ids come from Country.csv, so the database does not generate them.
            modelBuilder.Entity<Country>().Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
        }
    }
}
