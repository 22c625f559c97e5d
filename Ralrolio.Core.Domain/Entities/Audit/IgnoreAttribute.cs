using System;

namespace Ralrolio.Core.Domain.Entities.Audit
{
    /// <summary>
    /// Marks an entity type whose changes are not audited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class IgnoreAttribute : Attribute
    {
    }
}
