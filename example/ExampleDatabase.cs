using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace Ralrolio.Example.Data
{
    /// <summary>
    /// Makes the example's SQLite database from Schema.sql, since SQLite's EF6 provider cannot
    /// create one, and stores the Code First model in __MigrationHistory so that ValidateDatabase
    /// can compare it with the context's model.
    /// </summary>
    public static class ExampleDatabase
    {
        public static string ConnectionString(string path)
        {
            // FailIfMissing keeps a missing file missing, so ValidateDatabase can report it.
            return "Data Source=" + path + ";foreign keys=True;FailIfMissing=True";
        }

        public static void Create(string path)
        {
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    using (var schema = new StreamReader(typeof(ExampleDatabase).Assembly.GetManifestResourceStream("Ralrolio.Example.Data.Schema.sql")))
                    {
                        command.CommandText = schema.ReadToEnd();
                    }
                    command.ExecuteNonQuery();
                }
                WriteModel(connection, Model(path));
            }
        }

        /// <summary>
        /// The context's model as EDMX, gzipped as Code First keeps it.
        /// </summary>
        public static byte[] Model(string path)
        {
            using (var context = new ExampleContext(ConnectionString(path)))
            using (var memory = new MemoryStream())
            {
                using (var gzip = new GZipStream(memory, CompressionMode.Compress))
                using (var writer = XmlWriter.Create(gzip))
                {
                    EdmxWriter.WriteEdmx(context, writer);
                }
                return memory.ToArray();
            }
        }

        public static void WriteModel(SQLiteConnection connection, byte[] model)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "INSERT OR REPLACE INTO \"__MigrationHistory\" VALUES (@id, @key, @model, @version)";
                command.Parameters.AddWithValue("@id", "201901010000000_InitialCreate");
                command.Parameters.AddWithValue("@key", typeof(ExampleContext).FullName);
                command.Parameters.AddWithValue("@model", model);
                command.Parameters.AddWithValue("@version", "6.4.4");
                command.ExecuteNonQuery();
            }
        }
    }
}
