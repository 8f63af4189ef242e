namespace PoweredBy.Web.SignalR.MigrationReadiness
{
    // Localization keys of the readiness scan's notifications and audit entry, under the class
    // names MigrationReadinessEventsHandler reads them by. A key that the localization tables lack
    // is shown as given.
    internal static class NotificationMessages
    {
        public const string MigrationReadinessScanCompleted = "MigrationReadinessScanCompleted";
        public const string MigrationReadinessScanCompletedDescription = "MigrationReadinessScanCompletedDescription";
        public const string MigrationReadinessScanError = "MigrationReadinessScanError";
        public const string MigrationReadinessScanErrorDescription = "MigrationReadinessScanErrorDescription";
    }

    internal static class AuditMessages
    {
        public const string MigrationReadinessScanResult = "MigrationReadinessScanResult";
    }
}
