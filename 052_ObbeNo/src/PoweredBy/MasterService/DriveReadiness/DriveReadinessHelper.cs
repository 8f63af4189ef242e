using mireza.Migration.Core;
using mireza.Migration.Core.Enums;

namespace PoweredBy.MasterService.DriveReadiness
{
    /// <summary>
    /// Whether a configuration calls for the Drive readiness scan: the scanner compares the Drive
    /// sharing, users and groups of two Google Workspace domains, so only a Google-to-Google
    /// documents migration needs it.
    /// </summary>
    public static class DriveReadinessHelper
    {
        public static bool IsRequiredForConfig(Configuration configuration)
        {
            return configuration != null
                && configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration
                && configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps
                && configuration.MigrationType == MigrationType.Documents;
        }
    }
}
