// Stand-in for EntityFramework.Utilities.Seeder's CsvColumnMapping (outside code no registry
// serves), written from its callers: what to do with one CSV column's cell.
using System;

namespace EntityFramework.Utilities.Seeder
{
    public class CsvColumnMapping<T>
    {
        public CsvColumnMapping(string csvColumnName, Action<T, object> action)
        {
            CsvColumnName = csvColumnName;
            Action = action;
        }

        public string CsvColumnName { get; private set; }

        public Action<T, object> Action { get; private set; }
    }
}
