using System.ComponentModel;
using mireza.Common;
using mireza.Migration.Core;

/// <summary>
/// Settings page of the migration settings panel. Runner options: user threads, the memory check and the performance statistics.
/// MigrationSettingsPanel.CopyConfigurationProperties copies each public property to and from the
/// Configuration property of the same name.
/// </summary>
internal sealed class MigrationRunnerSettings
{
    private readonly bool _autoBackupToLog;
    private readonly MigrationContext _migrationContext;
    private int _maxUserThreads;
    private bool _memoryUsageCheck;
    private int _memoryUsageMinimumAvailableMemoryInMBytes;
    private bool _progressStatsEnabled;
    private int _migrationPerformanceStatsInterval;

    public MigrationRunnerSettings(bool autoBackupToLog, MigrationContext migrationContext)
    {
        _autoBackupToLog = autoBackupToLog;
        _migrationContext = migrationContext;
    }

    [Category("Performance Options")]
    [DisplayName("Maximum User Threads")]
    [Description("How many users are migrated at the same time.")]
    public int MaxUserThreads { get => _maxUserThreads; set => _maxUserThreads = value; }

    [Category("Performance Options")]
    [DisplayName("Memory Usage Check")]
    [Description("Wait while the available memory is below the minimum.")]
    public bool MemoryUsageCheck { get => _memoryUsageCheck; set => _memoryUsageCheck = value; }

    [Category("Performance Options")]
    [DisplayName("Memory Usage Minimum Available Memory (MB)")]
    [Description("The minimum available memory for the memory usage check.")]
    public int MemoryUsageMinimumAvailableMemoryInMBytes { get => _memoryUsageMinimumAvailableMemoryInMBytes; set => _memoryUsageMinimumAvailableMemoryInMBytes = value; }

    [Category("Statistics")]
    [DisplayName("Progress Statistics")]
    [Description("Record the progress statistics of the migration.")]
    public bool ProgressStatsEnabled { get => _progressStatsEnabled; set => _progressStatsEnabled = value; }

    [Category("Statistics")]
    [DisplayName("Performance Statistics Interval")]
    [Description("Interval of the performance statistics.")]
    public int MigrationPerformanceStatsInterval { get => _migrationPerformanceStatsInterval; set => _migrationPerformanceStatsInterval = value; }
}
