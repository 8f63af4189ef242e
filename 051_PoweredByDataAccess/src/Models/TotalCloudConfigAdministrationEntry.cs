namespace PoweredBy.DataAccess.Models;

/// <summary>
/// One page of Cloud Config user settings and the number of items over all pages.
/// </summary>
public class TotalCloudConfigAdministrationEntry
{
    public int Total { get; set; }
    public List<CloudConfigAdministrationItemEntry> Items { get; set; } = new List<CloudConfigAdministrationItemEntry>();
}
