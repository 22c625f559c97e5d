using EntityFramework.Utilities.Seeder;
using Ralrolio.Core.Infraestructure.Data.Populaters;
using System;
using System.Linq.Expressions;

namespace Ralrolio.Example.Data
{
    /// <summary>
    /// Seeds Countries from the embedded Country.csv, ids included.
    /// </summary>
    public class CountryPopulater : CsvPopulater<Country>
    {
        public override CsvColumnMapping<Country>[] CustomMappings<TContext>(TContext context)
        {
            return new[] { IdCsvColumnMappingFactory.CreateIdCsvColumnMapping<Country>() };
        }
    }

    /// <summary>
    /// Applies the embedded CountryUpdate.csv to the Countries it names.
    /// </summary>
    public class CountryUpdater : CsvUpdater<Country>
    {
        protected override Expression<Func<Country, object>> Identifier => x => x.Id;

        public override CsvColumnMapping<Country>[] CustomMappings<TContext>(TContext context)
        {
            return new[] { IdCsvColumnMappingFactory.CreateIdCsvColumnMapping<Country>() };
        }
    }
}
