/*
 * Maps a CSOM ListItem into an InternalSharePointItem, saves it to the item cache, and provides
 * lookups over that cache. MapSharePointItem reads identity, paths, dates, users, permissions and
 * optional metadata and versions, branching on the export and import platforms, and then calls
 * AddUpdateCache. The cache queries each build a store through DbAccessFactory with the same
 * arguments and filter by user, folder flag or unique id. Version export runs from AddVersions
 * through FileVersionUtil's filter to GetFileVersion, which names the creator through
 * ResolveUserEmail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using NLog;
using Microsoft.SharePoint.Client;
using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System.Text.RegularExpressions;
using mireza.Common.Logging;
using FileVersion = Microsoft.SharePoint.Client.FileVersion;
using ObjectSharingSettings = mireza.Migration.Core.ObjectSharingSettings;

namespace mireza.Migration.SharePoint.Common
{
    public static partial class ListItemCsomHelper
    {
        /// <summary>
        /// Shared NLog logger: MapSharePointItem writes a warning before rethrowing, while
        /// ResolveUserEmail logs an error and carries on.
        /// </summary>
        internal static Logger logger = LogManager.GetLogger($"{nameof(mireza)}.{nameof(Migration)}.{nameof(SharePoint)}.{nameof(Common)}.ListItemCsomHelper");

        /// <summary>
        /// Returns null, without caching, for a non-Google export when the item is checked out or
        /// pending; otherwise returns the filled item after it has been saved to the cache. The
        /// item's File or Folder, their ListItemAllFields and every field read here must already be
        /// loaded. Any exception is logged and rethrown, so nothing is cached on failure.
        /// </summary>
        public static InternalSharePointItem MapSharePointItem(ListItem item, List<RoleAssignment> roleAssignments, ObjectSharingSettings sharingSettings, Configuration configuration, string userId, SharePointDocumentLibrary libraryTitle, string documentDefaultView, string googleFolder, List<string> customFields)
        {
            var returnItem = new InternalSharePointItem(configuration, userId);
            Guid uniqueId;

            try
            {
                if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration)
                {
                    if (item[GoogleWorkspaceFields.UniqueId] == null)
                    {
                        // For Google exports the unique id comes only from this field; a missing
                        // value stops the mapping with the field name as the exception message.
                        throw new Exception(GoogleWorkspaceFields.UniqueId);
                    }

                    // Text that is not a GUID makes the Guid constructor throw, and the catch
                    // below rethrows that.
                    uniqueId = new Guid(item[GoogleWorkspaceFields.UniqueId].ToString());
                }
                else
                {
                    if (item[Field.CheckInItems_Status] != null && (item[Field.CheckInItems_Status].Equals(CheckInItemsStatus.Checked_Out) || item[Field.CheckInItems_Status].Equals(CheckInItemsStatus.Pending)))
                    {
                        return null;
                    }

                    // ParentId is set only on this branch; GetIdFromValue turns a value such as
                    // "{AB12}" into "ab12", which is the form compared with the library root
                    // below.
                    returnItem.ParentId = GetIdFromValue(item[Field.ParentItemID]); 
                    uniqueId = item.FileSystemObjectType == FileSystemObjectType.Folder ? item.Folder.UniqueId : item.File.UniqueId;
                }
              
                returnItem.UniqueId = uniqueId.ToString();

                returnItem.IsFolder = item.FileSystemObjectType == FileSystemObjectType.Folder;
                returnItem.ServerRelativeUrl = item.FileSystemObjectType == FileSystemObjectType.Folder ? item.Folder.ServerRelativeUrl : item.File.ServerRelativeUrl;
                // Name is the last path segment, so "/sites/a/Docs/Plan.docx" gives "Plan.docx".
                returnItem.Name = returnItem.ServerRelativeUrl.Split('/').Last();
                // The casts on Modified and Created throw if the field is null, which aborts the
                // whole mapping.
                returnItem.LastModified = (DateTime)item[Field.Modified];

                if(configuration.MigrationPlatform == MigrationPlatformExport.SharePoint)
                {
                    if (item.FieldValues.ContainsKey(Field.DocumentDescription) && item[Field.DocumentDescription] != null)
                    {
                        // The lazy pattern removes each tag, including tags that span lines, so
                        // "<p>Hi</p>" becomes "Hi"; only SharePoint exports get a description.
                        var strippedDescription = Regex.Replace(item[Field.DocumentDescription].ToString(), @"<(.|\n)*?>", string.Empty);
                        returnItem.Description = strippedDescription;
                    }
                }

                if (item.FieldValues.ContainsKey(Field.Title) && item[Field.Title] != null)
                {
                    returnItem.Title = item[Field.Title].ToString();
                }
               

                var lastModifiedBy = item[Field.Editor] as FieldUserValue;
                if (lastModifiedBy != null)
                {
                    returnItem.LastModifiedBy = GetUserEmail(lastModifiedBy);
                }

                returnItem.Created = (DateTime)item[Field.Created];
                
                var createdBy = item[Field.Author] as FieldUserValue;
                if(createdBy != null)
                {
                    returnItem.CreatedBy = GetUserEmail(createdBy);
                }

                if (configuration.MigrationPlatform == MigrationPlatformExport.SharePoint)
                {
                    // A null status gives false instead of throwing.
                    returnItem.IsOneNoteNotebook = item[Field.CheckInItems_Status]?.Equals(CheckInItemsStatus.OneNoteNotebook) ?? false;
                }

                // Folders always report size 0, and only files read File.Length.
                returnItem.FileSize = item.FileSystemObjectType == FileSystemObjectType.Folder ? 0 : item.File.Length;
                returnItem.StreamType = configuration.IsSharePointOnPremise(true) ? DocumentLocationType.SharePoint : DocumentLocationType.Google;

                if (configuration.MigrationPlatform == MigrationPlatformExport.SharePoint)
                {
                    // For files a non-empty LinkingUrl wins over FileRef, while folders always use
                    // FileRef.
                    returnItem.OriginalUriLocation = item.FileSystemObjectType == FileSystemObjectType.Folder
                    ? (string)item[Field.FileRef]
                    : string.IsNullOrEmpty(item.File.LinkingUrl)
                        ? (string)item[Field.FileRef]
                        : item.File.LinkingUrl;

                }
                else
                {
                    returnItem.OriginalUriLocation = (string)item[Field.FileRef];
                }

                returnItem.HasUniqueRoleAssignments = item.FileSystemObjectType == FileSystemObjectType.Folder ? item.Folder.ListItemAllFields.HasUniqueRoleAssignments : item.File.ListItemAllFields.HasUniqueRoleAssignments;
                returnItem.SharePointRoleAssignment = OneDriveHelper.RoleAssignments(roleAssignments);

                returnItem.StreamLocation = (string)item[Field.FileRef];

                returnItem.LibraryIdTitle = libraryTitle;

                // The Id is the folder path including the library title, joined to the name; for
                // example, the path "/Docs/A" and "Plan.docx" give "Docs/A/Plan.docx".
                returnItem.Id = BuildInternalSharePointItemId(OneDriveHelper.GetFolderPathIncludingLibraryTitle(returnItem.ServerRelativeUrl, documentDefaultView, libraryTitle.Name, configuration, googleFolder), returnItem.Name);
                
                // GetHash runs before the sharing settings, folder depth, root-level ParentId
                // change, custom fields and versions are assigned, so at this point it sees their
                // earlier values.
                returnItem.Hash = item.GetHash(configuration, returnItem);

                if(sharingSettings != null && configuration.MigrationPlatform == MigrationPlatformExport.SharePoint)
                {
                    returnItem.ObjectSharingSettings = sharingSettings;
                }

                returnItem.FolderDepth = mireza.Migration.Core.PathHelper.GetFolderDepth(returnItem.ServerRelativeUrl);
                // ParentId holds the lower-cased, brace-free form from GetIdFromValue, so the root
                // id must be stored the same way to match. When importing to SharePoint,
                // root-level items get the fixed parent "sharedDocuments" instead.
                if (libraryTitle.RootFolderUniqueId == returnItem.ParentId)
                {
                    if(configuration.MigrationPlatformImport == MigrationPlatformImport.SharePoint)
                    {
                        returnItem.ParentId = "sharedDocuments";
                    }
                    else
                    {
                        returnItem.ParentId = libraryTitle.Id; //if file within root folder, point it to library id
                    }
                }

                // Only keys listed in customFields are copied, matched case-sensitively by
                // List.Contains; the values are stored as the raw CSOM objects.
                if(configuration.SharePointDocumentMetadata && customFields != null && customFields.AnyNN())
                {
                    foreach(var fieldValue in item.FieldValues)
                    {
                        if (customFields.Contains(fieldValue.Key))
                        {
                            returnItem.CustomFields.Add(fieldValue.Key, fieldValue.Value);
                        }
                    }
                }

                // Version data is attached only when PlatformHelper allows it for this
                // configuration.
                if(PlatformHelper.ShouldMigrateVersions(configuration))
                {
                    AddVersions(returnItem, item, configuration);
                }

                // Cache Updates
                AddUpdateCache(returnItem);

            }
            catch (Exception ex)
            {
                // Rethrowing with throw keeps the original stack trace for the caller.
                logger.Warn(ex, "MapSharePointItem(ListItem item) - {0}", ex.Message);
                throw;
            }

            return returnItem;
        }
        
        /// <summary>
        /// Folders get no version data. Version starts with the current UI label as both key and
        /// value. If the file has history, FilterMajorVersionsWithLabels chooses the labels to
        /// export from PreviousDocumentVersions and the current label. Each chosen label that is
        /// found among the file's versions becomes a FileVersionExport, and the value half of
        /// Version is replaced with the dropped version the filter returns. With no history,
        /// Version keeps the current label twice.
        /// </summary>
        private static void AddVersions(InternalSharePointItem internalItem, ListItem item, Configuration configuration)
        {
            if(internalItem.IsFolder)
            {
                return;
            }

            internalItem.Version = new KeyValuePair<string, string>(item.File.UIVersionLabel, item.File.UIVersionLabel);
            internalItem.CheckInComment = item.File.CheckInComment; 
           
            var versions = item.File.Versions;

            if (!versions.Any())
            {
                return;
            }

            var (droppedVersion, versionLabels) = mireza.Common.FileVersionUtil.FilterMajorVersionsWithLabels(versions.Select(v => v.VersionLabel).ToList(), configuration.PreviousDocumentVersions, internalItem.Version.Key);

            foreach (var label in versionLabels)
            {
                // Labels are compared with ordinal, case-sensitive Equals, and a label with no
                // matching site version is skipped.
                var siteVersion = versions.FirstOrDefault(v => v.VersionLabel.Equals(label.Key));
                if (siteVersion != null)
                {
                    var exportVersion = GetFileVersion(siteVersion, internalItem, label);
                    internalItem.Versions.Add(exportVersion);
                }
            }

            internalItem.Version = new KeyValuePair<string, string>(internalItem.Version.Key, droppedVersion);
        }

        /// <summary>
        /// Returns null for folders or a null version. The label key is stored as Version and its
        /// value as VersionLabel, and the id joins the item's unique id to the site label, e.g.
        /// "ab12~v~2.0".
        /// </summary>
        private static FileVersionExport GetFileVersion(FileVersion item, InternalSharePointItem internalItem, KeyValuePair<string, string> label)
        {
            if(internalItem.IsFolder || item == null)
            {
                return null;
            }

            string userEmail = ResolveUserEmail(item);

            //Build FileVersion
            var version = new FileVersionExport()
            {
                CheckInComment = string.IsNullOrEmpty(item.CheckInComment) ? string.Empty : item.CheckInComment,
                Size = item.Size,
                CreatedBy = userEmail,
                Created = item.Created,
                VersionLabel = label.Value,
                Version = label.Key,
                Id = $"{internalItem.UniqueId}~v~{item.VersionLabel}",
            };

            return version;
        }

        /// <summary>
        /// Prefers Email, then UserPrincipalName, then LoginName, and falls back to empty only when
        /// both of those are null; an empty UserPrincipalName is returned as it is. Any exception
        /// is logged and whatever was read before it is returned, which can be null when Email was
        /// null.
        /// </summary>
        private static string ResolveUserEmail(FileVersion item)
        {
            var userEmail = string.Empty;
            try
            {
                userEmail = item.CreatedBy?.Email;
                if (string.IsNullOrEmpty(userEmail))
                {
                    userEmail = item.CreatedBy?.UserPrincipalName ?? item.CreatedBy?.LoginName ?? string.Empty;
                }
            } catch (Exception ex)
            {
                logger.Error(ex, "GetFileVersion(FileVersion item) - {0}", ex.Message);
            }

            return userEmail;
        }

        /// <summary>
        /// Null stays null; any other value is lower-cased and has braces trimmed from both ends.
        /// </summary>
        private static string GetIdFromValue(object item)
        {
            if (item == null)
            {
                return null;
            }

            return item.ToString().ToLower().Trim('{', '}');
        }
        
        /// <summary>
        /// Unlike ResolveUserEmail this has no name fallback: a null value or an empty Email gives
        /// an empty string.
        /// </summary>
        private static string GetUserEmail(FieldUserValue fieldUserValue)
        {
            if (fieldUserValue == null)
            {
                return string.Empty;
            }

            if(!string.IsNullOrEmpty(fieldUserValue.Email))
            {
                return fieldUserValue.Email;
            }

            return string.Empty;
        }

        /// <summary>
        /// Joins the path and name with one slash and then removes all leading slashes. ("/Docs/A",
        /// "x.txt") gives "Docs/A/x.txt", an empty name leaves "Docs/A", and a null path with
        /// "x.txt" gives "x.txt".
        /// </summary>
        public static string BuildInternalSharePointItemId(string serverRelativeUrl, string lastFolderName)
        {
            if (!string.IsNullOrEmpty(lastFolderName))
            {
                lastFolderName = "/" + lastFolderName; 
            }
            else
            {
                lastFolderName = string.Empty;
            }

            serverRelativeUrl = serverRelativeUrl + lastFolderName;
                serverRelativeUrl = serverRelativeUrl.TrimStart('/');

            return serverRelativeUrl;
        }

        /// <summary>
        /// A null or empty id returns null without touching the store; otherwise the store fills a
        /// fresh item by id, and a failed load also returns null.
        /// </summary>
        public static InternalSharePointItem GetInternalSharePointItem(string id, Configuration configuration, string userId)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            var item = new InternalSharePointItem(configuration, userId);
            IDbAccess dbaccess = DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId, true, false, false);

            var result = dbaccess.Load(item, id);

            if (!result)
            {
                return null;
            }

            return item;
        }
        
        /// <summary>
        /// A null item is ignored, which covers the null that MapSharePointItem can produce.
        /// </summary>
        public static void AddUpdateCache(InternalSharePointItem item)
        {
            if (item == null)
            {
                return;
            }

            item.Save(true);
        }

        /// <summary>
        /// Filters on UserId and IsFolder and sorts ascending on each named column in the order
        /// given; with no columns, no paging object is passed at all. The sequence from
        /// GetObjectsDeferred is returned without being materialized here.
        /// </summary>
        public static IEnumerable<InternalSharePointItem> GetSharePointItemsFromCache(bool isFolder, List<string> sortColumns, string userId, Configuration configuration)
        {
            var constraints = new List<DbConstraint>()
            {
                new DbConstraint()
                {
                    Name = nameof(InternalSharePointItem.UserId),
                    Value = userId,
                },
                new DbConstraint()
                {
                    Name = nameof(InternalSharePointItem.IsFolder),
                    Value = isFolder,
                }
            };

            Paging paging = null;
            if(sortColumns != null && sortColumns.AnyNN())
            {
                paging = new Paging();
                foreach (var col in sortColumns)
                {
                    paging.SortColumns.Add(new SortColumn()
                    {
                        ColumnName = col,
                        SortDirection = SortDirection.Asc
                    });
                }
            }

            var dbaccess = DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId, true, false, false);

            return dbaccess.GetObjectsDeferred<InternalSharePointItem>(
                constraints: constraints,
                paging: paging);
        }

        /// <summary>
        /// returns item ids based on sort columns and constraints
        /// </summary>
        /// <param name="isFolder"></param>
        /// <param name="sortColumns"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetSharePointItemKeysCache(bool isFolder, List<string> sortColumns, string userId, Configuration configuration)
        {
            // Uses the same UserId and IsFolder filter as GetSharePointItemsFromCache, given as a
            // dictionary; an empty sort list, not null, is passed when no columns are named.
            var constraints = new Dictionary<string, object>()
            {
                { nameof(InternalSharePointItem.UserId), userId },
                { nameof(InternalSharePointItem.IsFolder), isFolder }
            };

            var sort = new List<SortColumn>();
            if (sortColumns != null && sortColumns.AnyNN())
            {
                foreach (var col in sortColumns)
                {
                    sort.Add(new SortColumn()
                    {
                        ColumnName = col,
                        SortDirection = SortDirection.Asc
                    });
                }
            }

            var dbaccess = DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId, true, false, false);

            return dbaccess.GetEntriesOrdered<InternalSharePointItem>(
                constraints: constraints,
                sortColumns: sort).Select(entry => entry.Id);

        }

        /// <summary>
        /// Clears the store the factory returns for this configuration and user id.
        /// </summary>
        public static void Clear(Configuration configuration, string userId)
        {
            var dbaccess = DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId, true, false, false);
            dbaccess.Clear();
        }

        /// <summary>
        /// importName is passed as the store's user id; the first item with this UniqueId is
        /// returned, or null.
        /// </summary>
        public static InternalSharePointItem GetInternalSharePointItemByUniqueId(Configuration configuration, string importName, string uniqueId)
        {
            var constraint = new List<DbConstraint>()
            {
                new DbConstraint()
                {
                    Name = nameof(InternalSharePointItem.UniqueId),
                    Value = uniqueId,
                }
            };

            return GetSharePointItemByConstraint(configuration, importName, constraint);
        }

        /// <summary>
        /// A null result from the store gives null; otherwise the first match is returned, or null
        /// when nothing matches.
        /// </summary>
        private static InternalSharePointItem GetSharePointItemByConstraint(Configuration configuration, string userId, List<DbConstraint> constraint)
        {
            var dbaccess = DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), userId, true, false, false);
            var items = dbaccess.GetObjectsDeferred<InternalSharePointItem>(
                    constraints: constraint,
                    paging: null);

            if(items == null)
            {
                return null;
            }

            return items.FirstOrDefault();
        }
    }
}
