/*
 * Seeds the Countries table with CountryPopulater and changes it with CountryUpdater, each test on
 * its own throwaway SQLite file from TestDatabase. Writes go through one context and checks
 * through another, opened by Countries, so the assertions see what was saved rather than what a
 * context still tracks.
 */
using Ralrolio.Example.Data;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Xunit;

namespace Ralrolio.Core.Infraestructure.Data.Tests
{
    public class CsvSeedingTests
    {
        /// <summary>
        /// Lists every country as "id name", ordered by Id, from a fresh context. ToList runs the
        /// query first, so the string concatenation happens in memory rather than in SQL.
        /// </summary>
        private static string[] Countries(TestDatabase db)
        {
            using (ExampleContext context = db.NewContext())
            {
                return context.Countries.OrderBy(c => c.Id).ToList().Select(c => c.Id + " " + c.Name).ToArray();
            }
        }

        [Fact]
        public void Populate_FillsAnEmptyTableFromTheCsvWithItsIds()
        {
            using (var db = new TestDatabase())
            {
                using (ExampleContext context = db.NewContext())
                {
                    new CountryPopulater().Populate(context);
                }
                Assert.Equal(new[] { "1 Spain", "2 France", "3 Italy" }, Countries(db));
            }
        }

        [Fact]
        public void Populate_OverExistingRows_FallsBackToAddOrUpdate()
        {
            using (var db = new TestDatabase())
            {
                using (ExampleContext context = db.NewContext())
                {
                    new CountryPopulater().Populate(context);
                    // Raw SQL renames country 1 without the context knowing. The second Populate
                    // run is expected to write "Spain" back over it instead of failing on ids that
                    // already exist.
                    context.ExecuteCommand("UPDATE Countries SET Name = {0} WHERE Id = 1", "Hispania");
                }
                using (ExampleContext context = db.NewContext())
                {
                    new CountryPopulater().Populate(context);
                }
                Assert.Equal(new[] { "1 Spain", "2 France", "3 Italy" }, Countries(db));
            }
        }

        [Fact]
        public void Update_ChangesTheRowsTheUpdateFileNames()
        {
            using (var db = new TestDatabase())
            {
                using (ExampleContext context = db.NewContext())
                {
                    new CountryPopulater().Populate(context);
                }
                using (ExampleContext context = db.NewContext())
                {
                    new CountryUpdater().Update(context);
                    // CountryId 99 names none of the three seeded countries, so the save inside
                    // the second Update fails. The renames from the first Update stay in the
                    // database, as the final assertion shows.
                    context.Cities.Add(new City { Name = "Nowhere", CountryId = 99, Version = 1 });
                    Assert.Throws<DbUpdateException>(() => new CountryUpdater().Update(context));
                }
                Assert.Equal(new[] { "1 Spain", "2 French Republic", "3 Italian Republic" }, Countries(db));
            }
        }
    }
}
