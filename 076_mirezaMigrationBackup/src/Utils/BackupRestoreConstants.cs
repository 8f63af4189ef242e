/*
 * Shared string constants for backup restore: the JSON media type, the bearer scheme name, and the
 * restore folder's label name and ID.
 */
namespace mireza.Migration.Backup.Utils
{
    public static class BackupRestoreConstants
    {
        public const string APPLICATION_JSON_MEDIA_TYPE = "application/json";
        public const string AUTHENTICATION_HEADER_SCHEMA_BEARER = "Bearer";
        public const string RESTORE_FOLDER_LABEL_NAME = "MelveVia Restorations";
        public const string RESTORE_FOLDER_ID = "backup_restore_top_folder_Id";
    }
}
