/*
 * Gives each test its own SQLite file with the example schema, plus helpers to seed it, and a City
 * specification used by the repository tests. Tests open as many contexts as they need with
 * NewContext, and Dispose removes the file at the end of the using block.
 */
using Ralrolio.Core.Domain.Specification;
using Ralrolio.Example.Data;
using System;
using System.Linq.Expressions;
using System.Data.SQLite;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralrolio.Core.Infraestructure.Data.Tests
{
    /// <summary>
    /// A SQLite file made from the example's schema, deleted when the test ends.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public TestDatabase()
        {
            // Path's initializer runs before this body, so the file name is chosen before the
            // schema is created in it.
            ExampleDatabase.Create(Path);
        }

        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".db");

        public ExampleContext NewContext()
        {
            return new ExampleContext(ExampleDatabase.ConnectionString(Path));
        }

        /// <summary>
        /// Saves a country and a city in it, and returns the city's id.
        /// </summary>
        public int AddCity(string name, int countryId = 1)
        {
            using (ExampleContext context = NewContext())
            {
                // A country is added only when absent, so repeated calls for country 1 reuse the
                // "Country 1" row the tests check for.
                if (context.Countries.Find(countryId) == null)
                {
                    context.Countries.Add(NewCountry(countryId, "Country " + countryId));
                }
                City city = new City { Name = name, CountryId = countryId, Version = 1 };
                context.Cities.Add(city);
                context.SaveChanges();
                return city.Id;
            }
        }

        public static Country NewCountry(int id, string name)
        {
            Country country = new Country { Name = name };
            country.SetId(id);
            return country;
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the file open, which would make File.Delete fail.
            SQLiteConnection.ClearAllPools();
            File.Delete(Path);
        }
    }

    public class CityNamed : ISpecification<City>
    {
        private readonly string name;

        public CityNamed(string name)
        {
            this.name = name;
        }

        public Expression<Func<City, bool>> IsSatisfiedBy()
        {
            // Returned as an expression tree, so repositories can turn the name check into a
            // query.
            return city => city.Name == name;
        }
    }
}
