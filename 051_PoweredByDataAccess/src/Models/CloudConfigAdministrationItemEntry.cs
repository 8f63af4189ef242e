namespace PoweredBy.DataAccess.Models;

/// <summary>
/// Cloud Config (desktop profile switch) settings of one user of a project: whether the user's
/// Outlook profile is migrated, whether Cloud Config is enabled or forced for the user, and the
/// Office 2010 update URL the client is sent to.
/// </summary>
public class CloudConfigAdministrationItemEntry : EntityBase<int>
{
    public Guid ProjectId { get; set; }
    public string UserId { get; set; }
    public string ImportName { get; set; }
    public bool Migrate { get; set; }
    public bool MigrateOutlookProfile { get; set; }
    public bool EnabledCloudConfig { get; set; }
    public bool EnabledForceMigration { get; set; }
    public string Office365UpdateForOffice2010Url { get; set; }
}
