/*
 * Writes migrated documents and folders into a user's Google Drive or a shared drive through the
 * Drive v2 API, and records each outcome in the per-user import log. The constructor resolves the
 * destination account and its Drive services. EnsureInitialized must run once before any upload:
 * it loads the root and folder caches and builds the lock provider. UploadDocument is the path for
 * a single item: it takes a per-item lock, looks for an earlier migrated copy, then creates,
 * patches, reuses or skips the item, applies permissions and dates, and updates the shared caches
 * before logging a result. InsertMedia performs media uploads with retries, and
 * GetDestinationFolder and CreateFolder turn source folder paths into Drive folder ids.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using File = Google.Apis.Drive.v2.Data.File;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Appends documents to a user's Google drive
    /// </summary>
    internal sealed class DriveDocumentUploader : DocumentMigrationBase
    {
        /// <summary>
        /// Class Logger
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("GoogleDriveWriterinit");

        /// <summary>
        /// Guards the one-time setup in EnsureInitialized and every destination-folder resolution
        /// in GetDestinationFolder. Concurrent uploads through one instance therefore resolve and
        /// create folders one at a time against the shared caches.
        /// </summary>
        private readonly object _disposeLock = new object();


        /// <summary>
        /// Import log for InternalDocument entries of this user. UploadUserDocuments reads the
        /// entries to process from it, and every upload outcome is written back to it: 200
        /// imported, 201 duplicate or 500 failure.
        /// </summary>
        private readonly IDbAccess _importLogDb;
        /// <summary>
        /// Static and shared by all instances. It adds 0–499 ms of jitter to the retry waits in
        /// InsertMedia, so workers hitting the same rate limit do not all retry at the same moment.
        /// </summary>
        private static readonly Random _random = new Random();

        /// <summary>
        /// Maps a source document id to the Drive file id created or reused for it. UploadDocument
        /// checks it both before and after taking the item lock, so a document already handled by
        /// this instance, even by another thread, returns at once.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _uploadedIds = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Set only as the last step of the setup in EnsureInitialized. If any earlier step throws,
        /// it stays false and the next call repeats the whole setup.
        /// </summary>
        private bool _writerLoaded = false;
        /// <summary>
        /// Null until EnsureInitialized runs. UploadDocument and CreateFolder use it to take the
        /// per-item DriveLock.
        /// </summary>
        private DriveLockProvider _modificationHandler;

        /// <summary>
        /// Initializes the <see cref="DriveDocumentUploader" /> class
        /// for <paramref name="configuration"/>
        /// </summary>
        public DriveDocumentUploader(
            Configuration configuration,
            UserConfiguration user,
            GoogleAdminService adminService,
            string targetUserEmailAddress, bool teamDrive = false,
            string teamDriveId = null,
            Dictionary<string, DriveAclEnum> destinationRequiredAccess = null)
            : base(configuration)
        {
            this._user = user;
            this._adminService = adminService;
            // Kept for the lock provider that EnsureInitialized builds.
            _driveChecker = new GoogleUserDriveChecker(configuration, false);

            // ImportName is also the user id that keys the import log, the ACL reader and the
            // folder lock keys of the form "folder#userId".
            this._userId = user.ImportName;
            this._sharedDrive = teamDrive;
            if (destinationRequiredAccess != null)
            {
                // When no map is passed, the value _requiredAccess already holds is left
                // unchanged.
                this._requiredAccess = destinationRequiredAccess;
            }

            this._importLogDb = DbAccessFactory.Create(
            this._configuration,
            typeof(InternalDocument),
            this._userId,
            true,
            false);
            _serviceFactory = new GoogleServiceFactory(this._configuration);
            _aclReader = new GoogleDriveAclReader(_configuration, _userId);

            // For a shared drive the admin account is the acting identity. An explicit teamDriveId
            // is stored; when teamDriveId is null, _sharedDriveId keeps its current value. The
            // special value "*" is resolved later, in EnsureInitialized.
            if (teamDrive)
            {
                _targetUserEmailAddress = this._configuration.GMailAdminName;
                if (teamDriveId != null)
                {
                    _sharedDriveId = teamDriveId;
                }
            }
            else
            {
                if (targetUserEmailAddress == null)
                {
                    string userEmail = adminService.GetUserEmail(user.ImportName);
                    if (userEmail != null)
                    {
                        if (StringUtil.IsValidEmail(userEmail))
                        {
                            _targetUserEmailAddress = userEmail;
                        }
                        else
                        {
                            _targetUserEmailAddress = userEmail + "@" + this._configuration.GMailDomain;
                        }
                    }
                    else
                    {
                        _targetUserEmailAddress = _user.ImportName + "@" + this._configuration.GMailDomain;
                    }
                }
                else
                {
                    _targetUserEmailAddress = targetUserEmailAddress;
                }
            }

            _logger.Debug("Processing " + _targetUserEmailAddress);

            // Drive service that impersonates the resolved destination address. Per-document calls
            // later build their own services for the address chosen for each document.
            _userDriveService = _serviceFactory.Drive(_targetUserEmailAddress, false);
        }

        /// <summary>
        /// Runs the setup once per instance. The flag is tested inside the lock, so concurrent
        /// first callers block and only one of them performs the work; later calls return right
        /// after the flag check. Each step must happen in this order for the lock provider to get a
        /// valid root id.
        /// </summary>
        public void EnsureInitialized(bool teamDrive)
        {
            lock (_disposeLock)
            {
                if (!_writerLoaded)
                {
                    // A shared drive id of "*" is replaced by the id returned from Authorize for
                    // ImportName before anything uses it as the root.
                    if (teamDrive && "*".Equals(_sharedDriveId))
                    {
                        _sharedDriveId = Authorize(_user.ImportName).Id;
                    }

                    // The root folder id must be set before GetDriveRootFolderId is read for the
                    // lock provider below.
                    this.SetRootFolderId(_sharedDriveId, string.Empty, false, teamDrive, _sharedDriveId);
                    if (!teamDrive)
                    {
                        // Existing folder ids of the destination account are loaded only for
                        // personal drives.
                        LoadFolderIds(_targetUserEmailAddress, false);
                    }

                    this.LoadExistingDocument();
                    _modificationHandler = new DriveLockProvider(
                        this._configuration,
                        this._serviceFactory,
                        this.GetDriveRootFolderId(),
                        this._userId,
                        this._sharedDrive,
                        this._driveChecker);
                    _writerLoaded = true;
                }
            }
        }


        /// <summary>
        /// Uploads the logged documents of the user to the drive
        /// </summary>
        public List<UploadedDocument> UploadUserDocuments(
            UserStatistics import,
            string user,
            List<AclItem> checkAclList,
            bool dataOnly)
        {
            // Selects the import-log rows that match both this instance's user id and the given
            // user value.
            TableEntry[] entries = _importLogDb.GetEntries(new Dictionary<string, object>()
            {
                { "UserId", this._userId }, { "User", user },
            }, false);
            InternalDocument document;
            List<UploadedDocument> uploadedDocs = new List<UploadedDocument>();
            foreach (TableEntry entry in entries)
            {
                // Checked before each entry. A stop request throws BatchException out of the loop,
                // so items already uploaded stay in Drive but the list is never returned.
                if (Controller.Stop)
                {
                    throw new BatchException("Stopped by user");
                }

                document = new InternalDocument(this._configuration, this._userId);
                // An entry whose document fails to load is skipped without writing any result
                // record.
                if (document.Load(entry.Id))
                {

                    // Every document gets the same ACL list. OriginalLocation is set to the
                    // document's own id, so lock titles and migration-id lookups are built from
                    // the log id.
                    document.AclList = checkAclList;
                    document.OriginalLocation = document.Id;
                    // No stream and no assembler are passed, so InsertMedia uploads from
                    // document.FileBytes. UploadDocument logs its own failures and does not
                    // rethrow them, so one failing entry does not end the loop.
                    this.UploadDocument(
                        document,
                        null,
                        import,
                        uploadedDocs,
                        null,
                        this._targetUserEmailAddress,
                        false,
                        false,
                        false);
                }
            }

            return uploadedDocs;
        }

        /// <summary>
        /// Turns folder ids into Drive parent references. An empty or null id stands for the drive
        /// root: it becomes _sharedDriveId with IsRoot set. Example: ["", "abc"] gives
        /// {Id=_sharedDriveId, IsRoot=true} and {Id="abc", IsRoot=false}.
        /// </summary>
        private List<ParentReference> GetParents(IEnumerable<string> folders)
        {
            List<ParentReference> parentList = new List<ParentReference>();
            foreach (string folder in folders)
            {
                parentList.Add(new ParentReference()
                {
                    Id = (string.IsNullOrEmpty(folder) ? _sharedDriveId : folder),
                    IsRoot = (string.IsNullOrEmpty(folder))
                });
            }

            return parentList;
        }

        /// <summary>
        /// Import a single documetn to the user.
        /// </summary>
        public void UploadDocument(
            InternalDocument document,
            Stream contentStream,
            UserStatistics userStatistics,
            List<UploadedDocument> importDocuments,
            GetSourceStreamDelegate docAssembler,
            string userEmailAddress,
            bool dataOnly,
            bool wasOwner,
            bool reprocess)
        {
            // Every exception from the steps below, including setup and lock failures, is caught
            // at the end and logged as a 500 result; it is not rethrown.
            try
            {
                // The setup must run first, because _modificationHandler is still null before it.
                EnsureInitialized(_sharedDrive);

                // Quick check without the lock, for documents this instance has already finished.
                if (_uploadedIds.ContainsKey(document.Id))
                {
                    return;
                }

                // The destination address can change per document when
                // ImportGoogleAllowAlternateUser is set. All later Drive calls and the lock use
                // the returned address.
                userEmailAddress = GetDestinationEmail(
                    document,
                    userEmailAddress,
                    _configuration.ImportGoogleAllowAlternateUser);

                File existingFile;
                List<AclItem> permissions;

                DriveLock driveItemLock = _modificationHandler.AquireLock(
                    document,
                    userEmailAddress,
                    _configuration.MigrationPlatform,
                    null);
                // The using block releases the lock on every exit, including the early returns for
                // already-uploaded and duplicate documents, and before the catch block logs a
                // failure.
                using (driveItemLock)
                {
                    // Second check, made after the lock is held. A thread that waited while
                    // another thread finished the same document finds its id here and returns
                    // without uploading again.
                    if (_uploadedIds.ContainsKey(document.Id))
                    {
                        //Created by other thread
                        return;
                    }


                    existingFile = null;
                    // This platform searches only by the migration property. For a file, a true
                    // CheckIfAlreadyImported drops the match and a new copy is uploaded. A false
                    // result keeps the match, which later becomes the result without any upload.
                    // Folders keep any match and are patched.
                    if (_configuration.MigrationPlatform == MigrationPlatformExport.SharedDriveToDrive)
                    {
                        // SharedDrive to Drive, we should check by OriginalLocation
                        existingFile = FindExistingDriveFile(document.OriginalLocation, _serviceFactory.Drive(userEmailAddress, false),
                         "temp pre-existing", _sharedDriveId, true,
                         false, document.Id);

                        if (!document.IsFolder && CheckIfAlreadyImported(document, existingFile, _serviceFactory.Drive(userEmailAddress, false)))
                        {
                            existingFile = null;
                        }
                    }
                    else
                    {
                        _logger.Debug("Checking '{0}', lockTitle {1}, isPersistent={2}", document.Id, GetExtraInfo(document), _configuration.UseCachedItemMappings);

                        // With cached item mappings, the stored destination id for
                        // OriginalLocation is fetched directly. The request lists NotFound with
                        // ReturnBehaviour.Null, and a null result falls through to the property
                        // search below.
                        if (_configuration.UseCachedItemMappings)
                        {
                            InternalDriveFileMapping cachedDestinationFileId = new InternalDriveFileMapping(_configuration)
                            {
                                Id = document.OriginalLocation
                            };
                            if (cachedDestinationFileId.Load(document.OriginalLocation))
                            {
                                FilesResource.GetRequest driveFile = _serviceFactory.Drive(userEmailAddress, false).Files.Get(cachedDestinationFileId.DestinationId);
                                // SupportsTeamDrives must be set for the Drive v2 API to return
                                // items that live in shared drives.
                                driveFile.SupportsTeamDrives = _sharedDrive;
                                existingFile = driveFile.ExecuteWithRetry(
                                    _configuration,
                                    new List<System.Net.HttpStatusCode>() { System.Net.HttpStatusCode.NotFound },
                                    ReturnBehaviour.Null, cachedDestinationFileId.DestinationId);
                            }
                        }
                        if (existingFile == null)
                        {
                            existingFile = FindExistingDriveFile(document.OriginalLocation, _serviceFactory.Drive(userEmailAddress, false),
                                "temp pre-existing", _sharedDriveId, true,
                                false, document.Id);
                        }

                        if (existingFile != null)
                        {
                            // On a shared drive, a match whose TeamDriveId differs from this
                            // drive, or is missing, is discarded so the item is created in this
                            // drive instead.
                            if (_sharedDrive && _sharedDriveId != existingFile.TeamDriveId)
                            {
                                _logger.Debug($"Ignoring find for {document.Id} because of different TeamDrive {existingFile.TeamDriveId}. Parents {(existingFile.Parents != null ? string.Join(",", existingFile.Parents) : "-no parents-")}");
                                existingFile = null;
                            }
                            _logger.Debug($"Found file for '{document.Id}' {GetExtraInfo(document)}");

                        }
                        else
                        {
                            _logger.Debug($"File not found for '{document.Id}' {GetExtraInfo(document)}");
                        }

                        if (existingFile != null)
                        {
                            // For files there are only two outcomes. A false
                            // CheckIfAlreadyImported records the found file as a 201 "Duplicated
                            // document", tracks it and returns. A true result clears existingFile
                            // so the file is uploaded again. On this path only folders reach the
                            // code below with a match.
                            if (!document.IsFolder)
                            {
                                if (!CheckIfAlreadyImported(document, existingFile, _serviceFactory.Drive(userEmailAddress, false)))
                                {
                                    //Update Lookup
                                    TrackUploadedDocument(document, existingFile);
                                    ItemResultsHelper.ProcessResults(
                                        this._configuration,
                                        this._importLogDb,
                                        userStatistics,
                                        new[]
                                        {
                                            new BatchResult(
                                                document.Id,
                                                201,
                                                "Duplicated document",
                                                null,
                                                document.Hash),
                                        },
                                        MessageType.Import,
                                        new IImportMessage[]
                                        {
                                        new ImportMessageBase(document.Id, 0L) },
                                        this._userId,
                                        false,
                                        reprocess);
                                    if (!document.IsFolder && importDocuments != null)
                                    {
                                        importDocuments.Add(new UploadedDocument()
                                        {
                                            Id = existingFile.Id,
                                            DocumentUri = string.Format("https://drive.google.com/open?id={0}", existingFile.Id),
                                            FileName = document.Title
                                        });
                                    }

                                    //Skip Document
                                    return;
                                }

                                existingFile = null;
                            }
                        }
                    }

                    // Ownership moves only when a match was kept and the destination is a personal
                    // drive.
                    SetDocumentOwner(document, userEmailAddress, existingFile, false);

                    string mimeType = string.Empty;

                    //Create document info
                    IEnumerable<string> destinationFolder = GetDestinationFolder(document, userEmailAddress, true);

                    string mimeFolderText = string.Empty;

                    // Used both to create the item and to patch a matched folder. The three PUBLIC
                    // properties carry the migration id searched by FindExistingRecord, the source
                    // content hash and the application version.
                    File documentMetadata = new File()
                    {
                        Title = document.Title,
                        Properties = new List<global::Google.Apis.Drive.v2.Data.Property>
                        {
                            DocumentProperty(document, _configuration),
                            new global::Google.Apis.Drive.v2.Data.Property()
                            {
                                Key = PropertyContentHash,
                                Value = document.Hash,
                                Visibility = "PUBLIC"
                            },
                            new global::Google.Apis.Drive.v2.Data.Property()
                            {
                                Key = PropertyContentVersion,
                                Value = VersionHelper.GetAppVersionString(),
                                Visibility = "PUBLIC"
                            }
                        },
                        OriginalFilename = document.FileName,
                        Parents = GetParents(destinationFolder),
                        MimeType = document.IsFolder ? MimeGoogleFolder : null,
                        Labels = new File.LabelsData()
                        {
                            Trashed = false,
                            Starred = document.IsStarred
                        }
                    };

                    _logger.Debug("Document Props: {0}", (PropertyMigrationId + GetExtraInfo(document)).Length);
                    // Key of this item in _existingFiles: the bare title when there is no first
                    // folder name, otherwise the first folder path plus "/" plus the title.
                    // Example: "Reports/Q1" and "Summary" give "Reports/Q1/Summary", stored
                    // lower-cased as "reports/q1/summary", the same form CreateFolder uses.
                    string fileKey = (document.FolderNames.Count == 0 || string.IsNullOrEmpty(document.FolderNames[0])) ?
                        document.Title : document.FolderNames[0] + "/" + document.Title;

                    if (!document.IsFolder)
                    {
                        // existingFile can be non-null for a file only on the SharedDriveToDrive
                        // path; that matched file is then reused as the result without uploading.
                        if (existingFile == null)
                        {
                            mimeFolderText = "files";

                            // Decides conversion from the extension and the size. It may replace
                            // "files" in mimeFolderText with a native Google MIME type.
                            bool convertDocument = GoogleDriveHelper.ShouldConvert(
                                _configuration,
                                document.FileName.GetExtensionSafe(),
                                document.FileSize,
                                ref mimeFolderText);

                            // A zero-byte file with a native target type is created by a
                            // metadata-only insert of an empty Google document of that type, so no
                            // media upload takes place.
                            if (convertDocument && document.FileSize == 0 && !"files".Equals(mimeFolderText))
                            {
                                // Native file import

                                documentMetadata.MimeType = mimeFolderText;

                                FilesResource.InsertRequest insertReq = _serviceFactory.Drive(userEmailAddress, false).Files.Insert(documentMetadata);
                                insertReq.SupportsTeamDrives = this._sharedDrive;

                                documentMetadata = insertReq.ExecuteWithRetry(_configuration);
                            }
                            else
                            {
                                //Upload
                                if (contentStream == null)
                                {
                                    // A MemoryStream over FileBytes can seek, so InsertMedia
                                    // retries can rewind it. It is disposed once the upload,
                                    // retries included, has returned.
                                    using (MemoryStream byteStream = new MemoryStream(document.FileBytes))
                                    {
                                        documentMetadata = InsertMedia(
                                        document,
                                        mimeType,
                                        documentMetadata,
                                        byteStream,
                                        convertDocument,
                                        null,
                                        userEmailAddress,
                                        0);

                                    }
                                }
                                else
                                {
                                    // A caller's stream may not be seekable; a retry then needs
                                    // docAssembler to rebuild it, or the error is rethrown.
                                    documentMetadata = InsertMedia(
                                        document,
                                        mimeType,
                                        updateInfo: documentMetadata,
                                        stream: contentStream,
                                        convertExtension: convertDocument,
                                        docAssembler: docAssembler,
                                        userId: userEmailAddress,
                                        retryCount: 0);
                                }
                            }

                            // Only newly uploaded files are listed here; a reused match is not.
                            if (importDocuments != null)
                            {
                                importDocuments.Add(new UploadedDocument()
                                {
                                    Id = documentMetadata.Id,
                                    DocumentUri = string.Format("https://drive.google.com/open?id={0}", documentMetadata.Id),
                                    FileName = document.Title
                                });
                            }
                        }
                        else
                        {
                            documentMetadata = existingFile;
                        }
                    }
                    else
                    {

                        // A folder is created when no match exists. Otherwise the matched folder
                        // is patched with the fresh title, properties, parents and labels.
                        if (existingFile == null)
                        {
                            FilesResource.InsertRequest insertReq = _serviceFactory.Drive(userEmailAddress, false).Files.Insert(documentMetadata);
                            insertReq.SupportsTeamDrives = this._sharedDrive;

                            documentMetadata = insertReq.ExecuteWithRetry(_configuration);
                        }
                        else
                        {
                            FilesResource.PatchRequest patchReq = _serviceFactory.Drive(userEmailAddress, false).Files.Patch(documentMetadata, existingFile.Id);
                            patchReq.SupportsTeamDrives = this._sharedDrive;

                            documentMetadata = patchReq.ExecuteWithRetry(_configuration);
                        }
                    }


                    // HasPermissions requires an ACL list and sharing enabled for the document's
                    // source type.
                    if (HasPermissions(document))
                    {
                        permissions = GetPermissions(document);
                        // When the source user owned the item, sharing is done as the per-document
                        // destination address; otherwise as the instance's target address.
                        string shareToEmail = wasOwner ? userEmailAddress : _targetUserEmailAddress;
                        if (_sharedDrive)
                        {
                            // Under the CurrentOwner model for this kind of item, permissions go
                            // to a File that carries the shared drive id, so they apply to the
                            // whole drive and not to the item. Files under the Standard model get
                            // item permissions. Folders under any other model get none.
                            if (document.IsFolder && this._configuration.TeamDriveFolderPermissions == GoogleSharedDriveFolderPermissionsModel.CurrentOwner
                                || (!document.IsFolder && this._configuration.TeamDriveFilePermissions == GoogleSharedDriveFilePermissionsModel.CurrentOwner))
                            {
                                File teamService = new File()
                                {
                                    Id = _sharedDriveId,
                                    Title = _user.GivenName,
                                    MimeType = documentMetadata.MimeType
                                };

                                InsertPermissions(document, teamService, shareToEmail, userEmailAddress,
                                _serviceFactory.Drive(userEmailAddress, false), permissions, true);
                            }
                            else if (!document.IsFolder && this._configuration.TeamDriveFilePermissions == GoogleSharedDriveFilePermissionsModel.Standard)
                            {
                                var changes = InsertPermissions(document, documentMetadata, shareToEmail, userEmailAddress,
                                _serviceFactory.Drive(userEmailAddress, false), permissions, false);
                            }
                        }
                        else
                        {
                            // On a personal drive, permissions are set on the item first.
                            // AddGivenAccesses then works from the changes map that
                            // InsertPermissions returned.
                            Dictionary<string, ValueHolder2> changes = InsertPermissions(document, documentMetadata, shareToEmail, userEmailAddress,
                               _serviceFactory.Drive(userEmailAddress, false), permissions, false);
                            AddGivenAccesses(null, documentMetadata, _serviceFactory.Drive(userEmailAddress, false), changes, permissions);
                        }
                    }


                    if (_configuration.ImportGooglePreserveDocumentDate)
                    {
                        File docToModify = new File()
                        {
                            Id = documentMetadata.Id
                        };
                        // A LastModified equal to EpochTime is treated as "no date", and the item
                        // keeps the date Drive assigned.
                        if (document.LastModified != DateTimeUtility.EpochTime)
                        {
                            docToModify.ModifiedDate = document.LastModified;
                            ModifyDocument(docToModify, _serviceFactory.Drive(userEmailAddress, false));
                        }
                    }

                    // The cache and the id map are updated while the item lock is still held. The
                    // next thread to enter the lock finds the id, and folder resolution finds the
                    // item by its path key.
                    _existingFiles[fileKey.ToLowerInvariant()] = documentMetadata;
                    _uploadedIds[document.Id] = documentMetadata.Id;

                    TrackDocumentIds(document, documentMetadata.Id);

                    TrackUploadedDocument(document, documentMetadata);
                    // For files, this blocks until the new item can be found through its
                    // migration-id property.
                    WaitForFolderCreation(document, userEmailAddress);

                    // Success record with status 200, the source hash and the file size as
                    // imported volume.
                    ItemResultsHelper.ProcessResults(
                            this._configuration,
                            this._importLogDb,
                            userStatistics,
                            new BatchResult[]
                            {
                                new BatchResult(
                                        document.Id,
                                        200,
                                        "document imported",
                                        null,
                                        null)
                                {
                                    Hash = document.Hash
                                },
                            },
                            MessageType.Import,
                            new IImportMessage[]
                            {
                                new ImportMessageBase(document.Id, document.FileSize)
                            },
                            this._userId,
                            false,
                            reprocess);
                }
            }
            catch (Exception ex)
            {
                // document here is still the argument passed in, so the failure record is keyed by
                // the source id.
                _logger.Warn(ex, "Failed inserting " + ex.Message);
                ItemResultsHelper.ProcessResults(
                    this._configuration,
                    this._importLogDb,
                    userStatistics,
                    new BatchResult[]
                    {
                            new BatchResult(
                                document.Id,
                                500,
                                ex.Message,
                                null,
                                null)
                    },
                    MessageType.Import,
                    this._userId);
            }
        }

        /// <summary>
        /// Records the source and destination of an uploaded document
        /// </summary>
        private void TrackUploadedDocument(InternalDocument document, File file)
        {
            // Owner email is the first listed owner, or empty when Drive returns no owner list or
            // an empty one.
            string ownerEmail = file.Owners != null && file.Owners.Count > 0 ? file.Owners[0].EmailAddress : string.Empty;
            // Stores the source URI, a Drive view URL built from the file id, the owner, the MIME
            // type and both ids in the document tracking store.
            ItemResultsHelper.TrackDocumentsIds(
                _configuration,
                _userId,
                file.Title,
                document.OriginalUriLocation,
                string.Format("https://drive.google.com/file/d/{0}/view", file.Id),
                ownerEmail,
                file.MimeType,
                file.Id,
                document.OriginalLocation);
        }

        /// <summary>
        /// Transfers the ownership of an existing file to the destination user
        /// </summary>
        private void SetDocumentOwner(InternalDocument document, string userEmailAddress, File existingFile, bool notify)
        {
            if (existingFile != null && existingFile.Owners != null && existingFile.Owners.Count > 0 && !_sharedDrive)
            {
                string ownerEmail = existingFile.Owners.FirstOrDefault().EmailAddress;
                if (!string.IsNullOrEmpty(ownerEmail) && !ownerEmail.Equals(userEmailAddress, StringComparison.InvariantCultureIgnoreCase))
                {
                    TransferOwnership(existingFile.Id, ownerEmail, userEmailAddress, true, notify);
                }
            }
        }

        /// <summary>
        /// Log text only: the lock title of OriginalLocation, plus " or " and the metadata id for
        /// DriveToSharedDrive. These mirror the values FindExistingRecord searches for.
        /// </summary>
        private string GetExtraInfo(InternalDocument document)
        {
            if (_configuration.MigrationPlatform == MigrationPlatformExport.DriveToSharedDrive)
            {
                return $"{DriveLockManager.GetLockTitle(document.OriginalLocation, _configuration.MigrationPlatform)}"
                     + $" or {DriveLockManager.GetMetadataId(document.OriginalLocation)}";
            }

            return $"{DriveLockManager.GetLockTitle(document.OriginalLocation, _configuration.MigrationPlatform)}";
        }

        /// <summary>
        /// Runs only for files. It polls FindExistingRecord until the new item is searchable by
        /// property, then returns whether or not it was found, logging the elapsed time.
        /// </summary>
        private void WaitForFolderCreation(InternalDocument document, string targetUserEmailAddress)
        {
            if (!document.IsFolder)
            {
                System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();
                _logger.Debug("Confiming created " + document.Id);
                int attempts = 0;
                // attempts 0 to 19 pass the test, so there are at most 20 searches and 20 pauses
                // of 500 ms, about 10 seconds. A hit ends the loop before its pause.
                while (attempts++ < 20 &&
                  FindExistingRecord(document, targetUserEmailAddress) == null)
                {

                    // Join with a timeout on the current thread acts as a 500 ms sleep.
                    System.Threading.Thread.CurrentThread.Join(500);
                }

                timer.Stop();
                _logger.Debug("Confiming created {0} '{1}'",
                    timer.ElapsedMilliseconds, document.Id);
            }
        }

        private bool HasPermissions(InternalDocument document)
        {
            // True only when the document has an ACL list and the sharing setting for its source
            // type is enabled. Any source type not listed returns false. Shared-drive sources use
            // the email sharing setting.
            return document.AclList != null && (
                    (document.StreamType == DocumentLocationType.SharedDrive && this._configuration.DocumentEmailSharingType != DocumentEmailSharingType.None) ||
                (document.StreamType == DocumentLocationType.FileSystem && this._configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.None) ||
                (document.StreamType == DocumentLocationType.GoogleAppointmentAttachment && this._configuration.GoogleApointmentAttachmentSharing) ||
                (document.StreamType == DocumentLocationType.SharePointOnline && this._configuration.SharePointDocumentSharingType != DocumentEmailSharingType.None) ||
                (document.StreamType == DocumentLocationType.Box && this._configuration.BoxDocumentSharingType != DocumentEmailSharingType.None) ||
                (document.StreamType == DocumentLocationType.Dropbox && this._configuration.DropboxDocumentSharingType != DocumentEmailSharingType.None) ||
                (document.StreamType == DocumentLocationType.SharePointOnPremise && this._configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.None));
        }

        /// <summary>
        /// Depending on configuriaton find the document in Google's database.
        /// </summary>
        private File FindExistingRecord(InternalDocument document, string targetUserEmailAddress)
        {
            // Candidate migration-id values are the lock titles of OriginalLocation and of Id,
            // which match when OriginalLocation was set to Id as in UploadUserDocuments. For
            // DriveToSharedDrive the metadata id is added as well, which is the value
            // DocumentProperty writes on that platform.
            List<KeyValuePair<string, string>> lookupValue = new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>(PropertyMigrationId, DriveLockManager.GetLockTitle(document.OriginalLocation, _configuration.MigrationPlatform)),
                new KeyValuePair<string, string>(PropertyMigrationId, DriveLockManager.GetLockTitle(document.Id, _configuration.MigrationPlatform)) };

            if (_configuration.MigrationPlatform == MigrationPlatformExport.DriveToSharedDrive)
            {
                lookupValue.Add(new KeyValuePair<string, string>(PropertyMigrationId, DriveLockManager.GetMetadataId(document.OriginalLocation)));
            }

            List<File> files = this.GetFilesWithProperty(
                lookupValue,
                _serviceFactory.Drive(targetUserEmailAddress, false),
                "PUBLIC",
                this._sharedDriveId,
                "user");

            // The first match wins; among several matches, order is whatever GetFilesWithProperty
            // returns.
            if (files.Count > 0)
            {
                return files[0];
            }
            return null;
        }

        /// <summary>
        /// Modifies non-metadata properties of Google Drive documents
        /// </summary>
        private void ModifyDocument(File updateInfo, DriveService service)
        {
            try
            {
                _logger.Debug("ModifyDocument " + updateInfo.Id);
                // Patch changes only the fields set on updateInfo; here that is just ModifiedDate.
                FilesResource.PatchRequest patchReq = service.Files.Patch(updateInfo, updateInfo.Id);
                patchReq.SupportsTeamDrives = this._sharedDrive;
                // SetModifiedDate makes Drive store the supplied ModifiedDate instead of the time
                // of the patch.
                patchReq.SetModifiedDate = true;
                // Ignoring the ETag sends no If-Match precondition, so a file changed since it was
                // read is still patched.
                patchReq.ETagAction = global::Google.Apis.ETagAction.Ignore;
                patchReq.ExecuteWithRetry(_configuration, new List<System.Net.HttpStatusCode>() { System.Net.HttpStatusCode.PreconditionFailed }, ReturnBehaviour.Throw, updateInfo.Id);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a date that cannot be kept does not fail the import.
                _logger.Warn("Failed modifying docuemnt " + updateInfo.Id + " " + ex.Message);
            }
        }

        /// <summary>
        /// Uploads the document with the given metadata to the user
        /// </summary>
        private File InsertMedia(
            InternalDocument document,
            string mimeType,
            File updateInfo,
            System.IO.Stream stream,
            bool convertExtension,
            GetSourceStreamDelegate docAssembler,
            string userId,
            int retryCount)
        {
            // Base wait before a retry. It stays 500 ms unless a status branch below grows it.
            int waitTime = 500;

            _logger.Debug("Before FilesResource.InsertMediaUpload {0} '{1}' convert={2} mime '{3}'", new object[] { document.Id, document.FileName, convertExtension, mimeType });

            // The MIME type of the upload body comes from the OriginalFilename extension only when
            // converting and no mimeType is given; otherwise it is empty. Example: convert true,
            // "plan.xlsx", mimeType "" gives the type for ".xlsx"; convert false gives "".
            string uploadMimeType = convertExtension && string.IsNullOrEmpty(mimeType)
                ? StringUtil.GetMimeTypeFromExtension(Pri.LongPath.Path.GetExtension(updateInfo.OriginalFilename))
                : string.Empty;
            _logger.Debug("Uploading " + document.Id + " mime type " + uploadMimeType);

            FilesResource.InsertMediaUpload insertReq = _serviceFactory.Drive(userId, false).Files.Insert(
                    updateInfo,
                    stream,
                    uploadMimeType);
            insertReq.SupportsTeamDrives = this._sharedDrive;

            // Convert asks Drive to turn the upload into a native Google format. A retry may
            // switch this off.
            insertReq.Convert = convertExtension;

            File newFile;
            try
            {
                _logger.Debug("Uploading " + document.Id + " starting");
                // The upload runs synchronously. Any status other than Completed becomes an
                // exception, so it reaches the retry handling in the catch block.
                var progress = insertReq.Upload();
                if (progress.Status != global::Google.Apis.Upload.UploadStatus.Completed)
                {
                    if (progress.Exception == null)
                    {
                        throw new Exception("Upload didn't complete");
                    }

                    throw progress.Exception;
                }

                newFile = insertReq.ResponseBody;

                // The checksum is compared only for uploads that were not converted and that have
                // an expected hash, since converted native files carry no md5Checksum.
                if (!convertExtension && !string.IsNullOrEmpty(document.DestinationContentHash))
                {
                    int md5Retries = 0;
                    // Up to 5 extra metadata reads, with errors only logged. If the checksum is
                    // still missing after that, the comparison is skipped and the upload counts as
                    // good.
                    while (newFile.Md5Checksum == null && md5Retries < 5)
                    {
                        try
                        {
                            _logger.Debug("while uploading " + newFile.Id + " getting hash");

                            // The backoff runs before each read, the first one included, with the
                            // attempt index, a 500 ms base and a 20000 ms cap as arguments.
                            RetryHelper.Backoff(md5Retries++, 500, 20000);
                            FilesResource.GetRequest getReq = _serviceFactory.Drive(userId, false).Files.Get(newFile.Id);
                            getReq.Fields = "md5Checksum";
                            newFile.Md5Checksum = getReq.ExecuteWithRetry(_configuration).Md5Checksum;

                        }
                        catch (Exception ex)
                        {
                            _logger.Warn("Error getting MD5 hash " + newFile.Id + " " + ex.Message);
                        }
                    }

                    if (newFile.Md5Checksum != null)
                    {
                        if (document.DestinationContentHash != newFile.Md5Checksum)
                        {
                            // Thrown inside the try, so the catch below handles it like any other
                            // non-API error: the upload is retried while retries remain.
                            throw new Exception("Uploaded file hashcode is wrong local (" + newFile.Md5Checksum + ") remote is  (" + document.DestinationContentHash + ")");
                        }
                    }
                }
            }
            catch (Exception iex)
            {
                // invalid_grant with these descriptions means the destination account could not be
                // impersonated in the domain. It becomes a GoogleExporterException without any
                // retry. Other token errors fall through to the retry below with the base wait.
                if (iex is global::Google.Apis.Auth.OAuth2.Responses.TokenResponseException)
                {
                    global::Google.Apis.Auth.OAuth2.Responses.TokenResponseException tokenException = (global::Google.Apis.Auth.OAuth2.Responses.TokenResponseException)iex;
                    if (tokenException.Error != null && "invalid_grant".Equals(tokenException.Error.Error)
                        && tokenException.Error.ErrorDescription != null
                        && (tokenException.Error.ErrorDescription.StartsWith("Not a valid email.")
                                    || tokenException.Error.ErrorDescription.StartsWith("Invalid impersonation")))
                    {
                        throw new GoogleExporterException("The user is not configured in the Google domain. Use the parameter -googleUserDomain to indicate"
                            + " the domain of the target users (they must already exist in Google).");
                    }
                }
                else if (iex is global::Google.GoogleApiException)
                {
                    // Sorts API errors into those that retry with a longer wait, those that also
                    // drop conversion, and those rethrown at once.
                    switch ((iex as global::Google.GoogleApiException).HttpStatusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            if (iex.Message != null &&
                                (iex.Message.Contains("Rate Limit Exceeded") ||
                                iex.Message.Contains("User Rate Limit Exceeded")))
                            {

                                // Exponential backoff. Example: retryCount 2 gives 500 × 2^2 =
                                // 2000 ms plus 0–499 ms of jitter, so 2000–2499 ms. Any 403 other
                                // than a rate limit is rethrown at once.
                                waitTime = (int)(waitTime * Math.Pow(2, retryCount)) + _random.Next(0, 500);
                            }
                            else
                            {
                                throw;
                            }

                            break;

                        case HttpStatusCode.InternalServerError:
                            // A 500 with "Ineligible Request" is rethrown. Other 500 errors back
                            // off and retry without conversion.
                            if ((iex.Message != null) && iex.Message.Contains("Ineligible Request"))
                            {
                                throw;
                            }

                            waitTime = (int)(waitTime * Math.Pow(2, retryCount)) + _random.Next(0, 500);

                            convertExtension = false; //Force no conversion on next retry
                            break;

                        case HttpStatusCode.ServiceUnavailable:
                            // A 503 backs off with the same formula, and conversion is left
                            // unchanged.
                            waitTime = (int)(waitTime * Math.Pow(2, retryCount)) + _random.Next(0, 500);
                            break;

                        // 401 and 400 are rethrown at once. Any other status keeps the 500 ms wait
                        // and the conversion setting as they are.
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.BadRequest:
                            throw;
                    }
                }
                else
                {
                    // Any other exception, including an incomplete upload or a checksum mismatch,
                    // retries without conversion after the base 500 ms.
                    convertExtension = false;
                }

                // Retries while retryCount is below GMailRetryCount. With 3, the calls run with 0,
                // 1, 2 and 3, and the fourth failure is rethrown, for at most four attempts.
                if (retryCount < _configuration.GMailRetryCount)
                {
                    _logger.Debug("DrivInsertMedia '" + updateInfo.Title + "' reason" + iex.Message);

                    // The wait is capped at 120 s. Example: retryCount 8 gives 128000 ms plus
                    // jitter, which becomes 120000.
                    System.Threading.Thread.CurrentThread.Join(Math.Min(120000, waitTime));

                    // The retry must send the body from the start. A seekable stream is rewound;
                    // otherwise the old stream is disposed and a new one is built by docAssembler.
                    // With neither, the error is rethrown.
                    if (stream.CanSeek)
                    {
                        stream.Seek(0, SeekOrigin.Begin);
                    }
                    else if (docAssembler != null)
                    {
                        stream.Dispose();
                        // Only the recursive call receives the rebuilt stream; the caller's
                        // variable still refers to the disposed one.
                        stream = docAssembler(document, 0, 0);

                    }
                    else
                    {
                        throw;
                    }
                    // Passes on the convertExtension value possibly changed above. The recursion
                    // depth is bounded by GMailRetryCount.
                    newFile = InsertMedia(document, mimeType, updateInfo, stream, convertExtension, docAssembler, userId, ++retryCount);
                }
                else

                {
                    _logger.Warn("DrivInsertMedia '" + updateInfo.Title + " " + iex.Message);
                    throw;
                }
            }

            return newFile;
        }


        /// <summary>
        /// Gets the folders and subfolder ids for the document based on the configuration
        /// </summary>
        private IEnumerable<string> GetDestinationFolder(InternalDocument document, string targetUserEmailAddress, bool createFolders)
        {
            // Same lock as EnsureInitialized. Only one thread per instance resolves or creates
            // folders at a time, including the waits inside GetCollectionDestination.
            lock (_disposeLock)
            {
                List<string> destinationFolder;
                // Label mode uses one top-level folder named DocumentsCollectionName, with '/'
                // turned into '-' so CreateFolder keeps it as one level. Example: "Migrated/Docs"
                // becomes "Migrated-Docs".
                if (_configuration.DocumentsCollectionType == DocumentCollectionType.Label)
                {
                    destinationFolder = GetCollectionDestination(
                        document,
                        new List<string>() { _configuration.DocumentsCollectionName.Replace('/', '-') },
                        targetUserEmailAddress,
                        createFolders);
                }
                else if (_configuration.DocumentsCollectionType == DocumentCollectionType.Both)
                {
                    // Both mode lists the source folder paths first and then the label folder, so
                    // the item gets several parents.
                    destinationFolder = GetCollectionDestination(
                        document,
                        document.FolderNames,
                        targetUserEmailAddress,
                        createFolders);

                    destinationFolder.AddRange(
                        GetCollectionDestination(
                            document,
                            new List<string>() { _configuration.DocumentsCollectionName.Replace('/', '-') },
                            targetUserEmailAddress,
                            createFolders));
                }
                else if (_configuration.DocumentsCollectionType == DocumentCollectionType.Folder)
                {
                    destinationFolder = GetCollectionDestination(
                        document,
                        document.FolderNames,
                        targetUserEmailAddress,
                        createFolders);
                }
                else
                {
                    // Any other collection type puts the item in the drive root only.
                    destinationFolder = new List<string>() { _sharedDriveId };
                }

                return destinationFolder;
            }
        }

        /// <summary>
        /// Gets a list of collections or folders where the destination document should be uploaded.
        /// </summary>
        private List<string> GetCollectionDestination(InternalDocument document, List<string> folderNames,
            string targetUserEmailAddress, bool createFolders)
        {
            // Returns one folder id per folder name, and empty names map to the root. An empty or
            // null list yields only the root id.
            List<string> destinationCollection = new List<string>();
            if ((folderNames != null) && (folderNames.Count > 0))
            {
                if (_configuration.DocumentsCollectionType == DocumentCollectionType.Both ||
                    _configuration.DocumentsCollectionType == DocumentCollectionType.Folder ||
                    _configuration.DocumentsCollectionType == DocumentCollectionType.Label)
                {
                    //Check folder mapping cache
                    string parentFolder = folderNames == document.FolderNames ? ArrayUtil.FirstOrDefault(document.ParentFolders) : null;

                    if (parentFolder != null)
                    {
                        // Builds a mapping key from "<parent>#<userId>", through GetMetadataId for
                        // DriveToSharedDrive or GetLockTitle otherwise, and looks it up in
                        // _originalFolderIds.
                        parentFolder =
                            _configuration.MigrationPlatform == MigrationPlatformExport.DriveToSharedDrive ?
                            DriveLockManager.GetMetadataId($"{parentFolder}#{_userId}") : DriveLockManager.GetLockTitle($"{parentFolder}#{_userId}", _configuration.MigrationPlatform);
                    }

                    // When that key is mapped, every name in the list resolves to the same mapped
                    // folder id.
                    foreach (string folder in folderNames)
                    {
                        string folderName = folder;
                        if (string.IsNullOrEmpty(folderName))
                        {
                            destinationCollection.Add(_sharedDriveId);
                            continue;
                        }

                        if (createFolders)
                        {
                            // Polls up to 200 times at 250 ms, about 50 seconds, for the mapping
                            // or a cached folder under this name, which another thread may be
                            // creating. Only after that does it create the folder. The cache is
                            // checked with folderName as given.
                            int retries = 0;
                            bool found = false;
                            while (retries++ < 200)
                            {

                                if (!string.IsNullOrEmpty(parentFolder) && _originalFolderIds.ContainsKey(parentFolder))
                                {
                                    destinationCollection.Add(_originalFolderIds[parentFolder].Id);
                                    found = true;
                                    break;
                                }

                                if (this._existingFiles.ContainsKey(folderName))
                                {
                                    destinationCollection.Add(_existingFiles[folderName].Id);
                                    found = true;
                                    break;
                                }
                                System.Threading.Thread.CurrentThread.Join(250);
                            }

                            if (!found)
                            {
                                destinationCollection.Add(
                                    this.CreateFolder(
                                    folder,
                                    document,
                                    targetUserEmailAddress));
                            }
                        }
                        else
                        {
                            // Without waiting: the mapping first, then the cache, then creation.
                            if (!string.IsNullOrEmpty(parentFolder) && _originalFolderIds.ContainsKey(parentFolder))
                            {
                                destinationCollection.Add(_originalFolderIds[parentFolder].Id);
                            }
                            else if (this._existingFiles.ContainsKey(folderName))
                            {
                                destinationCollection.Add(_existingFiles[folderName].Id);
                            }
                            else
                            {
                                destinationCollection.Add(
                                    this.CreateFolder(
                                    folder,
                                    document,
                                    targetUserEmailAddress));
                            }
                        }
                    }
                }
                else
                {
                    destinationCollection = new List<string>() { _sharedDriveId };
                }
            }
            else
            {
                destinationCollection = new List<string>() { _sharedDriveId };
            }

            return destinationCollection;
        }

        /// <summary>
        /// Creates multiple sub-folders in the target user.
        /// </summary>
        private string CreateFolder(string folderHierarchyName, InternalDocument document, string targetUserEmailAddress)
        {
            // Walks a "/"-separated path under an item lock keyed "path#userId", creating each
            // missing level. Example: "a/b" checks "a", which is created under the root if
            // missing, then "a/b" under the id of "a", and returns the id of "a/b".
            _logger.Debug("Created sub folder" + folderHierarchyName);
            StringBuilder folderHierarchy = new StringBuilder();
            int driveIndex = 0;

            DriveLock driveItemLock = _modificationHandler.AquireLock(document, targetUserEmailAddress,
                _configuration.MigrationPlatform,
                string.Format("{0}#{1}", folderHierarchyName, _userId));
            using (driveItemLock)
            {

                // Empty segments are dropped, so "a//b/" gives ["a","b"]. An empty path or one
                // made only of slashes returns null.
                string[] folders = folderHierarchyName.Split(
                    new char[] { '/' },
                    StringSplitOptions.RemoveEmptyEntries);


                string parentFolder = null;

                string driveId = null;
                for (driveIndex = 0; driveIndex < folders.Length; driveIndex++)
                {
                    string folder = folders[driveIndex];
                    if (driveIndex > 0)
                    {
                        // parentFolder is the path built so far, taken before appending, so each
                        // level's parent key is the previous level's key.
                        parentFolder = folderHierarchy.ToString();
                        folderHierarchy.Append("/");
                    }

                    folderHierarchy.Append(folder);

                    //Check the folder dictionary
                    if (!_existingFiles.ContainsKey(folderHierarchy.ToString().ToLowerInvariant()))
                    {
                        // Create it
                        File subFolder;
                        // The first level goes under the root id. Deeper levels read their parent
                        // from the cache, where the previous iteration has just stored or found
                        // it.
                        string parentId = parentFolder == null ? _sharedDriveId : _existingFiles[parentFolder.ToLowerInvariant()].Id;
                        FilesResource filec = (_serviceFactory.Drive(targetUserEmailAddress, false).Files);
                        File folderToCreate = new File();
                        folderToCreate.Title = folder;
                        folderToCreate.MimeType = "application/vnd.google-apps.folder";
                        // New folders carry the migration-id property of the document that caused
                        // them, so property searches can find them.
                        folderToCreate.Properties = new List<global::Google.Apis.Drive.v2.Data.Property>() { DocumentProperty(document, _configuration) };
                        folderToCreate.Parents = new ParentReference[] { new ParentReference()
                            {
                                Id = parentId
                            }};
                        FilesResource.InsertRequest insertReq = filec.Insert(folderToCreate);
                        insertReq.SupportsTeamDrives = this._sharedDrive;
                        subFolder = insertReq.ExecuteWithRetry(_configuration);

                        // Update the cache
                        driveId = subFolder.Id;
                        // The cache is updated inside the lock, so later callers reuse this
                        // folder.
                        _existingFiles[folderHierarchy.ToString().ToLowerInvariant()] = subFolder;
                    }
                    else
                    {
                        driveId = _existingFiles[folderHierarchy.ToString().ToLowerInvariant()].Id;
                    }
                }

                // Id of the deepest level of the path.
                return driveId;
            }
        }

        /// <summary>
        /// Creates a metadata property entry for a drive document
        /// </summary>
        private global::Google.Apis.Drive.v2.Data.Property DocumentProperty(InternalDocument document, Configuration config)
        {
            // The value must match what FindExistingRecord searches for: the metadata id for
            // DriveToSharedDrive, the lock title otherwise. PUBLIC visibility makes the property
            // visible to every app, not only the one that wrote it.
            if (config.MigrationPlatform == MigrationPlatformExport.DriveToSharedDrive)
            {
                return new global::Google.Apis.Drive.v2.Data.Property()
                {
                    Key = PropertyMigrationId,
                    Value = DriveLockManager.GetMetadataId(document.OriginalLocation),
                    Visibility = "PUBLIC"

                };
            }

            return new global::Google.Apis.Drive.v2.Data.Property()
            {
                Key = PropertyMigrationId,
                Value = DriveLockManager.GetLockTitle(document.OriginalLocation, this._configuration.MigrationPlatform),
                Visibility = "PUBLIC"
            };

        }

    }
}
