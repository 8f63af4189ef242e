/*
 * Imports documents into a user's Google Drive or into a shared drive through the Drive v2 API. It
 * creates the folders each document needs, uploads the content and re-applies its permissions and
 * modified date. Results and item mappings are recorded for the migration. The constructor works
 * out whose Drive is used, and InitFolderPaths, guarded by _syncRoot, loads the folder tree and
 * builds the lock manager once before any import. ImportFile holds a lock per document while it
 * checks for an earlier upload, resolves parent folders through GetAppointmentFolders,
 * GetFolderList and ProcessFolderPath, and uploads through UploadFile with exponential backoff.
 * _createdDocumentDictionary and the inherited folder-path caches are shared across calls, so one
 * document is not uploaded twice and its folders are not created twice.
 */
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Upload;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Core.Interfaces;
using File = Google.Apis.Drive.v2.Data.File;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Holds per-user import state: the resolved owner email, the root folder id, the folder caches
    /// and the lock manager. Callers are expected to go through ImportFile or ProcessDocumentId,
    /// which both make sure InitFolderPaths has run.
    /// </summary>
    internal class GoogleDriveFileImporter : GoogleDriveBase
    {
        /// <summary>
        /// One named logger shared by every instance, so all Google file-import output goes to the
        /// same log target.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("MigrationFileGoogle");
        /// <summary>
        /// Static, so the random jitter added to upload backoff comes from one generator shared by
        /// every importer instance.
        /// </summary>
        private static readonly Random GBackoffRandomGenerator = new Random();
        /// <summary>
        /// Serialises InitFolderPaths and GetAppointmentFolders. Folder discovery and creation then
        /// do not interleave between threads using the same importer.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Report database for this user. It is queried for document rows in ProcessDocumentId and
        /// passed to ItemResultsHelper to record each item's outcome.
        /// </summary>
        private readonly IDbAccess _wfReportDbAccess;
        /// <summary>
        /// Set only at the end of a successful InitFolderPaths. If that method throws partway, the
        /// next call repeats the whole initialisation.
        /// </summary>
        private bool _binitialized;
        /// <summary>
        /// Maps a source document id to the Drive id created for it. ImportFile checks it before
        /// and after taking the lock, so a document queued for two users is imported only once per
        /// importer.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _createdDocumentDictionary = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Created in InitFolderPaths. ImportFile and ProcessFolderPath both dereference it, so
        /// they depend on initialisation having run first.
        /// </summary>
        private GoogleDriveLockManager _driveLockManager;

        public GoogleDriveFileImporter(Configuration configuration, 
            UserConfiguration user, 
            GoogleAdminService googleAdminService, 
            string email, 
            bool isTeamDrives = false, 
            string teamDriveId = null, 
            Dictionary<string, DriveAclEnum> sharedDriveRootPermissions = null) 
            : base(configuration)
        {
            _user = user;
            _googleAdminService = googleAdminService;
            // Created with false as its second argument and later handed to the lock manager in
            // InitFolderPaths.
            _userDriveChecker = new GoogleUserDriveChecker(configuration, false);
            _userId = user.ImportName;
            _supportsTeamDrives = isTeamDrives;

            // A null argument leaves the inherited permission map untouched, so callers can omit
            // it.
            if (sharedDriveRootPermissions != null)
            {
                _sharedDriveRootPermissions = sharedDriveRootPermissions;
            }

            // The report database is opened per user with ImportName as the key, so each user's
            // results are kept separate.
            _wfReportDbAccess = DbAccessFactory.Create(_configuration, typeof(InternalDocument), _userId, true);
            _serviceFactory = new GoogleServiceFactory(_configuration);
            _aclReader = new GoogleDriveAclReader(_configuration);

            // For shared drives, content is written as the configured admin account. Without a
            // teamDriveId, _rootFolderId keeps the value set by the base class.
            if (isTeamDrives)
            {
                // Team-drive imports ignore the email argument; the owner is always the admin name
                // from configuration.
                _userEmail = _configuration.GMailAdminName;
                if (teamDriveId != null)
                {
                    _rootFolderId = teamDriveId;
                }
            }
            else
            {
                // Set Service from User
                if (email == null)
                {
                    // With no explicit email, the address is taken from the admin directory. A
                    // bare user name is completed with the configured domain. For example, "user1"
                    // becomes "user1@" plus GMailDomain, and so does ImportName when the lookup
                    // returns null.
                    string wfMail = googleAdminService.GetUserEmail(user.ImportName);
                    if (wfMail != null)
                    {
                        if (StringUtil.IsValidEmail(wfMail))
                        {
                            _userEmail = wfMail;
                        }
                        else
                        {
                            _userEmail = wfMail + "@" + _configuration.GMailDomain;
                        }
                    }
                    else
                    {
                        _userEmail = _user.ImportName + "@" + _configuration.GMailDomain;
                    }
                }
                else
                {
                    _userEmail = email;
                }
            }

            Logger.Debug("Document owner is: " + _userEmail);
            // Default Drive client built for the resolved owner address. Per-document calls
            // elsewhere build their own client for the document owner instead.
            _defaultService = _serviceFactory.Drive(_userEmail, false);
        }

        /// <summary>
        /// Runs once per importer under _syncRoot, so concurrent first imports block until the
        /// folder tree and lock manager exist. For a shared drive whose root is still the generic
        /// Root constant, the real shared-drive root is looked up first, so folder processing
        /// starts from that drive.
        /// </summary>
        public void InitFolderPaths(bool isTeamDrive = false)
        {
            lock (_syncRoot)
            {
                if (!_binitialized)
                {
                    if (isTeamDrive && mireza.Migration.Core.Constants.Root.Equals(_rootFolderId))
                    {
                        _rootFolderId = GetSharedDriveRootFolder(_user.ImportName).Id;
                    }

                    // Walks the existing folder tree from the root, presumably filling the path
                    // caches that GetFolderList and ProcessFolderPath consult before creating
                    // folders.
                    ProcessFolders(_rootFolderId, string.Empty, false, isTeamDrive, _rootFolderId);
                    // Orphaned folders are only scanned for personal drives; the inline note gives
                    // the shared-drive limitation.
                    if (!isTeamDrive)
                    {
                        // Shared Drives do not support moving items to the orphaned
                        ProcessOrphanedFolders(_userEmail, false);
                    }

                    // Load domain user for Lock
                    LoadDomainUsers();
                    _driveLockManager = new GoogleDriveLockManager(_configuration,
                        _serviceFactory,
                        GetLockUsers(),
                        _userId,
                        _supportsTeamDrives,
                        this._userDriveChecker);
                    // Set last, so the flag is only true once every step above has completed
                    // without throwing.
                    _binitialized = true;
                }
            }
        }

        /// <summary>
        /// Re-imports every report row that matches this user and document id. Each row is imported
        /// with the supplied ACL list and with no stream, so ImportFile uploads the bytes held in
        /// the loaded document. Uploaded items are collected into the returned list; an empty list
        /// means no rows loaded or nothing new was created.
        /// </summary>
        public List<UploadedDocument> ProcessDocumentId(UserStatistics statistics, string documentId, List<AclItem> aclItems, bool returnUploadedItems = false)
        {
            TableEntry[] tableEntries = _wfReportDbAccess.GetEntries(new Dictionary<string, object> { { mireza.Migration.Core.Constants.SourceUserRefCol, _userId }, { mireza.Migration.Core.Constants.DocumentIdCol, documentId } }, false);
            var results = new List<UploadedDocument>();
     
            foreach (TableEntry row in tableEntries)
            {
                // Checked before each row, so a stop request aborts between documents by throwing
                // rather than returning partial results.
                if (Controller.Stop)
                {
                    throw new GoogleImporterException("Stop signal");
                }

                InternalDocument wfDocument = new InternalDocument(_configuration, _userId);
                if (wfDocument.Load(row.Id))
                {
                    wfDocument.AclList = aclItems;
                    // OriginalLocation is overwritten with the document id. The existing-item
                    // lookup and the lock title are then derived from that id for re-imported
                    // rows.
                    wfDocument.OriginalLocation = wfDocument.Id;

                    // The returnUploadedItems flag is not consulted; the results list is always
                    // passed, so new uploads are always reported.
                    ImportFile(wfDocument, null, statistics, results, null, _userEmail, false);
                }
            }

            return results;
        }

        /// <summary>
        /// Turns folder ids into Drive parent references. A null or empty id stands for the root:
        /// it becomes _rootFolderId with IsRoot set. For example, {"", "abc"} gives the root
        /// reference plus a non-root reference to "abc".
        /// </summary>
        private List<ParentReference> GetParentReferences(IEnumerable<string> folders)
        {
            List<ParentReference> parentReferences = new List<ParentReference>();
            foreach (string parentId in folders)
            {
                parentReferences.Add(new ParentReference
                {
                    Id = string.IsNullOrEmpty(parentId) ? _rootFolderId : parentId,
                    IsRoot = string.IsNullOrEmpty(parentId)
                });
            }

            return parentReferences;
        }

        /// <summary>
        /// Imports one document under a per-document global lock. It returns early if this importer
        /// already created it. It looks for an earlier copy through the cached mapping or the
        /// import-mapping property, and records a skipped duplicate when a file needs no
        /// re-migration. Otherwise it creates or patches the item and applies ACLs and the modified
        /// date. Finally it caches and maps the new id, waits for it to become searchable and
        /// records success. Any exception is logged and stored as a status-500 result instead of
        /// being rethrown. The early return for an already created document records no result.
        /// </summary>
        public void ImportFile(
            InternalDocument wfDocument,
            Stream fileStream,
            UserStatistics statistics,
            List<UploadedDocument> uploadedDocuments,
            GetSourceStreamDelegate getStreamDelegate,
            string documentOwner,
            bool allowDuplicates,
            bool setOwnerWriterOnFileReuse = false,
            bool isDelta = false)
        {
            try
            {
                // Called on every import; after the first call it only takes the lock and checks
                // the flag.
                InitFolderPaths(_supportsTeamDrives);

                // Check if we have already uploaded this document
                if (_createdDocumentDictionary.ContainsKey(wfDocument.Id))
                {
                    return;
                }
                // The owner may be swapped for a domain replacement before locking, so the lock
                // and all later Drive calls use the final owner.
                documentOwner = SetOwnerFromDomainReplacement(wfDocument, documentOwner, _configuration.ImportGoogleAllowAlternateUser);
                // Lock taken across users so two queues holding the same source item do not both
                // upload it. It is released in the finally block below even on early return.
                GlobalLock fileLock = _driveLockManager.AquireLock(wfDocument, documentOwner, _configuration.MigrationPlatform, null);

                try
                {
                    if (_createdDocumentDictionary.ContainsKey(wfDocument.Id))
                    {
                        // To Prevent Race Condition if this entry was processed from two User's Queue
                        return;
                    }

                    global::Google.Apis.Drive.v2.Data.File documentRef = null;

                    // For this platform the item is only located by its import-mapping property. A
                    // found folder is kept for patching, and a found file is reused unless
                    // CheckForceMigration asks for a fresh copy.
                    if (_configuration.MigrationPlatform == MigrationPlatformExport.Cloudfinity2GSuite)
                    {
                        documentRef = LocateExistingDriveItem(wfDocument.OriginalLocation, _serviceFactory.Drive(documentOwner, false), Constants.ImportMappingId, _rootFolderId, true, false, wfDocument.Id);
                        if (!wfDocument.IsFolder && CheckForceMigration(wfDocument, documentRef, _serviceFactory.Drive(documentOwner, false)))
                        {
                            documentRef = null;
                        }
                    }
                    else
                    {
                        Logger.Debug("Document lookup '{0}' with '{1}' UseCachedItemMappings: {2}", wfDocument.Id, GetLockTitle(wfDocument), this._configuration.UseCachedItemMappings);
                        InternalDriveFileMapping wfDriveMap = null;
                        // When cached item mappings are enabled, the stored destination id is
                        // fetched first. The call lists NotFound with ReturnBehaviour.Null, and a
                        // null result falls through to the property search below.
                        if (_configuration.UseCachedItemMappings)
                        {
                            wfDriveMap = new InternalDriveFileMapping(_configuration) {Id = wfDocument.OriginalLocation};
                            if (wfDriveMap.Load(wfDocument.OriginalLocation))
                            {
                                FilesResource.GetRequest fileRequest = _serviceFactory.Drive(documentOwner, false).Files.Get(wfDriveMap.DestinationId);
                                fileRequest.SupportsTeamDrives = _supportsTeamDrives;
                                documentRef = fileRequest.ExecuteWithRetry(_configuration,
                                    new List<HttpStatusCode> { HttpStatusCode.NotFound },
                                    ReturnBehaviour.Null,
                                    wfDriveMap.DestinationId);
                            }
                        }

                        // Relocate file if it was renamed by the User
                        if (documentRef == null)
                        {
                            documentRef = LocateExistingDriveItem(wfDocument.OriginalLocation, _serviceFactory.Drive(documentOwner, false), Constants.ImportMappingId, _rootFolderId, true, false, wfDocument.Id);
                        }

                        if (documentRef != null)
                        {
                            // On a shared drive, a match that belongs to a different drive than
                            // _rootFolderId is discarded, so the document is migrated again into
                            // this drive.
                            if (_supportsTeamDrives && _rootFolderId != documentRef.TeamDriveId)
                            {
                                Logger.Debug($"Document '{wfDocument.Id}' was migrated to another Team Drive. Force re-migrate");
                                documentRef = null;
                            }
                            Logger.Debug($"Document already exists: '{wfDocument.Id}' with: {GetLockTitle(wfDocument)}");
                        }
                        else
                        {
                            Logger.Debug($"Document was not found: '{wfDocument.Id}' with: {GetLockTitle(wfDocument)}");
                        }

                        // Skip path: an existing file that needs no forced migration is recorded
                        // as a skipped duplicate with status 201 and a zero size. It is tracked
                        // and added to uploadedDocuments under its existing id, and nothing is
                        // uploaded.
                        if (documentRef != null && !wfDocument.IsFolder && !CheckForceMigration(wfDocument, documentRef, _serviceFactory.Drive(documentOwner, false)))
                        {
                            StoreDocumentUploadedIds(wfDocument, documentRef);
                            ItemResultsHelper.ProcessResults(_configuration, _wfReportDbAccess, statistics, new[]
                            {
                                new BatchResult(wfDocument.Id, 201, mireza.Migration.Core.Constants.SkippedDuplicate, null, wfDocument.Hash)
                            }, MessageType.FilesCompleted, new IImportMessage[]
                            {
                                new ImportMessageBase(wfDocument.Id, 0)
                            }, _userId, false, isDelta);

                            if (!wfDocument.IsFolder && uploadedDocuments != null)
                            {
                                uploadedDocuments.Add(new UploadedDocument()
                                {
                                    Id = documentRef.Id,
                                    DocumentUri = $"http://docs.google.com/open?id={documentRef.Id}",
                                    FileName = wfDocument.Title
                                });
                            }

                            return;
                        }

                        // Reached for files only when forced migration is needed. Clearing the
                        // reference makes the code below upload a new copy, while an existing
                        // folder is kept so it gets patched instead of duplicated.
                        if (!wfDocument.IsFolder)
                        {
                            // Reset File ID
                            documentRef = null;
                        }
                    }

                    // For an existing item owned by another account on a personal drive, ownership
                    // is moved to documentOwner before any further change.
                    SetFileLockIfNeeded(wfDocument, documentOwner, documentRef, false);

                    // Get Parent Folders
                    IEnumerable<string> folders = GetAppointmentFolders(wfDocument, documentOwner, true);

                    string sMimeType = string.Empty;
                    // Metadata for the new item. The mapping property lets later runs find it, the
                    // ImportDateId property carries the source hash, and the ImportedVersion
                    // property carries the app version. Folders get the folder MIME type; files
                    // leave MimeType null so the upload sets it.
                    File insertRequest = new File
                    {
                        Title = wfDocument.Title,
                        Properties = new List<Property>
                        {
                            GetMetadataProperty(wfDocument, _configuration),
                            new Property { Key = Constants.ImportDateId, Value = wfDocument.Hash, Visibility = Constants.GooglePublicVisibility },
                            new Property { Key = Constants.ImportedVersion, Value = VersionHelper.GetAppVersionString(), Visibility = Constants.GooglePublicVisibility }
                        },
                        OriginalFilename = wfDocument.FileName,
                        Parents = GetParentReferences(folders),
                        MimeType = wfDocument.IsFolder ? Constants.GDriveFolderMimeType : null,
                        Labels = new File.LabelsData
                        {
                            Trashed = false,
                            Starred = wfDocument.IsStarred
                        }
                    };

                    Logger.Debug("hash lenght", (Constants.ImportMappingId + GetLockTitle(wfDocument)).Length);
                    // Cache key for this item: its title alone when it has no first folder name,
                    // else "folder/title". For example, FolderNames[0] "Projects" with title "Q1"
                    // gives "Projects/Q1", stored lower-cased below.
                    string folderPath = wfDocument.FolderNames.Count == 0 || string.IsNullOrEmpty(wfDocument.FolderNames[0])
                        ? wfDocument.Title
                        : wfDocument.FolderNames[0] + "/" + wfDocument.Title;

                    if (!wfDocument.IsFolder)
                    {
                        if (documentRef == null)
                        {
                            string newMimeType = Constants.GDriveDefaultTargetFileExtension;
                            bool shouldConvert = GoogleDriveHelper.ShouldConvert(this._configuration, wfDocument.FileName.GetExtensionSafe(), wfDocument.FileSize, ref newMimeType);
                            // A zero-byte file that ShouldConvert maps to a native target type
                            // other than the default is created by a metadata-only insert with
                            // that MIME type. This produces an empty native document without
                            // uploading content.
                            if (shouldConvert && wfDocument.FileSize == 0 && Constants.GDriveDefaultTargetFileExtension != newMimeType)
                            {
                                insertRequest.MimeType = newMimeType;
                                FilesResource.InsertRequest emptyInsertRequest = _serviceFactory
                                    .Drive(documentOwner, false).Files.Insert(insertRequest);
                                emptyInsertRequest.SupportsTeamDrives = _supportsTeamDrives;
                                insertRequest = emptyInsertRequest.ExecuteWithRetry(_configuration);
                            }
                            else
                            {
                                // With no stream supplied, the content comes from the document's
                                // in-memory bytes. A MemoryStream can seek, so UploadFile's
                                // retries rewind it instead of needing a delegate.
                                if (fileStream == null)
                                {
                                    using (var emptyStream = new MemoryStream(wfDocument.FileBytes))
                                    {
                                        insertRequest = UploadFile(wfDocument, sMimeType, insertRequest, emptyStream, shouldConvert, null, documentOwner, 0);
                                    }
                                }
                                else
                                {
                                    insertRequest = UploadFile(wfDocument, sMimeType, insertRequest, fileStream, shouldConvert, getStreamDelegate, documentOwner, 0);
                                }
                            }

                            if (uploadedDocuments != null)
                            {
                                uploadedDocuments.Add(new UploadedDocument
                                {
                                    Id = insertRequest.Id,
                                    DocumentUri = $"http://docs.google.com/open?id={insertRequest.Id}",
                                    FileName = wfDocument.Title
                                });
                            }
                        }
                        else
                        {
                            // Only reached on the Cloudfinity path, where an existing file is
                            // reused as is, so permission and date handling below run against that
                            // file.
                            insertRequest = documentRef;
                        }
                    }
                    else
                    {
                        // Folders are inserted when new and patched with the fresh metadata when
                        // found, so a re-run refreshes an existing folder instead of creating a
                        // duplicate.
                        if (documentRef == null)
                        {
                            FilesResource.InsertRequest request = _serviceFactory.Drive(documentOwner, false).Files.Insert(insertRequest);
                            request.SupportsTeamDrives = _supportsTeamDrives;
                            insertRequest = request.ExecuteWithRetry(_configuration);
                        }
                        else
                        {
                            FilesResource.PatchRequest patchRequest = _serviceFactory
                                .Drive(documentOwner, false).Files.Patch(insertRequest, documentRef.Id);
                            patchRequest.SupportsTeamDrives = _supportsTeamDrives;
                            insertRequest = patchRequest.ExecuteWithRetry(_configuration);
                        }
                    }

                    // ACLs are applied only when the document carries a list and sharing is
                    // enabled for its source type. The owner passed on is documentOwner when
                    // setOwnerWriterOnFileReuse is set, otherwise the importer's own owner
                    // address.
                    if (DocumentHasAcl(wfDocument))
                    {
                        List<AclItem> aclList = CopyDocumentAclListWithReplacement(wfDocument);
                        string ownerUser = setOwnerWriterOnFileReuse ? documentOwner : _userEmail;
                        if (_supportsTeamDrives)
                        {
                            if (wfDocument.IsFolder && _configuration.TeamDriveFolderPermissions == GoogleSharedDriveFolderPermissionsModel.InheritFromParents
                                || !wfDocument.IsFolder && _configuration.TeamDriveFilePermissions == GoogleSharedDriveFilePermissionsModel.InheritFromParents)
                            {
                                var sharedDriveFile = new File { Id = _rootFolderId, Title = _user.GivenName, MimeType = insertRequest.MimeType };
                                ApplyDrivePermissionsToFile(wfDocument, sharedDriveFile, ownerUser, documentOwner, _serviceFactory.Drive(documentOwner, false), aclList, true);
                            }
                            else if (!wfDocument.IsFolder && _configuration.TeamDriveFilePermissions == GoogleSharedDriveFilePermissionsModel.PreserveOwnerWriter)
                            {
                                ApplyDrivePermissionsToFile(wfDocument, insertRequest, ownerUser, documentOwner, _serviceFactory.Drive(documentOwner, false), aclList);
                            }
                        }
                        else
                        {
                            // Personal drives apply the ACL to the item itself. The permissions
                            // that call returns are then passed to RePatchPermissions together
                            // with the same list.
                            Dictionary<string, GoogleDriveAcl> knownPermission = ApplyDrivePermissionsToFile(wfDocument, insertRequest, ownerUser, documentOwner, _serviceFactory.Drive(documentOwner, false), aclList);
                            RePatchPermissions(null, insertRequest, _serviceFactory.Drive(documentOwner, false), knownPermission, aclList);
                        }
                    }

                    // Patch LastModified Date
                    if (_configuration.ImportGooglePreserveDocumentDate)
                    {
                        var dateOnlyPatch = new File
                        {
                            Id = insertRequest.Id,
                        };

                        // A LastModified equal to the epoch is left alone, so Drive's own modified
                        // date stays in place.
                        if (wfDocument.LastModified != DateTimeUtility.EpochTime)
                        {
                            dateOnlyPatch.ModifiedDate = wfDocument.LastModified;
                            PatchDriveFileDateSilent(dateOnlyPatch, _serviceFactory.Drive(documentOwner, false));
                        }
                    }

                    // Add to cache
                    _treeFolderPaths[folderPath.ToLowerInvariant()] = insertRequest;

                    // Marks the document as done for this importer before the slower steps below,
                    // so a concurrent or repeated call returns early.
                    _createdDocumentDictionary[wfDocument.Id] = insertRequest.Id;

                    SaveDriveFileMapping(wfDocument, insertRequest.Id);

                    StoreDocumentUploadedIds(wfDocument, insertRequest);

                    // Wait for file to confirm in Folder
                    VerifyDriveItemLocation(wfDocument, documentOwner);

                    // Process Uploaded File Statistics
                    ItemResultsHelper.ProcessResults(_configuration, _wfReportDbAccess, statistics, new[]
                    {
                        new BatchResult(wfDocument.Id, 200, mireza.Migration.Core.Constants.MigratedStatus)
                        {
                            Hash = wfDocument.Hash
                        }
                    }, MessageType.FilesCompleted, new IImportMessage[]
                    {
                        new ImportMessageBase(wfDocument.Id, wfDocument.FileSize)
                    }, _userId, false, isDelta);
                }
                finally
                {
                    // Release Inter-User Lock
                    if (fileLock != null)
                    {
                        // The inter-user lock is released only after caching, mapping,
                        // verification and result recording, so another user's queue sees a
                        // finished item.
                        fileLock.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Error on user Import:" + e.Message);

                // Store Status
                ItemResultsHelper.ProcessResults(_configuration, _wfReportDbAccess, statistics, new[]
                { new BatchResult(wfDocument.Id, 500, e.Message) }, MessageType.FilesCompleted,_userId);
            }
        }

        /// <summary>
        /// Records the destination title, Drive link, first owner's email and MIME type against the
        /// source locations. An item with no owners is recorded with an empty owner email.
        /// </summary>
        private void StoreDocumentUploadedIds(InternalDocument internalDocument, File documentRef)
        {
            var ownerEmail = documentRef.Owners != null && documentRef.Owners.Count > 0 ? documentRef.Owners[0].EmailAddress : string.Empty;
            ItemResultsHelper.TrackDocumentsIds(_configuration,
                        _userId,
                        documentRef.Title,
                        internalDocument.OriginalUriLocation,
                        $"{Constants.GoogleDriveFileHrefPrefix}{documentRef.Id}",
                              ownerEmail,
                              documentRef.MimeType, documentRef.Id, internalDocument.OriginalLocation);
        }

        /// <summary>
        /// Does nothing for shared drives, for a null reference or for an item without owners.
        /// Otherwise it compares the first owner with documentOwner case-insensitively and moves
        /// ownership only when they differ.
        /// </summary>
        private void SetFileLockIfNeeded(InternalDocument wfDocument, string documentOwner, File documentRef, bool sendNotification)
        {
            if (documentRef != null && documentRef.Owners != null && documentRef.Owners.Count > 0 && !_supportsTeamDrives)
            {
                string currentOwner = documentRef.Owners.FirstOrDefault().EmailAddress;
                if (!string.IsNullOrEmpty(currentOwner) && !currentOwner.Equals(documentOwner, StringComparison.InvariantCultureIgnoreCase))
                {
                    PatchOwnershipOrWriterPermission(documentRef.Id, currentOwner, documentOwner, true, sendNotification);
                }
            }
        }

        /// <summary>
        /// Lock and log title for a document. SharePoint sources get "title | metadataId" so items
        /// whose titles match can still be told apart; other platforms use the lock title alone.
        /// </summary>
        private string GetLockTitle(InternalDocument wfDocument)
        {
            if (_configuration.MigrationPlatform == MigrationPlatformExport.Sharepoint2GSuite)
            {
                return string.Format("{0} | {1}",
                    DriveLockManager.GetLockTitle(wfDocument.OriginalLocation, _configuration.MigrationPlatform),
                    DriveLockManager.GetMetadataId(wfDocument.OriginalLocation));
            }

            return DriveLockManager.GetLockTitle(wfDocument.OriginalLocation, _configuration.MigrationPlatform);
        }

        /// <summary>
        /// Polls for the uploaded file up to 20 times, 500 ms apart, which gives at most about 10
        /// seconds. Folders are skipped. It never throws on timeout; only the elapsed time is
        /// logged.
        /// </summary>
        private void VerifyDriveItemLocation(InternalDocument wfDocument, string documentOwner)
        {
            if (!wfDocument.IsFolder)
            {
                Stopwatch stopwatch = Stopwatch.StartNew();

                Logger.Debug("Validating Document index: " + wfDocument.Id);
                int number = 0;
                while (number++ < 20)
                {
                    if (GetCurrentDriveItem(wfDocument, documentOwner) != null)
                    {
                        break;
                    }

                    // Join on the current thread with a timeout blocks it for 500 ms, since a
                    // thread never ends while waiting on itself.
                    Thread.CurrentThread.Join(500);
                }

                stopwatch.Stop();
                Logger.Debug($"Elapsed '{stopwatch.ElapsedMilliseconds}' ms. | file: '{wfDocument.Id}'");
            }
        }

        /// <summary>
        /// True only when the document has an ACL list and the sharing setting that matches its
        /// stream type is enabled. Any stream type not listed, or a null list, yields false.
        /// </summary>
        private bool DocumentHasAcl(InternalDocument wfDocument)
        {
            if (wfDocument.AclList != null)
            {
                if (wfDocument.StreamType == DocumentLocationType.Box && _configuration.BoxDocumentSharingType != DocumentEmailSharingType.None
                    || wfDocument.StreamType == DocumentLocationType.Dropbox && _configuration.DropboxDocumentSharingType != DocumentEmailSharingType.None
                    || wfDocument.StreamType == DocumentLocationType.FileSystem && _configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.None
                    || wfDocument.StreamType == DocumentLocationType.GoogleAppointmentAttachment && _configuration.GoogleApointmentAttachmentSharing
                    || wfDocument.StreamType == DocumentLocationType.SharePoint && _configuration.SharePointDocumentSharingType != DocumentEmailSharingType.None
                    || wfDocument.StreamType == DocumentLocationType.SmtpMailFile && _configuration.DocumentEmailSharingType != DocumentEmailSharingType.None
                    || wfDocument.StreamType == DocumentLocationType.SharePointOnPremises && _configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.None)
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Looks for the imported file by mapping-property values built from both OriginalLocation
        /// and Id. SharePoint sources also add the metadata id. The search runs with public
        /// visibility under the root folder and returns the first match, or null when none is
        /// found.
        /// </summary>
        private File GetCurrentDriveItem(InternalDocument wfDocument, string adminUser)
        {
            var propertyCollection = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(Constants.ImportMappingId, DriveLockManager.GetLockTitle(wfDocument.OriginalLocation, _configuration.MigrationPlatform)),
                new KeyValuePair<string, string>(Constants.ImportMappingId, DriveLockManager.GetLockTitle(wfDocument.Id, _configuration.MigrationPlatform))
            };

            if (_configuration.MigrationPlatform == MigrationPlatformExport.Sharepoint2GSuite)
            {
                propertyCollection.Add(new KeyValuePair<string, string>(Constants.ImportMappingId, DriveLockManager.GetMetadataId(wfDocument.OriginalLocation)));
            }

            var files = LocateExistingDriveItemsWithProperties(
                        propertyCollection,
                            _serviceFactory.Drive(adminUser, false),
                            Constants.GooglePublicVisibility,
                            _rootFolderId,
                            Constants.FileType);

            if (files.Count > 0)
            {
                return files[0];
            }

            return null;
        }

        /// <summary>
        /// Patches only the modified date. SetModifiedDate makes Drive keep the supplied date, and
        /// ETags are ignored so a changed file does not block the patch. Any failure is logged as a
        /// warning and swallowed, so a date problem never fails the import.
        /// </summary>
        private void PatchDriveFileDateSilent(File patch, DriveService driveService)
        {
            try
            {
                Logger.Debug("Silently PatchDriveFileDate:" + patch.Id);
                FilesResource.PatchRequest patchRequest = driveService.Files.Patch(patch, patch.Id);
                patchRequest.SupportsTeamDrives = _supportsTeamDrives;
                patchRequest.SetModifiedDate = true;
                patchRequest.ETagAction = global::Google.Apis.ETagAction.Ignore;
                patchRequest.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.PreconditionFailed }, ReturnBehaviour.Throw, patch.Id);
            }
            catch (Exception e)
            {
                Logger.Warn("Setting silently Date fill:" + patch.Id + " Reason: " + e.Message);
            }
        }

        /// <summary>
        /// Uploads content with a media insert and retries itself recursively until attempt reaches
        /// GMailRetryCount, each time after a backoff capped at 120 seconds. The stream is rewound
        /// for each retry, or rebuilt through getStreamDelegate when it cannot seek. Without
        /// either, the first error is rethrown.
        /// </summary>
        private File UploadFile(InternalDocument wfDocument, string sMimeType, File insertRequest, Stream uploadStream, bool convert, GetSourceStreamDelegate getStreamDelegate, string documentOwner, int attempt)
        {
            File result;
            int backoff = 500;
            Logger.Debug("Initiate Upload: {0} {1} convert: {2} sMimeType: {3}", wfDocument.Id, wfDocument.FileName, convert, sMimeType);

            // A MIME type is derived from the original file's extension only when converting with
            // no explicit type. Otherwise an empty type is passed to the insert.
            string mimeType = convert && string.IsNullOrEmpty(sMimeType)
                ? StringUtil.GetMimeTypeFromExtension(System.IO.Path.GetExtension(insertRequest.OriginalFilename))
                : string.Empty;

            Logger.Debug("Upload: " + wfDocument.Id + " sMimeType:" + mimeType);
            FilesResource.InsertMediaUpload insertMediaRequest = _serviceFactory.Drive(documentOwner, false).Files.Insert(insertRequest, uploadStream, mimeType);
            insertMediaRequest.SupportsTeamDrives = _supportsTeamDrives;
            insertMediaRequest.Convert = convert;

            try
            {
                Logger.Debug("Upload: " + wfDocument.Id + " started");
                IUploadProgress progress = insertMediaRequest.Upload();

                // An upload that does not complete is turned into an exception, so it enters the
                // retry handling below.
                if (progress.Status != UploadStatus.Completed)
                {
                    if (progress.Exception != null)
                    {
                        throw progress.Exception;
                    }

                    throw new Exception("New Google Drive API Bug - Please Upload logs to github issue");
                }

                result = insertMediaRequest.ResponseBody;

                // The hash is only checked for unconverted uploads with a known destination hash,
                // since conversion changes the stored bytes. Drive may return no checksum at
                // first, so it is re-read up to five times with a growing wait.
                if (!convert && !string.IsNullOrEmpty(wfDocument.DestinationContentHash))
                {
                    int index = 0;
                    while (result.Md5Checksum == null && index < 5)
                    {
                        try
                        {
                            Logger.Debug("Uploaded file hash is null for file: " + result.Id + ". Requesting again");
                            RetryHelper.Backoff(index++, 500, 20000);
                            FilesResource.GetRequest request = _serviceFactory.Drive(documentOwner, false).Files.Get(result.Id);
                            request.Fields = mireza.Migration.Core.Constants.FieldGMail;
                            result.Md5Checksum = request.ExecuteWithRetry(_configuration).Md5Checksum;
                        }
                        catch (Exception e)
                        {
                            Logger.Warn("Unable to GET Md5 for file: " + result.Id + " Reason: " + e.Message);
                        }
                    }

                    // With no checksum after five tries the check is skipped. A checksum that
                    // differs from the stored hash throws, and that exception is handled by the
                    // catch below like any other error.
                    if (result.Md5Checksum != null && wfDocument.DestinationContentHash != result.Md5Checksum)
                    {
                        throw new Exception("Document Corrupted Hashcheck failed - Source: " + result.Md5Checksum + " DB hash: " + wfDocument.DestinationContentHash + " Closing Migration. Please retry job to see if Google fixed their side.");
                    }
                }
            }
            catch (Exception e)
            {
                // An invalid grant whose description reports an unknown user or a disabled mailbox
                // stops the migration. Other token errors fall through to the retry logic.
                if (e is TokenResponseException)
                {
                    var o = e as TokenResponseException;
                    if (o.Error != null)
                    {
                        if ("invalid_grant".Equals(o.Error.Error) && o.Error.ErrorDescription != null && (o.Error.ErrorDescription.StartsWith("Invalid email or User ID") || o.Error.ErrorDescription.StartsWith("User has not enabled mailbox")))
                        {
                            throw new GoogleExporterException("Unable to Connect to user account. Migration Stopped");
                        }
                    }
                }
                else if (e is global::Google.GoogleApiException)
                {
                    switch (((global::Google.GoogleApiException)e).HttpStatusCode)
                    {
                        // Forbidden is retried only for rate-limit messages; any other Forbidden
                        // is rethrown at once.
                        case HttpStatusCode.Forbidden:

                            // Throttling - Backoff and Retry
                            if (e.Message != null &&
                                (e.Message.Contains("Rate Limit Exceeded") || e.Message.Contains("userRateLimitExceeded"))
                                )
                            {
                                // Exponential backoff with jitter, starting from 500 ms. For
                                // example, attempt 2 gives 500*4 = 2000 ms plus 0 to 499 ms, and
                                // attempt 8 gives 128000 plus jitter, which is later capped to
                                // 120000 ms.
                                backoff = (int)(backoff * Math.Pow(2, attempt)) + GBackoffRandomGenerator.Next(0, 500);
                                break;
                            }

                            throw;

                        // A 500 error that reports an invalid argument is rethrown without retry.
                        // Other 500s retry with backoff and with conversion turned off for the
                        // later attempts.
                        case HttpStatusCode.InternalServerError:
                            if (e.Message != null && e.Message.Contains("Service invalid argument"))
                            {
                                // This error is not transient
                                throw;
                            }

                            backoff = (int)(backoff * Math.Pow(2, attempt)) + GBackoffRandomGenerator.Next(0, 500);
                            convert = false;    // Avoid bugs on Google side
                            break;

                        case HttpStatusCode.ServiceUnavailable:
                            backoff = (int)(backoff * Math.Pow(2, attempt)) + GBackoffRandomGenerator.Next(0, 500);
                            break;

                        // Bad request and unauthorized fail at once. Status codes not listed in
                        // this switch fall through and retry after the base 500 ms wait.
                        case HttpStatusCode.BadRequest:
                        case HttpStatusCode.Unauthorized:
                            throw;
                    }
                }
                else
                {
                    // Any exception that is neither a token nor a Google API error, including the
                    // hash mismatch above, turns conversion off before the retry.
                    convert = false;
                }

                if (attempt < _configuration.GMailRetryCount)
                {
                    Logger.Debug("Exception Sending file:" + insertRequest.Title + " Reason:" + e.Message);
                    Thread.CurrentThread.Join(Math.Min(120000, backoff));

                    // The stream must be back at its start for the next attempt. A non-seekable
                    // stream is disposed and replaced through the delegate with offsets 0, 0.
                    if (uploadStream.CanSeek)
                    {
                        uploadStream.Seek(0, SeekOrigin.Begin);
                    }
                    else if (getStreamDelegate != null)
                    {
                        uploadStream.Dispose();
                        uploadStream = getStreamDelegate(wfDocument, 0, 0);
                    }
                    else
                    {
                        throw;
                    }

                    // Retries recursively with the possibly changed conversion flag and stream.
                    // The result of the deepest successful attempt becomes this call's result.
                    result = UploadFile(wfDocument, sMimeType, insertRequest, uploadStream, convert, getStreamDelegate, documentOwner, attempt + 1);
                }
                else
                {
                    Logger.Warn("Exception Sending file:" + insertRequest.Title + " Reason: " + e.Message);
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses the parent folders from the collection type, under _syncRoot. Task uses only the
        /// configured collection name, with '/' turned into '-' so it stays one level: "A/B"
        /// becomes "A-B". Both uses the document's folders followed by that collection. Appointment
        /// uses only the document's folders. Any other type uses the root alone.
        /// </summary>
        private IEnumerable<string> GetAppointmentFolders(InternalDocument wfDocument, string adminUser, bool locateExisting)
        {
            lock (_syncRoot)
            {
                List<string> results;

                // Check if we are using a different Collection Type
                if (_configuration.DocumentsCollectionType == DocumentCollectionType.Task)
                {
                    results = GetFolderList(
                        wfDocument,
                        new List<string> { _configuration.DocumentsCollectionName.Replace('/', '-') },
                        adminUser,
                        locateExisting);
                }
                else if (_configuration.DocumentsCollectionType == DocumentCollectionType.Both)
                {
                    results = GetFolderList(wfDocument, wfDocument.FolderNames, adminUser, locateExisting);
                    results.AddRange(GetFolderList(wfDocument, new List<string> { _configuration.DocumentsCollectionName.Replace('/', '-') }, adminUser, locateExisting));
                }
                else if (_configuration.DocumentsCollectionType == DocumentCollectionType.Appointment)
                {
                    results = GetFolderList(wfDocument, wfDocument.FolderNames, adminUser, locateExisting);
                }
                else
                {
                    results = new List<string> { _rootFolderId };
                }

                return results;
            }
        }

        /// <summary>
        /// Maps folder names to Drive ids. An empty name, an empty or null list, or any other
        /// collection type gives the root id. A name is resolved in this order: the folder mapped
        /// from the document's first original parent, then a cached path, then creating the path
        /// through ProcessFolderPath.
        /// </summary>
        private List<string> GetFolderList(InternalDocument wfDocument, List<string> folderList, string adminUser, bool verifyExisting)
        {
            List<string> folderIds = new List<string>();

            if (folderList != null && folderList.Count > 0)
            {
                if (_configuration.DocumentsCollectionType == DocumentCollectionType.Both
                    || _configuration.DocumentsCollectionType == DocumentCollectionType.Appointment
                    || _configuration.DocumentsCollectionType == DocumentCollectionType.Task)
                {
                    // Builds the key for the document's first original parent folder from
                    // "<parent>.task/<userId>". SharePoint uses the metadata id of that string;
                    // other platforms use its lock title.
                    string original = wfDocument.ParentFolders?.FirstOrDefault();
                    if (original != null)
                    {
                        original = _configuration.MigrationPlatform == MigrationPlatformExport.Sharepoint2GSuite
                            ? DriveLockManager.GetMetadataId($"{original}.task/{_userId}")
                            : DriveLockManager.GetLockTitle($"{original}.task/{_userId}", _configuration.MigrationPlatform);
                    }

                    foreach (string name in folderList)
                    {
                        string key = name;
                        if (string.IsNullOrEmpty(key))
                        {
                            folderIds.Add(_rootFolderId);
                        }
                        else
                        {
                            // When verifying, waits up to 200 times 250 ms, about 50 seconds, for
                            // another user's import to map or create the folder. Only after that
                            // does it create the folder itself, which avoids creating it twice.
                            if (verifyExisting)
                            {
                                // Wait to resolve Lock/Log conflict on two users with the same item
                                int number = 0; bool found = false;
                                while (number++ < 200)
                                {
                                    if (!string.IsNullOrEmpty(original) && _treeFolderIdPaths.ContainsKey(original))
                                    {
                                        // Get from mapped Original Folder ID
                                        folderIds.Add(_treeFolderIdPaths[original].Id);
                                        found = true;
                                        break;
                                    }
                                    if (_treeFolderPaths.ContainsKey(key))
                                    {
                                        // Get from new folder created
                                        folderIds.Add(_treeFolderPaths[key].Id);
                                        found = true;
                                        break;
                                    }

                                    Thread.CurrentThread.Join(250);
                                }

                                if (!found)
                                {
                                    folderIds.Add(ProcessFolderPath(key, wfDocument, adminUser));
                                }

                                // Skips the non-waiting lookup below, since the verifying branch
                                // has already added one id for this name.
                                continue;
                            }

                            if (!string.IsNullOrEmpty(original) && _treeFolderIdPaths.ContainsKey(original))
                            {
                                // Get from mapped Original Folder ID
                                folderIds.Add(_treeFolderIdPaths[original].Id);
                            }
                            else if (_treeFolderPaths.ContainsKey(key))
                            {
                                // Get from new folder created
                                folderIds.Add(_treeFolderPaths[key].Id);
                            }
                            else
                            {
                                folderIds.Add(ProcessFolderPath(key, wfDocument, adminUser));
                            }
                        }
                    }
                }
                else
                {
                    folderIds.Add(_rootFolderId);
                }
            }
            else
            {
                folderIds.Add(_rootFolderId);
            }

            return folderIds;
        }

        /// <summary>
        /// Creates any missing folders along a '/'-separated path under a global lock keyed on
        /// "&lt;path&gt;.task/&lt;userId&gt;". It returns the id of the deepest folder. Cache keys
        /// are lower-cased, so paths that differ only in case share folders. A path made only of
        /// slashes returns null.
        /// </summary>
        private string ProcessFolderPath(string folderPath, InternalDocument wfDocument, string owner)
        {
            Logger.Debug("Process Folder:" + folderPath);
            GlobalLock folderLock = _driveLockManager.AquireLock(wfDocument, owner, _configuration.MigrationPlatform,
                $"{folderPath}.task/{_userId}");

            try
            {
                // Empty segments are dropped, so "A//B/" is handled as "A/B".
                string[] folders = folderPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                StringBuilder sb = new StringBuilder();

                string sBase = null, sNewPathId = null;
                for (int f = 0; f < folders.Length; f++)
                {
                    string folder = folders[f];
                    // sBase holds the path built so far, before the separator and next name are
                    // added. For "A/B/C", the parent of "A" is the root, of "B" it is the cached
                    // "a", and of "C" it is the cached "a/b".
                    if (f > 0)
                    {
                        // Save Previous Key
                        sBase = sb.ToString();
                        sb.Append('/');
                    }

                    sb.Append(folder);

                    // Check if the folder was created
                    if (!_treeFolderPaths.ContainsKey(sb.ToString().ToLowerInvariant()))
                    {
                        // The parent id is read from the cache, which the previous loop step has
                        // just filled or confirmed for sBase.
                        string sParentRef = sBase == null ? _rootFolderId : _treeFolderPaths[sBase.ToLowerInvariant()].Id;
                        File newFolder = new File
                        {
                            Title = folder,
                            MimeType = Constants.GDriveFolderMimeType,
                            Properties =
                                new List<Property>
                                {
                                    GetMetadataProperty(wfDocument, _configuration)
                                }
                        };
                        // Each new folder gets the document's mapping property and is recorded in
                        // the path cache right away, so later steps and other documents reuse it.
                        newFolder.Parents = new[] { new ParentReference { Id = sParentRef } };

                        FilesResource.InsertRequest createFolderReq = _serviceFactory.Drive(owner, false).Files.Insert(newFolder);
                        createFolderReq.SupportsTeamDrives = _supportsTeamDrives;
                        var request = createFolderReq.ExecuteWithRetry(_configuration);
                        sNewPathId = request.Id;

                        _treeFolderPaths[sb.ToString().ToLowerInvariant()] = request;

                        continue;
                    }

                    // For a segment that already exists, only its id is taken, so the returned id
                    // is always the deepest segment's.
                    sNewPathId = _treeFolderPaths[sb.ToString().ToLowerInvariant()].Id;
                }

                return sNewPathId;
            }
            finally
            {
                if (folderLock != null)
                {
                    folderLock.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds the public property that ties a Drive item to its source. SharePoint sources use
        /// the metadata id of OriginalLocation; all others use its lock title. These values match
        /// the keys GetCurrentDriveItem searches on, which is how imported items are found again.
        /// </summary>
        private Property GetMetadataProperty(InternalDocument wfDocument, Configuration configuration)
        {
            if (configuration.MigrationPlatform == MigrationPlatformExport.Sharepoint2GSuite)
            {
                return new Property
                {
                    Key = Constants.ImportMappingId,
                    Value = DriveLockManager.GetMetadataId(wfDocument.OriginalLocation),
                    Visibility = Constants.GooglePublicVisibility
                };
            }

            return new Property
            {
                Key = Constants.ImportMappingId,
                Value = DriveLockManager.GetLockTitle(wfDocument.OriginalLocation, _configuration.MigrationPlatform),
                Visibility = Constants.GooglePublicVisibility
            };
        }
    }
}
