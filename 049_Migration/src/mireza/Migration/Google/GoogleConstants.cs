namespace mireza.Migration.Google
{
    /// <summary>
    /// Drive names and templates (MIME types, query and field selectors, corpora, property keys) and the
    /// reason of a successful import result.
    /// </summary>
    public static class GoogleConstants
    {
        public const string ResultSuccess = "Success";

        public const string FolderMimeType = "application/vnd.google-apps.folder";
        public const string DocumentMimeType = "application/vnd.google-apps.document";

        /// <summary>Drive v2 query for files of one MIME type: {0} = the type.</summary>
        public const string MimeTypeQueryTemplate = "mimeType = '{0}' and trashed = false";

        /// <summary>Drive v2 query for files with one title: {0} = the escaped title.</summary>
        public const string TitleQueryTemplate = "title = '{0}' and trashed = false";

        public const string DriveFileFields = "id,title,mimeType,parents,properties,md5Checksum,fileSize,modifiedDate,createdDate,owners,labels";
        public const string DriveDocumentFields = "id,title,mimeType,parents,properties,md5Checksum,fileSize,modifiedDate,alternateLink";
        public const string TempFileFields = "items(id,title,mimeType,parents,properties,createdDate),nextPageToken";

        public const string DefaultCorpora = "default";
        public const string TeamDriveCorpora = "allDrives";
        public const string DriveBatchUri = "https://www.googleapis.com/batch/drive/v2";

        /// <summary>Link of a Drive file: {0} = file id.</summary>
        public const string DriveFileUrlTemplate = "https://drive.google.com/open?id={0}";

        /// <summary>Keys of the private properties put on imported Drive files.</summary>
        public const string ExternalIdKey = "migrationExternalId";
        public const string HashKey = "migrationHash";
        public const string AppVersionKey = "migrationAppVersion";
        public const string PrivateVisibility = "PRIVATE";
    }
}
