/*
 * Gives generic data access for any Entity type by building a new EFRepository over one shared
 * EFUnitWork on every call and passing reads, writes and deletes on to it. Most write methods call
 * SubmitChanges on the repository's unit of work right after the change, so each call is saved on
 * its own. The list versions of SaveOrUpdate and DeleteRange save in pages of 200, with one
 * SubmitChanges per page. Reads return the repository's entity or IQueryable as it comes, with any
 * relation expressions handed on. SqlQuery runs raw SQL on the context's connection and copies
 * each row onto a new T by matching column names to public property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using Ralrolio.Core.Domain;
using System.Linq.Expressions;
using Ralrolio.Core.Domain.Specification;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Infraestructure.Data.Extensions;
using Ralrolio.Core.Infraestructure.CrossCutting;
using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;


namespace Ralrolio.Core.Infraestructure.Data
{
    public class EFRepositoryFactory : IRepositoryFactory
    {
        private static readonly ILogger log = LoggerManager.GetLogger<EFRepositoryFactory>();

        /// <summary>
        /// Public and shared by every repository this factory creates, so all of them track and
        /// save through the same context.
        /// </summary>
        public EFUnitWork unitOfWork;

        /// <summary>
        /// Initializes a new instance of the <see cref="EFRepositoryFactory"/> class.
        /// </summary>
        public EFRepositoryFactory(EFUnitWork unitOfWork)
        {
            this.unitOfWork = unitOfWork;
        }

        public virtual IRepository<TEntity> GetRepository<TEntity>() where TEntity : Entity
        {
            // Creates a new repository on every call, all bound to the same unit of work; virtual
            // so a subclass can return another IRepository.
            return new EFRepository<TEntity>(unitOfWork);
        }

        public TEntity GetById<TEntity>(int id) where TEntity : Entity
        {
            return GetRepository<TEntity>().GetById(id);
        }

        public TEntity GetById<TEntity>(int id, params Expression<Func<TEntity, object>>[] relations) where TEntity : Entity
        {
            return GetRepository<TEntity>().GetById(id, relations);
        }

        public bool ExistsById<TEntity>(int id) where TEntity : Entity
        {
            return GetRepository<TEntity>().ExistsById(id);
        }

        public void SaveOrUpdate<TEntity>(TEntity entity) where TEntity : Entity
        {
            IRepository<TEntity> repository = GetRepository<TEntity>();
            repository.SaveOrUpdate(entity);
            // Submitting here writes the change in this call instead of leaving it for a later
            // SubmitChanges.
            repository.UnitOfWork.SubmitChanges();
        }

        public void SaveOrUpdate<TEntity>(IList<TEntity> entities, bool enableAutoDetectChangesValidate = true) where TEntity : Entity
        {
            // Null or empty input returns before any repository is built or any setting is
            // changed.
            if (entities == null || entities.Count == 0)
                return;

            IRepository<TEntity> repository = GetRepository<TEntity>();
            // Change detection and validation are switched off for the batch and switched back on
            // after the loop, but only when this call turned them off.
            if (!enableAutoDetectChangesValidate)
                repository.UnitOfWork.AutoDetectChangesValidate(false);

            // Saves in pages of 200 with one SubmitChanges each: 450 entities give pages at
            // offsets 0, 200 and 400 holding 200, 200 and 50 items, so three saves.
            for (int i = 0; i < entities.Count; i += 200)
            {
                var entitiesPage = entities.Skip(i).Take(200).ToList();
                repository.SaveOrUpdate(entitiesPage);
                repository.UnitOfWork.SubmitChanges();
            }

            if (!enableAutoDetectChangesValidate)
                repository.UnitOfWork.AutoDetectChangesValidate(true);

        }

        public IQueryable<TEntity> GetAll<TEntity>() where TEntity : Entity
        {
            return GetRepository<TEntity>().GetAll();
        }

        public IQueryable<TEntity> GetAll<TEntity>(params Expression<Func<TEntity, object>>[] relations) where TEntity : Entity
        {
            return GetRepository<TEntity>().GetAll(relations);
        }

        public IQueryable<TEntity> GetAllMatching<TEntity>(ISpecification<TEntity> specification) where TEntity : Entity
        {
            return GetRepository<TEntity>().GetAllMatching(specification);
        }

        public IQueryable<TEntity> GetAllMatching<TEntity>(ISpecification<TEntity> specification, params Expression<Func<TEntity, object>>[] relations) where TEntity : Entity
        {
            // Relations are added to the matching query through the AddRelations extension, not
            // through a repository overload that takes relations.
            return GetRepository<TEntity>().GetAllMatching(specification).AddRelations(relations);
        }

        public TEntity GetSingleMatching<TEntity>(ISpecification<TEntity> specification) where TEntity : Entity
        {
            return GetRepository<TEntity>().GetSingleMatching(specification);
        }

        public TEntity GetSingleMatching<TEntity>(ISpecification<TEntity> specification, params Expression<Func<TEntity, object>>[] relations) where TEntity : Entity
        {
            return GetRepository<TEntity>().GetSingleMatching(specification, relations);
        }

        public void Delete<TEntity>(int entityId) where TEntity : Entity
        {
            IRepository<TEntity> repository = GetRepository<TEntity>();
            repository.Delete(entityId);
            repository.UnitOfWork.SubmitChanges();
        }

        public void DeleteRange<TEntity>(IList<TEntity> list, bool enableAutoDetectChangesValidate = true) where TEntity : Entity
        {
            if (list != null && list.Count > 0)
            {
                IRepository<TEntity> repository = GetRepository<TEntity>();
                if (!enableAutoDetectChangesValidate)
                    repository.UnitOfWork.AutoDetectChangesValidate(false);

                // Same paging as the list SaveOrUpdate: page is the offset of the next slice and
                // grows by pageSize, so 401 items give slices at 0, 200 and 400 of 200, 200 and 1.
                int pageSize = 200;
                int numberOfEntities = list.Count;
                int page = 0;

                while (page < numberOfEntities)
                {
                    var entitiesPage = list.Skip(page).Take(pageSize).ToList();
                    repository.DeleteRange(entitiesPage);
                    repository.UnitOfWork.SubmitChanges();

                    page += pageSize;
                }

                if (!enableAutoDetectChangesValidate)
                    repository.UnitOfWork.AutoDetectChangesValidate(true);
            }
        }

        public void AddRange<TEntity>(IList<TEntity> list) where TEntity : Entity
        {
            if (list != null && list.Count > 0)
            {
                IRepository<TEntity> repository = GetRepository<TEntity>();
                // The whole list is added in one call with one SubmitChanges, without paging and
                // without changing the change detection settings.
                repository.AddRange(list);
                repository.UnitOfWork.SubmitChanges();
            }
        }
        public void DeleteWhere<TEntity>(Expression<Func<TEntity, bool>> whereExpression) where TEntity : Entity
        {
            // No SubmitChanges is called here, unlike Delete and DeleteRange.
            GetRepository<TEntity>().DeleteWhere(whereExpression);
        }

        public int GetFirstId<TEntity>() where TEntity : Entity
        {
            return GetRepository<TEntity>().GetFirstId();
        }

        public void MarkAsDeleted<TEntity>(TEntity entity) where TEntity : Entity
        {
            // Null is ignored; the entity is only marked, and nothing is submitted by this method.
            if (entity != null)
            {
                GetRepository<TEntity>().MarkAsDeleted(entity);
            }
        }

        public void MarkAsDeleted<TEntity>(IList<TEntity> entityList) where TEntity : Entity
        {
            if (entityList != null)
            {
                // ToList copies the list before the loop, and a new repository is built for each
                // item.
                foreach (TEntity item in entityList.ToList())
                {
                    GetRepository<TEntity>().MarkAsDeleted(item);
                }
            }
        }

        public IList<T> SqlQuery<T>(string sql, params object[] parameters) where T : class, new()
        {

            IList<T> result = new List<T>();

            // Uses the context's own connection; if that connection is not a SqlConnection, the as
            // cast yields null.
            using (SqlCommand cmd = new SqlCommand(sql, unitOfWork.Database.Connection as SqlConnection))
            {
                if (parameters != null)
                {
                    // Only SqlParameter values are added; any other objects in parameters are
                    // skipped by OfType.
                    foreach (SqlParameter parameter in parameters.OfType<SqlParameter>())
                    {
                        cmd.Parameters.Add(parameter);
                    }
                }

                using (SqlDataReader sqlDataReader = cmd.ExecuteReader())
                {
                    while (sqlDataReader.Read())
                    {
                        T t = new T();
                        // Each row gets its own new T, and columns without a matching property
                        // leave the value set by T's constructor.
                        t = MapperValues<T>(t, sqlDataReader);
                        if (t != null)
                        {
                            result.Add(t);
                        }


                    }
                }
            }

            return result;
            
        }

        /// <summary>
        /// A column's value goes onto the public property with exactly the same name (ordinal,
        /// case-sensitive comparison), and only when the value's runtime type can be assigned to
        /// the property type: an int column named Id fills an int Id but not a long Id. DBNull
        /// values fail that check for any property type other than object or DBNull and are
        /// skipped. Public fields are collected but never written.
        /// </summary>
        private static T MapperValues<T>(T entity, IDataRecord record) where T : class
        {
            // Se valida que la consulta retorno registros.
            if (entity == null || record == null || record.FieldCount == 0)
            {
                return entity;
            }

            // Se obtienen los campos o propiedades de la entidad, asi las clases pueden usar propiedades anotadas
            // con el operador get; set; y existe compatibilidad de retorn con queries.
            IList<MemberInfo> fieldsAndProperties = GetFieldsAndProperties<T>(entity);

            // Iterar los resultados del query.
            for (int i = 0; i < record.FieldCount; i++)
            {
                // Buscar coincidencia de nombre de campo de la consulta con los de la entidad.
                Predicate<MemberInfo> predicate = (MemberInfo x) => x.Name == record.GetName(i);
                // Exists and Find each copy the list again and scan it; Find returns the first
                // member with that name, and fields come before properties, so a public field with
                // the column's name stops the property from being set.
                if (fieldsAndProperties.ToList().Exists(predicate))
                {
                    // Se obtiene el miembro (Field o Property), se valida el cast para no permitir
                    // tipos imcompatibles.
                    MemberInfo memberEntity = fieldsAndProperties.ToList().Find(predicate);
                    if (memberEntity != null && memberEntity.MemberType == MemberTypes.Property)
                    {
                        PropertyInfo property = (PropertyInfo)memberEntity;
                        object valueConsulta = record.GetValue(i);

                        // Se asigna el valor de la consulta a la propiedad de la entidad.
                        if (valueConsulta != null && property.PropertyType.IsAssignableFrom(valueConsulta.GetType()))
                        {

                            property.SetValue(entity, valueConsulta, null);
                        }
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Obtiene las propiedades y campos de la clase entidad, solo los campos o propiedades con visibilidad publica
        /// de retorno de datos (get;) planas (no objetos).
        /// </summary>
        /// <typeparam name="T">Tipo de la entidad de retorno.</typeparam>
        /// <param name="obj">Entidad de retorno.</param>
        /// <returns>Listado de campos o propiedades de la entidad, "MemberInfo".</returns>
        private static IList<MemberInfo> GetFieldsAndProperties<T>(T obj) where T : class
        {
            Type type = obj.GetType();
            // Public instance fields first, then public instance properties of the runtime type,
            // inherited public members included.
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public).Cast<MemberInfo>()
                       .Concat(type.GetProperties(BindingFlags.Instance | BindingFlags.Public)).ToList();
        }
    }


}
