using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Data.Entity; // Necessary for use Include<T,S> of EFramework

namespace Ralrolio.Core.Infraestructure.Data.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Una forma de incluir múltiples relaciones en la misma consulta 
        /// </summary>
        public static IQueryable<TEntity> AddRelations<TEntity>(this IQueryable<TEntity> query,
                                                                                           params Expression<Func<TEntity, object>>[] relations)
        {
            // If there is/are include/s add them to the query
            if (relations != null)
            {
                foreach (Expression<Func<TEntity, object>> item in relations)
                {
                    // Each Include wraps the query it is given, so the result has to be reassigned
                    // for the includes to accumulate.
                    query = query.Include(item);
                }
            }

            return query;
        }

        /// <summary>
        /// Every writable reference or collection property, but not arrays, which are never
        /// navigations, is included recursively, building dotted paths such as "Customer.Orders".
        /// </summary>
        public static IQueryable<T> IncludeAll<T>(this IQueryable<T> query) where T : class
        {
            return IncludeAllInternal(query, typeof(T));
        }

        private static IQueryable<T> IncludeAllInternal<T>(IQueryable<T> query, Type type, string parentPath = null) where T : class
        {
            var properties = type.GetProperties().ToList();
            // Iterate each property of the object to get his inner elements recursively. 
            foreach (var property in properties)
            {
                var propertyType = property.PropertyType;
                // If a property is a class is necessary go deep and inside his properties for include them 
                if (!propertyType.IsValueType && propertyType != typeof(String) && !propertyType.IsArray && property.CanWrite)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    if (!String.IsNullOrEmpty(parentPath))
                    {
                        stringBuilder.Append(parentPath);
                        stringBuilder.Append(Type.Delimiter);
                    }
                    stringBuilder.Append(property.Name);
                    // Avoid cycles
                    if (String.IsNullOrEmpty(parentPath) == true ||
                        parentPath.Split('.').Any(x => x == property.Name) == false)
                    {
                        query = query.Include(stringBuilder.ToString());

                        Type typeForInclude = null;

                        // If propertyType is a collection, resolve its element type from the type name.
                        if (propertyType.GetInterfaces().Contains(typeof(System.Collections.IEnumerable)))
                        {
                            // The element type is taken by removing the IList`1[[ prefix from the
                            // full name, so only properties declared as IList<> yield a type here;
                            // other collection types give no match and are not descended into.
                            var text = propertyType.FullName.Split(',')[0];
                            var search = "System.Collections.Generic.IList`1[[";
                            var fullName = text.Replace(search, "");

                            // Only types from the assembly that declares T are searched, so
                            // navigation types from other assemblies are included but not
                            // expanded.
                            typeForInclude = typeof(T).Assembly.GetTypes().SingleOrDefault(t => t.FullName == fullName);
                        }
                        else
                        {
                            typeForInclude = typeof(T).Assembly.GetTypes().SingleOrDefault(t => t.FullName == propertyType.FullName);

                        }

                        if (typeForInclude != null)
                        {
                            query = IncludeAllInternal(query, typeForInclude, stringBuilder.ToString());
                        }


                    }
                }
            }

            return query;
        }

    }

}
