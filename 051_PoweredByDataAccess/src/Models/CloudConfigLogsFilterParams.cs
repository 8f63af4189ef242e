namespace PoweredBy.DataAccess.Models;

/// <summary>
/// Column filters of the Cloud Config log page; an empty value does not filter.
/// </summary>
public class CloudConfigLogsFilterParams
{
    public string ImportName { get; set; }
    public string Action { get; set; }
    public string Description { get; set; }
    public string ClientVersion { get; set; }
    public int? CloudConfigItemType { get; set; }
}
