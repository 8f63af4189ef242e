/*
 * Shared literals for Dropbox migration: entry tags, a role name, a home URL, a timing template, a
 * mutex name, property template keys, a batch wait value and context keys.
 */
namespace mireza.Migration.Dropbox
{
    public class DropboxConstant
    {
        public const string DROPBOX_TAG_FOLDER = "folder";
        public const string DROPBOX_TAG_FILE = "file";

        public const string TEAM_ADMIN = "team_admin";
        public const string DROPBOX_HOME = "https://www.dropbox.com/home";

        /// <summary>
        /// Escaped colons suit a TimeSpan: 1h 2m 3s prints "Time elapsed: 01:02:03". "hh" shows
        /// only the hours part, so days are left out.
        /// </summary>
        public const string DROPBOX_BATCH_TIME_TEMPLATE = "Time elapsed: {0:hh\\:mm\\:ss}";
        /// <summary>
        /// The "Global\\" prefix puts the named mutex in the machine-wide namespace on Windows, so
        /// all sessions share it.
        /// </summary>
        public const string DROPBOX_USER_GROUP_CACHE_MUTEX = "Global\\WELVANIX-DropboxUserGroupCacheMutex";
        public const string ZENROVO_TEMPLATE_NAME = "ZenroVo";
        public const string ZENROVO_TEMPLATE_FIELD = "UniqueSourceRef";
        public const string PROPERTY_VERSION = "ZenroVoVersion";
        public const string FILE_HASH = "FileHash";

        public const int BATCH_WAIT_TIME = 10000;
        
        public const string CONTEXT_KEY_REQUEST_NAME = "RequestType";
        public const string CONTEXT_KEY_FOLDER_BATCH = "FolderBatch";
    }
}
