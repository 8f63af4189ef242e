using mireza.Common;

namespace mireza.Migration.Core.Storage
{
    public abstract partial class CloudStorageService
    {
        /// <summary>Metadata keys stored with a user's object (metadata/user/&lt;user&gt;).</summary>
        public const string MetaMigratedDataKeyUserNodeId = "usernodeid";
        public const string MetaMigratedDataKeyIsInitialBackup = "isinitialbackup";

        /// <summary>
        /// The stored object of that name as cached by Init (imports only), or null when it was not
        /// stored before; an object recorded for another source item does not count.
        /// </summary>
        public InternalCloudStorageObject GetCloudStorageObjectFromCache(string objectName, string originalId)
        {
            if (_dbAccessInternalCloudStorageObject == null || string.IsNullOrEmpty(objectName))
            {
                return null;
            }

            var cached = new InternalCloudStorageObject(Configuration, UserConfiguration.ImportName);
            if (!_dbAccessInternalCloudStorageObject.Load(cached, objectName))
            {
                return null;
            }

            return string.IsNullOrEmpty(cached.OriginalId) || string.IsNullOrEmpty(originalId) || cached.OriginalId == originalId
                ? cached
                : null;
        }

        /// <summary>
        /// The user configuration stored for a user (the JSON that CloudStorageUserImporter
        /// writes), or null when there is none.
        /// </summary>
        private UserConfiguration GetUserFromJson(string userId)
        {
            string objectName = BuildUserObjectName(userId, CloudStorageDomain);
            try
            {
                IHashedStream hashed = DownloadObject(objectName, StreamType.Memory, null);
                using (Stream stream = hashed?.Stream)
                {
                    return stream == null ? null : GetObjectFromJsonMetaDataStream<UserConfiguration>(stream); // UserConfiguration has no (Configuration, userId) constructor
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unable to read the user object '{0}'", objectName);
                return null;
            }
        }
    }

    /// <summary>Metadata keys of the storage layout before the current one.</summary>
    public static class LegacyCloudStorageService
    {
        public const string MetaMigratedDataKeyIsInitialBackup = "isdeprovisioningbackup";
    }

    /// <summary>Content types of the objects written to cloud storage.</summary>
    public static class ExportContentTypes
    {
        public const string APPLICATION_JSON = "application/json";
    }

    /// <summary>Content types of stored mail content.</summary>
    public static class StorageContentType
    {
        /// <summary>A whole RFC 822 (MIME) message.</summary>
        public const string Mime = "message/rfc822";
    }
}
