// Stand-in for EntityFramework.Utilities.Seeder's Seeder (outside code no registry serves),
// written from its callers. CSV is read with CsvHelper: the header row names the properties, a
// column with a mapping hands its cell to the mapping, and any other column sets the publicly
// settable property of its name. The bulk insert writes the rows with parameterized INSERTs in
// one transaction, without tracking them, so nothing is written or tracked when it fails.
using CsvHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EntityFramework.Utilities.Seeder
{
    public static class Seeder
    {
        public static IEnumerable<T> GetEntitiesFromStream<T>(Stream stream, params CsvColumnMapping<T>[] mappings) where T : class
        {
            var entities = new List<T>();
            using (var reader = new StreamReader(stream))
            using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
            {
                csv.Read();
                csv.ReadHeader();
                var columns = csv.HeaderRecord.Select(column => new
                {
                    Name = column,
                    Mapping = mappings.FirstOrDefault(m => m.CsvColumnName == column),
                    Property = typeof(T).GetProperty(column)
                }).ToList();
                while (csv.Read())
                {
                    T entity = (T)Activator.CreateInstance(typeof(T), true);
                    foreach (var column in columns)
                    {
                        string cell = csv.GetField(column.Name);
                        if (column.Mapping != null)
                        {
                            column.Mapping.Action(entity, cell);
                        }
                        else if (column.Property != null && column.Property.GetSetMethod() != null)
                        {
                            column.Property.SetValue(entity, TypeDescriptor.GetConverter(column.Property.PropertyType).ConvertFromInvariantString(cell));
                        }
                    }
                    entities.Add(entity);
                }
            }
            return entities;
        }

        public static void SeedFromResourceWithBulkInsert<T>(DbContext context, string resourceName, params CsvColumnMapping<T>[] mappings) where T : class
        {
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies()
                .First(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(resourceName));
            IEnumerable<T> entities = GetEntitiesFromStream(assembly.GetManifestResourceStream(resourceName), mappings);

            StoreTable table = StoreTable.For<T>(context);
            var columns = table.Columns.Where(c => !c.IsGenerated).ToList();
            string sql = string.Format("INSERT INTO \"{0}\" ({1}) VALUES ({2})", table.Name,
                string.Join(", ", columns.Select(c => "\"" + c.Name + "\"")),
                string.Join(", ", columns.Select((c, i) => "{" + i + "}")));
            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                foreach (T entity in entities)
                {
                    context.Database.ExecuteSqlCommand(sql, columns.Select(c => c.ValueOf(entity)).ToArray());
                }
                transaction.Commit();
            }
        }
    }
}
