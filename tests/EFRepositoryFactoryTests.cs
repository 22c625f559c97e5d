/*
 * Exercises EFRepositoryFactory and EFRepositoryFactoryWithTypeId<int> against a fresh SQLite
 * file, with cities seeded through TestDatabase.AddCity under country 1. The untyped factory is
 * expected to write most calls straight to the database, to save lists in pages of 200, and to
 * load relations only when they are passed as include expressions. The typed factory only marks
 * changes until the context's SubmitChanges. Lazy loading is switched off where relations are
 * checked, so a loaded Country or Cities shows the include took effect.
 */
using Ralrolio.Core.Domain.Exceptions;
using Ralrolio.Example.Data;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Ralrolio.Core.Infraestructure.Data.Tests
{
    public class EFRepositoryFactoryTests
    {
        /// <summary>
        /// Builds count unsaved cities named "City 0" onward, all in the given country; a count of
        /// 200 fills exactly one page.
        /// </summary>
        private static List<City> NewCities(int count, int countryId = 1)
        {
            return Enumerable.Range(0, count).Select(i => new City { Name = "City " + i, CountryId = countryId, Version = 1 }).ToList();
        }

        [Fact]
        public void Writes_SubmitRightAwayButDeleteWhereAndMarkAsDeleted()
        {
            using (var db = new TestDatabase())
            {
                int toledo = db.AddCity("Toledo");
                int cuenca = db.AddCity("Cuenca");
                int soria = db.AddCity("Soria");
                using (ExampleContext context = db.NewContext())
                {
                    var factory = new EFRepositoryFactory(context);
                    factory.SaveOrUpdate(new City { Name = "Madrid", CountryId = 1, Version = 1 });
                    factory.AddRange(new List<City> { new City { Name = "Leon", CountryId = 1, Version = 1 } });
                    factory.Delete<City>(toledo);
                    factory.DeleteWhere<City>(c => c.Name == "Cuenca");
                    factory.MarkAsDeleted(new List<City> { context.Cities.Find(soria) });
                    // There are three rows before the submit: 3 seeded + Madrid + Leon − Toledo −
                    // Cuenca = 3. So SaveOrUpdate, AddRange, Delete and DeleteWhere have already
                    // reached the database, while Soria, only marked, is still there.
                    Assert.Equal(3, context.ExecuteQuery<long>("SELECT COUNT(*) FROM Cities").Single());

                    context.SubmitChanges();
                    // Only after SubmitChanges is the marked Soria row gone, leaving the two added
                    // cities.
                    Assert.Equal(new[] { "Leon", "Madrid" }, context.Cities.OrderBy(c => c.Name).Select(c => c.Name));
                    Assert.False(factory.ExistsById<City>(cuenca));
                }
            }
        }

        [Fact]
        public void Lists_AreSubmittedInPagesOf200()
        {
            using (var db = new TestDatabase())
            {
                db.AddCity("Toledo");
                using (ExampleContext context = db.NewContext())
                {
                    List<City> cities = NewCities(200);
                    // The 201st city names country 99, which no row holds. It falls in a second
                    // page, after the first 200 have gone through.
                    cities.Add(new City { Name = "Nowhere", CountryId = 99, Version = 1 });

                    Assert.Throws<InfraestructureDataException>(() => new EFRepositoryFactory(context).SaveOrUpdate(cities, false));
                }
                using (ExampleContext context = db.NewContext())
                {
                    // 1 seeded + 200 from the first page = 201. The page that succeeded stays
                    // saved even though the call threw.
                    Assert.Equal(201, context.Cities.Count());

                    new EFRepositoryFactory(context).DeleteRange(context.Cities.ToList(), false);

                    Assert.Empty(context.Cities);
                    // Whatever the false argument changes, both configuration flags are expected
                    // to be on again once DeleteRange returns.
                    Assert.True(context.Configuration.AutoDetectChangesEnabled && context.Configuration.ValidateOnSaveEnabled);
                }
            }
        }

        [Fact]
        public void Reads_ApplyRelationsAndSpecifications()
        {
            using (var db = new TestDatabase())
            {
                int toledo = db.AddCity("Toledo");
                db.AddCity("Cuenca");
                using (ExampleContext context = db.NewContext())
                {
                    context.Configuration.LazyLoadingEnabled = false;
                    var factory = new EFRepositoryFactory(context);

                    Assert.Equal("Toledo", factory.GetById<City>(toledo).Name);
                    Assert.Equal("Country 1", factory.GetById<City>(toledo, c => c.Country).Country.Name);
                    Assert.True(factory.ExistsById<City>(toledo));
                    // Toledo was added first, and GetFirstId is expected to return its id.
                    Assert.Equal(toledo, factory.GetFirstId<City>());
                    Assert.Equal(2, factory.GetAll<City>().Count());
                    // Both cities share country 1, so a single country comes back with both of
                    // them in its Cities collection.
                    Assert.Equal(2, factory.GetAll<Country>(c => c.Cities).Single().Cities.Count);
                    Assert.Single(factory.GetAllMatching(new CityNamed("Cuenca")));
                    Assert.Equal("Country 1", factory.GetAllMatching(new CityNamed("Cuenca"), c => c.Country).Single().Country.Name);
                    Assert.Equal(toledo, factory.GetSingleMatching(new CityNamed("Toledo")).Id);
                    Assert.Equal("Country 1", factory.GetSingleMatching(new CityNamed("Toledo"), c => c.Country).Country.Name);
                }
            }
        }

        [Fact]
        public void TypedFactory_MarksChangesForTheUnitOfWorkAndReads()
        {
            using (var db = new TestDatabase())
            {
                int toledo = db.AddCity("Toledo");
                using (ExampleContext context = db.NewContext())
                {
                    context.Configuration.LazyLoadingEnabled = false;
                    var factory = new EFRepositoryFactoryWithTypeId<int>(context);
                    factory.SaveOrUpdate(new City { Name = "Madrid", CountryId = 1, Version = 1 });
                    // The typed factory has only marked Madrid for the unit of work, so the query
                    // still sees just Toledo. After SubmitChanges it sees 2.
                    Assert.Equal(1, factory.GetAll<City>().Count());

                    context.SubmitChanges();
                    Assert.Equal(2, factory.GetAll<City>().Count());
                    Assert.Equal("Toledo", factory.GetById<City>(toledo).Name);
                    Assert.Equal("Country 1", factory.GetById<City>(toledo, c => c.Country).Country.Name);
                    Assert.Equal(2, factory.GetAll<Country>(c => c.Cities).Single().Cities.Count);
                    Assert.Single(factory.GetAllMatching(new CityNamed("Madrid")));
                    Assert.Equal(toledo, factory.GetSingleMatching(new CityNamed("Toledo")).Id);
                }
            }
        }
    }
}
