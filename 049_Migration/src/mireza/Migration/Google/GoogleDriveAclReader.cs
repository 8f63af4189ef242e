/*
 * Reads a Drive v2 file's permissions page by page and converts them into AclItem entries for
 * migration. Three ReadAcl overloads share one paging loop. The shortest discards the owner ids it
 * collects, the middle one also hands back every raw Permission read, and the longest adds a
 * file-only filter. ObtainAclFromPermission decides for each permission whether to emit an item.
 * It records organizer permission ids that have no email in existingOwners and writes a matching
 * writer's email into the ref id. RolePriorityMap only exposes a role ranking; nothing in this
 * class reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using mireza.Migration.Core;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using NLog;

namespace mireza.Migration.Google
{
    public class GoogleDriveAclReader
    {
        public GoogleDriveAclReader(Configuration configuration)
        {
            Configuration = configuration;
        }

        static readonly NLog.Logger _logger = LogManager.GetLogger("Logging");
        private readonly Configuration Configuration;

        public const string DriveAclScopeUser = "user";
        public const string DriveAclScopeGroup = "group";
        public const string DriveAclScopeAnyone = "anyone";
        public const string DriveAclScopeDefault = "default";
        public const string DriveAclScopeDomain = "domain";
        public const string PermissionTypeFile = "file";

        /// <summary>
        /// Ranks roles from 0 for file organizer to 3. Writer and contributor share 2, and reader
        /// and commenter share 3.
        /// </summary>
        private static readonly Dictionary<string, int> _rolePriorityMap =
            new Dictionary<string, int>()
            {
                { Role.FILE_ROLE_FILEORGANIZER, 0 },
                { Role.FILE_ROLE_ORGANIZER, 1},
                { Role.FILE_ROLE_WRITER, 2 },
                { Role.FILE_ROLE_CONTRIBUTOR, 2 },
                { Role.FILE_ROLE_READER, 3 },
                { Role.FILE_ROLE_COMMENTER, 3 }
            };

        public static Dictionary<string, int> RolePriorityMap
        {
            get
            {
                return _rolePriorityMap;
            }
        }

        /// <summary>
        /// Uses a throwaway owners list and turns off the file-only filter.
        /// </summary>
        internal List<AclItem> ReadAcl(
            DriveService driveService, string fileId,
            ref string id, bool useSharedDrive)
        {
            var existingOwners
             = new List<string>();

            return ReadAcl(driveService,
             fileId, ref id, ref existingOwners, useSharedDrive, false);
        }

        /// <summary>
        /// As ReadAcl, also handing back every permission read (all pages in one list).
        /// </summary>
        internal List<AclItem> ReadAcl(
            DriveService driveService, string fileId,
            ref string id, ref List<string> existingOwners,
            out PermissionList permissions, bool useSharedDrive)
        {
            // Collects the raw items of every page, including permissions that
            // ObtainAclFromPermission drops.
            var read = new List<Permission>();
            var acls = ReadAcl(driveService, fileId, ref id, ref existingOwners, useSharedDrive, false, read);
            permissions = new PermissionList { Items = read };
            return acls;
        }

        /// <summary>
        /// Returns an ACL List for a give File/ID
        /// </summary>
        internal List<AclItem> ReadAcl(
        DriveService driveService,
        string fileId,
        ref string id,
        ref List<string> existingOwners,
        bool useSharedDrive, bool onlyFilePermissions, List<Permission> readPermissions = null)
        {
            PermissionList permissionList;

            _logger.Debug($"GetDriveFilePermissionList for file: {fileId}, id: {id}");

            var listRequest = driveService.Permissions.List(fileId);
            listRequest.SupportsAllDrives = useSharedDrive;

            var permissions = new List<AclItem>();
            var nextPageToken = string.Empty;
            do
            {
                // The first request sends no page token, because the empty start value is mapped
                // to null.
                listRequest.PageToken = string.IsNullOrEmpty(nextPageToken) ? null : nextPageToken;
                // The retry call is given NotFound together with ReturnBehaviour.Null. A null
                // result is skipped below, and its null token ends the loop.
                permissionList = listRequest.ExecuteWithRetry(
                Configuration,
                new List<HttpStatusCode>
                {
                    HttpStatusCode.NotFound
                },
                ReturnBehaviour.Null,
                fileId,
                caller: "GetDriveFilePermissionList",
                expectedExceptions: new List<HttpStatusCode>
                {
                    HttpStatusCode.BadRequest
                });
                if (!(permissionList is null) &&
                    !(permissionList.Items is null))
                {
                    readPermissions?.AddRange(permissionList.Items);
                    foreach (Permission
                    permission in permissionList?.Items)
                    {
                        (AclItem item, bool hasValue)
                         = ObtainAclFromPermission(permission, onlyFilePermissions,
                         ref existingOwners, ref id);

                        if (hasValue)
                        {
                            permissions.Add(item);
                        }
                    }
                }

                nextPageToken = permissionList?.NextPageToken;
            } while (!string.IsNullOrEmpty(nextPageToken));

            return permissions;
        }

        private (AclItem item, bool hasValue)
                    ObtainAclFromPermission(Permission permission,
                        bool onlyFilePermissions, ref List<string> existingOwners,
                        ref string id)
        {
            // The filter applies only when PermissionDetails is present. A permission without
            // details passes, and one whose details include no "file" entry is dropped.
            if (onlyFilePermissions && permission.PermissionDetails != null)
            {
                if (!permission.PermissionDetails.Any(p =>
                 p.PermissionType == PermissionTypeFile))
                {
                    return (null, false);
                }
            }

            string name = permission.Name;
            string emailAddress = permission.EmailAddress;
            string domain = permission.Domain;
            string scope = permission.Type;
            string role = permission.Role;

            // An organizer additional role overrides the base role, so that permission is handled
            // as an organizer from here on.
            if (!(permission.AdditionalRoles is null) &&
                permission.AdditionalRoles.Contains(Role.FILE_ROLE_ORGANIZER))
            {
                role = Role.FILE_ROLE_ORGANIZER;
            }

            // Owner is reported as GoogleConsts.ROLE_WRITER, so no item carries the owner role.
            if (Role.FILE_ROLE_OWNER.Equals(role))
            {
                role = GoogleConsts.ROLE_WRITER;
            }

            string user;
            if (!(string.IsNullOrEmpty(emailAddress)))
            {
                // An email address that parses as a whole number, such as "123456", names the user
                // only by id, so no item is made.
                if (long.TryParse(emailAddress, out long _))
                { //user is defined by Id only
                    _logger.Debug($"user is defined by Id only");
                    return (null, false);
                }

                user = emailAddress;
                // Compared after the substitutions above. Every match overwrites the ref id, so
                // with several matches the last one read wins.
                if (Role.FILE_ROLE_WRITER
                    .Equals(role) ||
                            Role.FILE_ROLE_OWNER
                    .Equals(role))
                {
                    _logger.Debug($"Owner {emailAddress}");
                    id = emailAddress;
                }
            }
            else if (Role.FILE_ROLE_ORGANIZER.Equals(role) ||
                        Role.FILE_ROLE_FILEORGANIZER.Equals(role))
            {
                _logger.Debug($"Ignoring Organizer role for {permission.Id}");
                if (!existingOwners.Contains(permission.Id))
                {
                    existingOwners.Add(permission.Id);
                }
                return (null, false);
            }
            else
            {
                // Without an email, the "anyone" scope keeps "anyone" as the user, and every other
                // scope uses the permission's domain.
                user = DriveAclScopeAnyone.Equals(scope) ?
                    DriveAclScopeAnyone : domain;
            }

            AclItem acl_item = new AclItem()
            {
                UserDisplayName = name,
                Role = role,
                Scope = scope,
                User = user,
                WithLink = permission.WithLink,
                PermissionId = permission.Id
            };

            // Stays null when the permission has no expiration. Otherwise it is converted to UTC.
            acl_item.ExpiryDate = permission.ExpirationDateDateTimeOffset?.UtcDateTime;

            _logger.Trace($"Acl {acl_item}");

            return (acl_item, true);
        }
    }
}
