/*
 * Contract letting a component add its entity configuration to a DbModelBuilder.
 */
using System.Data.Entity;

namespace Ralrolio.Core.Infraestructure.Data
{
    public interface IDbSetProvider
    {
        void OnModelCreating(DbModelBuilder modelBuilder);
    }
}
