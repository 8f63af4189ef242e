using mireza.Migration.Core;
using Google.Apis.Drive.v2.Data;

namespace mireza.Migration.Google
{
    /// <summary>
    /// The result entry of a permission the older Drive importer inserted (GoogleDriveBase).
    /// </summary>
    public static partial class GoogleDrivePermissionsHelper
    {
        /// <summary>
        /// The inserted permission as a result entry, keyed by its address; a permission without
        /// one (domain, anyone) is keyed by its domain, else by its type. <paramref name="index"/>
        /// is the request's place in its batch (-1 outside a batch) and only goes to the log.
        /// </summary>
        internal static GoogleDriveAcl GetPermissionResult(this Permission permission, int index)
        {
            var result = new GoogleDriveAcl
            {
                User = !string.IsNullOrEmpty(permission.EmailAddress) ? permission.EmailAddress
                     : !string.IsNullOrEmpty(permission.Domain) ? permission.Domain
                     : permission.Type,
                Role = permission.Role,
                Scope = permission.Type,
                PermissionId = permission.Id,
            };
            Logger.Trace("Permission {0} inserted for {1} as {2} (batch index {3})", result.PermissionId, result.User, result.Role, index);
            return result;
        }

        /// <summary>
        /// The older rule for a shared-drive file or folder below the root: only owner and
        /// organizer permissions are kept as they are.
        /// </summary>
        internal static bool IsNonRootFileOrFolderPermissionAllowed(AclItem permission)
        {
            return IsOwnerPermission(permission);
        }
    }

    /// <summary>Permission types (scopes) of the Drive API as the older Drive importer names them.</summary>
    internal static class PermissionScopeTypeValues
    {
        public const string UserScopeType = "user";
        public const string GroupScopeType = "group";
    }

    /// <summary>Permission types checked at a shared drive's root (GoogleDriveBase).</summary>
    internal static class DrivePermissionScopeValues
    {
        public const string UserScopeType = PermissionScopeTypeValues.UserScopeType;
        public const string GroupScopeType = PermissionScopeTypeValues.GroupScopeType;
    }

    /// <summary>
    /// Types of a domain permission (GoogleDriveBase.GetPermission): an entry typed as a user whose
    /// value is a domain is sent as a domain permission.
    /// </summary>
    internal static class DriveItemTypeValues
    {
        public const string UserItemType = "user";
        public const string GmailItemType = "domain";
    }
}
