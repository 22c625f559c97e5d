/*
 * Kind of change an audit row records: add, modify or delete.
 */
namespace Ralrolio.Core.Domain.Entities.Audit
{
    public enum AuditAction
    {
        Add,
        Modify,
        Delete
    }
}
