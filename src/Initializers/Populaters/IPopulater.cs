/*
 * Contract for filling any DbContext subtype with data.
 */
using System.Data.Entity;

namespace Ralrolio.Core.Infraestructure.Data.Initializers.Populaters
{
    public interface IPopulater
    {
        void Populate<TContext>(TContext context) where TContext : DbContext;
    }
}
