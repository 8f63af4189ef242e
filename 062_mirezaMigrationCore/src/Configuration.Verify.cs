namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// Checks what a loaded configuration must hold before a migration can use it: a source
        /// and target platform that this version knows (a file written by another
        /// version can carry numbers that are no platform here).
        /// </summary>
        private void VerifyMigrationSettings()
        {
            if (!Enum.IsDefined(typeof(MigrationPlatformExport), MigrationPlatform))
            {
                throw new ConfigurationException($"The source platform '{(int)MigrationPlatform}' of the configuration is not known.");
            }

            if (!Enum.IsDefined(typeof(MigrationPlatformImport), MigrationPlatformImport))
            {
                throw new ConfigurationException($"The target platform '{(int)MigrationPlatformImport}' of the configuration is not known.");
            }
        }
    }
}
