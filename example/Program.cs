/*
 * Runs the example end to end: it creates and seeds the SQLite file on first run, turns auditing
 * on and registers how the container builds an EFUnitWork. It then writes cities twice, once
 * through EFRepositoryFactory over a context it owns, and once through the scoped factories, whose
 * contexts live in a DbContextScope built with DbContextFactory. Order matters: the file and its
 * seed exist before any context reads, and auditing and the user are set before the first save.
 */
using Mehdime.Entity;
using Ralrolio.Core.Domain.Entities.Audit;
using Ralrolio.Core.Infraestructure.CrossCutting;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Ralrolio.Core.Infraestructure.Data;
using System;
using System.IO;
using System.Linq;
using Unity;

namespace Ralrolio.Example.Data
{
    public static class Program
    {
        /// <summary>
        /// Takes the database file's path, makes and seeds the file when it is missing, then saves
        /// and reads cities through the plain and the scoped repository factories.
        /// </summary>
        public static void Main(string[] args)
        {
            // With no argument the file is example.db in the working directory.
            string path = args.Length > 0 ? args[0] : "example.db";
            // isNew is taken before Create makes the file, so seeding below happens only on the
            // run that created it.
            bool isNew = !File.Exists(path);
            if (isNew)
            {
                ExampleDatabase.Create(path);
            }
            VariablesAccesibles.AuditIsEnabled = true;
            VariablesAccesibles.Usuario = Environment.UserName;
            // Each resolve of EFUnitWork runs this lambda, giving a new ExampleContext on the same
            // file.
            ContainerBootstrapper.Container.RegisterFactory<EFUnitWork>(c => new ExampleContext(ExampleDatabase.ConnectionString(path)));

            using (var context = new ExampleContext(ExampleDatabase.ConnectionString(path)))
            {
                if (isNew)
                {
                    // Populate inserts Country.csv first so that Update finds the rows it changes.
                    new CountryPopulater().Populate(context);
                    new CountryUpdater().Update(context);
                }
                foreach (Country country in context.Countries.OrderBy(x => x.Id))
                {
                    Console.WriteLine("Country {0}: {1}", country.Id, country.Name);
                }

                var factory = new EFRepositoryFactory(context);
                // With foreign keys=True in the connection string, this insert needs a Country
                // with id 1; it runs on every start, so each run adds another Madrid.
                factory.SaveOrUpdate(new City { Name = "Madrid", CountryId = 1, Version = 1 });
                // city.Country.Name below relies on the x => x.Country relation bringing each
                // city's Country along.
                foreach (City city in factory.GetAll<City>(x => x.Country).OrderBy(x => x.Id))
                {
                    Console.WriteLine("City {0}: {1}, {2}", city.Id, city.Name, city.Country.Name);
                }
            }

            // Contexts located inside this using block belong to the scope, which saves them at
            // SaveChanges and disposes them when the block ends.
            using (var scope = new DbContextScope(new DbContextFactory()))
            {
                var locator = new AmbientDbContextLocator();
                new EFScopedRepositoryFactory(locator).SaveOrUpdate(new City { Name = "Paris", CountryId = 2, Version = 1 });
                new EFScopedRepositoryFactoryWithTypeId<int>(locator).SaveOrUpdate(new City { Name = "Rome", CountryId = 3, Version = 1 });
                // Saves every context the scope holds; the count it returns is not used.
                scope.SaveChanges();
                // CountryId != 1 leaves out the Madrid rows saved through the unscoped context.
                foreach (City city in new EFScopedRepositoryFactory(locator).GetAll<City>(x => x.Country).Where(x => x.CountryId != 1).OrderBy(x => x.Id))
                {
                    Console.WriteLine("Scoped city {0}: {1}, {2}", city.Id, city.Name, city.Country.Name);
                }
                // Counts all audit rows in the file, from this run and earlier ones, through the
                // scope's context.
                Console.WriteLine("Audit rows: {0}", locator.Get<EFUnitWork>().Set<Audit>().Count());
            }
        }
    }
}
