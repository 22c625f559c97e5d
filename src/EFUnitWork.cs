using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Entities.Audit;
using Ralrolio.Core.Infraestructure.CrossCutting;
using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
using Ralrolio.Core.Infraestructure.Data.Conventions;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace Ralrolio.Core.Infraestructure.Data
{
    /// <summary>
    /// Abstract context that saves changes with an optional audit trail and translates save
    /// failures into InfraestructureDataException with a readable message.
    /// </summary>
    public abstract class EFUnitWork : DbContext, IUnitOfWork, ISql, IAuditable
    {
        private static readonly ILogger log = LoggerManager.GetLogger<EFUnitWork>();

        private readonly IList<KeyValuePair<Domain.Entities.Audit.Audit, Entity>> insertAudits = new List<KeyValuePair<Domain.Entities.Audit.Audit, Entity>>();

        public EFUnitWork(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }

        internal ObjectContext ObjectContext => ((IObjectContextAdapter)this).ObjectContext;

        /// <summary>
        /// Audits are added to the context before SaveChanges so they are written in the same save
        /// as the changes they describe; if the save fails, they are detached again, so a retry
        /// does not write them twice.
        /// </summary>
        public virtual void SubmitChanges()
        {
            try
            {
                if (AuditIsEnabled)
                {
                    SaveAudits();
                }
                else
                {
                    SaveAuditsDeleteRegisterObligatory();
                }
                SaveChanges();
                // Keys the database generates are known only after the save, so the INSERT audits
                // take them now and are saved again.
                if (insertAudits.Any())
                {
                    foreach (var insertAudit in insertAudits)
                        Entry(insertAudit.Key).Property(x => x.EntityId).CurrentValue = insertAudit.Value.Id;
                    SaveChanges();
                }
            }
            catch (DbUpdateConcurrencyException e)
            {
                // Resolves deleted and modified entries before rethrowing, so the caller's context
                // is not left holding the conflicting changes.
                CatchConcurrencyExceptions(e);
                throw;
            }
            catch (DbUpdateException e)
            {
                // Runs first so the entries are resolved whichever message is chosen below.
                CatchConcurrencyExceptions(e);
                System.Data.SqlClient.SqlException sqlException = e.GetBaseException() as System.Data.SqlClient.SqlException;
                // SQL Server error 547 is a constraint violation; it gets the "referenced by other
                // records" message, and every other update failure gets the concurrency message.
                if (sqlException != null && sqlException.Number == 547 /* Foreign Key violation */)
                    throw new Domain.Exceptions.InfraestructureDataException(ComposeDbUpdateExceptionMessage(Resources.Messages.CannotRemoveForReferenceConstraint, e), e);
                else
                    throw new Domain.Exceptions.InfraestructureDataException(ComposeDbUpdateExceptionMessage(Resources.Messages.ConcurrencySaveChanges, e), e);

            }
            catch (Domain.Exceptions.InfraestructureDataException e)
            {
                // Only InfraestructureDataException thrown from inside the try reaches this
                // handler, and it is logged as fatal before being rethrown; the ones built in the
                // handler above do not pass through it.
                LoggerManager.GetLogger<IUnitOfWork>().Fatal(e.Message, e);
                throw;
            }
            finally
            {
                insertAudits.Clear();
                foreach (var entry in ChangeTracker.Entries<Domain.Entities.Audit.Audit>().Where(x => x.State == System.Data.Entity.EntityState.Added).ToList())
                    entry.State = System.Data.Entity.EntityState.Detached;
            }
        }
       
        /// <summary>
        /// Builds the user message from the resource text plus one sentence per failing entry, and
        /// logs it together with the inner-exception chain.
        /// </summary>
        private string ComposeDbUpdateExceptionMessage(string text, DbUpdateException ex)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(text);
            // Reading the entries must never stop the message from being built, so any failure
            // here is swallowed.
            try
            {
                foreach (DbEntityEntry entry in ex.Entries)
                {
                    builder.AppendFormat("La entidad '{0}' podría ser la causa.", entry.Entity.GetType().Name);
                }
            }
            catch (Exception)
            {
                //Continue
            }

            string message = builder.ToString();

            // The builder is appended to after the message is taken, so the inner-exception text
            // goes only to the log and not to the returned message.
            LogInternalException(builder, ex);

            return message;
        }

        private void LogInternalException(System.Text.StringBuilder builder, DbUpdateException ex)
        {
            try
            {
                System.Exception exception = ex.InnerException;
                int position = 1;
                while (exception != null)
                {
                    // Each deeper inner exception is indented by one more space, e.g. one space
                    // for the first and two for the second.
                    builder.Append(new String(' ', position++));
                    builder.AppendLine(exception.Message);
                    exception = exception.InnerException;
                }

                log.Fatal(builder.ToString());
            }
            catch (Exception)
            {
                //Continue
            }
        }

        /// <summary>
        /// Refreshes/resolves the concurrency exceptions
        /// </summary>
        /// <param name="exception">The exception to catch</param>
        private static void CatchConcurrencyExceptions(DbUpdateException exception)
        {
            // Deleted entries are detached so the delete is dropped, and modified entries are
            // reloaded from the database so they hold current values. Added entries are left as
            // they are.
            foreach (var entry in exception.Entries)
            {
                // Detaching changes the state, so the Modified check below never matches an entry
                // that was Deleted.
                if (entry.State == System.Data.Entity.EntityState.Deleted)
                    entry.State = System.Data.Entity.EntityState.Detached; // Don't remove
                if (entry.State == System.Data.Entity.EntityState.Modified)
                    entry.Reload();
            }
        }

        /// <summary>
        /// Undo changes made to the context.
        /// </summary>
        public void RollbackChanges()
        {
            // Added entities are detached; every other entry is marked Unchanged, which also
            // restores modified values to their originals.
            ChangeTracker.Entries().ToList().ForEach(entry => entry.State = entry.State == System.Data.Entity.EntityState.Added ? System.Data.Entity.EntityState.Detached : System.Data.Entity.EntityState.Unchanged);
        }

        /// <summary>
        /// One switch for both flags; bulk saves turn them off for speed and must turn them back on
        /// afterwards.
        /// </summary>
        public void AutoDetectChangesValidate(bool enabled)
        {
            Configuration.AutoDetectChangesEnabled = enabled;
            Configuration.ValidateOnSaveEnabled = enabled;
        }

        /// <summary>
        /// Gets the Database Connection String
        /// </summary>
        /// <returns></returns>
        public string GetConnectionString()
        {
            string connectionString = ObjectContext.Connection.ConnectionString;

            // Takes the text after "provider connection string=" (27 characters) plus one more,
            // and the next line drops the last two characters; this assumes the provider part is
            // wrapped in quotes and comes last in an entity connection string.
            connectionString = connectionString.Substring(connectionString.IndexOf("provider connection string=") + 28);
            connectionString = connectionString.Substring(0, connectionString.Length - 2);

            return connectionString;
        }

        /// <summary>
        /// Removes all objects from the ObjectStateManager.
        /// </summary>
        public void ClearChangeTracker()
        {
            // ToList takes a snapshot first, because detaching changes the tracked entries while
            // they are being enumerated.
            foreach (DbEntityEntry entry in ChangeTracker.Entries().ToList())
            {
                entry.State = System.Data.Entity.EntityState.Detached; // Don't remove
            }
        }

        #region Sql Query
        /// <summary>
        /// Creates a raw SQL query that will return entities in this set. By default, the entities returned are tracked by the context; 
        /// this can be changed by calling AsNoTracking on the DbRawSqlQuery returned. Note that the entities are returned as they exist in the
        /// database and are not changed by any pending modifications within the current context.
        /// Note that this method does not support the use of related entities.
        /// TEntity Type of entity to be returned.
        /// sqlQuery The SQL query string.
        /// parameters The parameters to apply to the SQL query string.
        /// An IEnumerable of the resulting entities.
        /// </summary>
        public IEnumerable<TEntity> ExecuteQuery<TEntity>(string sqlQuery, params object[] parameters)
        {
            return base.Database.SqlQuery<TEntity>(sqlQuery, parameters);
        }

        /// <summary>
        /// Executes the given DDL/DML command against the database.
        /// sqlCommand The command string.
        /// parameters The parameters to apply to the command string.
        /// The result returned by the database after executing the command.
        /// </summary>
        public int ExecuteCommand(string sqlCommand, params object[] parameters)
        {
            return base.Database.ExecuteSqlCommand(sqlCommand, parameters);
        }
        #endregion
        /// <summary>
        /// Construye el esquema de la base de datos a partir de las clases que implementan Entity.
        /// </summary>
        /// <param name="modelBuilder"></param>
        protected override void OnModelCreating(System.Data.Entity.DbModelBuilder modelBuilder)
        {
            // Remove one-to-many cascade delete convention
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.OneToManyCascadeDeleteConvention>();
            // Adds the version convention to every model built from this context.
            modelBuilder.Conventions.Add(new VersionConvention());
        }

        /// <summary>
        /// Audits only Deleted entries, and only for types listed in TablasNoExcluidas. This is the
        /// opposite of SaveAudits, which audits every type that is not excluded.
        /// </summary>
        private void SaveAuditsDeleteRegisterObligatory()
        {
            var newEntries = ChangeTracker.Entries().Where(x => x.State == System.Data.Entity.EntityState.Deleted).ToList();
            IList<Domain.Entities.Audit.Audit> listAudits = new List<Domain.Entities.Audit.Audit>();
            foreach (var item in newEntries)
            {
                var entity = item.Entity as Entity;
                if (entity != null)
                {
                    // GetObjectType maps a lazy-loading proxy type to its entity type, so TypeName
                    // matches the table name lists.
                    Type entityType = ObjectContext.GetObjectType(entity.GetType());
                    if (VariablesAccesibles.TablasNoExcluidas.Contains(entityType.Name) && !entityType.IsDefined(typeof(IgnoreAttribute), true))
                    {
                        string toStringValueCache = string.Empty;
                        try
                        {
                            // ToString may touch lazy navigation properties and throw; if it does,
                            // the audit is still written with an empty description.
                            toStringValueCache = entity.ToString(); // avoid exceptions accessing lazy
                        }
                        catch (Exception) { }

                        Domain.Entities.Audit.Audit auditAdd = new Domain.Entities.Audit.Audit
                        {
                            AuditDate = DateTime.Now,
                            EntityId = entity.Id,
                            TypeName = entityType.Name,
                            TypeFullName = toStringValueCache,
                            TypeAssembly = entityType.AssemblyQualifiedName,
                            User = VariablesAccesibles.Usuario
                        };

                        switch (item.State)
                        {
                            case System.Data.Entity.EntityState.Added:
                                auditAdd.Action = AuditAction.Add;
                                auditAdd.ActionName = "INSERT";
                                break;

                            case System.Data.Entity.EntityState.Modified:
                                auditAdd.Action = AuditAction.Modify;
                                auditAdd.ActionName = "UPDATE";
                                break;

                            case System.Data.Entity.EntityState.Deleted:
                                auditAdd.Action = AuditAction.Delete;
                                auditAdd.ActionName = "DELETE";
                                break;
                        }
                        listAudits.Add(auditAdd);
                    }
                }
            }
            base.Set<Domain.Entities.Audit.Audit>().AddRange(listAudits);
        }
        /// <summary>
        /// Gets whether auditing is enabled.
        /// </summary>
        public bool AuditIsEnabled => VariablesAccesibles.AuditIsEnabled;

        private void SaveAudits()
        {
            // Deferred query, but AddRange runs only after the loop, so the tracker is not changed
            // while it is being enumerated.
            var newEntries = ChangeTracker.Entries().Where(x =>x.State == System.Data.Entity.EntityState.Added ||
                                                               x.State == System.Data.Entity.EntityState.Modified ||
                                                               x.State == System.Data.Entity.EntityState.Deleted);


            IList<Domain.Entities.Audit.Audit> listAudits = new List<Domain.Entities.Audit.Audit>();
                foreach (var item in newEntries)
                {
                    var entity = item.Entity as Entity;
                    if (entity != null)
                    {
                        Type entityType = ObjectContext.GetObjectType(entity.GetType());
                        // Every Entity is audited unless its type name is in TablasExcluidas or
                        // the type carries IgnoreAttribute, which is also looked for on base
                        // types.
                        if (!VariablesAccesibles.TablasExcluidas.Contains(entityType.Name) && !entityType.IsDefined(typeof(IgnoreAttribute), true))
                        {
                            string toStringValueCache = string.Empty;
                            try
                            {
                                toStringValueCache = entity.ToString(); // avoid exceptions accessing lazy
                            }
                            catch (Exception) { }

                            Domain.Entities.Audit.Audit auditAdd = new Domain.Entities.Audit.Audit
                            {
                                AuditDate = DateTime.Now,
                                EntityId = entity.Id,
                                TypeName = entityType.Name,
                                TypeFullName = toStringValueCache,
                                TypeAssembly = entityType.AssemblyQualifiedName,
                                User = VariablesAccesibles.Usuario
                            };

                            switch (item.State)
                            {
                                case System.Data.Entity.EntityState.Added:
                                    auditAdd.Action = AuditAction.Add;
                                    auditAdd.ActionName = "INSERT";
                                    insertAudits.Add(new KeyValuePair<Domain.Entities.Audit.Audit, Entity>(auditAdd, entity));
                                    break;

                                case System.Data.Entity.EntityState.Modified:
                                    auditAdd.Action = AuditAction.Modify;
                                    auditAdd.ActionName = "UPDATE";
                                    break;

                                case System.Data.Entity.EntityState.Deleted:
                                    auditAdd.Action = AuditAction.Delete;
                                    auditAdd.ActionName = "DELETE";
                                    break;
                            }
                            listAudits.Add(auditAdd);
                        }
                    }
                }
                // Audit is not an Entity, so the audit rows added here are never audited
                // themselves on a later save.
                base.Set<Domain.Entities.Audit.Audit>().AddRange(listAudits);
            
        }

        /// <summary>
        /// Marks the entity to be deleted
        /// </summary>
        /// <param name="entity">The entity</param>
        public void MarkAsDeleted(Entity entity)
        {
            Entry(entity).State = System.Data.Entity.EntityState.Deleted;
        }

    }
}
