using Pri.LongPath;
using System;

namespace mireza.Migration.Core
{
    /// <summary>
    /// for tracking desktop settings and values
    /// </summary>
    internal sealed class DesktopConfiguration
    {
        /// <summary>
        /// Plain holder for desktop run values; nothing here is validated, so any field may be
        /// null.
        /// </summary>
        private string _userId;
        private string _source;
        private string _destination;
        private string _domainId;
        private string _version;
        private string _exportType;
        private string _importType;
        private string _migrationType;
        private bool _isDesktop;

        /// <summary>
        /// Expected MigrationType values. They are mutable static fields, so comparisons should use
        /// them rather than literals.
        /// </summary>
        public static string MigrationTypeOnline = "online";
        public static string MigrationTypeOnprem = "onprem";

        /// <summary>
        /// gets or sets the member value
        /// </summary>
        public string UserId { get { return _userId; } set { _userId = value; } }
        /// <summary>
        /// gets or sets the member value
        /// </summary>
        public string Source { get { return _source; } set { _source = value; } }
        /// <summary>
        /// gets or sets the member value
        /// </summary>
        public string Destination { get { return _destination; } set { _destination = value; } }
        /// <summary>
        /// gets or sets the member value
        /// </summary>
        public string DomainId { get { return _domainId; } set { _domainId = value; } }
        /// <summary>
        /// gets or sets the member value
        /// </summary>
        public string Version { get { return _version; } set { _version = value; } }
        /// <summary>
        /// gets or sets the member value
        /// </summary>
        public string ExportType { get { return _exportType; } set { _exportType = value; } }
        /// <summary>
        /// gets or sets the member value
        /// </summary>
        public string ImportType { get { return _importType; } set { _importType = value; } }
        /// <summary>
        /// gets or sets the member value
        /// </summary>
        public string MigrationType { get { return _migrationType; } set { _migrationType = value; } }
        /// <summary>
        /// gets or sets the member value
        /// </summary>
        public bool IsDesktop { get { return _isDesktop; } set { _isDesktop = value; } }
    }
}
