namespace PoweredBy.Domain.Models.Statistics;

/// <summary>
/// Encapsulates total statistics data.
/// </summary>
public class TotalStatisticsData : TotalStatisticsModel
{
    /// <summary>
    /// Sets every display field to a usable default so a response built before any statistics
    /// arrive can be shown without null checks.
    /// </summary>
    public TotalStatisticsData()
    {
        // Summary always starts as a new, zeroed SummaryStatistic, which carries its own display
        // defaults.
        Summary = new SummaryStatistic();
        // Formatted sizes start empty, because no size has been measured yet.
        SizeExportedFormatted = SizeImportedFormatted = string.Empty;
        // Percentages are kept as text and start at "0"; as the property comments state, a success
        // percentage is a success total divided by total users, for example 45 of 60 users is 75.
        ImportFailurePercentage = ExportFailurePercentage = "0";
        // Success percentages get the same "0" starting text as the failure percentages, so all
        // four values read as zero until they are calculated.
        ImportSuccessPercentage = ExportSuccessPercentage = "0";
    }

    /// <summary>
    /// Gets or sets summary information about the migration process.
    /// </summary>
    public SummaryStatistic Summary { get; set; }

    /// <summary>
    /// Gets or sets the last update for the migration process.
    /// </summary>
    public DateTime UpdatedOn { get; set; }

    /// <summary>
    /// Gets or sets how much data has been exported (formatted).
    /// </summary>
    public string SizeExportedFormatted { get; set; }

    /// <summary>
    /// Gets or sets how much data has been imported (formatted).
    /// </summary>
    public string SizeImportedFormatted { get; set; }

    /// <summary>
    /// Gets or sets the export success in percentage.
    /// <br/>
    /// Export Success Percentage = Total Export Success / Total Users
    /// </summary>
    public string ExportSuccessPercentage { get; set; }

    /// <summary>
    /// Gets or sets the export failure in percentage.
    /// </summary>
    public string ExportFailurePercentage { get; set; }

    /// <summary>
    /// Gets or sets the import success in percentage.
    /// <br/>
    /// Import Success Percentage = Total Import Success / Total Users
    /// </summary>
    public string ImportSuccessPercentage { get; set; }

    /// <summary>
    /// Gets or sets the import failure in percentage.
    /// </summary>
    public string ImportFailurePercentage { get; set; }

    /// <summary>
    /// Group member export success.
    /// </summary>
    public int GroupMemberExportSuccess { get; set; }

    /// <summary>
    /// Group member export failure.
    /// </summary>
    public int GroupMemberExportFailure { get; set; }

    /// <summary>
    /// Group member import success.
    /// </summary>
    public int GroupMemberImportSuccess { get; set; }

    /// <summary>
    /// Group member import failure.
    /// </summary>
    public int GroupMemberImportFailure { get; set; }

    /// <summary>
    /// Gets total export success count.
    /// </summary>
    public long TotalExportSuccess { get; set; }

    /// <summary>
    /// Gets total export failure count.
    /// </summary>
    public long TotalExportFailure { get; set; }

    /// <summary>
    /// Gets total import success count.
    /// </summary>
    public long TotalImportSuccess { get; set; }

    /// <summary>
    /// Gets total import failure count.
    /// </summary>
    public long TotalImportFailure { get; set; }
}
