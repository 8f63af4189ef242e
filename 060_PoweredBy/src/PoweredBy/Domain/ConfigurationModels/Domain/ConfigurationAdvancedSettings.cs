/*
 * A plain holder for general advanced settings on storage, cancellation, tracing, threading, SSL
 * checking, timing intervals and a memory check. Unlike the export settings classes, it has no
 * mapping, localization or range attributes.
 */
using mireza.Common;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class ConfigurationAdvancedSettings
{
    public StorageLocation StorageLocation { get; set; }
    public string StorageLocationFolder { get; set; }
    public TimePeriod AutoCancelPeriod{ get; set; }
    public DebugLevel TraceLevel { get; set; }
    public int MaxUserThreads { get; set; }
    public bool ValidateSSLCertificates { get; set; }
    public int MigrationHistoryInterval { get; set; }
    public int MigrationPerformanceStatsInterval { get; set; }
    public bool IsMultipleSourceAllowed { get; set; }
    public bool MemoryUsageCheck { get; set; }
    /// <summary>
    /// This sits next to MemoryUsageCheck. No range is declared, so any int value is accepted here.
    /// </summary>
    public int MemoryUsageMinimumAvailableMemoryInMBytes { get; set; }
}
