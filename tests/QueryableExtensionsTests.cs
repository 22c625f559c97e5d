/*
 * Checks the IQueryable extensions that add eager loading, IncludeAll and AddRelations. Lazy
 * loading is switched off in each test, so any Country or Cities found on a result must have been
 * loaded by the extension.
 */
using Ralrolio.Core.Infraestructure.Data.Extensions;
using Ralrolio.Example.Data;
using System.Linq;
using Xunit;

namespace Ralrolio.Core.Infraestructure.Data.Tests
{
    public class QueryableExtensionsTests
    {
        [Fact]
        public void IncludeAll_LoadsTheRelationsOfRelations()
        {
            using (var db = new TestDatabase())
            {
                int toledo = db.AddCity("Toledo");
                db.AddCity("Cuenca");
                using (ExampleContext context = db.NewContext())
                {
                    context.Configuration.LazyLoadingEnabled = false;

                    // IncludeAll loads two levels here: the city's Country and that country's
                    // Cities. Those include Cuenca even though the query filtered on Toledo.
                    City city = context.Cities.Where(c => c.Id == toledo).IncludeAll().Single();

                    Assert.Equal(new[] { "Cuenca", "Toledo" }, city.Country.Cities.Select(c => c.Name).OrderBy(n => n));
                }
            }
        }

        [Fact]
        public void AddRelations_LoadsEachRelationGiven()
        {
            using (var db = new TestDatabase())
            {
                db.AddCity("Toledo");
                using (ExampleContext context = db.NewContext())
                {
                    context.Configuration.LazyLoadingEnabled = false;

                    // A null list of relations adds no include, so Country stays null.
                    Assert.Null(context.Cities.AddRelations(null).Single().Country);
                    // Each expression given is included, down to the nested c.Country.Cities path.
                    Assert.Equal("Country 1", context.Cities.AddRelations(c => c.Country, c => c.Country.Cities).Single().Country.Name);
                }
            }
        }
    }
}
