using mireza.Common;
using mireza.Migration.Report;

/// <summary>
/// The arguments of the command line call.
/// </summary>
internal sealed class ReportCommandLine : CommandLineParser
{
    /// <summary>
    /// Gets or sets the configuration.
    /// </summary>
    /// <value>The configuration.</value>
    public string Configuration { get; set; }

    /// <summary>
    /// Gets or sets the directory.
    /// </summary>
    /// <value>The directory.</value>
    public string Directory { get; set; }

    /// <summary>
    /// Gets or sets the run time.
    /// </summary>
    /// <value>The run time.</value>
    public string RunTime { get; set; }

    /// <summary>
    /// Gets or sets the date time string.
    /// </summary>
    /// <value>The date time string.</value>
    public string DateTimeStr { get; set; }

    /// <summary>
    /// Gets or sets the average item import.
    /// </summary>
    /// <value>The average item import.</value>
    public string AverageItemImport { get; set; }

    /// <summary>
    /// Gets or sets the average item export.
    /// </summary>
    /// <value>The average item export.</value>
    public string AverageItemExport { get; set; }

    /// <summary>
    /// Gets or sets the type of the report.
    /// </summary>
    /// <value>The type of the report.</value>
    public ReportType ReportType { get; set; }

    /// <summary>
    /// Gets or sets the serialized item ids.
    /// </summary>
    /// <value>The serialized item ids.</value>
    public string SerializedItemIds { get; set; }
}
