namespace mireza.Migration.FileSystem
{
    /// <summary>
    /// Log, status and result texts of the file-system exporter (NLog or string.Format items).
    /// </summary>
    internal static class Resource
    {
        public const string IDS_IDENTITIES = "Could not read the identities of the file share";
        public const string IDS_SYNCHRONIZE_DOCUMENT = "Synchronizing documents";
        public const string IDS_ANALYZING_ROOT_FOLDERS = "Analyzing root folders {0}";
        public const string IDS_ANALYZING_FOLDER_FOR_FILES = "Analyzing folder {0} for files ({1})";
        public const string IDS_ITEM_ALREADY_PROCESSED = "Item {0} was already processed in this run";
        public const string IDS_IMPORT_SKIP_PATH = "Skipping path {0}";
        public const string IDS_IMPORT_FOLDER_NOT_FOUND = "Folder {0} was not found";
        public const string IDS_FILE_PATH = "File {0}";
        public const string NO_FILE_FOR_FULLPATH = "No file found at {0}";
        public const string EXPORT_DOCUMENT_FROM = "Exporting document from {0}";
        public const string EXPORT_COMPLETED_FOR_ITEM = "Export completed for {0}";

        /// <summary>Marks a path inside a log line.</summary>
        public const string HIGHLIGHT_START = "[";
        public const string HIGHLIGHT_END = "]";
    }
}
