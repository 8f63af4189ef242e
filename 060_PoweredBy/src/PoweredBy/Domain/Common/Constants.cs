namespace PoweredBy.Domain.Common
{
    /// <summary>
    /// Shared constants of the domain layer.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The service's NLog trace files in the common application folder, and the folder of the
        /// cloud bucket that keeps the trace files of the last migration run.
        /// </summary>
        public const string ServiceNLogTraceFileName = "MelveVia.MigrationService.Trace.log";
        public const string GlobalSlaveNLogTraceFileName = "MelveVia.MigrationService.GlobalSlave.Trace.log";
        public const string LastFileTraceMigrationName = "last-file-trace-migration";

        public static class ContentTypes
        {
            public const string ApplicationOctetStream = "application/octet-stream";
        }

        /// <summary>
        /// Folder of the Google Cloud Storage bucket that holds the uploaded environment scan reports.
        /// </summary>
        public static class Gcp
        {
            public const string GcpEnvironmentScanPath = "environment-scan";
        }

        /// <summary>
        /// Configuration manager section names, the keys that SettingsSection attributes group
        /// configuration properties under. Values match the literal section names used elsewhere.
        /// </summary>
        public static class CM
        {
            public const string SystemSection = "System";
            public const string EmailOptionsSection = "EmailOptions";
            public const string EmailAttachmentsToDriveSection = "EmailAttachmentsToDrive";
            public const string DocumentOptionsSection = "DocumentOptions";
            public const string OtherOptionsSection = "OtherOptions";
            public const string DomainReplacementTypesSection = "DomainReplacementTypes";
            public const string CalendarOptionsSection = "CalendarOptions";
            public const string ContactOptionsSection = "ContactOptions";
            public const string OutputOptionsSection = "OutputOptions";
            public const string ProxySettingsSection = "ProxySettings";
            public const string LoggingSection = "Logging";
            public const string AddressReplacementSection = "AddressReplacement";
            public const string ReportsSection = "Reports";
            public const string ReportCustomisationSection = "ReportCustomisation";
        }
    }
}
