namespace mireza.Migration.Imap
{
    /// <summary>
    /// Log message templates of the IMAP item exporter (NLog format items).
    /// </summary>
    internal static class ImportResource
    {
        /// <summary>Used for the message being processed, for a folder prefix being removed and for a folder-name replacement.</summary>
        public const string ImapItemExporterProcessMbox = "IMAP export: {0} {1}";

        public const string EmailImporterFolder = "IMAP export: folder name {0}";

        public const string ImapItemExporterCouldNotExportMessageWithMessageId = "Could not export IMAP message {0}: {1}";

        public const string ItemExporterBaseRetryingToExportMessageAfterError = "Retrying to export message {0} after error: {1}";
    }
}
