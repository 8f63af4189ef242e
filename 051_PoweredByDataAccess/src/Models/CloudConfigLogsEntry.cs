namespace PoweredBy.DataAccess.Models;

/// <summary>
/// One status report a Cloud Config client sent for a user: what it did (Action, Description),
/// from where (IpAddress), when, and with which client version.
/// </summary>
public class CloudConfigLogsEntry : EntityBase<int>
{
    public int CloudConfigAdministrationItemId { get; set; }
    public Guid ProjectId { get; set; }
    public string ImportName { get; set; }
    public string Action { get; set; }
    public string Description { get; set; }
    public string IpAddress { get; set; }
    public DateTime Date { get; set; }
    public string ClientVersion { get; set; }
}
