namespace mireza.Migration.Core.Storage
{
    /// <summary>
    /// MIME types that the cloud storage targets keep on their own objects (metadata key
    /// CloudStorageConstants.MetadataKeyMimeType), beside the MIME types of the migrated files.
    /// </summary>
    public static class StorageFileMimeTypes
    {
        /// <summary>
        /// The folder that holds a Vault archive of a deprovisioned user; a partial restore skips it.
        /// </summary>
        public const string ArchiveFolder = "application/x-vault-archive-folder";
    }
}
