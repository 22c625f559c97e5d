/*
 * Marks an entity type that reports whether auditing is enabled for it.
 */
namespace Ralrolio.Core.Infraestructure.Data
{
    public interface IAuditable
    {
        bool AuditIsEnabled { get; }
    }
}
