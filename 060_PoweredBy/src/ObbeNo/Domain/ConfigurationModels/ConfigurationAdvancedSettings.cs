using mireza.Common;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// General run options. Unlike the other models, these properties have no ConfigurationMap
    /// attribute, so key-based mapping does not bind them and they have to be filled in some other
    /// way. The int intervals and the memory threshold are kept as plain numbers with no range
    /// checks here, so a zero or negative value passes through unchanged;
    /// MemoryUsageMinimumAvailableMemoryInMBytes is given in megabytes, as its name states, and it
    /// only matters when MemoryUsageCheck is true. ValidateSSLCertificates is documented as
    /// validating external requests, and MaxUserThreads caps the number of threads run at once.
    /// </summary>
    public class ConfigurationAdvancedSettings
    {
        /// <summary>
        /// Gets or sets the storage location.
        /// </summary>
        /// <value>
        /// The storage location.
        /// </value>
        public StorageLocation StorageLocation { get; set; }

        /// <summary>
        /// Gets or sets the storage location folder.
        /// </summary>
        /// <value>
        /// The storage location folder.
        /// </value>
        public string StorageLocationFolder { get; set; }

        /// <summary>
        /// Gets or sets the auto cancel period.
        /// </summary>
        /// <value>
        /// The auto cancel period.
        /// </value>
        public TimePeriod AutoCancelPeriod { get; set; }

        /// <summary>
        /// Gets or sets the trace level.
        /// </summary>
        /// <value>
        /// The trace level.
        /// </value>
        public DebugLevel TraceLevel { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of threads to run.
        /// </summary>
        /// <value>
        /// The maximum number of threads to run.
        /// </value>
        public int MaxUserThreads { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to validate external requests.
        /// </summary>
        /// <value>
        ///   <c>true</c> if to validate external requests; otherwise, <c>false</c>.
        /// </value>
        public bool ValidateSSLCertificates { get; set; }

        /// <summary>
        /// Gets or sets the migration history interval.
        /// </summary>
        /// <value>
        /// The migration history interval.
        /// </value>
        public int MigrationHistoryInterval { get; set; }

        /// <summary>
        /// Gets or sets the migration performance stats interval.
        /// </summary>
        /// <value>
        /// The migration performance stats interval.
        /// </value>
        public int MigrationPerformanceStatsInterval { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is multiple source allowed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is multiple source allowed; otherwise, <c>false</c>.
        /// </value>
        public bool IsMultipleSourceAllowed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to monitor memory usage.
        /// </summary>
        /// <value>
        ///   <c>true</c> if memory usage should be monitored during migrations; otherwise, <c>false</c>.
        /// </value>
        public bool MemoryUsageCheck { get; set; }

        /// <summary>
        /// Gets or sets the minimum memory warning.
        /// </summary>
        /// <value>
        /// The minimum memory warning.
        /// </value>
        public int MemoryUsageMinimumAvailableMemoryInMBytes { get; set; }
    }
}
