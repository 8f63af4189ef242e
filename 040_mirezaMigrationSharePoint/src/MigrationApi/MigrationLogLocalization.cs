namespace mireza.Migration.SharePoint.MigrationApi
{
    /// <summary>Status and log texts of a Migration API export run.</summary>
    internal static class MigrationLogLocalization
    {
        public const string MigrationStart = "Migration API export started";
        public const string MigrationExportCompleted = "Migration API export of {0} completed: total {1}, files {2}, folders {3}, lists {4}, list items {5}, document libraries {6}, elapsed {7}";
        public const string MigrationJobProcessing = "Migration API job processing";
        public const string MigrationJobQueued = "Migration API job queued";
        public const string MigrationJobQueuedTextFormat = "Migration API job {0} queued";
        public const string MigrationJobStartTextFormat = "Migration API job {0} started";
        public const string MigrationJobCancelledTextFormat = "Migration API job {0} cancelled";
        public const string MigrationMessageMissingInitializationVector = "Migration API queue message has no initialization vector";
        public const string MigrationMessageMissingManifestFileName = "Migration API queue message has no manifest file name";
        public const string MigrationPortUsersAndGroupsFolderPrefix = "Reading users and groups from ";
        public const string MigrationPortUsersAndGroupsFolderPostfix = "";
        public const string MigrationArchiveJsonFileDetected = "Reading manifest ";
        public const string MigrationExceptionBlobNotFound = "Blob not found: ";
    }

    /// <summary>Names of the files and queues of a SharePoint asynchronous read (export) job.</summary>
    internal static class SiteConstants
    {
        /// <summary>The users and groups file of an export package (UserGroup.xml), lower case.</summary>
        public const string UserManifestFileRegEx = @"^usergroup(\d*)\.xml$";

        /// <summary>The manifest files of an export package (Manifest.xml, Manifest2.xml, ... or their json form), lower case.</summary>
        public const string ArchiveJsonFileRegEx = @"^manifest(\d*)\.(xml|json)$";

        public const string SpoExportQueueName = "SpoExportQueue";
    }
}
