/*
 * Shared string and number constants for the Dropbox migration: entry tags, the admin role name,
 * the home link, a log template, a named mutex, custom template and property names, a batch wait
 * and context keys.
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
        /// Escaped colons make this a TimeSpan custom format; 1 h 2 min 3 s prints "Time elapsed:
        /// 01:02:03".
        /// </summary>
        public const string DROPBOX_BATCH_TIME_TEMPLATE = @"Time elapsed: {0:hh\:mm\:ss}";

        /// <summary>
        /// The "Global\" prefix places the named mutex in the machine-wide namespace, so it is
        /// shared across sessions and not only within one.
        /// </summary>
        public const string DROPBOX_USER_GROUP_CACHE_MUTEX = @"Global\WELVANIX-DropboxUserGroupCacheMutex";

        public const string ZENROVO_TEMPLATE_NAME = "ZenroVo";
        public const string ZENROVO_TEMPLATE_FIELD = "UniqueSourceRef";
        public const string PROPERTY_VERSION = "ZenroVoVersion";
        public const string FILE_HASH = "FileHash";

        /// <summary>
        /// Milliseconds: 1 * 10 * 1000 = 10000.
        /// </summary>
        public const int BATCH_WAIT_TIME = 1 * 10 * 1000; // 10 seconds

        public const string CONTEXT_KEY_REQUEST_NAME = "RequestType";
        public const string CONTEXT_KEY_FOLDER_BATCH = "FolderBatch";
    }
}
