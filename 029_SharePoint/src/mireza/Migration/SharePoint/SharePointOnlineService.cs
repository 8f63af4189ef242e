/*
 * Imports migrated documents and folders into a SharePoint Online document library through the
 * OneDriveCsom client, and records each outcome in the migration results. Callers are expected to
 * call Initialise first, which builds the path, user-group and permission managers. Then
 * InitialiseLibrary points the service at one library, and FolderMap, ImportFolders and ImportFile
 * follow. Folders are created or mapped in order of descending sort-key length and remembered by
 * original location, so they are handled once. Files already mapped in the target are skipped, and
 * their permissions can be re-patched. New uploads are cached, tracked by source and target URL,
 * and given permissions and sharing links when the source type and configuration allow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Common.Interfaces;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using NLog;
using InternalObjects = mireza.Migration.Core.InternalObjects;

namespace mireza.Migration.SharePoint
{
    /// <summary>
    /// Keeps the active library's id and server-relative URL in base fields, so every upload and
    /// folder call targets whichever library InitialiseLibrary selected last.
    /// </summary>
    public class SharePointOnlineService : SharePointOnlineServiceBase, ISharePointOnlineService
    {
        /// <summary>
        /// Import name of the user being migrated; it is passed into every results and tracking
        /// call and used as log context.
        /// </summary>
        private readonly string userImportName;
        /// <summary>
        /// True unless the configuration marks a partial migration; passed as the final flag when
        /// folder results are recorded, while file uploads always pass true there.
        /// </summary>
        private readonly bool logBackUploadingFiles;

        /// <summary>
        /// Both managers stay null until Setup runs, so Initialise must come before any import
        /// call; UpdateConfiguration clears the permission manager on each library switch.
        /// </summary>
        private ISharePointPermissionManager sharePointPermissionManager;
        private ISharePointUserGroupManager sharePointUserGroupManager;

        private static readonly Logger Log = LogManager.GetLogger("mireza.OneSource.Migration.SharePoint.Implementation.SharePointOnlineService");
        /// <summary>
        /// Static, so rebuilding the path truncator is serialised across every instance of this
        /// service, not only within one.
        /// </summary>
        private static readonly object TruncateSync = new object();

        public SharePointOnlineService(
            UserConfiguration user,
            ISharePointAdminService sharePointAdminService,
            IOneDriveConfig oneDriveConfig,
            IOneDriveCsom oneDriveCsom,
            IOneDriveRest oneDriveRest,
            IConfigurationResolver configurationResolver,
            IGraphServiceReader graphServiceReader,
            IDbAccess documentLoader,
            IUserStatistics userStatistics,
            string unifiedGroupMicrosoftTeamUrl = null)
            : base(user, sharePointAdminService, oneDriveConfig, oneDriveCsom,
                  oneDriveRest, configurationResolver, documentLoader, userStatistics,
                  graphServiceReader, unifiedGroupMicrosoftTeamUrl)
        {
            userImportName = user.ImportName;
            logBackUploadingFiles = !ConfigurationResolver.Configuration.IsPartialMigration;
        }

        public bool IsSitesMigration { get; set; }

        /// <summary>
        /// Explicit interface members expose the base class's current library id and list map
        /// without adding public members to this class.
        /// </summary>
        Guid ISharePointOnlineService.DocumentListUniqueId
        {
            get { return base.DocumentListUniqueId; }
        }

        Dictionary<Guid, InternalSharePointList> ISharePointOnlineService.SiteLists
        {
            get { return base.SiteLists; }
        }

        public void PostImport()
        {
        }

        public void TestConnections()
        {
            BaseTestConnections();
        }

        public void Initialise(bool isSitesMigration, bool isGoogleSharedDrive)
        {
            // Base initialisation runs first because Setup reads base state such as
            // _documentListUniqueId and _oneDriveConfig.
            base.Initialise(isSitesMigration);
            Setup();
        }

        private void Setup()
        {
            Log.Debug("SharePointOnlineService :: Setup : USER=[{User}]", userImportName);
            // The path manager is bound to the list id current at this moment; its last argument
            // is true only when the user's object type is MicrosoftTeam.
            _sharePointPathManager = new SharePointPathManager(ConfigurationResolver.Configuration, userImportName, _oneDriveConfig,
                _documentListUniqueId, UserConfiguration.ObjectType == UserType.MicrosoftTeam);
            sharePointUserGroupManager = new MicrosoftGraphSharePointUserGroupManager(
                GraphServiceReader,
                ConfigurationResolver,
                OneDriveCsom,
                UserStatistics,
                UserConfiguration.ImportName
            );
            // The user-group manager gets the authenticate URL before it is handed to the
            // permission manager as a dependency.
            sharePointUserGroupManager.SetAuthenticateUrl(_oneDriveConfig.AuthenticateUrl);
            sharePointPermissionManager = new SharePointPermissionManager(
                ConfigurationResolver,
                _oneDriveConfig,
                OneDriveCsom,
                sharePointUserGroupManager,
                OneDriveRest,
                userImportName
            );

            // Loads the items of the initial library only after all three managers exist.
            DocumentLibraryItems(_documentListUniqueId);
        }

        /// <summary>
        /// Switches the service to one document library. For a non-group library, a null result
        /// from SetUpLibrary throws, and the required fields are ensured before the items are
        /// loaded. For an Office 365 group library, only the configuration switch happens.
        /// </summary>
        public void InitialiseLibrary(SharePointDocumentLibrary libraryIdTitle, bool isGoogleSharedDrive)
        {
            var library = _sharePointLibraryManager.SetUpLibrary(libraryIdTitle, _teamSiteDocumentLibraryTitle);
            if (!libraryIdTitle.IsOffice365Group)
            {
                if (library == null)
                {
                    throw new SharePointImporterException("Library is not setup.");
                }

                UpdateConfiguration(library);

                _sharePointLibraryManager.CheckCreateRequiredFields(library.Id);
                base.DocumentLibraryItems(library.Id);
            }
            else
            {
                UpdateConfiguration(library);
            }
        }

        /// <summary>
        /// Resets per-library state: permission data and the folder map are emptied, the active
        /// list id and server-relative URL are replaced, and a new path truncator sized to the new
        /// URL is built. FolderMap must be called again afterwards.
        /// </summary>
        private void UpdateConfiguration(InternalSharePointList library)
        {
            sharePointPermissionManager.Clear();
            // If this is still the dictionary given to FolderMap, the caller's dictionary is
            // emptied too, because FolderMap stored only the reference.
            _folderMap.Clear();

            Log.Debug("SharePointOnlineService :: Setup :: Library=[{Library}]", library.Id);
            _documentListUniqueId = library.Id;
            _oneDriveConfig.ServerRelativeUrl = library.ServerRelativeUrl;

            Log.Debug("SharePointOnlineService :: Setup :: DocumentListUniqueId=[{DocumentListUniqueId}]", library.Id);

            lock (TruncateSync)
            {
                // MaxPath shrinks as the library URL grows: for a ServerRelativeUrl of
                // "/sites/hr/Shared Documents" (26 characters) it is 389 - 26 - 1 = 362.
                _truncatePath = new PathTruncator(ConfigurationResolver.Configuration, UserConfiguration.ImportName)
                {
                    MaxPath = 389 - _oneDriveConfig.ServerRelativeUrl.Length - 1
                };
            }
        }

        /// <summary>
        /// Convenience overload: adds the list-level ACL entries, then uploads with no stream
        /// getter and no hash refresh, with throwException set, so failures are recorded and then
        /// rethrown.
        /// </summary>
        public void ImportFile(InternalDocument document, List<UploadedDocument> uploadedDocuments)
        {
            if (_listAclItems != null)
            {
                // Appends to the document's own ACL list, so the list-level entries are added once
                // per call.
                document.AclList.AddRange(_listAclItems);
            }
            ImportFile(document, uploadedDocuments, null, null, false, true);
        }

        /// <summary>
        /// Always returns false; ImportFile uploads each file immediately instead of queuing it.
        /// </summary>
        public bool CloseBatch()
        {
            return false;
        }

        /// <summary>
        /// Imports one document under a per-document lock. Invalid files and already mapped items
        /// are reported without uploading, items matched by IsEmailAttachmentTeamChannelArchive go
        /// to the base attachment path, and the rest are uploaded. Any exception is logged and
        /// recorded as a RequestException result; FailMigrationException is always rethrown, other
        /// exceptions only when throwException is true.
        /// </summary>
        public void ImportFile(InternalDocument document, List<UploadedDocument> uploadedDocuments, DisposableStreamGetter streamGetter,
            GetRefreshedSourceFileHash refreshFileHash, bool isManagedBatch = false, bool throwException = false)
        {
            try
            {
                // The lock is released by Dispose when the using block exits, including on the
                // early returns and on exceptions.
                using (var lockFile = LockManager.AquireLock(document, null, ConfigurationResolver.Configuration.MigrationPlatform))
                {
                    string messageExtra;
                    // A failed validation is reported with status 500 and the validator's message,
                    // and nothing is uploaded.
                    if (!SharePointOnlineValidation.IsValidFile(document, ConfigurationResolver.Configuration, out messageExtra))
                    {
                        base.ProcessResult(document.Id, messageExtra, document.FileSize, 500, null, document.FailedItemRetry, null);
                        return;
                    }

                    if (IsEmailAttachmentTeamChannelArchive(document))
                    {
                        var path = _sharePointPathManager.GetEmailPath(document);
                        base.ProcessAttachment(document, uploadedDocuments, path, sharePointUserGroupManager);
                        return;
                    }

                    // GetFilePath supplies the target folder, the file name and whether an
                    // existing item must be replaced (ForceMigration).
                    var documentPath = _sharePointPathManager.GetFilePath(document, UserConfiguration);
                    // When replacement is forced, the existing list item is deleted first, and the
                    // existence check below is bypassed, so the upload creates the item anew.
                    if (documentPath.ForceMigration)
                    {
                        OneDriveCsom.DeleteListItem(_oneDriveConfig.AuthenticateUrl, _documentListUniqueId, documentPath.ItemId);
                    }

                    // An item already mapped to this source location is not uploaded again; it is
                    // reported with status 201 and size 0.
                    if (_sharePointPathManager.TryGetFolderFileByOriginalLocation(document, out var existingListItem) &&
                        !documentPath.ForceMigration)
                    {
                        // With patching enabled, the cached item takes the document's current ACL,
                        // and its permissions and sharing links are reapplied to the existing
                        // item.
                        if (ConfigurationResolver.Configuration.SharePointPatchPermissions)
                        {
                            existingListItem.AclList = document.AclList;
                            existingListItem.SetConfiguration(ConfigurationResolver.Configuration);
                            InternalSharePointItemImportHelper.AddUpdateCache(existingListItem);

                            // Builds a leading-slash path; with no folder the result is "/" plus
                            // the file name, e.g. "/report.docx".
                            var path = (!string.IsNullOrEmpty(documentPath.FolderPath) ? documentPath.FolderPath.EnsureStartsWithSlash() : string.Empty) + "/" + documentPath.FileName;
                            var shareWithDetail = sharePointPermissionManager.ResolvePermissions(document, _documentListUniqueId, path, true, true, _listAclItems);
                            if (shareWithDetail != null)
                            {
                                sharePointPermissionManager.PatchPermission(shareWithDetail, document, path);
                            }
                            sharePointPermissionManager.ApplySharingLinkParameters(document.AclList, new Guid(existingListItem.Id), existingListItem.ListUniqueId, document.Id);
                        }
                        base.ProcessResult(document.Id, "Already existing file, skipping upload.", 0, 201, document.Hash, document.FailedItemRetry);
                    }
                    else
                    {
                        // Author and editor are resolved first so their principal ids can be
                        // stamped on the upload; an unresolved user yields null through the ?.
                        // operator below.
                        sharePointUserGroupManager.TryGetAddUserGroup(document.LastModifiedBy, Constants.UserProvider, out var lastModifiedByUser);
                        sharePointUserGroupManager.TryGetAddUserGroup(document.CreatedBy, Constants.UserProvider, out var createdByUser);

                        try
                        {
                            UploadOrImport(document, null, uploadedDocuments, documentPath.FileName, documentPath.FolderPath,
                                streamGetter, lastModifiedByUser?.PrincipalId, createdByUser?.PrincipalId);
                        }
                        catch (Exception exception1)
                        {
                            // A hashed-stream exception is handled only when a refresh delegate
                            // exists: the document's hash and size are refreshed and the upload is
                            // retried once. Any other failure, or a failed retry, goes on to the
                            // outer catch.
                            if (refreshFileHash != null && WebRequestHelper.IsHashedStreamException(exception1))
                            {
                                try
                                {
                                    Log.Debug("SharePointOnlineService :: ImportFile :: Source file has been changed within migration process. Try to update source hash for document {ItemId}", document.Id);

                                    // The refresh reads from the document's original location; the
                                    // new hash and size are written onto the document before the
                                    // retry uses it.
                                    var updatedHashResult = refreshFileHash(document.OriginalLocation);
                                    document.SourceContentHash = updatedHashResult.Hash;
                                    document.FileSize = updatedHashResult.FileSize;
                                    Log.Debug("Updated document retrieved for document {ItemId}, HASH={Hash}, SIZE={Size}", document.Id, updatedHashResult.Hash, updatedHashResult.FileSize);

                                    UploadOrImport(document, null, uploadedDocuments, documentPath.FileName, documentPath.FolderPath,
                                        streamGetter, lastModifiedByUser?.PrincipalId, createdByUser?.PrincipalId);
                                }
                                catch (Exception err)
                                {
                                    Log.Warn(err, "SharePointOnlineService :: ImportFile : File=[" + document.FileName + "] ID: " + document.Id + " failed to upload. Reason: " + err.Message);
                                    // Rethrows to the outer catch, which logs again and records
                                    // the failure result.
                                    throw;
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The failure is logged and recorded as a RequestException result before any
                // rethrow, so it reaches the results even when the caller also handles the
                // exception.
                Log.Warn(exception, "SharePointOnlineService :: ImportDocument : StackTrace=[{Message}]", exception.Message);
                ItemResultsHelper.ProcessResults(ConfigurationResolver.Configuration, DocumentLoader, UserStatistics,
                    new[] { new BatchResult(document.Id, (int)ImportResult.RequestException, exception.Message, null, null, document.FailedItemRetry) },
                    MessageType.Document, userImportName);

                if (exception is FailMigrationException)
                {
                    throw;
                }

                if (throwException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Uploads the file to the library URL combined with path and fileName. It then caches the
        /// new list item, tracks source and target ids, records success, lists the file for the
        /// caller and finally applies permissions. Every call in this class passes null for
        /// uploadStream, so the branch depends only on whether streamGetter is set.
        /// </summary>
        private void UploadOrImport(InternalDocument document, Stream uploadStream, List<UploadedDocument> uploadedDocuments, string fileName,
            string path, DisposableStreamGetter streamGetter, string lastModifiedByPrincipalId, string createdByPrincipalId)
        {
            // EnsureCorrectCsomPath combines the library URL, folder path and file name into the
            // server-relative target URL.
            var serverRelativeUrl = SharePointHelper.EnsureCorrectCsomPath(_oneDriveConfig.ServerRelativeUrl, path, fileName);
            FileCsom fileCsom;
            // With no stream getter (the two-argument ImportFile), the document's own bytes are uploaded.
            if (uploadStream != null || streamGetter == null)
            {
                fileCsom = OneDriveCsom.UploadFileChunk(_oneDriveConfig.AuthenticateUrl, document, uploadStream ?? new MemoryStream(document.FileBytes), null,
                    serverRelativeUrl, Guid.NewGuid(), lastModifiedByPrincipalId, createdByPrincipalId, 0);
            }
            else
            {
                // The source and the stream read from it are both disposed after the upload; the
                // last length argument is 0 for file-system sources and the document's FileSize
                // otherwise.
                using (var sourceStream = streamGetter(null))
                using (uploadStream = sourceStream.Stream(document, 0,
                    document.StreamType == DocumentLocationType.FileSystem ? 0 : document.FileSize))
                {
                    fileCsom = OneDriveCsom.UploadFileChunk(_oneDriveConfig.AuthenticateUrl, document, uploadStream, sourceStream,
                    serverRelativeUrl, Guid.NewGuid(), lastModifiedByPrincipalId, createdByPrincipalId, 0);
                }
            }

            // Cached under the server-relative URL and list item id that the upload returned.
            var siteImportItem = new InternalSharePointItemImport(ConfigurationResolver.Configuration, UserConfiguration.ImportName)
            {
                Id = fileCsom.ServerRelativeUrl,
                ListItemId = fileCsom.Id
            };

            InternalSharePointItemImportHelper.AddUpdateCache(siteImportItem);

            // The target URL defaults to the site's base URL plus the decoded file URL; a
            // non-empty LinkingUrl returned by the upload replaces it.
            var sourceUri = SharePointPathHelper.GetBaseUrl(_oneDriveConfig.AuthenticateUrl, false) + fileCsom.DecodedUrl;
            if (!fileCsom.LinkingUrl.IsNullOrEmpty())
            {
                sourceUri = fileCsom.LinkingUrl;
            }

            ItemResultsHelper.TrackDocumentsIds(ConfigurationResolver.Configuration, userImportName, document.FileName, document.OriginalUriLocation, sourceUri, string.Empty, string.Empty, fileCsom.UniqueId.ToString(), document.OriginalLocation);

            // Success is recorded with the document's hash and its FileSize.
            ItemResultsHelper.ProcessResults(ConfigurationResolver.Configuration, DocumentLoader, UserStatistics, new[]
            {
               new BatchResult(document.Id, (int)ImportResult.Success, "File uploaded", null, null, null) {Hash = document.Hash}
            },
            MessageType.Document,
            new[] { new ImportMessageBase(document.Id, document.FileSize) },
            userImportName, false, false, true);

            // Only files are returned to the caller; IsExist reports whether the cache finds the
            // document by original location or id in the current list.
            if (!document.IsFolder && uploadedDocuments != null)
            {
                uploadedDocuments.Add(new UploadedDocument
                {
                    DocumentUri = sourceUri,
                    FileName = document.FileName,
                    IsExist = InternalSharePointItemImportHelper.TryGetFolderFileByOriginalLocationOrDocumentId(ConfigurationResolver.Configuration, userImportName, _documentListUniqueId, document, out _)
                });
            }

            if (ShouldApplyPermissions(document))
            {
                // The resolve call gets the path prefixed with the list's server-relative path,
                // while the patch call gets the list-relative form, e.g. path "Docs" and file
                // "a.txt" give "Docs/a.txt".
                var shareWithDetail = sharePointPermissionManager.ResolvePermissions(document, _documentListUniqueId,
                    $"{_migrationApiConfiguration.ListServerRelativePath}/{path}/{fileName}", false, true, _listAclItems);

                sharePointPermissionManager.PatchPermission(shareWithDetail, document, $"{path}/{fileName}");

                // Sharing links are attached using the uploaded file's unique id in the current
                // list.
                sharePointPermissionManager.ApplySharingLinkParameters(document.AclList, fileCsom.UniqueId, _documentListUniqueId, document.Id);
            }
        }

        /// <summary>
        /// Stores the folder map by reference and primes the path manager with it and the current
        /// list id; it must follow InitialiseLibrary, which clears the map.
        /// </summary>
        public void FolderMap(Dictionary<string, InternalDocument> folderMap)
        {
            _folderMap = folderMap;
            _sharePointPathManager.Initialise(_folderMap, _documentListUniqueId);
        }

        public void ProcessSiteMetadata(InternalObjects.InternalSharePointListField internalSharePointListField, string fieldId)
        {
        }

        /// <summary>
        /// Creates or maps every folder in the map, longest sort key first. Then, when the path
        /// manager has set ShouldCreateFailedTruncateFolder, it does the same for the folders from
        /// GetFailedTruncateFolder and resets the flag, so they are handled once.
        /// </summary>
        public virtual void ImportFolders()
        {
            // The sort key is the alphabetically first folder name joined to the file name:
            // FolderNames {"B/C", "A"} with FileName "X" gives "A/X" (length 3), and an empty
            // FolderNames gives "/X" (length 2), because string.Join treats null as empty.
            var orderedFolders = _folderMap.Values.OrderByDescending(n => string.Join("/",
                    n.FolderNames.OrderBy(m => m).FirstOrDefault(), n.FileName).Length);
            Log.Debug("SharePointOnlineService :: ImportFolders.");

            CreateOrMapFolders(orderedFolders);

            if (_sharePointPathManager.ShouldCreateFailedTruncateFolder)
            {
                CreateOrMapFolders(_sharePointPathManager.GetFailedTruncateFolder(UserConfiguration));
                _sharePointPathManager.ShouldCreateFailedTruncateFolder = false;
            }
        }

        /// <summary>
        /// Walks each document's path entries and creates or maps each one once, keyed by original
        /// location in ProcessedFoldersIds. A document whose path cannot be resolved is reported as
        /// failed with status 500 and skipped.
        /// </summary>
        private void CreateOrMapFolders(IEnumerable<InternalDocument> orderedFolders)
        {
            foreach (var document in orderedFolders)
            {
                // A document already handled, directly or as part of an earlier document's path,
                // is skipped whole.
                if (ProcessedFoldersIds.Contains(document.OriginalLocation))
                {
                    continue;
                }

                var documentPaths = _sharePointPathManager.GetFolderPath(document);
                if (documentPaths == null)
                {
                    base.ProcessResult(document.Id, "Failed to add the folder", document.FileSize, 500, null, document.FailedItemRetry, "Could not get the path for " + SharePointPathManager.GetOrphanFolderName(ConfigurationResolver.Configuration, UserConfiguration));
                    continue;
                }

                foreach (var folder in documentPaths.PathDocuments)
                {
                    // Keys are trimmed of slashes at both ends, so "/Docs/A/" becomes "Docs/A"
                    // before it reaches CreateFolder.
                    var folderPath = folder.Key.Trim('/');

                    if (ProcessedFoldersIds.Contains(folder.Value.OriginalLocation))
                    {
                        continue;
                    }

                    if (_listAclItems != null)
                    {
                        // List-level ACL entries are appended to the path entry's own ACL before
                        // either mapping or creation uses it.
                        folder.Value.AclList.AddRange(_listAclItems);
                    }

                    // Existing folders are marked processed and reported with status 201 without
                    // being recreated; their permissions are patched only when
                    // SharePointPatchPermissions is on.
                    if (!documentPaths.ForceMigration && _sharePointPathManager.TryGetFolderFileByOriginalLocation(document, out var existingListItem))
                    {
                        ProcessedFoldersIds.Add(folder.Value.OriginalLocation);

                        existingListItem.AclList = folder.Value.AclList;
                        existingListItem.SetConfiguration(ConfigurationResolver.Configuration);
                        InternalSharePointItemImportHelper.AddUpdateCache(existingListItem);

                        var shareWithDetail = sharePointPermissionManager.ResolvePermissions(folder.Value, _documentListUniqueId, folderPath,
                            ConfigurationResolver.Configuration.SharePointPatchPermissions, true, _listAclItems);
                        if (ConfigurationResolver.Configuration.SharePointPatchPermissions && shareWithDetail != null)
                        {
                            sharePointPermissionManager.PatchPermission(shareWithDetail, folder.Value, folderPath);
                        }

                        base.ProcessResult(folder.Value.Id, "Already existing file, skipping upload.", 0, 201, folder.Value.Hash, folder.Value.FailedItemRetry);
                    }
                    else
                    {
                        CreateFolder(folderPath, folder.Value);
                        // Marked processed after CreateFolder returns, even when it only logged a
                        // DecodingException, so that folder is not attempted again in this run.
                        ProcessedFoldersIds.Add(folder.Value.OriginalLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one folder at the given list-relative path, caches it as an import item, applies
        /// permissions, tracks ids and records success. Only DecodingException is caught and
        /// logged; any other exception leaves ImportFolders.
        /// </summary>
        private void CreateFolder(string path, InternalDocument folderDocument)
        {
            try
            {
                Log.Debug("CreateFolder: FolderPath.=[{Path}], ExecutionPlan3Id=[{ItemId}]", path, folderDocument.Id);

                sharePointUserGroupManager.TryGetAddUserGroup(folderDocument.LastModifiedBy, Constants.UserProvider, out var lastModifiedByUser);
                sharePointUserGroupManager.TryGetAddUserGroup(folderDocument.CreatedBy, Constants.UserProvider, out var createdByUser);

                // The folder is created at the library URL combined with the path, stamped with
                // the resolved author and editor principals, or null when they are unresolved.
                var virtualFolder = OneDriveCsom.CreateFolder(_oneDriveConfig.AuthenticateUrl,
                    SharePointHelper.EnsureCorrectCsomPath(_oneDriveConfig.ServerRelativeUrl, path), folderDocument,
                    lastModifiedByUser?.PrincipalId, createdByUser?.PrincipalId);

                Log.Debug("SharePointOnlineService :: ImportFolders :: Path={Path} GUID={UniqueId} ID={ItemId} Serverfolderpath={ServerRelativeUrl}",
                    path, virtualFolder.UniqueId, folderDocument.Id, virtualFolder.ServerRelativeUrl);

                // Cached under the folder's unique id with its path, depth, parent, ACL and list
                // id; Path keeps the form without the leading slash added below.
                var siteImportItem = new InternalSharePointItemImport(ConfigurationResolver.Configuration, userImportName)
                {
                    Id = virtualFolder.UniqueId.ToString(),
                    Path = path,
                    ListItemId = virtualFolder.Id,
                    Depth = PathHelper.GetFolderDepth(virtualFolder.ServerRelativeUrl),
                    Hash = folderDocument.Hash,
                    Size = 0,
                    DocumentOriginalLocation = folderDocument.OriginalLocation,
                    ParentId = virtualFolder.ParentFolderUniqueId.ToString(),
                    IsOriginalLocation = true,
                    AclList = folderDocument.AclList,
                    ListUniqueId = _documentListUniqueId
                };

                InternalSharePointItemImportHelper.AddUpdateCache(siteImportItem);

                // Permission calls get a leading-slash path, e.g. "Docs/A" becomes "/Docs/A".
                if (!path.StartsWith("/"))
                {
                    path = "/" + path;
                }

                if (ShouldApplyPermissions(folderDocument))
                {
                    var shareWithDetail = sharePointPermissionManager.ResolvePermissions(
                        folderDocument, _documentListUniqueId, path, false, true, _listAclItems);

                    sharePointPermissionManager.PatchPermission(shareWithDetail, folderDocument, path);

                    // The folder's unique id is read back from siteImportItem.Id, which was set
                    // from virtualFolder.UniqueId above.
                    sharePointPermissionManager.ApplySharingLinkParameters(
                        folderDocument.AclList, new Guid(siteImportItem.Id), _documentListUniqueId, folderDocument.Id);
                }

                ItemResultsHelper.TrackDocumentsIds(
                    ConfigurationResolver.Configuration,
                    userImportName,
                    folderDocument.FileName,
                    folderDocument.OriginalUriLocation,
                    SharePointPathHelper.GetBaseUrl(_oneDriveConfig.AuthenticateUrl, false) + virtualFolder.DecodedUrl,
                    string.Empty,
                    string.Empty,
                    virtualFolder.UniqueId.ToString(),
                    folderDocument.OriginalLocation
                );

                // Folder success is recorded with size 0, and logBackUploadingFiles is passed as
                // the final flag.
                ItemResultsHelper.ProcessResults(ConfigurationResolver.Configuration,
                    DocumentLoader,
                    UserStatistics, new[] {
               new BatchResult(folderDocument.Id, (int)ImportResult.Success, "Folder created", null, null, null) },
                    MessageType.Document,
                    new[] { new ImportMessageBase(folderDocument.Id, 0) },
                    userImportName, false, false, logBackUploadingFiles);
            }
            catch (DecodingException ex)
            {
                Log.Error(ex, "SharePointOnlineService :: ImportFolders :: StackTrace=" + ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when the item has an ACL list and its source type permits sharing.
        /// SharePoint, file-system, cloud-file, Box, Dropbox and on-premises SharePoint sources
        /// depend on their sharing-type setting, Google, Local, ZipFile and GoogleDrive sources
        /// always qualify, and email attachments depend on DocumentEmailSharingType. For example, a
        /// Box file with BoxDocumentSharingType None returns false.
        /// </summary>
        private bool ShouldApplyPermissions(InternalDocument folderDocument)
        {
            var appliesForSharePoint = folderDocument.StreamType == DocumentLocationType.SharePoint &&
                     ConfigurationResolver.Configuration.SharePointDocumentSharingType != DocumentEmailSharingType.None;

            var appliesForFileSystem = folderDocument.StreamType == DocumentLocationType.FileSystem &&
                                       ConfigurationResolver.Configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.None;

            // Cloud-file sources are governed by the file-system sharing setting rather than one
            // of their own.
            var appliesForCloudFile = folderDocument.StreamType == DocumentLocationType.CloudFile &&
                                      ConfigurationResolver.Configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.None;

            var appliesForBox = folderDocument.StreamType == DocumentLocationType.Box &&
                  ConfigurationResolver.Configuration.BoxDocumentSharingType != DocumentEmailSharingType.None;

            var appliesForDropBox = folderDocument.StreamType == DocumentLocationType.DropBox &&
                     ConfigurationResolver.Configuration.DropboxDocumentSharingType != DocumentEmailSharingType.None;

            var appliesForSharePointOnPremises = folderDocument.StreamType == DocumentLocationType.SharePointOnPremises &&
            ConfigurationResolver.Configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.None;

            var appliesForZipFile = folderDocument.StreamType == DocumentLocationType.Google ||
                                    folderDocument.StreamType == DocumentLocationType.Local ||
                                    folderDocument.StreamType == DocumentLocationType.ZipFile;

            var appliesForGoogleDrive = folderDocument.StreamType == DocumentLocationType.GoogleDrive;

            var fileBaseApplyPermission = appliesForSharePoint ||
                                            appliesForFileSystem ||
                                            appliesForBox ||
                                            appliesForDropBox ||
                                            appliesForZipFile ||
                                            appliesForCloudFile ||
                                            appliesForGoogleDrive ||
                                            appliesForSharePointOnPremises;

            var appliesForEmailAttachments = folderDocument.StreamType == DocumentLocationType.EmailAttachment &&
                                             ConfigurationResolver.Configuration.DocumentEmailSharingType != DocumentEmailSharingType.None;

            if (folderDocument.IsFolder && folderDocument.AclList != null && fileBaseApplyPermission)
            {
                return true;
            }

            if (folderDocument.AclList != null && (fileBaseApplyPermission || appliesForEmailAttachments))
            {
                return true;
            }

            return false;
        }
    }
}
