using System;

namespace PoweredBy.MasterService;

/// <summary>
/// Starts and stops aggregator processes per migration; disposing releases them.
/// </summary>
public interface IMigrationAggregationManager : IDisposable
{
    /// <summary>
    /// Launch a specified processing process
    /// ProcessingMigrationInfo includes the arguments
    /// </summary>
    void LaunchAggregatorProcess(ProcessingMigrationInfo processingMigrationInfo, string migrationId);

    /// <summary>
    /// A process is identified by both domain and migration id.
    /// </summary>
    void ShutdownAggregatorProcess(string domain, string migrationId);
}
