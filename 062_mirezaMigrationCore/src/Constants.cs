namespace mireza.Migration.Core
{
    /// <summary>
    /// Texts and fixed values that the connectors share: log separators and names, the result
    /// messages of Dropbox uploads, and the Box item types, roles and scan messages. Box role names
    /// are the values of the Box API "role" field; Box item types those of its "type" field.
    /// </summary>
    public static partial class Constants
    {
        public const string Separator = "================================================================";

        public const string LogName_Migration = "Migration";

        /// <summary>Name of the logger that the shared item classes (contacts ...) write to.</summary>
        public const string CommonLoggerName = "Common";

        public const string FolderSeparator = "/";

        /// <summary>The id of the root ("All Files") folder of a Box account.</summary>
        public const string RootFolderId = "0";

        public const string DROPBOX_BASE_PATH = "/";

        public const string ROLE_AS_OWNER = "owner";

        public const string DROPBOX_RESULT_ERROR = "Dropbox returned an error.";
        public const string DROPBOX_ADDMEMBER_ERROR_DROPBOX_OTHER = "The member could not be added to the shared folder.";
        public const string DROPBOX_ERROR_UNABLE_TO_REMOVE_MEMBER = "The member could not be removed from the shared folder.";
        public const string DROPBOX_QUOTA_TOO_MANY_SHARED_FOLDERS_TARGET = "The target user has too many shared folders.";
        public const string DROPBOX_CREATEFOLDER_ERROR_NOWRITEPERMISSION = "The folder could not be created: no write permission.";
        public const string DROPBOX_CREATEFOLDER_ERROR_TEAMFOLDER = "The folder could not be created inside a team folder.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_CLOSED = "The upload session was closed before the file was written.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_CONFLICT = "A file or folder with this name already exists.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_DISALLOWED_NAME = "Dropbox does not allow this file name.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_INCORRECT_OFFSET = "The upload session offset did not match.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_INSUFFICIENT_SPACE = "There is not enough space in the Dropbox account.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_MALFORMED_PATH = "The destination path is malformed.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_NOT_CLOSED = "The upload session was not closed.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_NOT_FOUND = "The upload session was not found.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_NO_WRITE_PERMISSION = "There is no write permission on the destination.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_PROPERTIES_DOES_NOT_FIT_TEMPLATE = "The file properties do not fit the template.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_PROPERTIES_FIELD_TOO_LARGE = "A file property value is too large.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_PROPERTIES_UNSUPPORTED_FOLDER = "File properties are not supported in this folder.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_TEAM_FOLDER = "Files cannot be written to the root of a team folder.";
        public const string DROPBOX_UPLOAD_SESSION_FINISH_ERROR_TOO_LARGE = "The file is too large for Dropbox.";

        /// <summary>Header that keeps a message's original date when the Date header is rewritten.</summary>
        public const string HEADER_ORIGINAL_DATE = "X-Original-Date";

        /// <summary>Put before HEADER_ORIGINAL_DATE values that the migration edited.</summary>
        public const string IS_EDITED_BY_MELVEVIA = "edited; ";

        /// <summary>Local part (with the @) of the sender address given to MAPI items that have none.</summary>
        public const string MAPIMAIL_LOCALPART = "mapimail@";

        /// <summary>Columns of the MigrationProcess table.</summary>
        public const string MigrationProcess_StateColumn = "State";
        public const string MigrationProcess_ProcessingStateMessageColumnName = "ProcessingStateMessage";

        /// <summary>Metadata key of the id an item got on the target cloud storage.</summary>
        public const string CloudStorageTargetFootprintId = "TargetFootprintId";

        /// <summary>Joins a source id and an account id into one key when one destination has several sources.</summary>
        public const string IdSeperatorBetweenAccounts = "__";

        /// <summary>How files that had to be renamed are named.</summary>
        public static class FileConstants
        {
            public const string RENAMED_FILE_DATE_PATTERN = "yyyyMMddHHmmss";
            public const string RENAMED_FILE_DATE_SEPARATOR = "_";
        }

        /// <summary>Box item types.</summary>
        public static class Box
        {
            public const string FileType = "file";
            public const string FolderType = "folder";
            public const string WebLinkType = "web_link";
        }

        /// <summary>Box collaboration roles and the messages of the Box environment scan.</summary>
        public static class Status
        {
            public const string ROLE_EDITOR = "editor";
            public const string ROLE_CO_OWNER = "co-owner";
            public const string ROLE_VIEWER_UPLOADER = "viewer uploader";
            public const string ROLE_PREVIEWER_UPLOADER = "previewer uploader";
            public const string ROLE_VIEWER = "viewer";
            public const string ROLE_PREVIEWER = "previewer";
            public const string ROLE_UPLOADER = "uploader";

            public const string UserScanStarted = "Scanning user {0}, folder {1}.";
            public const string UserExportFolderWarningMsg = "The folders of user {0} could not be read: {1}";
            public const string UserExportFolderErrorMessage = "The folders of the user could not be read.";
            public const string ERROR_GETTING_ITEM_EXTERNAL_COLLABORATIONS = "The external collaborations of item {0} could not be read.";
            public const string PROCESSING_ERROR = "Error while scanning: {0}";
            public const string PROCESSING_ERROR_FILE_FOLDER = "Error while scanning the folder '";
            public const string ERROR_SUFFIX = "'.";
            public const string REPORT_FOLDER_ERROR = "The report folder could not be written: {0}";
            public const string COLLECT_PERMISSION_BOX_GETTING_COLLABORATORS = "Reading the collaborators of item {0}.";
            public const string BoxServiceGettingUsersMsg = "Reading the users of the Box account.";
            public const string NO_USERS_FOUND = "No users were found in the Box account.";
            public const string USER_ENUMERATION_EXCEPTION = "The users of the Box account could not be listed.";
        }
    }
}
