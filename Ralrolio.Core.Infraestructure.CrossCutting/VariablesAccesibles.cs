using System.Collections.Generic;

namespace Ralrolio.Core.Infraestructure.CrossCutting
{
    /// <summary>
    /// Values the application sets once and the data layer reads on every save.
    /// </summary>
    public static class VariablesAccesibles
    {
        public static bool AuditIsEnabled { get; set; }

        /// <summary>
        /// Type names whose changes are not audited.
        /// </summary>
        public static IList<string> TablasExcluidas { get; set; } = new List<string>();

        /// <summary>
        /// Type names whose deletions are always audited.
        /// </summary>
        public static IList<string> TablasNoExcluidas { get; set; } = new List<string>();

        /// <summary>
        /// The user written on each audit row.
        /// </summary>
        public static string Usuario { get; set; }
    }
}
