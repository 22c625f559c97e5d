/*
 * Builds a CSV seeding mapping that parses the Id column as an int and assigns it through SetId.
 */
using Ralrolio.Core.Domain.Entities;
using EntityFramework.Utilities.Seeder;

namespace Ralrolio.Core.Infraestructure.Data.Populaters
{
    public class IdCsvColumnMappingFactory
    {
        public static CsvColumnMapping<T> CreateIdCsvColumnMapping<T>() where T : Entity
        {
            return new CsvColumnMapping<T>("Id", (p, value) =>
            {
                // A non-numeric cell makes int.Parse throw.
                p.SetId(int.Parse(value.ToString()));
            });
        }
    }
}
