namespace mireza.Migration.Core
{
    /// <summary>
    /// Tells whether this process runs a migration for the migration service (MaaS: the service
    /// starts the worker with the migration's id in the MIGRATION_ID environment variable) or
    /// for the desktop tool.
    /// </summary>
    public static class MigrationModeResolver
    {
        public static bool IsMaasMigrationMode =>
            !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(MaaS.Constants.EnvironmentVariables.MIGRATION_ID));
    }
}
