/*
 * Static helpers for migrating content into Dropbox. They build web links and folder paths from
 * item data, translate between role constants and Dropbox access levels, and define and read a
 * property template that stamps migrated items with their source location, content hash and app
 * version. The ACL helpers rewrite user domains and split source and destination ACL lists into
 * add, update and remove sets. The rest trace arguments as JSON and classify Dropbox exceptions.
 * The only shared state is the static logger, and none of the methods need to be called in a
 * particular order.
 */
using mireza.Common;
using mireza.Migration.Core;
using Dropbox.Api;
using Dropbox.Api.FileProperties;
using Dropbox.Api.Sharing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Dropbox
{
    public class DropboxHelper
    {
        #region Logging
        private static readonly NLog.Logger _log = NLog.LogManager.GetLogger(nameof(mireza.Migration.Dropbox.DropboxHelper));
        #endregion

        public static string BuildFileLink(string path, string fileName)
        {
            return $"{"https://www.dropbox.com"}{GetParent(path)}?prev_focus_name={Uri.EscapeDataString(fileName ?? string.Empty)}";
        }

        /// <summary>
        /// Returns the text before the last slash, falling back to the root: "/A/b" gives "/A",
        /// "/b" gives "/", "b" (no slash) gives "/", and null or empty gives "/". A trailing slash
        /// is cut, so "/A/" gives "/A".
        /// </summary>
        public static string GetParent(string pathDisplay)
        {
            if (string.IsNullOrEmpty(pathDisplay))
            {
                return "/";
            }

            var index = pathDisplay.LastIndexOf('/');

            if (index > -1)
            {
                var parent = pathDisplay.Substring(0, index);
                return !string.IsNullOrEmpty(parent) ? parent : "/";
            }
            else
            {
                return "/";
            }
        }



        /// <summary>
        /// Null means there is no Dropbox access level for the role, so callers must handle it.
        /// Only the commenter and writer constants map (to Viewer and Editor); the reader constant,
        /// unknown roles and null or empty input all return null after a debug log.
        /// </summary>
        public static AccessLevel GetAccessLevel(string role)
        {
            if (string.IsNullOrEmpty(role))
            {
                _log.Debug("Null or empty role in GetAccessLevel ");
                return null;
            }
            else if (role == CloudPlatform.GOOGLE_DRIVE_COMMENTER)
            {
                return AccessLevel.Viewer.Instance;
            }
            else if (role == CloudPlatform.GOOGLE_DRIVE_WRITER)
            {
                return AccessLevel.Editor.Instance;
            }
            else if (role == CloudPlatform.GOOGLE_DRIVE_READER)
            {
                _log.Debug("Mapping GDRIVE READER to Dropbox VIEWER");
                return null;
            }
            else
            {
                _log.Debug($"No access mapping found for {role}");
                return null;
            }
        }

        /// <summary>
        /// This is not an exact inverse of GetAccessLevel: Owner maps to the reader constant,
        /// Viewer and ViewerNoComment both map to commenter, and Other or unmatched levels give
        /// null. A null accessLevel is not checked and would throw on the first property access.
        /// </summary>
        public static string GetScopeFromAccessLevel(AccessLevel accessLevel)
        {
            if (accessLevel.IsEditor)
                return CloudPlatform.GOOGLE_DRIVE_WRITER;
            else if (accessLevel.IsOther)
                return null;
            else if (accessLevel.IsOwner)
                return CloudPlatform.GOOGLE_DRIVE_READER;
            else if (accessLevel.IsViewer)
                return CloudPlatform.GOOGLE_DRIVE_COMMENTER;
            else if (accessLevel.IsViewerNoComment)
                return CloudPlatform.GOOGLE_DRIVE_COMMENTER;
            else
                return null;
        }

        /// <summary>
        /// The value FolderPathHelper.LastOrDefault takes from FolderNames is the base path. For a
        /// folder, Title is appended unless getParent is set, e.g. "/Docs" and "X" give "/Docs/X".
        /// A file returns the folder path itself.
        /// </summary>
        public static string GetPathFromInternalDocument(InternalDocument internalDocument, bool getParent = false)
        {
            ThrowIf.Argument.IsNull(internalDocument, "InternalDocument can not be null");
            string path = null;

            if (internalDocument.FolderNames != null)
            {
                if (internalDocument.IsFolder)
                {
                    if (getParent)
                        path = FolderPathHelper.LastOrDefault<string>(internalDocument.FolderNames);
                    else
                        path = FolderPathHelper.LastOrDefault<string>(internalDocument.FolderNames) + System.IO.Path.AltDirectorySeparatorChar + internalDocument.Title;
                }
                else
                {
                    path = FolderPathHelper.LastOrDefault<string>(internalDocument.FolderNames) ?? string.Empty;
                }
            }

            // Covers null FolderNames and a folder whose base is null with getParent set, so both
            // end as "/" after the next step.
            if (path == null)
            {
                path = string.Empty;
            }

            // Guarantees a leading slash: "Docs/X" becomes "/Docs/X" and "" becomes "/".
            path = !path.StartsWith("/") ? System.IO.Path.AltDirectorySeparatorChar + path : path;
            return path;
        }

        /// <summary>
        /// Declares the migration template with three string fields, using each constant as both
        /// name and description. The field names must stay equal to the keys that
        /// BuildDocumentProperty writes and GetMetadataFields reads, or stamped values will not
        /// line up.
        /// </summary>
        public static AddTemplateArg BuildZenroVoDropboxTemplate()
        {
            var ptype = new PropertyType();

            var fields = new List<PropertyFieldTemplate>()
            {
                 new PropertyFieldTemplate(
                     CloudProperties.MIGRATION_SOURCE_ID,
                     CloudProperties.MIGRATION_SOURCE_ID,
                     PropertyType.String.Instance),

                 new PropertyFieldTemplate(
                     CloudProperties.MIGRATION_HASH,
                     CloudProperties.MIGRATION_HASH,
                     PropertyType.String.Instance),

                 new PropertyFieldTemplate(
                     CloudProperties.MIGRATION_VERSION,
                     CloudProperties.MIGRATION_VERSION,
                     PropertyType.String.Instance)
            };

            var template = new AddTemplateArg(CloudProperties.MIGRATION_METADATA_TEMPLATE_NAME, CloudProperties.MIGRATION_METADATA_TEMPLATE_NAME, fields);

            return template;
        }

        #region Properties
        /// <summary>
        /// Stamps an item with its original location, hash and the running app version under the
        /// template's field names. An empty templateId or null document is rejected by the ThrowIf
        /// checks before anything is built.
        /// </summary>
        public static PropertyGroup BuildDocumentProperty(InternalDocument internalDocument, string templateId)
        {
            ThrowIf.Argument.IsEmpty(templateId, $"{nameof(templateId)} is null or empty");
            ThrowIf.Argument.IsNull(internalDocument, $"{nameof(internalDocument)} is null or empty");

            var zenroVoProperties = new Dictionary<string, string>()
            {
                { CloudProperties.MIGRATION_SOURCE_ID, internalDocument.OriginalLocation },
                { CloudProperties.MIGRATION_HASH, internalDocument.Hash },
                { CloudProperties.MIGRATION_VERSION, VersionHelper.GetAppVersionString() }
            };

            return BuildPropertyGroup(zenroVoProperties, templateId);
        }

        /// <summary>
        /// Creates one PropertyField per dictionary entry, in enumeration order. The keys are not
        /// checked against the template, and a null dictionary would throw in the loop.
        /// </summary>
        public static PropertyGroup BuildPropertyGroup(Dictionary<string, string> properties, string templateId)
        {
            List<PropertyField> propertyFields = new List<PropertyField>();

            foreach (var property in properties)
            {
                propertyFields.Add(new PropertyField(property.Key, property.Value));
            }

            return new PropertyGroup(templateId, propertyFields);
        }


        /// <summary>
        /// Reads the migration stamp back from every group. Fields missing from all groups stay
        /// null. templateId is only validated and is not used to filter groups, so when groups
        /// repeat a field, the last one wins.
        /// </summary>
        public static InternalDropboxItem GetZenroVoMetadata(Configuration configuration, string userId, IList<PropertyGroup> propertyGroup, string templateId)
        {

            ThrowIf.Argument.IsEmpty(templateId, $"{nameof(templateId)} is null or empty");
            ThrowIf.Argument.IsNull(propertyGroup, nameof(propertyGroup));

            string fileHash = null;
            string zenroVoVersion = null;
            string uniqueSourceRef = null;

            foreach (var propertyGroupItem in propertyGroup)
            {
                GetMetadataFields(ref fileHash, ref zenroVoVersion, ref uniqueSourceRef, propertyGroupItem);
            }


            return new InternalDropboxItem(configuration, userId)
            {
                ZenroVoHash = fileHash,
                ZenroVoVersion = zenroVoVersion,
                ZenroVoUniqueSourceRef = uniqueSourceRef
            };
        }

        /// <summary>
        /// The ref parameters let the caller carry values across several groups. A value is
        /// overwritten only when a field with that exact, case-sensitive name appears. Null groups
        /// and groups with null Fields leave the values unchanged.
        /// </summary>
        public static void GetMetadataFields(ref string fileHash, ref string zenroVoVersion, ref string uniqueSourceRef, PropertyGroup propertyGroup)
        {
            if (propertyGroup != null && propertyGroup.Fields != null)
            {
                foreach (var field in propertyGroup.Fields)
                {
                    if (CloudProperties.MIGRATION_HASH.Equals(field.Name))
                    {
                        fileHash = field.Value;
                    }

                    if (CloudProperties.MIGRATION_SOURCE_ID.Equals(field.Name))
                    {
                        uniqueSourceRef = field.Value;
                    }

                    if (CloudProperties.MIGRATION_VERSION.Equals(field.Name))
                    {
                        zenroVoVersion = field.Value;
                    }
                }
            }
        }
        #endregion

        #region Acl Conversion/Replacements
        /// <summary>
        /// Returns new AclItem objects with the user passed through DomainReplacer under
        /// AlwaysReplaceEmail. The other listed properties are copied as they are, and any property
        /// not listed here keeps its default.
        /// </summary>
        public static List<AclItem> AclsWithDomainReplacements(List<AclItem> aclsToUpdate, Configuration configuration, string itemId)
        {
            var replacedAcls = new List<AclItem>();

            foreach (var acl in aclsToUpdate)
            {
                var user = acl.User;
                DomainReplacer.ReplaceDomainAddreses(ref user, Core.DomainReplacementType.AlwaysReplaceEmail, configuration, acl);

                _log.Debug($"User domain replacements - orginal: {acl.User} | new: {user} | {itemId}");

                replacedAcls.Add(new AclItem
                {
                    ExpiryDate = acl.ExpiryDate,
                    PermissionId = acl.PermissionId,
                    Role = acl.Role,
                    Scope = acl.Scope,
                    WithLink = acl.WithLink,
                    User = user,
                    UserDisplayName = acl.UserDisplayName
                });
            }

            return replacedAcls;
        }

        /// <summary>
        /// Diffs ACLs by user, compared case-insensitively. Destination users absent from the
        /// source go to remove, source users absent from the destination go to add, and users
        /// present on both sides with differing entries go to update with the source entry.
        /// Example: source {a:writer, b:commenter} and destination {a:commenter, c:writer} give
        /// remove {c}, add {b}, update {a:writer}. The destination list passed in is changed in
        /// place.
        /// </summary>
        public static void GetFinalAcls(Configuration configuration, List<AclItem> source, List<AclItem> destination, out List<AclItem> remove, out List<AclItem> update, out List<AclItem> add, string itemId)
        {
            _log.Debug($">GetFinalAcls {itemId}");

            remove = new List<AclItem>();
            update = new List<AclItem>();

            //Build the ADD and Remove Lists
            add = new List<AclItem>();

            // A null list is treated as empty. Non-null lists first go through
            // EntryHelpers.RemoveRoleAcls, which receives the caller's own list objects.
            if (destination == null)
            {
                destination = new List<AclItem>();
            }
            else
            {
                EntryHelpers.RemoveRoleAcls(destination);
            }

            if (source == null)
            {
                source = new List<AclItem>();
            }
            else
            {
                EntryHelpers.RemoveRoleAcls(source);
            }
            #region Remove

            // any destination item that is NOT in the source needs to be removed
            var toRemove = destination.Where(x => !source.Any(a => a.User.Equals(x.User, StringComparison.OrdinalIgnoreCase))).ToList();

            // Add the items to the list
            remove.AddRange(toRemove);

            // remove the Remove list from the Destination list
            // any destination item that is NOT in the Source Document will be removed
            destination.RemoveAll(item => toRemove.Contains(item));

            #endregion Remove

            #region Add
            //merge the PermissionsCollection

            //any source items that are not in the destination need to be ADDed
            add.AddRange(source.Where(x => !destination.Any(a => a.User.Equals(x.User, StringComparison.OrdinalIgnoreCase))));

            // remove the items that are identical in the source - leaves the destination with only items whose permissions differ
            //So we can see what permissions can be updated on the file.
            destination.RemoveAll(item => source.Contains(item));

            #endregion Add

            #region Update

            // - any destination document that has a change in the ACL will need todo a file permission update.
            var roleChangeList = destination.Except(source).ToList();
            foreach (var aclItemInDestinationWithDifferences in roleChangeList)
            {
                // This lookup compares users case-insensitively, like remove and add.
                // The source entry is taken because it holds the wanted state.
                var rsp = source.FirstOrDefault(x => !string.IsNullOrEmpty(x.User) && x.User.Equals(aclItemInDestinationWithDifferences.User, StringComparison.OrdinalIgnoreCase));

                // An entry with no source match whose user is non-empty is skipped. After the
                // remove step every remaining destination user has a source entry, unless that
                // source user is null or empty.
                if (rsp != null)
                {
                    update.Add(rsp);
                }
            }
            #endregion

            // Each list is logged through AclItem's string form. "Matched" is the whole filtered
            // source, and "DrivePers" is what is left of the destination after the diff.
            _log.Debug($"{itemId} OutPutList:Matched: {string.Join(",", source.Select(x => x))}");
            _log.Debug($"{itemId} OutPutList:DrivePers: {string.Join(",", destination.Select(x => x))}");
            _log.Debug($"{itemId} OutPutList:Add: {string.Join(",", add.Select(x => x))}");
            _log.Debug($"{itemId} OutPutList:Update: {string.Join(",", update.Select(x => x))}");
            _log.Debug($"{itemId} OutPutList:Remove: {string.Join(",", remove.Select(x => x))}");
        }
        #endregion
        /// <summary>
        /// Serializes the object to JSON at Trace level, skipping nulls by default and ignoring
        /// reference loops. Any failure, including a null argument, is logged as a warning and
        /// never thrown. Serialization runs even when Trace logging is off.
        /// </summary>
        public static void OutputArgumentsToTrace(object serializeObject, NullValueHandling nullValueHandling = NullValueHandling.Ignore)
        {
            try
            {
                ThrowIf.Argument.IsNull(serializeObject, nameof(serializeObject));
                var argument = JsonConvert.SerializeObject(serializeObject, new JsonSerializerSettings { NullValueHandling = nullValueHandling, ReferenceLoopHandling = ReferenceLoopHandling.Ignore });

                _log.Trace($"{serializeObject.GetType().Name}:{argument}");
            }
            catch (Exception ex)
            {
                _log.Warn(ex, $"Exception while serializing object: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds a probe entry with the reader role, user scope and the given email, and compares
        /// it with AclItem.Equals. This ties ownership to the reader constant, just as
        /// GetScopeFromAccessLevel maps Owner to reader.
        /// </summary>
        public static bool IsUserOwner(AclItem aclItem, string userEmail)
        {
            if (aclItem == null || string.IsNullOrEmpty(userEmail))
            {
                return false;
            }

            var aclItemOwner = new AclItem
            {
                Role = CloudPlatform.GOOGLE_DRIVE_READER,
                Scope = CloudPlatform.GOOGLE_DRIVE_USER,
                User = userEmail
            };

            return aclItemOwner.Equals(aclItem);
        }

        /// <summary>
        /// An input that is not a valid email is treated as a bare name and gets "@" and the domain
        /// appended. If the result is still invalid, for example because the domain is empty, a
        /// plain Exception is thrown.
        /// </summary>
        public static string CheckCreateEmailAddress(string email, string domain)
        {
            if (!email.IsValidEmail())
            {
                email = $"{email}@{domain}";
                if (!email.IsValidEmail())
                {
                    throw new Exception($"{email} is not valid! (this should not have happened - make sure internaluser domain is set and source user contains a anem part)");
                }
            }

            return email;
        }

        #region Exception-Handling
        /// <summary>
        /// Only one level of AggregateException is unwrapped, through its first inner exception.
        /// The result is true only for a poll ApiException whose error is InternalError.
        /// </summary>
        public static bool IsInternalErrorPollingError(Exception ex)
        {
            if (ex == null)
                return false;

            if (ex is AggregateException aexception)
                ex = aexception.InnerException;

            if (ex is DropboxException dest)
            {
                if (dest is global::Dropbox.Api.ApiException<global::Dropbox.Api.Async.PollError> dext)
                {
                    return dext.ErrorResponse.IsInternalError;
                }
            }

            return false;
        }

        /// <summary>
        /// If there is a conflict with trying to create a folder that already exists.
        /// </summary>
        public static bool IsFolderConflict(Exception ex)
        {
            if (ex == null)
                return false;

            // Unwraps one level, as in IsInternalErrorPollingError, since async Dropbox calls may
            // surface errors wrapped this way.
            if (ex is AggregateException aexception)
                ex = aexception.InnerException;

            var dex = ex as DropboxException ?? null;

            // True only for a CreateFolderError whose path error is a conflict. Any other
            // exception type gives false.
            return dex != null && dex is global::Dropbox.Api.ApiException<global::Dropbox.Api.Files.CreateFolderError> && (dex as global::Dropbox.Api.ApiException<global::Dropbox.Api.Files.CreateFolderError>).ErrorResponse.AsPath.Value.IsConflict;

        }

        #endregion
    }
}
