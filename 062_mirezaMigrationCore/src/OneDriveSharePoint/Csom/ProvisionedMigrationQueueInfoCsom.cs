/*
 * Holds one job queue URI string, which is null until set.
 */
namespace mireza.Migration.Core.OneDriveSharePoint.Csom
{
    public class ProvisionedMigrationQueueInfoCsom
    {
        public string JobQueueUri { get; set; }
    }
}
