namespace PoweredBy.DataAccess.Models;

/// <summary>
/// Which report of a configuration this is (the total report when MigrationItemId is null, else
/// the report of one migration item) and when it was generated.
/// </summary>
public class ConfigurationReportBaseEntry
{
    public Guid ConfigurationId { get; set; }
    public string MigrationItemId { get; set; }
    public DateTime GeneratedOn { get; set; }
}
