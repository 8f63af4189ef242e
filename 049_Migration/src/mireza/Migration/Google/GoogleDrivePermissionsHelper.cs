using mireza.Common;
using NLog;
using Google.Apis.Drive.v2.Data;
using mireza.Migration.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using Permission = Google.Apis.Drive.v2.Data.Permission;


namespace mireza.Migration.Google
{
    public static partial class GoogleDrivePermissionsHelper
    {
        private static readonly Logger Logger = LogManager.GetLogger("GoogleDrivePermissionsHelper");

        /// <summary>
        /// Checks wether the acl belongs to an owner of the document.
        /// Used for important information that should belong to the current document owner.
        /// </summary>
        /// <param name="permission">The acl.</param>
        /// <returns>A true value if the acl is from an owner.</returns>
        public static bool IsOwnerPermission(Permission permission)
        {
            // An "organizer" on a shared drive is treated the same as an "owner".
            return "owner".Equals(permission.Role) || "organizer".Equals(permission.Role);
        }

        /// <summary>
        /// Checks wether the acl belongs to an owner of the document.
        /// Used for important information that should belong to the current document owner.
        /// </summary>
        /// <param name="permission">The acl.</param>
        /// <returns>A true value if the acl is from an owner.</returns>
        public static bool IsOwnerPermission(AclItem permission)
        {
            return "owner".Equals(permission.Role) || "organizer".Equals(permission.Role);
        }

        /// <summary>
        /// Some permissions are only allowed for owners
        /// This methods checks if the executing user is an owner and if the acl has reader permissions.
        /// </summary>
        /// <param name="permission">The acl item.</param>
        /// <param name="isFolder">A true value handling folders not files.</param>
        /// <returns>
        /// If the acl has owner permissions we are allowed to add the acl, so a true
        /// value is returned.
        /// </returns>
        public static bool IsNonRootFileOrFolderPermissionAllowed(AclItem permission, bool isFolder)
        {
            // Owners are always allowed; reader entries are allowed on files only, never on
            // folders.
            return IsOwnerPermission(permission) || ((isFolder == false) && "reader".Equals(permission.Role));
        }

        /// <summary>
        /// Choose one permission from list for transfer ownership.
        /// </summary>
        /// <param name="permissions">The permissions.</param>
        /// <param name="role">The role.</param>
        /// <param name="allUsers"></param>
        /// <param name="ignoreUsers">The ignore users.</param>
        /// <returns>Returns the email address of a user that matches the role or null if no role matches.</returns>
        public static string GetUserWithRoleFromPermissionList(PermissionList permissions, string role, Dictionary<string,string> allUsers, Dictionary<string,string> ignoreUsers = null)
        {
            return GetUserWithRoleFromPermissionListPrivate(permissions, role, allUsers, ignoreUsers);
        }

        /// <summary>
        /// Choose one permission from list for transfer ownership.
        /// </summary>
        /// <param name="permissions">The permissions.</param>
        /// <param name="role">The role.</param>
        /// <param name="allUsers"></param>
        /// <param name="ignoreUsers">The ignore users.</param>
        /// <returns>Returns the email address of a user that matches the role or null if no role matches.</returns>
        private static string GetUserWithRoleFromPermissionListPrivate(PermissionList permissions, string role, Dictionary<string, string> allUsers, Dictionary<string,string> ignoreUsers = null)
        {
            if(allUsers == null)
            {
                throw new ArgumentNullException("users");
            }

            ignoreUsers = ignoreUsers ?? new Dictionary<string,string>();

            // A null or empty list yields null rather than an error.
            if (permissions?.Items == null || permissions.Items.Any() == false)
            {
                return null;
            }

   
            // Returns the first matching entry in list order, so the order of the list decides
            // which user takes ownership.
            return permissions.Items.FirstOrDefault(permission => MatchesPermission(permission, role, allUsers, ignoreUsers))?.EmailAddress;
        }

        internal static bool MatchesPermission(Permission permission, string role, Dictionary<string,string> allUsers, Dictionary<string,string> ignoreUsers)
        {
            if(permission == null)
            {
                throw new ArgumentNullException("permission");
            }
            // The index -1 only appears in the debug log line.
            var converted = ToPermissionRecord(permission, -1);
            return IsEligiblePermission(converted, role, allUsers, ignoreUsers);
        }

        internal static bool IsEligiblePermission(PermissionRecord item, string role, Dictionary<string, string> allUsers, Dictionary<string, string> ignoreUsers)
        {
            if(item == null)
            {
                throw new ArgumentNullException("item");
            }
            if(string.IsNullOrEmpty(role))
            {
                throw new ArgumentNullException("role");
            }
            if(allUsers == null)
            {
                throw new ArgumentNullException("users");
            }
            ignoreUsers = ignoreUsers ?? new Dictionary<string, string>();

            // Only user-type entries with exactly this role are eligible, and only when the user
            // is in allUsers and not in ignoreUsers; keys are compared with each dictionary's own
            // comparer.
            return PermissionType.User.Equals(item.PermissionType) && role.Equals(item.Role) && allUsers.ContainsKey(item.User) && (ignoreUsers.ContainsKey(item.User) == false);
        }

        internal static PermissionRecord ToPermissionRecord(Permission permission, int index)
        {
            string user = GetPermissionKey(permission);
            string role = permission.Role;

            // A reader with the commenter additional role is recorded as a commenter, so role
            // matching treats the two apart.
            if (PermissionRole.Reader.Equals(role) && (permission.AdditionalRoles != null) && permission.AdditionalRoles.Contains(PermissionRole.Commenter))
            {
                role = PermissionRole.Commenter;
            }


            Logger.Debug("using user: {0}, {1} {2}", user, index, JsonConvert.SerializeObject(permission));

            PermissionRecord item = new PermissionRecord();
            item.User = user;
            item.PermissionType = permission.Type;
            item.Role = role;
            item.Scope = permission.Id;

            return item;
        }

        /// <summary>
        /// The key is the domain for domain entries, the literal type name for "anyone" entries,
        /// and the email address otherwise.
        /// </summary>
        internal static string GetPermissionKey(Permission permission)
        {
            string user = permission.EmailAddress;
            if (PermissionType.Domain.Equals(permission.Type))
            {
                user = permission.Domain;
            }
            else if (PermissionType.Anyone.Equals(permission.Type))
            {
                user = PermissionType.Anyone;
            }

            return user;
        }

        /// <summary>
        /// Mutates aclList in place: it returns early if there are no public entries or the user
        /// may share externally.
        /// </summary>
        public static void DowngradePublicPermissionsIfNotAllowedAtDestination(string userEmail, List<AclItem> aclList, IUserDriveChecker driveChecker)
        {
            if (aclList == null || !CollectionHelpers.HasListElements(aclList))
            {
                return;
            }

            List<AclItem> anyOneList = aclList.Where(IsPublicAcl).ToList();

            if (!CollectionHelpers.HasListElements(anyOneList))
            {
                return;
            }

            if (driveChecker.ValidateUserIsAllowedToShareExternally(userEmail))
            {
                return;
            }

            // Types are ['user', 'group', 'domain', 'anyone']
            var domain = StringUtil.GetEmailDomainPart(userEmail);
            // If the domain already has an entry, public entries are dropped instead of converted,
            // which avoids a duplicate domain ACL.
            if (aclList.Any(item => IsDomainReaderAclAllreadyPresent(domain, item)))
            {
                aclList.RemoveAll(IsPublicAcl);
                return;
            }

            // Otherwise each public entry is narrowed to the user's email domain.
            foreach (var anyOne in anyOneList)
            {
                anyOne.User = domain;
                anyOne.Scope = PermissionType.Domain;
            }
        }

        private static bool IsPublicAcl(AclItem item)
        {
            return (item.User.Equals(PermissionType.Anyone, StringComparison.OrdinalIgnoreCase)) &&
                   (item.Scope.Equals(PermissionType.Anyone, StringComparison.OrdinalIgnoreCase)
                    || item.Scope.Equals("anyoneWithLink", StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsDomainReaderAclAllreadyPresent(string userDomain, AclItem item)
        {
            return item.User.Equals(userDomain, StringComparison.OrdinalIgnoreCase)
                   && item.Scope.Equals(PermissionType.Domain, StringComparison.OrdinalIgnoreCase);
        }
    }
}
