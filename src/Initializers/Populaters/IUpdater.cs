/*
 * Contract for updating data in any DbContext subtype.
 */
using System.Data.Entity;

namespace Ralrolio.Core.Infraestructure.Data.Initializers.Populaters
{
    public interface IUpdater
    {
        void Update<TContext>(TContext context) where TContext : DbContext;
    }
}
