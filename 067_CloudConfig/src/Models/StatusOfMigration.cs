/*
 * Outcome values that MigrateOutlook returns. Both migrators start from Error.
 */
namespace CloudConfig.Models
{
    public enum StatusOfMigration
    {
        NoActions,
        Error,
        UpdateOutlook,
        MigrationCompleted,
        IncorrectCredentials
    }
}
