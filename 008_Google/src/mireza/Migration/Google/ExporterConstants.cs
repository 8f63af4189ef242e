using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Drive names the older Drive reader/importer (GoogleDriveBase) uses: field selectors,
    /// MIME type, property keys and the permission/role names of the Drive v2 API.
    /// </summary>
    internal static class ExporterConstants
    {
        /// <summary>Fields of a Files.List page: the folder/file data the path maps need.</summary>
        public const string ZenroVoDriveFileList = "nextPageToken,items(id,title,mimeType,parents,properties,owners,labels,createdDate,modifiedDate,fileSize,md5Checksum)";

        /// <summary>Fields of a TeamDrives.List page.</summary>
        public const string ZenroVoTeamDriveList = "nextPageToken,items(id,name)";

        public const string MimeTypeFolder = MimeTypes.MimeTypeFolder;

        public const char FolderSeparatorChar = '/';

        /// <summary>Key of the property holding the source id of a migrated folder (beside ...-File).</summary>
        public const string PropertyOriginIdFolder = "ZenroVo-OriginId-Folder";

        /// <summary>Prefix put before the lookup keys of a shared-drive search: the keys are already full names.</summary>
        public const string TeamDriveFilePrefix = "";

        public const string DefaultPropertyVisibility = Constants.GooglePublicVisibility;

        public const string NotFoundExceptionReason = "notFound";
        public const string UserTypeUser = "user";
        public const string PermissionTypeUser = "user";
        public const string UserRoleOrganizer = DrivePermissionRoles.Organizer;
    }

    /// <summary>
    /// Tags of the older calendar converter (GoogleAppointment): the self-domain suffix, the
    /// attendee response separator (read back with LastIndexOf(':')) and the iCal names kept in
    /// an event's recurrence.
    /// </summary>
    internal static class MigrationTag
    {
        /// <summary>Suffix of group-calendar addresses, which stand for the migrating domain itself; they are resolved through the self-domain map.</summary>
        public const string SELF_DOMAIN = ProviderUserGroup.GoogleSharedContact;

        public const string ATTENDEE_RESPONSE_TYPE_SEPERATOR = ":";

        /// <summary>Block removed from a recurrence before its lines are kept (ICalHelper.RemoveRange).</summary>
        public const string RecurrenceValuesToRemove = "VTIMEZONE";

        public const string RecurrenceISCalStartTag = "DTSTART";
        public const string RecurrenceISCalRepeatRule = "RRULE";
        public const string RecurrenceISCalEndTag = "DTEND";
        public const string RecurrenceISCalExcludedDateTag = "EXDATE";
    }

    /// <summary>Address groups of the calendar provider.</summary>
    internal static class ProviderUserGroup
    {
        /// <summary>Suffix of a Google group (secondary/shared) calendar's address, which is no person.</summary>
        public const string GoogleSharedContact = "@group.calendar.google.com";
    }
}
