/*
 * Applies updates to table T from an embedded CSV resource named after T with the suffix Update.
 * The resource is looked up in loaded assemblies whose names start with "Ralrolio" and end with
 * "Data". Every row is read through the Seeder and upserted by the Identifier expression that a
 * subclass supplies, then one SaveChanges writes them all.
 */
using System;
using System.Data.Entity;
using System.Reflection;
using System.Linq;
using System.IO;
using System.Linq.Expressions;
using EntityFramework.Utilities.Seeder;
using Ralrolio.Core.Infraestructure.Data.Initializers.Populaters;
using System.Data.Entity.Migrations;

namespace Ralrolio.Core.Infraestructure.Data.Populaters
{
    public abstract class CsvUpdater<T> : IUpdater where T : class
    {
        /// <summary>
        /// Set only while ResourceName is read; GetStream depends on that happening first.
        /// </summary>
        private Assembly currentAssembly;

        /// <summary>
        /// Selects the members AddOrUpdate compares to decide whether a CSV row updates an existing
        /// row or is inserted as a new one.
        /// </summary>
        protected abstract Expression<Func<T, object>> Identifier { get; }

        protected virtual string ResourceName
        {
            get
            {
                // Searches only loaded assemblies whose names start with "Ralrolio" and end with
                // "Data"; the first assembly with a matching resource wins and is remembered for
                // GetStream.
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(x => x.GetName().Name.StartsWith("Ralrolio") && x.GetName().Name.EndsWith("Data")))
                {
                    string name = assembly.GetManifestResourceNames()
                                          .SingleOrDefault(Predicate);

                    if (!string.IsNullOrEmpty(name))
                    {
                        currentAssembly = assembly;
                        return name;
                    }

                }

                return null;
            }
        }

        private bool Predicate(string s)
        {
            string file_extension = Path.GetExtension(s);
            s = s.Replace(file_extension, string.Empty);
            int iniIndex = s.LastIndexOf(".") + 1;
            // For T named Country, only a resource such as ...CountryUpdate.csv matches;
            // Country.csv, the file CsvPopulater looks for, does not.
            return s.Substring(iniIndex, s.Length - iniIndex) == string.Format("{0}Update", typeof(T).Name);
        }

        /// <summary>
        /// AddOrUpdate matches rows by Identifier; a failure in SaveChanges reaches the caller.
        /// </summary>
        public virtual void Update<TContext>(TContext context) where TContext : DbContext
        {
            foreach (T item in EntityFramework.Utilities.Seeder.Seeder.GetEntitiesFromStream(GetStream(), CustomMappings(context)))
                context.Set<T>().AddOrUpdate(Identifier, item);

            context.SaveChanges();
        }
        
        public Stream GetStream()
        {
            // Reading ResourceName first sets currentAssembly, which the next line needs.
            string resource_name = ResourceName;
            return currentAssembly.GetManifestResourceStream(resource_name);
        }

        public virtual CsvColumnMapping<T>[] CustomMappings<TContext>(TContext context)
            where TContext : DbContext
        {
            // Empty by default; override to give the Seeder column mappings.
            return new CsvColumnMapping<T>[0];
        }
    }
}
