/*
 * Extension helpers for SharePoint client lists, list items and role-assignment collections used
 * during migration. The two field checks each send one request through the list's client context,
 * so any requests already queued on that context run with them. The GetHash overloads build a
 * string from modification ticks, permission signatures and parent or size data, then pass it to
 * StringUtil.SHA1, so a change in any appended piece changes the hashed input. Both Acls methods
 * sort by login name and then by role definition id, so the server's return order does not affect
 * the signature.
 */
using mireza.Common;
using mireza.Migration.Core;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace mireza.Migration.SharePoint.Common {

    public static class OneDriveExtensions {

        /// <summary>
        /// Compares against InternalName, not the display title, and throws for a null or empty
        /// name.
        /// </summary>
        public static bool FieldExistsByName(this Microsoft.SharePoint.Client.List list, string fieldName) {

            if (string.IsNullOrEmpty(fieldName)) {
                throw new ArgumentNullException(nameof(fieldName));
            }

            var fields = list.Fields;

            // LoadQuery filters on the server and fills a separate result set, which holds data
            // only after ExecuteQuery; list.Fields itself stays unloaded.
            IEnumerable<Field> fieldsQuery = list.Context.LoadQuery(fields.Where(f => f.InternalName == fieldName));
            list.Context.ExecuteQuery();

            return fieldsQuery.FirstOrDefault() != null;
        }

        /// <summary>
        /// Loads the whole field collection and searches it in memory, so Guid.Empty is not
        /// rejected and returns true only if some field has that id.
        /// </summary>
        public static bool FieldExistsById(this Microsoft.SharePoint.Client.List list, Guid fieldId) {
            var fields = list.Fields;

            list.Context.Load(fields);
            list.Context.ExecuteQuery();

            return fields.Any(f => f.Id == fieldId);
        }

        /// <summary>
        /// For each binding that is not Reader, appends Title, Email, LoginName and the role
        /// definition id with no separator. A null list gives an empty string, and entries without
        /// a member or login name are skipped. For example, a member with bindings of ids 5 and 3
        /// is written twice, the 3 entry first.
        /// </summary>
        public static string Acls(this List<SharePointRoleAssignment> roleAssignments) {
            StringBuilder stringBuilder = new StringBuilder();

            if (roleAssignments != null) {
                foreach (SharePointRoleAssignment roleAssignment in roleAssignments.Where(x => x != null && x.Member != null && x.Member.LoginName != null).OrderBy(x => x.Member.LoginName)) {
                    if (roleAssignment.RoleDefinitionBindings != null) {
                        foreach (SharePointRoleAssignment.RoleDefinition roleDefinition in roleAssignment.RoleDefinitionBindings.OrderBy(x => x.Id)) {
                            if (roleDefinition.RoleTypeKind != SharePointRoleType.Reader) {
                                SharePointUser bindingMember = roleAssignment.Member;
                                if (bindingMember != null) {
                                    stringBuilder.Append(bindingMember.Title);
                                    stringBuilder.Append(bindingMember.Email);
                                    stringBuilder.Append(bindingMember.LoginName);
                                    stringBuilder.Append(roleDefinition.Id);
                                }
                            }
                        }
                    }
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Mirrors the overload above for CSOM objects, but skips Guest bindings instead of Reader
        /// ones, and only members that are User contribute, so group assignments add nothing. This
        /// method sends no request, so role assignments, members and bindings must already be
        /// loaded on the list.
        /// </summary>
        private static string Acls(List list) {
            if (list is null) {
                return string.Empty;
            }
            StringBuilder stringBuilder = new StringBuilder();

            if (list.RoleAssignments is null) {
                return stringBuilder.ToString();
            }

            foreach (RoleAssignment roleAssignment in list.RoleAssignments.Where(x => x != null && x.Member != null && x.Member.LoginName != null).OrderBy(x => x.Member.LoginName)) {
                if (roleAssignment != null && roleAssignment.RoleDefinitionBindings != null) {

                    foreach (RoleDefinition roleDefinition in roleAssignment.RoleDefinitionBindings.OrderBy(x => x.Id)) {
                        if (roleDefinition.RoleTypeKind != RoleType.Guest) {
                            if (roleAssignment.Member is User bindingMember) {
                                stringBuilder.Append(bindingMember.Title);
                                stringBuilder.Append(bindingMember.Email);
                                stringBuilder.Append(bindingMember.LoginName);
                                stringBuilder.Append(roleDefinition.Id);
                            }
                        }
                    }
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// A null path becomes an empty string, not "/"; for example, "docs/a" becomes "/docs/a"
        /// and "/docs" is returned unchanged.
        /// </summary>
        public static string EnsureStartsWithSlash(this string path) {

            if (path == null) {
                return string.Empty;
            }

            if (!path.StartsWith("/")) {
                path = "/" + path;
            }

            return path;
        }

        /// <summary>
        /// Cuts at the last underscore, so "abc_def_x" becomes "abc_def"; an id without an
        /// underscore is returned as is.
        /// </summary>
        public static string RemoveUserTagFromDocId(this string id) {
            ThrowIf.Argument.IsEmpty(id, nameof(id));

            int offset = id.LastIndexOf('_');
            if (offset != -1) {
                id = id.Remove(offset);
            }
            return id;
        }

        /// <summary>
        /// Gives back a hashed string out of the list's last item modification date and its permissions.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns>A string containing the list hash.</returns>
        public static string GetHash(this List list) {
            if (list is null) {
                return string.Empty;
            }
            StringBuilder stringBuilder = new StringBuilder();

            // Ticks have 100-nanosecond resolution, so any update to the last-modified date
            // changes the hash input.
            stringBuilder.Append(Convert.ToDateTime(list.LastItemModifiedDate).Ticks);

            stringBuilder.Append(Acls(list));

            return StringUtil.SHA1(stringBuilder.ToString());
        }

        /// <summary>
        /// Gives back a hashed string out of the item's last modification date, its permissions and its parent.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>A string containing the item hash.</returns>
        public static string GetHash(this InternalSharePointItem item) {
            if (item is null) {
                return string.Empty;
            }
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(Convert.ToDateTime(item.LastModified).Ticks);

            // AclItems is appended through its string form.
            stringBuilder.Append(item.AclItems);

            stringBuilder.Append(item.ParentId);

            return StringUtil.SHA1(stringBuilder.ToString());
        }

        /// <summary>
        /// Gives back a hashed string out of the list item's permissions and modification data.
        /// </summary>
        /// <param name="item">The list item.</param>
        /// <param name="configuration">The migration configuration.</param>
        /// <param name="sharePointItem">The item holding the role assignments and parent.</param>
        /// <returns>A string containing the item hash.</returns>
        public static string GetHash(this ListItem item, Configuration configuration, InternalSharePointItem sharePointItem) {

            // None of item, configuration or sharePointItem is null-checked here.
            StringBuilder stringBuilder = new StringBuilder();

            // For SharePoint and Google Drive sources, uses the unique-permission flag of the
            // underlying file or folder plus the metadata-changed text. This branch leaves out
            // ParentId, while the other branch includes it, so there a move alone changes the
            // hash.
            if (configuration.MigrationPlatform == MigrationPlatformExport.SharePoint || configuration.MigrationPlatform == MigrationPlatformExport.GoogleDrive) {
                if (item.FileSystemObjectType == FileSystemObjectType.File) {
                    stringBuilder.Append(item.File.ListItemAllFields.HasUniqueRoleAssignments);
                } else if (item.FileSystemObjectType == FileSystemObjectType.Folder) {
                    stringBuilder.Append(item.Folder.ListItemAllFields.HasUniqueRoleAssignments);
                }

                // The size is appended only when the field holds a value.
                if (item["File_x0020_Size"] != null) {
                    stringBuilder.Append(item["File_x0020_Size"]);
                }

                // If the key is missing, FirstOrDefault yields a default pair whose Value is null,
                // and appending null adds nothing.
                var hasFileMetadataChanges = item.FieldValuesAsText.FieldValues.FirstOrDefault(x => x.Key.Equals("FileMetadataChanged")).Value;
                stringBuilder.Append(hasFileMetadataChanges);

                stringBuilder.Append(Acls(sharePointItem.SharePointRoleAssignment));

            } else {
                // Uses the list item's own unique-permission flag instead of the file's or
                // folder's.
                stringBuilder.Append(item.HasUniqueRoleAssignments);

                if (item["File_x0020_Size"] != null) {
                    stringBuilder.Append(item["File_x0020_Size"]);
                }

                stringBuilder.Append(Acls(sharePointItem.SharePointRoleAssignment));

                stringBuilder.Append(sharePointItem.ParentId);

            }

            return StringUtil.SHA1(stringBuilder.ToString());
        }

    }
}
