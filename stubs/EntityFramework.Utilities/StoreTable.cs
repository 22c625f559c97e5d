// Part of the stand-in for EntityFramework.Utilities (outside code no registry serves): the table
// and columns that an entity type is mapped to, read from the context's model.
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Reflection;

namespace EntityFramework.Utilities
{
    internal class StoreTable
    {
        public string Name { get; private set; }

        public IList<StoreColumn> Columns { get; private set; }

        public static StoreTable For<T>(DbContext context)
        {
            EntitySetMapping setMapping = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace
                .GetItems<EntityContainerMapping>(System.Data.Entity.Core.Metadata.Edm.DataSpace.CSSpace).Single()
                .EntitySetMappings.Single(m => m.EntitySet.ElementType.Name == typeof(T).Name);
            MappingFragment fragment = setMapping.EntityTypeMappings.Single().Fragments.Single();
            return new StoreTable
            {
                Name = fragment.StoreEntitySet.Table ?? fragment.StoreEntitySet.Name,
                Columns = fragment.PropertyMappings.OfType<ScalarPropertyMapping>().Select(p => new StoreColumn
                {
                    Name = p.Column.Name,
                    Property = typeof(T).GetProperty(p.Property.Name),
                    IsKey = fragment.StoreEntitySet.ElementType.KeyMembers.Contains(p.Column),
                    IsGenerated = p.Column.IsStoreGeneratedIdentity || p.Column.IsStoreGeneratedComputed
                }).ToList()
            };
        }
    }

    internal class StoreColumn
    {
        public string Name { get; set; }

        public PropertyInfo Property { get; set; }

        public bool IsKey { get; set; }

        public bool IsGenerated { get; set; }

        public object ValueOf(object entity)
        {
            return Property.GetValue(entity) ?? System.DBNull.Value;
        }
    }
}
