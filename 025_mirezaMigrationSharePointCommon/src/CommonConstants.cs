/*
 * Shared names and string keys used across the SharePoint migration code. When a name with the
 * Global\ prefix is used as a Windows named mutex, it lives in the machine-wide namespace, so
 * processes in different sessions that use the same name contend for a single lock.
 */
namespace mireza.Migration.SharePoint.Common
{
    public class CommonConstants
    {
        public const string O365_GROUP_CACHE_MUTEX = @"Global\CTS-O365GroupCacheMutex";
        public const string O365_USER_CACHE_MUTEX = @"Global\CTS-O365UserCacheMutex";
        public const string SHAREPOINT_USER_ID_CHECK = @"Global\CTS-SharePointUserMutex";
        public const string SHAREPOINT_GET_ONEDRIVE = @"Global\CTS-SharePointOneDriveMutex";
        public const string SHAREPOINT_CREATE_JOB = @"Global\CTS-SharePointCreateJobMutex";
        public const string O365_USER_OBJECTS_CACHE_MUTEX = @"Global\CTS-O365UserObjectsMutex";

        public const string SHARE_POINT_EXPORT_URL_KEY = "SharePointExportUrlKey";
        public const string ADMIN_USER_OWNED_OBJECTS = "AdminUserOwnedObjects";
    }
}
