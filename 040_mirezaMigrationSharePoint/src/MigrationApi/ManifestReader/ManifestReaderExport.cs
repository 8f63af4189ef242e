/*
 * Reads the objects of an exported SharePoint deployment manifest and turns them into cached
 * InternalSharePointItem records. During an environment scan it instead builds report items and
 * hands them to a caller-supplied delegate. SaveManifest walks the manifest objects once and
 * switches on each wrapped item type. Document libraries fill two lookup dictionaries, list items
 * add permissions and a change hash to an item already in the cache, and files and folders are
 * matched to their library before the scan or migration helpers build them. The dictionaries
 * persist across calls on one instance, and all permission data comes from the IOneDriveCsom given
 * to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.MigrationApi.EnvironmentScan;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using NLog;
using Pri.LongPath;
using DocumentLibrary = mireza.Migration.SharePoint.DeploymentManifest.SPDocumentLibrary;
using SPField = mireza.Migration.SharePoint.DeploymentManifest.SPField;
using SPFieldCollection = mireza.Migration.SharePoint.DeploymentManifest.SPFieldCollection;
using SPFile = mireza.Migration.SharePoint.DeploymentManifest.SPFile;
using SPFolder = mireza.Migration.SharePoint.DeploymentManifest.SPFolder;
using SPGenericObject = mireza.Migration.SharePoint.DeploymentManifest.SPGenericObject;
using SPList = mireza.Migration.SharePoint.DeploymentManifest.SPList;
using SPListItem = mireza.Migration.SharePoint.DeploymentManifest.SPListItem;

namespace mireza.Migration.SharePoint.MigrationApi.ManifestReader {
    public class ManifestReaderExport : ManifestReaderBase {
        private static readonly Logger _log = LogManager.GetLogger(nameof(ManifestReaderExport));
        /// <summary>
        /// Maps a library Id to its report list. GetList also stores misses here as null, so a
        /// library that cannot be found is searched for and logged once per id.
        /// </summary>
        private readonly Dictionary<string, InternalSharePointList> _docLibraries = new Dictionary<string, InternalSharePointList>();
        private readonly IOneDriveCsom _oneDriveCsom;
        /// <summary>
        /// AddDocumentLibraryToCache fills this with root folder id to library Id.
        /// GetDocumentLibRootFolderIdById also stores its fallback results here, keyed by the id it
        /// was asked about.
        /// </summary>
        private readonly Dictionary<string, string> _rootFolderIds = new Dictionary<string, string>();

        /// <summary>
        /// Computed once from the configured import platform and passed to
        /// OneDriveHelper.AddAclItems when role assignments become ACL items.
        /// </summary>
        private readonly bool isGoogleImport;

        public ManifestReaderExport(Configuration configuration, IOneDriveCsom oneDriveCsom, string importName, bool deleteDownloadedFiles = true)
            : base(configuration, importName, deleteDownloadedFiles) {
            ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
            _oneDriveCsom = oneDriveCsom;
            isGoogleImport = PlatformHelper.IsGoogleImport(configuration.MigrationPlatformImport);
        }

        /// <summary>
        ///     Processes the manifest objects and caches the items.
        /// </summary>
        /// <param name="spGenericObjects">The SharePoint generic objects.</param>
        /// <param name="manifestReaderOptions">The options required to read the manifest.</param>
        /// <exception cref="ArgumentNullException">spGenericObjects</exception>
        /// <exception cref="ArgumentNullException">manifestReaderOptions</exception>
        protected override void SaveManifest(List<SPGenericObject> spGenericObjects, IManifestReaderOptions manifestReaderOptions) {
            ThrowIf.Argument.IsNull(spGenericObjects, nameof(spGenericObjects));
            ThrowIf.Argument.IsNull(manifestReaderOptions, nameof(manifestReaderOptions));

            // Only the export options carry the scan flag, the report delegate and the user
            // context that the cases below use. Any other options type is rejected with
            // InvalidCastException before any object is read.
            if (!(manifestReaderOptions is ManifestReaderExportOptions options)) {
                throw new InvalidCastException("The manifestReaderOptions could not be cast to " + nameof(ManifestReaderExportOptions));
            }

            foreach (SPGenericObject spObject in spGenericObjects) {
                // Each case updates a counter held by the base class. SPList objects are only
                // counted, and objects of any type not listed here are passed over.
                switch (spObject.Item) {
                    case DocumentLibrary documentLibrary:
                        DocumentLibrary++;
                        AddDocumentLibraryToCache(documentLibrary);
                        break;

                    case SPList _:
                        Lists++;
                        break;

                    case SPListItem listItem: {
                        ListItems++;
                        // Keeps the largest IntId seen so far in _listItemId.
                        if (listItem.IntId >= _listItemId) {
                            _listItemId = listItem.IntId;
                        }

                        // List items create no records: they look up the item already cached under
                        // the manifest DocId and add permissions and a hash to it.
                        InternalSharePointItem item = ListItemCsomHelper.GetInternalSharePointItemByUniqueId(Configuration, ImportName, listItem.DocId);
                        // An unmatched list item is skipped, and processing moves on to the next
                        // manifest object.
                        if (item == null) {
                            _log.Debug("Could not find matching reporting library of item {0}, file url: {1}", listItem.DocId, listItem.FileUrl);
                            continue;
                        }

                        // When the cached ParentId is the SHAREPOINTROOT marker, in any case, the
                        // manifest's ParentFolderId is used instead. Either value is upper-cased
                        // so the hash sees one spelling, and a null ParentFolderId gives a null
                        // parentId.
                        string parentId = "SHAREPOINTROOT".Equals(item.ParentId, StringComparison.OrdinalIgnoreCase) ? listItem.ParentFolderId?.ToUpper() : item.ParentId.ToUpper();

                        item.SetConfiguration(Configuration);

                        bool invalidModern = false;
                        bool invalidClassic = false;

                        if (listItem.Items is not null) {
                            foreach (object i in listItem.Items) {
                                if (i is not SPFieldCollection fieldCollection) {
                                    continue;
                                }

                                // Fields without a name are dropped, and a null Field array counts
                                // as empty.
                                IEnumerable<mireza.Migration.SharePoint.DeploymentManifest.SPField> fields = fieldCollection.Field?.Where(f => !string.IsNullOrEmpty(f.Name)) ?? Enumerable.Empty<mireza.Migration.SharePoint.DeploymentManifest.SPField>();

                                // Each field collection reassigns all three flags, so when Items
                                // holds several collections the last one decides. The notebook
                                // flag needs a folder, while the two page flags need a non-folder.
                                item.IsOneNoteNotebook = fields.Any(IsOneNote) && item.IsFolder;
                                invalidModern = fields.Any(IsInvalidModern) && !item.IsFolder;
                                invalidClassic = fields.Any(IsInvalidClassic) && !item.IsFolder;
                            }
                        }

                        // Matched page items are removed with Delete and get no permissions or
                        // hash.
                        if (invalidModern || invalidClassic) {
                            _log.Debug("Item not a valid modern page or onenote notebook, skipping: {0}", listItem.DocId);
                            item.Delete(item.Id);
                            continue;
                        }

                        (List<AclItem> aclItems, ObjectSharingSettings objectSharingSettings,
                                List<SharePointRoleAssignment> sharePointRoleAssignment, bool hasUniqueRoleAssignments) =
                            item.ItemId <= 0
                                ? default
                                : ItemHasUniqueRoleAssignments(options.SiteUrl, options.ListId, new Guid(item.UniqueId), item.ItemId, item.OriginalUriLocation, options.IsGoogleSharedDrive);

                        // An ItemId of zero or less skips the CSOM call. The default tuple then
                        // leaves sharing settings and role assignments null and the unique flag
                        // false, and the ACL list becomes an empty list instead of null.
                        item.AclItems = aclItems ?? new List<AclItem>(0);
                        item.ObjectSharingSettings = objectSharingSettings;
                        item.HasUniqueRoleAssignments = hasUniqueRoleAssignments;
                        item.SharePointRoleAssignment = sharePointRoleAssignment;

                        // This must run after the permission fields are set, because
                        // GetListItemHash reads HasUniqueRoleAssignments and
                        // SharePointRoleAssignment from the item.
                        item.Hash = GetListItemHash(item, parentId, listItem.TimeLastModified);

                        ListItemCsomHelper.AddUpdateCache(item);
                        break;
                    }

                    case SPFolder spFolder: {
                        // Folders without a list item id are skipped before any counting.
                        if (!spFolder.ListItemIntIdSpecified) {
                            continue;
                        }

                        // Detects a folder whose parent is its library's root folder. Its parent
                        // is then rewritten to the SHAREPOINTROOT marker for Dropbox imports, or
                        // to the library id otherwise.
                        if (spFolder.ContainingDocumentLibrary == GetDocumentLibRootFolderIdById(spFolder.ParentFolderId, spGenericObjects)) {
                            spFolder.ParentFolderId = Configuration.MigrationPlatformImport == MigrationPlatformImport.Dropbox ? "SHAREPOINTROOT" : spFolder.ContainingDocumentLibrary;
                        }

                        // A folder whose library cannot be resolved is skipped and not counted in
                        // Folders.
                        InternalSharePointList internalSharePointList = GetList(spFolder.ContainingDocumentLibrary, spGenericObjects);
                        if (internalSharePointList == null) {
                            continue;
                        }

                        Folders++;

                        if (options.IsEnvironmentScan) {
                            ProcessFolderForEnvironmentScan(spFolder, internalSharePointList, options);
                        }
                        else {
                            ProcessFolderForMigration(spFolder, internalSharePointList, options);
                        }

                        break;
                    }

                    case SPFile spFile: {
                        if (!spFile.ListItemIntIdSpecified) {
                            continue;
                        }

                        SPFile file = spFile;

                        // Files resolve their library by ListId, and unlike folders, the Files
                        // counter rises before the root-parent check.
                        InternalSharePointList internalSharePointList = GetList(file.ListId, spGenericObjects);
                        if (internalSharePointList == null) {
                            continue;
                        }

                        Files++;

                        // Works like the folder check. For example, once the library has been
                        // cached, a file whose ParentId is that library's root folder id gets
                        // ParentId "SHAREPOINTROOT" in a Dropbox import, or its ListId otherwise.
                        if (file.ListId == GetDocumentLibRootFolderIdById(file.ParentId, spGenericObjects)) {
                            file.ParentId = Configuration.MigrationPlatformImport == MigrationPlatformImport.Dropbox ? "SHAREPOINTROOT" : file.ListId;
                        }

                        if (options.IsEnvironmentScan) {
                            ProcessFileForEnvironmentScan(file, internalSharePointList, options);
                        }
                        else {
                            ProcessFileForMigration(file, internalSharePointList, options);
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Each of the three predicates requires the name literal and its own value literal,
        /// compared ordinally. A null field, an empty name or an empty value gives false.
        /// </summary>
        private static bool IsOneNote(SPField field) {
            if (field == null) {
                return false;
            }

            return !string.IsNullOrEmpty(field.Name) && !string.IsNullOrEmpty(field.Value) && "<page-type-field>".Equals(field.Name) && "<onenote-notebook>".Equals(field.Value);
        }

        private static bool IsInvalidModern(SPField field) {
            if (field == null) {
                return false;
            }

            return !string.IsNullOrEmpty(field.Name) && !string.IsNullOrEmpty(field.Value) && "<page-type-field>".Equals(field.Name) && "<modern-page>".Equals(field.Value);
        }

        private static bool IsInvalidClassic(SPField field) {
            if (field == null) {
                return false;
            }

            return !string.IsNullOrEmpty(field.Name) && !string.IsNullOrEmpty(field.Value) && "<page-type-field>".Equals(field.Name) && "<classic-page>".Equals(field.Value);
        }

        /// <summary>
        ///     Caches a file for environment scan
        /// </summary>
        /// <param name="file">The SPFile</param>
        /// <param name="spFilesLibrary">The SharePoint Document Library</param>
        /// <param name="options">The Manifest</param>
        private void ProcessFileForEnvironmentScan(SPFile file, InternalSharePointList spFilesLibrary, ManifestReaderExportOptions options) {
            ThrowIf.Argument.IsNull(file, nameof(file));
            ThrowIf.Argument.IsNull(spFilesLibrary, nameof(spFilesLibrary));
            ThrowIf.Argument.IsNull(options, nameof(options));
            ThrowIf.Argument.IsEmpty(options.SiteUrl, nameof(options.SiteUrl));

            ItemReportOptions itemReportOptions = GetItemReportOptions(file.Url, file.Id, file.ListItemIntIdSpecified, options, file.ListItemIntId);
            InternalSharePointItem item = EnvironmentScanHelper.GetReportItem(Configuration, itemReportOptions.RoleAssignments, file,
                itemReportOptions.HasUniqueRoleAssignments, itemReportOptions.ObjectSharingSettings);
            options.ProcessItem.Invoke(spFilesLibrary, item, options.SharePointUserContext);
        }

        /// <summary>
        /// Folder counterpart of ProcessFileForEnvironmentScan, using the folder's Url, Id and list
        /// item id.
        /// </summary>
        private void ProcessFolderForEnvironmentScan(SPFolder folder, InternalSharePointList spFilesLibrary, ManifestReaderExportOptions options) {
            ThrowIf.Argument.IsNull(options, nameof(options));
            ThrowIf.Argument.IsEmpty(options.SiteUrl, nameof(options.SiteUrl));
            ThrowIf.Argument.IsNull(folder, nameof(folder));
            ThrowIf.Argument.IsNull(spFilesLibrary, nameof(spFilesLibrary));

            ItemReportOptions itemReportOptions = GetItemReportOptions(folder.Url, folder.Id, folder.ListItemIntIdSpecified, options, folder.ListItemIntId);
            InternalSharePointItem item = EnvironmentScanHelper.GetReportItem(Configuration, itemReportOptions.RoleAssignments, folder,
                itemReportOptions.HasUniqueRoleAssignments, itemReportOptions.ObjectSharingSettings);
            options.ProcessItem.Invoke(spFilesLibrary, item, options.SharePointUserContext);
        }

        private void ProcessFileForMigration(SPFile file, InternalSharePointList spFilesLibrary, ManifestReaderExportOptions options) {
            ThrowIf.Argument.IsNull(file, nameof(file));
            ThrowIf.Argument.IsNull(spFilesLibrary, nameof(spFilesLibrary));
            ThrowIf.Argument.IsNull(options, nameof(options));
            ThrowIf.Argument.IsEmpty(options.SiteUrl, nameof(options.SiteUrl));

            // OriginalUriLocation and StreamLocation both take this value: the site URL followed
            // by the encoded server path.
            string originalUriLocation = options.SiteUrl + SharePointHelper.EncodePath(file.Url);

            // Built from manifest data alone, with no CSOM call. For Url "Docs/a/b.txt", Id drops
            // the first segment to give "a/b.txt", and Folder is "Docs/a".
            InternalSharePointItem item = new InternalSharePointItem(Configuration, ImportName) {
                Id = string.Join("/", file.Url.Split('/').Skip(1)),
                Name = file.Name,
                OriginalUriLocation = originalUriLocation,
                StreamType = DocumentLocationType.Sharepoint,
                IsFolder = false,
                CreatedBy = file.Author ?? string.Empty,
                Created = file.TimeCreated,
                LastModifiedBy = file.ModifiedBy ?? string.Empty,
                LastModified = file.TimeLastModified,
                ParentId = file.ParentId,
                UniqueId = file.Id,
                Folder = GetFolderFromUrl(file.Url),
                FolderDepth = PathHelper.GetFolderDepth(GetFolderFromUrl(file.Url)),
                StreamLocation = originalUriLocation,
                FileSize = GetFileSize(file)
            };

            // Unlike OriginalUriLocation, this joins the unencoded parent web URL and Url with a
            // slash.
            item.ServerRelativeUrl = file.ParentWebUrl + "/" + file.Url;
            item.ItemId = file.ListItemIntIdSpecified ? file.ListItemIntId : 0;
            ListItemCsomHelper.AddUpdateCache(item);
        }

        private void ProcessFolderForMigration(SPFolder spFolder, InternalSharePointList spFilesLibrary, ManifestReaderExportOptions options) {
            ThrowIf.Argument.IsNull(options, nameof(options));
            ThrowIf.Argument.IsEmpty(options.SiteUrl, nameof(options.SiteUrl));
            ThrowIf.Argument.IsNull(spFolder, nameof(spFolder));
            ThrowIf.Argument.IsNull(spFilesLibrary, nameof(spFilesLibrary));

            string originalUriLocation = options.SiteUrl + SharePointHelper.EncodePath(spFolder.Url);

            // Folders get an empty Hash and no FileSize, and the ServerRelativeUrl is set inside
            // the initializer. The other fields follow the same rules as in
            // ProcessFileForMigration, including how Id and Folder are derived from Url.
            InternalSharePointItem item = new InternalSharePointItem(Configuration, ImportName) {
                Id = string.Join("/", spFolder.Url.Split('/').Skip(1)),
                Name = spFolder.Name,
                OriginalUriLocation = originalUriLocation,
                StreamType = DocumentLocationType.Sharepoint,
                IsFolder = true,
                CreatedBy = spFolder.Author ?? string.Empty,
                Created = spFolder.TimeCreated,
                LastModifiedBy = spFolder.ModifiedBy ?? string.Empty,
                LastModified = spFolder.TimeLastModified,
                Hash = string.Empty,
                ParentId = spFolder.ParentFolderId,
                UniqueId = spFolder.Id,
                Folder = GetFolderFromUrl(spFolder.Url), //parent folder
                FolderDepth = PathHelper.GetFolderDepth(GetFolderFromUrl(spFolder.Url)), //level from root
                StreamLocation = originalUriLocation,
                ServerRelativeUrl = spFolder.ParentWebUrl + "/" + spFolder.Url
            };
            item.ItemId = spFolder.ListItemIntIdSpecified ? spFolder.ListItemIntId : 0;
            ListItemCsomHelper.AddUpdateCache(item);
        }

        /// <summary>
        /// The first library seen for an Id is kept. The root-folder mapping is stored even when
        /// GetReportLibrary returns null, so the parent checks in SaveManifest can still recognise
        /// the library root.
        /// </summary>
        private void AddDocumentLibraryToCache(DocumentLibrary library) {
            InternalSharePointList list = EnvironmentScanHelper.GetReportLibrary(library);

            // Must add library or items will not have been added
            if (list is not null && !_docLibraries.ContainsKey(library.Id)) {
                _log.Trace("Adding docId: {0} library: {1} to cache", library.Id, library.Title);
                _docLibraries.Add(library.Id, list);
            }

            if (!_rootFolderIds.ContainsKey(library.RootFolderId)) {
                _rootFolderIds.Add(library.RootFolderId, library.Id);
            }
        }

        /// <summary>
        /// Fetches every permission of one item through CSOM and converts the role assignments to
        /// ACL items, passing the Google-import and shared-drive flags. The other CSOM results are
        /// returned unchanged, in a different tuple order.
        /// </summary>
        private (List<AclItem> aclItems, ObjectSharingSettings objectSharingSettings, List<SharePointRoleAssignment> sharePointRoleAssignment, bool hasUniqueRoleAssignments)
            ItemHasUniqueRoleAssignments(string siteUrl, Guid listId, Guid listUniqueId, int listItemId, string absoluteUrl, bool isGoogleSharedDrive) {
            (List<SharePointRoleAssignment> sharePointRoleAssignment, ObjectSharingSettings objectSharingSettings, bool hasUniqueRoleAssignments) accessControlLists =
                _oneDriveCsom.GetAllItemPermissions(listUniqueId, listItemId, listId, siteUrl, absoluteUrl);
            List<SharePointRoleAssignment> sharePointRoleAssignment = accessControlLists.sharePointRoleAssignment;
            ObjectSharingSettings objectSharingSettings = accessControlLists.objectSharingSettings;
            bool hasUniqueRoleAssignments = accessControlLists.hasUniqueRoleAssignments;

            return (OneDriveHelper.AddAclItems(Configuration, sharePointRoleAssignment, isGoogleImport, false, isGoogleSharedDrive), objectSharingSettings, sharePointRoleAssignment,
                hasUniqueRoleAssignments);
        }

        /// <summary>
        /// Reads the size from the manifest's extra "filesize" attribute. A missing file, a missing
        /// attribute or a non-numeric value gives 0; for example "2048" gives 2048 and "2 KB" gives
        /// 0.
        /// </summary>
        private long GetFileSize(SPFile file) {
            string filesizeAttributeValue = file?.AnyAttr?.Where(a => a.Name == "filesize")?.FirstOrDefault()?.Value;
            if (!long.TryParse(filesizeAttributeValue, out long value)) {
                return 0;
            }

            return value;
        }

        /// <summary>
        /// Returns the cached list, or searches the manifest objects for a library with this Id and
        /// caches the result, null included. A later call for the same id therefore returns null
        /// without searching or logging again.
        /// </summary>
        private InternalSharePointList GetList(string listId, List<SPGenericObject> spGenericObjects) {
            if (_docLibraries.ContainsKey(listId)) {
                return _docLibraries[listId];
            }

            DocumentLibrary library = spGenericObjects.FirstOrDefault(l => l.ObjectType == mireza.Migration.SharePoint.DeploymentManifest.SPObjectType.SPDocumentLibrary && l.Id == listId)?.Item as DocumentLibrary;

            _docLibraries[listId] = library != null ? EnvironmentScanHelper.GetReportLibrary(library) : null;

            if (library == null) {
                // The log line lists every manifest object as name<type><url> to show what was
                // available.
                _log.Trace("Library: {0} missing from shared library processing: {1}", listId, string.Join(", ", spGenericObjects.Select(l => string.Format("{0}<{1}><{2}>", l.Name, l.ObjectType, l.Url))));
            }

            return _docLibraries[listId];
        }

        /// <summary>
        /// On a cache hit this returns the library Id mapped to a root folder id. On a miss it
        /// looks for a library whose Id equals the argument and returns that library's
        /// RootFolderId, stored under the argument (null if none is found), so later calls with the
        /// same argument are served from the cache.
        /// </summary>
        private string GetDocumentLibRootFolderIdById(string rootFolderId, List<SPGenericObject> spGenericObjects) {
            string id = rootFolderId;
            if (_rootFolderIds.ContainsKey(id)) {
                return _rootFolderIds[id];
            }

            DocumentLibrary library = spGenericObjects.FirstOrDefault(l => l.ObjectType == mireza.Migration.SharePoint.DeploymentManifest.SPObjectType.SPDocumentLibrary && l.Id == id)?.Item as DocumentLibrary;
            _rootFolderIds[id] = library?.RootFolderId;
            return library?.RootFolderId;
        }

        private string GetFolderFromUrl(string folder) {
            // Removes only the trailing last segment. "a/b/c.txt"
            // gives "a/b".
            string parentDirName = Path.GetFileName(folder);
            // Trim also removes the separating slash, and a single-segment path such as "c.txt"
            // yields an empty string.
            return folder.Substring(0, folder.Length - parentDirName.Length).Trim('/');
        }

        /// <summary>
        ///     Gets the list item hash.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="parentId">The parent id.</param>
        /// <param name="timeLastModified">The time the item was last modified.</param>
        /// <returns>System.String.</returns>
        private string GetListItemHash(InternalSharePointItem item, string parentId, DateTime timeLastModified) {
            // For HasUniqueRoleAssignments false, ticks 100 and parentId "ABC", the text is
            // "False100|ABC|". Only items with unique permissions append their role ACLs, so an
            // item that inherits permissions changes hash only when its modified time or its
            // parent changes.
            StringBuilder hashList = new StringBuilder();
            hashList.Append(item.HasUniqueRoleAssignments);
            hashList.Append(timeLastModified.Ticks);
            hashList.Append($"|{parentId}|");
            if (item.HasUniqueRoleAssignments) {
                hashList.Append(item.SharePointRoleAssignment.Acls());
            }

            return StringUtil.SHA1(hashList.ToString());
        }

        private ItemReportOptions GetItemReportOptions(string url, string id, bool listItemIntIdSpecified, ManifestReaderExportOptions options, int? listItemIntId) {
            // With no list item id, or when the user context does not ask for file permissions,
            // default options are returned and no CSOM call is made.
            if (!listItemIntIdSpecified || !options.SharePointUserContext.ReportOnFilePermissions) {
                return new ItemReportOptions();
            }

            // The absolute URI joins the site URL and the unencoded Url with a slash. The id must
            // parse as a Guid, or the Guid constructor throws FormatException.
            string absoluteUri = options.SiteUrl + @"/" + url;
            Guid listUniqueId = new Guid(id);
            return _oneDriveCsom.GetItemReportOptions(options.SiteUrl, absoluteUri, listUniqueId, options.ListId, listItemIntId);
        }
    }
}
