using System;

namespace Ralrolio.Core.Domain.Entities.Audit
{
    /// <summary>
    /// One audited change; not an Entity, so audit rows are never audited themselves.
    /// </summary>
    public class Audit
    {
        public int Id { get; set; }
        public DateTime AuditDate { get; set; }
        public int EntityId { get; set; }
        public string TypeName { get; set; }
        public string TypeFullName { get; set; }
        public string TypeAssembly { get; set; }
        public string User { get; set; }
        public AuditAction Action { get; set; }
        public string ActionName { get; set; }
    }
}
