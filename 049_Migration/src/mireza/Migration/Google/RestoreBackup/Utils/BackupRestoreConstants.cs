/*
 * Holds the fixed strings used by backup restore, among them the restore root label text, which
 * the mail exporter also hard-codes.
 */
namespace mireza.Migration.Google.RestoreBackup.Utils
{
    public static class BackupRestoreConstants
    {
        public const string APPLICATION_JSON_MEDIA_TYPE = "application/json";
        public const string AUTHENTICATION_HEADER_SCHEMA_BEARER = "Bearer";
        public const string RESTORE_FOLDER_LABEL_NAME = "MelveVia Restorations";
        public const string RESTORE_FOLDER_ID = "backup_restore_top_folder_Id";
    }
}
