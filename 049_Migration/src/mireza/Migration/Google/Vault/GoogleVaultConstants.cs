/*
 * Shared string and numeric constants for the Vault migration. They cover export request values,
 * matter states, names of files inside an export, XML element and attribute names, names of
 * cross-process semaphores, and numeric limits for batching and request rates. Every member is a
 * const, so the values are compiled into each calling assembly. Changing one means rebuilding
 * those callers too.
 */
namespace mireza.Migration.Google.Vault
{
    public class GoogleVaultConstants
    {
        public const string EXPORT_FORMAT = "MBOX";
        public const string MAIL_CORPUS = "MAIL";
        public const string DRIVE_CORPUS = "DRIVE";
        public const string SEARCH_METHOD_ACCOUNT = "ACCOUNT";
        public const string EXPORT_STATUS_COMPLETED = "COMPLETED";
        public const string EXPORT_STATUS_FAILED = "FAILED";
        public const string MATTER_STATE_CLOSED = "CLOSED";
        public const string MATTER_STATE_DELETED = "DELETED";
        public const string FILE_EXTENSION_ZIP = ".zip";
        public const string FILE_EXTENSION_XML = ".xml";
        public const string FILE_EXTENSION_CSV = ".csv";
        public const string FILE_EXTENSION_MD5 = ".md5";
        public const string FILE_EXTENSION_MBOX = ".mbox";
        /// <summary>
        /// The mail counts file is "counts.csv" while the Drive one is "count.csv". The single
        /// letter is the only difference, so keep the two apart.
        /// </summary>
        public const string FILE_COUNTS_MESSAGE_CSV = "counts.csv";
        public const string FILE_COUNT_DRIVE_CSV = "count.csv";
        /// <summary>
        /// Likewise the CSV error file is singular ("error.csv") and the XML one is plural
        /// ("errors.xml").
        /// </summary>
        public const string FILE_ERROR_CSV = "error.csv";
        public const string FILE_ERROR_XML = "errors.xml";
        public const string FILE_METADATA_CSV = "metadata.csv";
        public const string FILE_METADATA_XML = "metadata.xml";
        /// <summary>
        /// The Global\ prefix puts these Windows named kernel objects in the global namespace, so
        /// processes in different sessions share one semaphore per name.
        /// </summary>
        public const string DOWNLOAD_SEMAPHORE_NAME = @"Global\GoogleVaultDownloadSemaphore";
        public const string EXPORT_SEMAPHORE_NAME = @"Global\GoogleVaultExportSemaphore";
        public const string MATTER_SEMAPHORE_NAME = @"Global\GoogleVaultMatterSemaphore";
        public const string HOLD_SEMAPHORE_NAME = @"Global\GoogleVaultHoldSemaphore";
        public const string END_OF_EXPORTS_MARKER = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// DOCUMENT and DOCUMENT_ID match the Document XML root and its DocID attribute in
        /// GoogleVaultModel; renaming one side alone breaks the lookup.
        /// </summary>
        public const string DOCUMENT = "Document";
        public const string DOCUMENT_ID = "DocID";
        public const string FILE_HASH_ATTRIBUTE = "Hash";
        public const string TAG_LABELS = "Labels";
        /// <summary>
        /// Some tag names carry a leading # and some do not, and the strings must match exactly.
        /// </summary>
        public const string TAG_AUTHOR = "#Author";
        public const string TAG_COLLABORATORS = "Collaborators";
        public const string TAG_VIEWERS = "Viewers";
        public const string TAG_DATECREATED = "#DateCreated";
        public const string TAG_DATEMODIFIED = "#DateModified";
        public const string TAG_TITLE = "#Title";
        public const string HAT = "^";
        public const string MIGRATION = "Migration";
        /// <summary>
        /// BulkInsertObjectsInLocalDb does not split its list, so any batching to this size happens
        /// in the callers.
        /// </summary>
        public const int BULK_CACHE_INSERT_BATCH_SIZE = 10000;
        public const string IS_CHAT_FILTER = "is:chat";
        public const int QUOTA_MAX_CONCURRENT_EXPORTS = 20;
        public const int MATTER_MAX_WRITE_REQUESTS = 60;
        public const int HOLD_MAX_WRITE_REQUESTS = 2;
        public const int QUOTA_TIME_REFRESH_SECONDS = 62;
    }
}
