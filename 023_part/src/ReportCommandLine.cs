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
    [Option("The path of the configuration file")]
    public string ConfigurationLocation { get; set; }

    /// <summary>
    /// Gets or sets the directory.
    /// </summary>
    /// <value>The directory.</value>
    [Option("The folder where the reports are written")]
    public string DirectoryName { get; set; }

    /// <summary>
    /// Gets or sets the run time.
    /// </summary>
    /// <value>The run time.</value>
    [Option("The run time of the migration")]
    public string RunTime { get; set; }

    /// <summary>
    /// Gets or sets the date time string.
    /// </summary>
    /// <value>The date time string.</value>
    [Option("The date and time string of the run, part of the report folder name")]
    public string DateTimeString { get; set; }

    /// <summary>
    /// Gets or sets the average item import.
    /// </summary>
    /// <value>The average item import.</value>
    [Option("The average number of items imported per second")]
    public string AverageItemImport { get; set; }

    /// <summary>
    /// Gets or sets the average item export.
    /// </summary>
    /// <value>The average item export.</value>
    [Option("The average number of items exported per second")]
    public string AverageItemExport { get; set; }

    /// <summary>
    /// Gets or sets the type of the report.
    /// </summary>
    /// <value>The type of the report.</value>
    [Option("The type of the report")]
    public ReportType ReportType { get; set; }

    /// <summary>
    /// Gets or sets the serialized item ids.
    /// </summary>
    /// <value>The serialized item ids.</value>
    [Option("The ids of the selected users: a JSON list of strings, UTF-8, Base64")]
    public string SerializedItemIds { get; set; }
}
