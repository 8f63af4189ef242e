/*
 * Holds the fixed strings and numbers the Vault export code compares against: export and matter
 * states, file extensions and names, XML element and tag names, a semaphore name and the cache
 * batch size.
 */
namespace mireza.Migration.Google.Vault
{
    public class GoogleVaultConstants
    {
        public const string EXPORT_FORMAT = "MBOX";
        public const string MAIL_CORPUS = "MAIL";
        public const string SEARCH_METHOD_ACCOUNT = "ACCOUNT";
        public const string EXPORT_STATUS_COMPLETED = "COMPLETED";
        public const string EXPORT_STATUS_FAILED = "FAILED";

        public const string MATTER_STATE_CLOSED = "CLOSED";
        public const string MATTER_STATE_DELETED = "DELETED";

        public const string FILE_EXTENSION_ZIP = ".zip";
        public const string FILE_EXTENSION_XML = ".xml";
        public const string FILE_EXTENSION_CSV = ".csv";
        public const string FILE_EXTENSION_MD5 = ".md5";

        public const string FILE_COUNT_CSV = "count.csv";
        public const string FILE_ERROR_CSV = "error.csv";

        /// <summary>
        /// The Global\ prefix puts the named semaphore in the machine-wide namespace, so processes
        /// in different sessions open the same object.
        /// </summary>
        public const string DOWNLOAD_SEMAPHORE_NAME = @"Global\GoogleVaultDownloadSemaphore";

        public const string END_OF_EXPORTS_MARKER = "00000000-0000-0000-0000-000000000000";
        
        public const string DOCUMENT = "Document";
        public const string TAG_LABELS = "Labels";

        /// <summary>
        /// CleanUpTags strips this character from label tag values before they are cached.
        /// </summary>
        public const string HAT = "^";

        public const string MIGRATION = "Migration";

        /// <summary>
        /// CacheMetaData writes its pending cache entries to the local db each time this many have
        /// built up.
        /// </summary>
        public const int BULK_CACHE_INSERT_BATCH_SIZE = 10000;
    }
}
