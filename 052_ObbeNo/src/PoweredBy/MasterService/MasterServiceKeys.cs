namespace PoweredBy.MasterService
{
    /// <summary>
    /// Keys of the notification texts the primary service sends; NotificationMessage.Create takes
    /// the key and the client looks the text up in its bundle.
    /// </summary>
    internal static class NotificationMessageBundleKeys
    {
        public const string ConfigurationAlreadyScanningTitle = nameof(ConfigurationAlreadyScanningTitle);
        public const string ConfigurationAlreadyScanningMessage = nameof(ConfigurationAlreadyScanningMessage);
        public const string MigrationHistoryExportTitle = nameof(MigrationHistoryExportTitle);
        public const string MigrationHistoryExportMessageSucceeded = nameof(MigrationHistoryExportMessageSucceeded);
        public const string MigrationHistoryExportMessageFailed = nameof(MigrationHistoryExportMessageFailed);
        public const string MigrationStartAlreadyRunning = nameof(MigrationStartAlreadyRunning);
        public const string MigrationStartMessage = nameof(MigrationStartMessage);
        public const string MigrationStart = nameof(MigrationStart);
        public const string MigrationCheckUserStart = nameof(MigrationCheckUserStart);
        public const string MigrationCheckUserStartMessage = nameof(MigrationCheckUserStartMessage);
        public const string ScheduledMigrationAlreadyRunningTitle = nameof(ScheduledMigrationAlreadyRunningTitle);
        public const string ScheduledMigrationAlreadyRunningMessage = nameof(ScheduledMigrationAlreadyRunningMessage);
        public const string MigrationStartNoFreeSlotTitle = nameof(MigrationStartNoFreeSlotTitle);
        public const string MigrationStartNoFreeSlotMessage = nameof(MigrationStartNoFreeSlotMessage);
    }

    /// <summary>
    /// Argument names and fixed values of the migration-history aggregator process that
    /// MigrationAggregationManager starts.
    /// </summary>
    internal static class PredefinedValues
    {
        /// <summary>Name of the machine-wide mutex guarding one domain's history aggregation; {0} is the domain.</summary>
        public const string GLOBAL_AGGREGATION_HISTORY_MUTEX_ID = "Global\\MigrationHistoryAggregation_{0}";

        /// <summary>Customer and migration id used for migrations started from the desktop console.</summary>
        public const string DESKTOP_MIGRATION_ID = "00000000-0000-0000-0000-000000000001";

        public const string CUSTOMER_ID = "customerId";
        public const string MIGRATION_ID = "migrationId";
        public const string DOMAIN = "domain";
        public const string MIGRATION_HISTORY_INTERVAL = "migrationHistoryInterval";
        public const string TRACE_LEVEL = "traceLevel";
        public const string LICENSE_KEY = "licenseKey";
    }
}
