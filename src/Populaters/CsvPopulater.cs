/*
 * Seeds table T from a CSV file embedded as a manifest resource in a loaded assembly whose name
 * starts with "Ralrolio" and ends with "Data". ResourceName finds the resource named after T and
 * remembers its assembly so GetStream can open it. Populate first tries a bulk insert through the
 * Seeder and, if that path throws, falls back to reading the rows and adding or updating them one
 * at a time. Subclasses can supply column mappings by overriding CustomMappings.
 */
using System;
using System.Data.Entity;
using System.Reflection;
using System.Linq;
using System.IO;
using EntityFramework.Utilities.Seeder;
using Ralrolio.Core.Infraestructure.Data.Initializers.Populaters;
using System.Data.Entity.Migrations;

namespace Ralrolio.Core.Infraestructure.Data.Populaters
{
    public abstract class CsvPopulater<T> : IPopulater where T : class
    {
        /// <summary>
        /// Set only as a side effect of reading ResourceName, so GetStream reads ResourceName
        /// before it uses this field.
        /// </summary>
        private Assembly currentAssembly;

        protected virtual string ResourceName
        {
            get
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(x => x.GetName().Name.StartsWith("Ralrolio") && x.GetName().Name.EndsWith("Data")))
                {
                    // SingleOrDefault throws if one assembly holds two matching resources, for
                    // example Country.csv and Country.txt.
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
            // Example: Ralrolio.Core.Data.Seeds.Country.csv loses ".csv", and the text after the
            // last dot, Country, is compared with T's name.
            int iniIndex = s.LastIndexOf(".") + 1;
            return s.Substring(iniIndex, s.Length - iniIndex) == typeof(T).Name;
        }

        public virtual void Populate<TContext>(TContext context) where TContext : DbContext
        {
            // Try First Method 
            try
            {
                Seeder.SeedFromResourceWithBulkInsert(context, this.ResourceName, CustomMappings(context));
                context.SaveChanges();
            }
            catch
            {
                // Try Second Method
                this.PopulateWithAssociateObject(context);
            }
        }

        public virtual void PopulateWithAssociateObject<TContext>(TContext context) where TContext : DbContext
        {
            // Second Method - Try
            // Easy to populate tables with <b>csv files</b> witout foreign keys
            // or indexing
            foreach (T newItem in EntityFramework.Utilities.Seeder.Seeder.GetEntitiesFromStream(GetStream(), CustomMappings(context)))
            {
                // AddOrUpdate without a key expression matches existing rows by the entity key, so
                // a second run updates those rows instead of adding copies.
                context.Set<T>().AddOrUpdate(newItem);
            }
            context.SaveChanges();
        }

        public virtual CsvColumnMapping<T>[] CustomMappings<TContext>(TContext context) where TContext : DbContext
        {
            // Empty by default; override to give the Seeder column mappings.
            return new CsvColumnMapping<T>[0];
        }

        public Stream GetStream()
        {
            string resource_name = ResourceName;
            return currentAssembly.GetManifestResourceStream(resource_name);
        }
    }
}
