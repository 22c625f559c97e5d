/*
 * Drives the scoped repository types through the ambient context of a DbContextScope. The Unity
 * container is told to build each EFUnitWork on this test's database, and AmbientDbContextLocator
 * finds the context the open scope holds. A fresh context outside the scope shows which writes
 * have reached the file before and after scope.SaveChanges.
 */
using Mehdime.Entity;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Ralrolio.Example.Data;
using System.Linq;
using Unity;
using Xunit;

namespace Ralrolio.Core.Infraestructure.Data.Tests
{
    public class ScopedRepositoryTests
    {
        [Fact]
        public void ScopedFactories_WorkOnTheAmbientScopesContext()
        {
            using (var db = new TestDatabase())
            {
                db.AddCity("Toledo");
                // The registration lives in the static container, so it stays in place after this
                // test.
                ContainerBootstrapper.Container.RegisterFactory<EFUnitWork>(c => db.NewContext());
                var locator = new AmbientDbContextLocator();
                using (var scope = new DbContextScope(new DbContextFactory()))
                {
                    // The untyped scoped factory writes at once, so a fresh context already sees
                    // Madrid. Leon, from the typed factory, waits for scope.SaveChanges.
                    new EFScopedRepositoryFactory(locator).SaveOrUpdate(new City { Name = "Madrid", CountryId = 1, Version = 1 });
                    new EFScopedRepositoryFactoryWithTypeId<int>(locator).SaveOrUpdate(new City { Name = "Leon", CountryId = 1, Version = 1 });
                    using (ExampleContext fresh = db.NewContext())
                    {
                        Assert.Equal(new[] { "Madrid", "Toledo" }, fresh.Cities.OrderBy(c => c.Name).Select(c => c.Name));
                    }

                    scope.SaveChanges();
                    // Once the scope has saved, its context sees all 3 cities.
                    Assert.Equal(3, new EFScopedRepositoryWithTypeId<City, int>(locator).GetAll().Count());
                }
                using (ExampleContext fresh = db.NewContext())
                {
                    Assert.Equal(new[] { "Leon", "Madrid", "Toledo" }, fresh.Cities.OrderBy(c => c.Name).Select(c => c.Name));
                }
            }
        }
    }
}
