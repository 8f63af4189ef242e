namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Log and exception texts of the Vault export file processing (format arguments as the
    /// callers in GoogleVaultExportFileProcessorCommon pass them).
    /// </summary>
    internal static class Messages
    {
        public const string ExtractingFile = "Extracting export entry {0} to {1}";
        public const string FileNotFound = "Vault export file not found: ";
        public const string Migrate_Save_Processed_Shards_Count = "Saved {0} processed export objects to the cache";
        public const string Entered_CSVFileToObjects = "Entered CSVFileToObjects";
        public const string Unable_To_Read_Vault_CSV_FileFmt = "Unable to read the Vault CSV file: {0}";
        public const string Process_Vault_File_Failed = "Processing of a Vault export file failed";
        public const string ExportAllFilesMatchedNotFoundFormat = "No export file matched the wanted extensions for matter {0}, export {1}.";
        public const string Vault_Request_Query_Detail = " Query: corpus {0}, data scope {1}, start {2}, end {3}, terms {4}.";
        public const string CreateExportFileStorage = "Creating storage for matter {0}, export {1}, object {2} at {3}";
        public const string After_DownloadvaultStorageFile = "Downloaded matter {0}, export {1}, object {2} (expected MD5 {3})";
        public const string Vault_Export_Info_Fmt = "Export {0} ({1}) of matter {2}: status {3}.";
        public const string Vault_Export_Query_Info_Format = " Query: corpus {0}, data scope {1}, search method {2}, terms {3}, accounts {4}.";
        public const string LogExportObject = "Export {0}: {1} artifacts exported, {2} bytes, {3} artifacts in total";
        public const string LogExportFileInfo = "Export file: bucket {0}, object {1}, MD5 {2}, size {3}";
    }

    /// <summary>Corpus names of a Vault export query, as the Vault API writes them.</summary>
    internal static class VaultCorpusIds
    {
        public const string GMAIL = GoogleVaultConstants.MAIL_CORPUS;
        public const string DRIVE = GoogleVaultConstants.DRIVE_CORPUS;
    }

    /// <summary>Label text in the Vault mail metadata.</summary>
    internal static class Labels
    {
        /// <summary>Prefix of Gmail's automatic (category) labels in the export's Labels column.</summary>
        public const string PrefixSmartLabel = "SMARTLABEL_";
    }

    /// <summary>Logger names of the Vault processing.</summary>
    internal static class LoggerNames
    {
        public const string GOOGLE = "Google";
    }
}
