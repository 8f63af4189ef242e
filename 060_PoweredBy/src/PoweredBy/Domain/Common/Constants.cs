namespace PoweredBy.Domain.Common
{
    /// <summary>
    /// Shared constants of the domain layer.
    /// </summary>
    public static class Constants
    {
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
