/*
 * Holds installation settings as SettingsStorage reads them from and writes them to the registry,
 * and as SettingsManager fills them from the installer model.
 */
namespace PoweredBy.BA.Utilities
{
    public class SettingsInfo
    {
        public string EmbeddedConnectionString { get; set; }

        public string ConnectionString { get; set; }

        public string SqlEmbeddedConnectionString { get; set; }

        public string SqlConnectionString { get; set; }

        /// <summary>
        /// Set by SettingsStorage.Load when master or slave is installed at a version below 4.4.
        /// </summary>
        public bool IsUpgradeFromSqlToPostgres { get; set; }

        public bool WebInstalled { get; set; }

        public bool MasterInstalled { get; set; }

        public bool SlaveInstalled { get; set; }

        public string InstallPath { get; set; }

        public string InstalledVersion { get; set; } = string.Empty;

        public int? MaxUsersPerNode { get; set; }

        public int? PrimaryServicePort { get; set; }

        public int? SecondaryServicePort { get; set; }

        public int? LogServicePort { get; set; }

        public int? ServiceControllerPort { get; set; }

        /// <summary>
        /// Defaults to true, matching Load's fallback when the registry value is missing.
        /// </summary>
        public bool PersistDatabaseBackups { get; set; } = true;

        public string DatabaseBackupFolder { get; set; }
    }
}
