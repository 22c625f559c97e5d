/*
 * Checks ValidateDatabase<ExampleContext>. It is expected to accept a database made from the
 * example schema and to throw ConfigurationErrorsException when the file does not exist. It should
 * throw InvalidOperationException when the model stored in the database differs from the
 * context's.
 */
using Ralrolio.Core.Infraestructure.Data.Initializers;
using Ralrolio.Example.Data;
using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace Ralrolio.Core.Infraestructure.Data.Tests
{
    public class ValidateDatabaseTests
    {
        [Fact]
        public void ADatabaseTheExampleMade_Passes()
        {
            using (var db = new TestDatabase())
            using (ExampleContext context = db.NewContext())
            {
                new ValidateDatabase<ExampleContext>().InitializeDatabase(context);
            }
        }

        [Fact]
        public void AMissingDatabase_Throws()
        {
            // A fresh GUID name in the temp folder that is never created, so no database file
            // exists at that path.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            using (var context = new ExampleContext(ExampleDatabase.ConnectionString(path)))
            {
                var exception = Assert.Throws<ConfigurationErrorsException>(() => new ValidateDatabase<ExampleContext>().InitializeDatabase(context));
                Assert.Equal("La base de datos no existe.", exception.Message);
            }
        }

        [Fact]
        public void ADatabaseWithAnotherModel_Throws()
        {
            using (var db = new TestDatabase())
            {
                string model;
                // The stored model is gzip-compressed text. It is unpacked so that renaming one
                // quoted name, "Version" to "Revision", makes it differ.
                using (var reader = new StreamReader(new GZipStream(new MemoryStream(ExampleDatabase.Model(db.Path)), CompressionMode.Decompress)))
                {
                    model = reader.ReadToEnd().Replace("\"Version\"", "\"Revision\"");
                }
                using (var memory = new MemoryStream())
                using (var connection = new SQLiteConnection(ExampleDatabase.ConnectionString(db.Path)))
                {
                    // The GZipStream is closed before ToArray, so its final compressed block is
                    // flushed into memory.
                    using (var gzip = new GZipStream(memory, CompressionMode.Compress))
                    {
                        gzip.Write(Encoding.UTF8.GetBytes(model));
                    }
                    // WriteModel is given an open connection and stores the altered bytes in place
                    // of the model the schema wrote.
                    connection.Open();
                    ExampleDatabase.WriteModel(connection, memory.ToArray());
                }
                using (ExampleContext context = db.NewContext())
                {
                    var exception = Assert.Throws<InvalidOperationException>(() => new ValidateDatabase<ExampleContext>().InitializeDatabase(context));
                    Assert.Equal("La base de datos no es compatible con el modelo de entidades.", exception.Message);
                }
            }
        }
    }
}
