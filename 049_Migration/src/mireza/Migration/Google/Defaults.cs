namespace mireza.Migration.Google
{
    /// <summary>
    /// Drive MIME types and the keys of the custom properties the migration puts on the Drive files it
    /// creates, so that a rerun finds them again.
    /// </summary>
    public static class Defaults
    {
        public const string FolderMimeType = "application/vnd.google-apps.folder";
        public const string ShortcutMimeType = "application/vnd.google-apps.shortcut";

        public const string GMigrationDocumentOriginalLocationPropertyKey = "gmigrationOriginalLocation";
        public const string GMigrationDocumentOriginalLocationIdPropertyKey = "gmigrationOriginalLocationId";
        public const string GMigrationDocumentVersionPropertyKey = "gmigrationVersion";
        public const string GMigrationDocumentContentHash = "gmigrationContentHash";
        public const string OriginalItemLookupProperty = "gmigrationOriginalItem";
    }
}
