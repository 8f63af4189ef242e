namespace PoweredBy.Domain.Models.Statistics;

/// <summary>
/// Project-level facts shared by the summary: source and destination platforms with their image
/// names, the domain, the configuration name and the total user count.
/// </summary>
public class SummaryTotalInfo
{
    /// <summary>
    /// Gets or sets source platform name.
    /// </summary>
    public string SourcePlatform { get; set; }

    /// <summary>
    /// Gets or sets source platform image name.
    /// </summary>
    public string SourcePlatformImage { get; set; }

    /// <summary>
    /// Gets or sets destination platform name.
    /// </summary>
    public string DestinationPlatform { get; set; }

    /// <summary>
    /// Gets or sets destination platform image name.
    /// </summary>
    public string DestinationPlatformImage { get; set; }

    /// <summary>
    /// Gets or sets domain name.
    /// </summary>
    public string ProjectDomain { get; set; }

    /// <summary>
    /// Gets or sets project configuration name for the user.
    /// </summary>
    public string ProjectConfigurationName { get; set; }

    /// <summary>
    /// Gets or sets the total number of users to be processed.
    /// </summary>
    public int TotalItems { get; set; }
}
