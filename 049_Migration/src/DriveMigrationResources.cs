namespace mireza.Migration.Core.Properties
{
    /// <summary>
    /// Message texts of the Google Drive migration (DriveMigrationBase).
    /// </summary>
    public static partial class Resources
    {
        public static string At => "@";

        public static string ProcessingUserNameProgressMessage => "Reading user names";

        public static string CachedUserCountStatisticsMessage => "{0} users cached";

        public static string StoringUsersNameProgressMessage => "Storing user names, page {0}";

        public static string EmptyUserListErrorMessage => "The domain's user list is empty";

        public static string AddedDocumentStatisticsMessage => "Added document ";

        public static string ProcessedDriveFilesStatisticsMessage => "Drive files processed";

        public static string ParentRetrievalErrorMessage => "Could not read parent folder {0}";

        public static string ImportDriveCannotBeNullMessage => "The shared drive to import into must be given";

        public static string FindDriveFromName => "Looking for shared drive {0}";

        public static string DrivesObtainedAtDomain => "{0} shared drives in the domain";

        public static string DriveNameMatch => "Shared drive found by name";

        public static string ExportDriveNameMatchedDriveErrorMessage => "More than one shared drive matches the name {0}";

        public static string FileCheckingTeamDriveRoleMessage => "Checking organizer role on shared drive {0}";

        public static string LSharedDriveNoOrganizerMessage => "No organizer found for shared drive ";

        public static string FindOrganizerOwnerSourceSharedDriveMessage => "Organizer {0} found for shared drive {1}";

        public static string ImportSharedDriveNotFoundErrorMessage => "The shared drive to import into was not found";

        public static string NewDrivePermissionsDetailsMessage => "New permission: value {0}, role {1}, type {2}, with link {3}";

        public static string MatchedExistingFileCountStatisticsMessage => "{0} existing files match {1}";

        public static string FirstMatchExistingFileStatisticsMessage => "Existing file {0} '{1}' created {2} ({3}) kept for {4}";

        public static string TrashDuplicateExistingFileStatisticsMessage => "Trashing duplicate file {0} '{1}' created {2} ({3}) for {4}";

        public static string TrashDuplicateFileFailed => "Could not trash duplicate file {0}: {1}";

        public static string IgnoreDuplicateExistingFileStatisticsMessage => "Ignoring duplicate file {0} '{1}' created {2} ({3}) for {4}";

        public static string GetExistingFileFailed => "Could not look up existing files for {0}: {1}";

        public static string UntrashFoundMatchingFileMessage => "Restoring trashed file {0} created {1} in {2}";

        public static string UntrashFoundMatchingFileFails => "Could not restore trashed file {0}: {1}";
    }
}
