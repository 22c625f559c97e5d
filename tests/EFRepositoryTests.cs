/*
 * Runs EFRepositoryWithTypedId<City, int> and EFRepository<City> against a fresh SQLite file per
 * test, and checks the database through CityNames. Writes are queued on the context and reach the
 * file at SubmitChanges, except DeleteWhere, which deletes at once. Entities built outside the
 * context are tied to existing rows by SetId, so updates, deletes and merges work on detached
 * objects. Reads cover includes, specifications, raw SQL and the error raised for an unknown id.
 */
using Ralrolio.Core.Domain.Exceptions;
using Ralrolio.Example.Data;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Xunit;

namespace Ralrolio.Core.Infraestructure.Data.Tests
{
    public class EFRepositoryTests
    {
        /// <summary>
        /// Opens its own context, so the sorted names reflect the database file and not entities a
        /// test context still tracks.
        /// </summary>
        private static string[] CityNames(TestDatabase db)
        {
            using (ExampleContext context = db.NewContext())
            {
                return context.Cities.OrderBy(c => c.Name).Select(c => c.Name).ToArray();
            }
        }

        [Fact]
        public void Writes_AreSavedWhenTheUnitOfWorkSubmits()
        {
            using (var db = new TestDatabase())
            {
                int toledo = db.AddCity("Toledo");
                int cuenca = db.AddCity("Cuenca");
                int soria = db.AddCity("Soria");
                int avila = db.AddCity("Avila");
                using (ExampleContext context = db.NewContext())
                {
                    var repository = new EFRepositoryWithTypedId<City, int>(context);
                    repository.Save(new City { Name = "Madrid", CountryId = 1, Version = 1 });
                    repository.SaveOrUpdate(new City { Name = "Leon", CountryId = 1, Version = 1 });
                    repository.SaveOrUpdate(new List<City> { new City { Name = "Burgos", CountryId = 1, Version = 1 } });
                    repository.AddRange(new List<City> { new City { Name = "Lugo", CountryId = 1, Version = 1 } });
                    City renamed = new City { Name = "Toledo, ciudad", CountryId = 1, Version = 1 };
                    // SetId ties this new object to the seeded Toledo row, so Update overwrites
                    // that row instead of adding one.
                    renamed.SetId(toledo);
                    repository.Update(renamed);
                    City gone = new City { Name = "Soria", CountryId = 1, Version = 1 };
                    gone.SetId(soria);
                    repository.DeleteRange(new List<City> { gone });
                    // Only the id is set, and the test expects this stub to be enough for
                    // MarkAsDeleted to remove the Avila row.
                    City marked = new City { CountryId = 1, Version = 1 };
                    marked.SetId(avila);
                    repository.MarkAsDeleted(marked);
                    repository.Delete(cuenca);
                    // One submit saves all the queued work: 4 seeded − 3 deleted + 4 added = 5
                    // rows, with Toledo among them under its new name.
                    context.SubmitChanges();
                }
                Assert.Equal(new[] { "Burgos", "Leon", "Lugo", "Madrid", "Toledo, ciudad" }, CityNames(db));
            }
        }

        [Fact]
        public void NullItems_AreSkippedAndANullInARangeRejectsTheRange()
        {
            using (var db = new TestDatabase())
            {
                db.AddCity("Toledo");
                using (ExampleContext context = db.NewContext())
                {
                    var repository = new EFRepositoryWithTypedId<City, int>(context);
                    // A null item is ignored rather than thrown on.
                    repository.Save(null);
                    // The null in this list is skipped, and Leon is still saved.
                    repository.SaveOrUpdate(new List<City> { null, new City { Name = "Leon", CountryId = 1, Version = 1 } });
                    // Here the null makes AddRange drop the whole list, Lugo included, again
                    // without an exception reaching the test.
                    repository.AddRange(new List<City> { new City { Name = "Lugo", CountryId = 1, Version = 1 }, null });
                    context.SubmitChanges();
                }
                Assert.Equal(new[] { "Leon", "Toledo" }, CityNames(db));
            }
        }

        [Fact]
        public void DeleteWhere_DeletesMatchingRowsWithoutASubmit()
        {
            using (var db = new TestDatabase())
            {
                db.AddCity("Toledo");
                db.AddCity("Cuenca");
                using (ExampleContext context = db.NewContext())
                {
                    // There is no SubmitChanges, and the context is disposed right after, yet
                    // Cuenca is gone from the file.
                    new EFRepositoryWithTypedId<City, int>(context).DeleteWhere(c => c.Name == "Cuenca");
                }
                Assert.Equal(new[] { "Toledo" }, CityNames(db));
            }
        }

        [Fact]
        public void AttachMergeAndEvict_SetTheTrackedState()
        {
            using (var db = new TestDatabase())
            {
                int toledo = db.AddCity("Toledo");
                int cuenca = db.AddCity("Cuenca");
                using (ExampleContext context = db.NewContext())
                {
                    var repository = new EFRepositoryWithTypedId<City, int>(context);
                    City attached = new City { Name = "Cuenca", CountryId = 1, Version = 1 };
                    attached.SetId(cuenca);
                    repository.AttachRange(new List<City> { attached });
                    // AttachRange tracks the object as Unchanged, so a submit would write nothing
                    // for it.
                    Assert.Equal(EntityState.Unchanged, context.Entry(attached).State);
                    repository.Evict(attached);
                    // After Evict, the context no longer tracks it, and Cuenca is later found
                    // unchanged in the database.
                    Assert.Equal(EntityState.Detached, context.Entry(attached).State);

                    City detached = new City { Name = "Toledo, ciudad", CountryId = 1, Version = 1 };
                    detached.SetId(toledo);
                    // Merge does not track the detached object itself. The entity GetById returns
                    // is a different instance, marked Modified, and the submit writes the new name
                    // from it.
                    repository.Merge(detached);
                    Assert.Equal(EntityState.Modified, context.Entry(repository.GetById(toledo)).State);
                    Assert.NotSame(detached, repository.GetById(toledo));
                    context.SubmitChanges();
                }
                Assert.Equal(new[] { "Cuenca", "Toledo, ciudad" }, CityNames(db));
            }
        }

        [Fact]
        public void Queries_ReturnMatchingEntitiesWithTheirRelations()
        {
            using (var db = new TestDatabase())
            {
                int toledo = db.AddCity("Toledo");
                db.AddCity("Cuenca");
                using (ExampleContext context = db.NewContext())
                {
                    context.Configuration.LazyLoadingEnabled = false;
                    var repository = new EFRepositoryWithTypedId<City, int>(context);

                    Assert.Equal("Country 1", repository.GetById(toledo, c => c.Country).Country.Name);
                    // An id with no row throws InfraestructureDataException instead of returning
                    // null.
                    Assert.Throws<InfraestructureDataException>(() => repository.GetById(99));
                    Assert.Equal(2, repository.GetAll().Count());
                    Assert.Equal("Country 1", repository.GetAll(c => c.Country).First().Country.Name);
                    Assert.Equal(toledo, repository.GetSingleMatching(new CityNamed("Toledo")).Id);
                    Assert.Equal("Country 1", repository.GetSingleMatching(new CityNamed("Cuenca"), c => c.Country).Country.Name);
                    // Unlike GetById, GetSingleMatching returns null when nothing matches.
                    Assert.Null(repository.GetSingleMatching(new CityNamed("Lugo")));
                    Assert.Single(repository.GetAllMatching(new CityNamed("Cuenca")));
                    // {0} is a parameter placeholder, and the raw query's Cities columns are
                    // mapped onto City objects.
                    Assert.Equal("Cuenca", repository.ExecuteQuery("SELECT * FROM Cities WHERE Name = {0}", "Cuenca").Single().Name);
                }
            }
        }

        [Fact]
        public void IntRepository_FindsByIdInTheDatabase()
        {
            using (var db = new TestDatabase())
            {
                using (ExampleContext context = db.NewContext())
                {
                    // On an empty Cities table, GetFirstId returns 0 rather than throwing.
                    Assert.Equal(0, new EFRepository<City>(context).GetFirstId());
                }
                int toledo = db.AddCity("Toledo");
                using (ExampleContext context = db.NewContext())
                {
                    var repository = new EFRepository<City>(context);
                    Assert.Equal("Toledo", repository.GetById(toledo).Name);
                    // toledo + 1 is the next id, which no row holds because Toledo is the only
                    // city.
                    Assert.Throws<InfraestructureDataException>(() => repository.GetById(toledo + 1));
                    Assert.True(repository.ExistsById(toledo));
                    Assert.False(repository.ExistsById(toledo + 1));
                    Assert.Equal(toledo, repository.GetFirstId());
                }
            }
        }
    }
}
