/*
 * Tests what the context does in SubmitChanges and its helper calls: writing audit rows, wrapping
 * failed saves, handling concurrency conflicts, rolling back tracked changes and running raw SQL.
 * Auditing is driven by the static VariablesAccesibles settings. Tests set these up front and
 * clear the audit switch and table lists in finally blocks, since static values outlive each test.
 * Each test works on its own SQLite file from TestDatabase, and audit rows are read back from the
 * Audits set of that same database.
 */
using Ralrolio.Core.Domain.Exceptions;
using Ralrolio.Core.Infraestructure.CrossCutting;
using Ralrolio.Example.Data;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Xunit;

namespace Ralrolio.Core.Infraestructure.Data.Tests
{
    public class EFUnitWorkTests
    {
        [Fact]
        public void SubmitChanges_WithAuditEnabled_AuditsEachChangeOfTypesNotExcluded()
        {
            VariablesAccesibles.AuditIsEnabled = true;
            VariablesAccesibles.Usuario = "tester";
            // City is in TablasExcluidas, so the Madrid insert gets no audit row even though
            // auditing is on.
            VariablesAccesibles.TablasExcluidas = new List<string> { "City" };
            try
            {
                using (var db = new TestDatabase())
                {
                    using (ExampleContext context = db.NewContext())
                    {
                        Country spain = TestDatabase.NewCountry(1, "Spain");
                        Country france = TestDatabase.NewCountry(2, "France");
                        context.Countries.AddRange(new[] { spain, france });
                        context.Cities.Add(new City { Name = "Madrid", Country = spain, Version = 1 });
                        context.SubmitChanges();
                        spain.Name = "España";
                        context.MarkAsDeleted(france);
                        // The expected rows are the two country inserts from the first submit,
                        // then the rename of Spain and the deletion of France from the second: 4
                        // in all.
                        context.SubmitChanges();
                    }
                    using (ExampleContext context = db.NewContext())
                    {
                        var audits = context.Audits.OrderBy(a => a.Id).ToList();
                        Assert.Equal(new[] { "INSERT", "INSERT", "UPDATE", "DELETE" }, audits.Select(a => a.ActionName));
                        Assert.All(audits, a => Assert.Equal("Country", a.TypeName));
                        Assert.All(audits, a => Assert.Equal("tester", a.User));
                    }
                }
            }
            finally
            {
                // The static settings are put back even if an assertion fails, so later tests
                // start with auditing off and no exclusions.
                VariablesAccesibles.AuditIsEnabled = false;
                VariablesAccesibles.TablasExcluidas = new List<string>();
            }
        }

        [Fact]
        public void SubmitChanges_WithAuditDisabled_AuditsOnlyDeletionsOfTypesNotExcluded()
        {
            // AuditIsEnabled stays off here. With Country listed in TablasNoExcluidas, the insert
            // of Spain is not audited, but its deletion is.
            VariablesAccesibles.TablasNoExcluidas = new List<string> { "Country" };
            try
            {
                using (var db = new TestDatabase())
                using (ExampleContext context = db.NewContext())
                {
                    Country spain = TestDatabase.NewCountry(1, "Spain");
                    context.Countries.Add(spain);
                    context.SubmitChanges();
                    context.MarkAsDeleted(spain);
                    context.SubmitChanges();

                    // A single row is expected, so the deletion is the only change that produced
                    // an audit entry.
                    Assert.Equal(new[] { "DELETE Spain" }, context.Audits.ToList().Select(a => a.ActionName + " " + a.TypeFullName));
                }
            }
            finally
            {
                VariablesAccesibles.TablasNoExcluidas = new List<string>();
            }
        }

        [Fact]
        public void SubmitChanges_RetriedAfterAFailedSave_AuditsEachInsertOnceWithTheGeneratedKey()
        {
            VariablesAccesibles.AuditIsEnabled = true;
            try
            {
                using (var db = new TestDatabase())
                using (ExampleContext context = db.NewContext())
                {
                    City madrid = new City { Name = "Madrid", CountryId = 99, Version = 1 };
                    context.Countries.Add(TestDatabase.NewCountry(5, "Spain"));
                    context.Cities.Add(madrid);
                    // No country with id 99 exists, so the first submit fails with both entities
                    // still pending.
                    Assert.Throws<InfraestructureDataException>(() => context.SubmitChanges());

                    madrid.CountryId = 5;
                    context.SubmitChanges();

                    var audits = context.Audits.AsNoTracking().OrderBy(a => a.TypeName).ToList();
                    // After the retry there is exactly one audit row per entity, with none left
                    // from the failed attempt. The City row carries the key the database generated
                    // rather than 0.
                    Assert.Equal(new[] { "City " + madrid.Id, "Country 5" }, audits.Select(a => a.TypeName + " " + a.EntityId));
                    Assert.NotEqual(0, madrid.Id);
                }
            }
            finally
            {
                VariablesAccesibles.AuditIsEnabled = false;
            }
        }

        [Fact]
        public void SubmitChanges_FailedSave_ThrowsInfraestructureDataExceptionNamingTheEntity()
        {
            using (var db = new TestDatabase())
            using (ExampleContext context = db.NewContext())
            {
                context.Cities.Add(new City { Name = "Nowhere", CountryId = 99, Version = 1 });

                var exception = Assert.Throws<InfraestructureDataException>(() => context.SubmitChanges());

                // The wrapped message names the type of the entity behind the failure, and the EF
                // exception is kept as InnerException.
                Assert.Contains("La entidad 'City' podría ser la causa.", exception.Message);
                Assert.IsType<DbUpdateException>(exception.InnerException);
            }
        }

        [Fact]
        public void SubmitChanges_StaleVersion_RethrowsConcurrencyAfterReloadingTheEntry()
        {
            using (var db = new TestDatabase())
            {
                int id = db.AddCity("Madrid");
                using (ExampleContext stale = db.NewContext())
                using (ExampleContext other = db.NewContext())
                {
                    City staleCity = stale.Cities.Find(id);
                    City otherCity = other.Cities.Find(id);
                    otherCity.Name = "Madrid, capital";
                    // The other context saves first with Version 2, while the stale context still
                    // holds the values it loaded before.
                    otherCity.Version = 2;
                    other.SubmitChanges();

                    staleCity.Name = "Madrid, villa";
                    // Unlike the failure in the previous test, the concurrency exception comes out
                    // unwrapped. By then the stale entry has been reloaded from the database,
                    // losing the local name change.
                    Assert.Throws<DbUpdateConcurrencyException>(() => stale.SubmitChanges());

                    Assert.Equal("Madrid, capital", staleCity.Name);
                    Assert.Equal(EntityState.Unchanged, stale.Entry(staleCity).State);
                }
            }
        }

        [Fact]
        public void SubmitChanges_DeletingARowAlreadyGone_DetachesTheEntry()
        {
            using (var db = new TestDatabase())
            {
                int id = db.AddCity("Madrid");
                using (ExampleContext context = db.NewContext())
                {
                    City city = context.Cities.Find(id);
                    // Raw SQL removes the row the context still tracks, so the DELETE that
                    // SubmitChanges sends finds no row.
                    context.ExecuteCommand("DELETE FROM Cities WHERE Id = {0}", id);
                    context.MarkAsDeleted(city);

                    Assert.Throws<DbUpdateConcurrencyException>(() => context.SubmitChanges());
                    // Here the entry is not reloaded, since its row is gone; it is detached
                    // instead.
                    Assert.Equal(EntityState.Detached, context.Entry(city).State);
                }
            }
        }

        [Fact]
        public void TrackerCalls_RollbackClearAndSwitchTheContext()
        {
            using (var db = new TestDatabase())
            {
                int id = db.AddCity("Madrid");
                using (ExampleContext context = db.NewContext())
                {
                    City city = context.Cities.Find(id);
                    city.Name = "Changed";
                    City added = context.Cities.Add(new City { Name = "Toledo", CountryId = 1, Version = 1 });
                    // RollbackChanges returns the modified city to its loaded values and detaches
                    // the added one, so the following submit writes nothing.
                    context.RollbackChanges();
                    context.SubmitChanges();
                    Assert.Equal("Madrid", context.ExecuteQuery<string>("SELECT Name FROM Cities WHERE Id = {0}", id).Single());
                    Assert.Equal("Madrid", city.Name);
                    Assert.Equal(EntityState.Detached, context.Entry(added).State);

                    context.AutoDetectChangesValidate(false);
                    // AutoDetectChangesValidate sets both the change-detection flag and the
                    // validate-on-save flag from its one argument.
                    Assert.False(context.Configuration.AutoDetectChangesEnabled || context.Configuration.ValidateOnSaveEnabled);

                    context.ClearChangeTracker();
                    Assert.Empty(context.ChangeTracker.Entries());
                }
            }
        }

        [Fact]
        public void SqlCalls_RunOnTheContextConnection()
        {
            using (var db = new TestDatabase())
            {
                db.AddCity("Madrid");
                using (ExampleContext context = db.NewContext())
                {
                    Assert.Equal(ExampleDatabase.ConnectionString(db.Path), context.GetConnectionString());
                    // ExecuteCommand returns the number of rows changed: one city, so one row.
                    Assert.Equal(1, context.ExecuteCommand("UPDATE Cities SET Name = {0}", "Toledo"));
                    Assert.Equal("Toledo", context.ExecuteQuery<City>("SELECT * FROM Cities").Single().Name);
                    // The raw UPDATE leaves no audit row.
                    Assert.Empty(context.Audits);
                }
            }
        }
    }
}
