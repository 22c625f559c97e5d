/*
 * Database initializer that only validates, creating and migrating nothing, and throws a
 * translated error if the database is missing or does not match the model.
 */
using System;
using System.Configuration;
using Ralrolio.Core.Infraestructure.Utils.ResourceProviders;
using System.Data.Entity;

namespace Ralrolio.Core.Infraestructure.Data.Initializers
{
    public class ValidateDatabase<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {

        #region IDatabaseInitializer implementation

        public void InitializeDatabase(TContext context)
        {
            if (!context.Database.Exists())
            {
                throw new ConfigurationErrorsException(ResourceProviderFactory.TranslateLabel("BDNoExiste"));
            }

            // Passing true makes Entity Framework throw when the database holds no model metadata,
            // rather than treating it as compatible.
            if (!context.Database.CompatibleWithModel(true))
            {
                throw new InvalidOperationException(ResourceProviderFactory.TranslateLabel("BDNoCompatibleModeloEntidad"));
            }
        }

        #endregion
    }
}
