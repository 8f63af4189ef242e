namespace PoweredBy.DataAccess.Models;

/// <summary>
/// One page of Cloud Config log entries and the number of entries over all pages.
/// </summary>
public class TotalCloudConfigLogsEntry
{
    public int Total { get; set; }
    public List<CloudConfigLogsEntry> Items { get; set; } = new List<CloudConfigLogsEntry>();
}
