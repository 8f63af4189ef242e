namespace PoweredBy.DataAccess.Models;

/// <summary>
/// The licence stored for a project: its key and the domain licence data the licence server
/// returned for it (JSON), with the time it was last refreshed (UTC).
/// </summary>
public class ProjectLicenseEntry
{
    public Guid ProjectId { get; set; }
    public string LicenseKey { get; set; }
    public DateTime UpdatedOn { get; set; }
    public string Data { get; set; }
}
