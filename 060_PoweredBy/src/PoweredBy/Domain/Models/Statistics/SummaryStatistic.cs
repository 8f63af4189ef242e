namespace PoweredBy.Domain.Models.Statistics;

public class SummaryStatistic : SummaryTotalInfo
{
    /// <summary>
    /// Seeds the display strings so a summary with no collected data still shows zeros rather than
    /// nulls.
    /// </summary>
    public SummaryStatistic()
    {
        // The chained assignment gives all seven speed, throughput and user fields the same "0"
        // text; AverageThroughputRate is a long and starts at 0 by default.
        CurrentUsers = AverageImport = AverageExport = AverageThroughput = CurrentImport = CurrentExport = CurrentThroughput = "0";
        // Running time is kept as hours:minutes:seconds text, so the empty state is "00:00:00" and
        // not an empty string.
        RunningTime = "00:00:00";
    }
    /// <summary>
    /// Gets or sets Start time of the migration.
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// Gets or sets End time of the migration.
    /// </summary>
    public DateTime EndTime { get; set; }

    /// <summary>
    /// Gets or sets total running time of the migration.
    /// </summary>
    public string RunningTime { get; set; }

    /// <summary>
    /// Gets or sets the average import speed.
    /// </summary>
    public string AverageImport { get; set; }

    /// <summary>
    /// Gets or sets the average export speed.
    /// </summary>
    public string AverageExport { get; set; }

    /// <summary>
    /// Gets or sets the average throughput measurement.
    /// </summary>
    public string AverageThroughput { get; set; }

    /// <summary>
    /// Gets or sets the average throughput in rate.
    /// </summary>
    public long AverageThroughputRate { get; set; }

    /// <summary>
    /// Gets or sets the current import speed.
    /// </summary>
    public string CurrentImport { get; set; }

    /// <summary>
    /// Gets or sets the current export speed.
    /// </summary>
    public string CurrentExport { get; set; }

    /// <summary>
    /// Gets or sets the current throughput.
    /// </summary>
    public string CurrentThroughput { get; set; }

    /// <summary>
    /// Gets or sets the current users.
    /// Shows how many users are processing data (import and export) at a certain time interval.
    /// </summary>
    public string CurrentUsers { get; set; }

    /// <summary>
    /// Gets or sets the time stamp of the migration start.
    /// </summary>
    public string StartMigrationTime { get; set; }

    /// <summary>
    /// Gets or sets the number of processed users.
    /// </summary>
    public int CompletedUsers { get; set; }

    /// <summary>
    /// Gets or sets the number of failed users.
    /// </summary>
    public int FailedUsers { get; set; }
}
