namespace mireza.Migration.Google.EnvironmentScan.MailScan
{
    using mireza.Migration.Core;

    /// <summary>
    /// Export types of the items to scan (ItemToScan.ExportType, the migration item's UserType as
    /// text) that the Google mail discovery handles.
    /// </summary>
    public static class KnownExportTypes
    {
        /// <summary>A Google Workspace mailbox user.</summary>
        public const string GSuite = nameof(UserType.User);
    }
}
