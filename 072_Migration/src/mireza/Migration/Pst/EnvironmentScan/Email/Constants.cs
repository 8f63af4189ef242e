namespace mireza.Migration.Pst.EnvironmentScan.Email
{
    /// <summary>
    /// Texts of the PST mail discovery: the start of each error message (the file or folder is
    /// appended) and the item kind that is scanned.
    /// </summary>
    internal static class Constants
    {
        /// <summary>The item class the scan reports (mail messages).</summary>
        public const string MessageClassName = "IPM.Note";

        internal static class ErrorMessages
        {
            public const string SourceMailboxNotFoundMessage = "Could not open the PST file: ";
            public const string FolderItems = "Error getting items from folder: ";
            public const string FolderFolders = "Error getting sub-folders of folder: ";
        }
    }
}
