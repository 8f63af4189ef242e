namespace mireza.Migration.Core.Storage
{
    /// <summary>
    /// Metadata keys of the objects that the cloud storage targets keep (a document's title,
    /// MIME type, size, dates ...) and the key that marks an object with its source item's id.
    /// </summary>
    public static class CloudStorageConstants
    {
        public const string MetadataKeyTitle = "title";
        public const string MetadataKeyMimeType = "mimetype";
        public const string MetadataKeyExtension = "extension";
        public const string MetadataKeySize = "size";
        public const string MetadataKeyCreated = "created";
        public const string MetadataKeyUpdated = "updated";
        public const string MetadataKeyIsFolder = "isfolder";
        public const string ORIGINAL_ITEM_ID_METADATA_MARKER = nameof(InternalDocument.Id); // the key under which the importers (CloudStorageImporter) write the source item's id
    }
}

namespace mireza.Migration.Core.Storage
{
    /// <summary>Metadata keys of stored content objects.</summary>
    public static class CloudStorageMetadataKeys
    {
        /// <summary>"True" when the content is gzip-compressed (read by InternalCloudStorageObject.IsCompressed).</summary>
        public const string CompressedContent = "IsCompressed";
    }
}
