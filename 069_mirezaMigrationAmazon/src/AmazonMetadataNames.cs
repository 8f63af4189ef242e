using mireza.Migration.Core.Storage;

namespace mireza.Migration.Amazon
{
    /// <summary>
    /// Names of the user metadata that S3 objects carry (without the X-Amz-Meta- prefix). The
    /// storage entries are kept out of the metadata handed back to callers.
    /// </summary>
    public static class MetaDataReservedNames
    {
        public const string StorageUrl = "storage-url";
        public const string StorageContentType = "storage-content-type";
        public const string StorageImportSourceId = "storage-import-source-id";
        public const string StorageUserId = "storage-user-id";
    }

    /// <summary>
    /// Metadata names shared with the other cloud storage targets.
    /// </summary>
    public static class CommonMetadataNames
    {
        /// <summary>The flag that CloudStorageCompressor sets on compressed content.</summary>
        public const string FileCompression = CloudStorageMetadataKeys.CompressedContent;
    }
}
