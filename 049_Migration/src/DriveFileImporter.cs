/*
 * Imports documents and folders into Google Drive for one user, reusing any copy already present
 * at the destination. The constructor works out the destination account and its Drive client.
 * EnsureInitialized runs the one-time setup under a lock, and ImportDocument calls it before
 * anything else. ImportDocument checks the per-instance destination map, takes a global lock, and
 * looks for an existing copy through a cached mapping or a search on private properties. It then
 * uploads, inserts or patches the item, applies permissions and records the mapping and result
 * rows. The destination map, FilePathIndex and the lock manager are shared by all imports on this
 * instance.
 */
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Google;
using Google;
using Google.Apis;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Upload;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using File = Google.Apis.Drive.v2.Data.File;
using ParentReference = Google.Apis.Drive.v2.Data.ParentReference;
using Property = Google.Apis.Drive.v2.Data.Property;

internal sealed partial class DriveFileImporter : DriveMigrationBase
{
    /// <summary>
    /// Set to true only at the end of EnsureInitialized, and read and written only under
    /// _useDomainAccountLock, so the setup runs once per instance. If the setup throws, it is
    /// repeated on the next call.
    /// </summary>
    private bool _executePrepareToImport = false;
    /// <summary>
    /// Assigned only in EnsureInitialized, so ImportDocument and CheckAndCreateDocFolder depend on
    /// initialization having run before they take locks.
    /// </summary>
    private IGlobalLockManager _lockManager;
    /// <summary>
    /// Serializes EnsureInitialized and GetAandCreateDriveFolderPath, so setup and folder-path
    /// creation never overlap on this instance.
    /// </summary>
    private readonly object _useDomainAccountLock = new();
    /// <summary>
    /// Per-user store of InternalDocument entries. ImportUserDocuments reads entries from it, and
    /// ItemResultsHelper writes item results through it.
    /// </summary>
    private readonly IDbAccess _storeAdapter;
    /// <summary>
    /// Maps a source document Id to the Drive file Id created for it. ImportDocument reads it
    /// before and after taking the global lock and writes it after a successful import. Dispose
    /// releases it.
    /// </summary>
    private readonly SqliteBackedDictionary<string> _fileDestinationDictionary;
    /// <summary>
    /// Null until ShouldWriteImportItemResult first runs. Once set to false, that method stops
    /// checking and writes every result.
    /// </summary>
    private bool? _shouldCompareWithBackup;
    private bool _disposed;

    public DriveFileImporter(
        Configuration configuration,
        UserConfiguration user,
        GoogleAdminService googleAdminService,
        string destinationAccountUser,
        bool useDomainAccount = false,
        string rootDestinationFolder = null,
        Dictionary<string,
        DriveAclEnum> sharedFolderEnums = null
        ) : base(configuration, user)
    {
        // Only the services are set up here; the destination account is resolved further down and
        // must be known before the Drive client is built at the end.
        this.AdminService = googleAdminService;
        this.UserDriveChecker = new GoogleUserDriveChecker(configuration, false);

        this._userId = user.ImportName;
        this.UseDomainAdmin = useDomainAccount;

        // When no map is passed, RoleLevelByUser keeps whatever value the base class gave it.
        if (sharedFolderEnums != null)
        {
            this.RoleLevelByUser = sharedFolderEnums;
        }

        // The store is scoped to this user's ImportName, so every lookup and result row belongs to
        // that user.
        this._storeAdapter = DbAccessFactory.Create(this._configuration, typeof(InternalDocument), this._userId,
            true, false);

        this.ServiceFactory = new GoogleServiceFactory(this._configuration);
        this.AclReader = new GoogleDriveAclReader(this._configuration);
        // Created here and owned by this instance until Dispose releases it.
        this._fileDestinationDictionary = new SqliteBackedDictionary<string>(configuration, false);

        // In shared-drive mode the Drive calls impersonate an organizer: the configured organizer
        // in MaaS mode, otherwise the configured admin. rootDestinationFolder replaces
        // DefaultFolderName only in this branch.
        if (useDomainAccount)
        {
            if (MigrationModeResolver.IsMaasMigrationMode)
            {
                this.AdminEmail = _configuration.MaasSettings.TeamDriveOrganizerEmail;
            }
            else
            {
                this.AdminEmail = this._configuration.GMailAdminName;
            }

            if (rootDestinationFolder != null)
            {
                this.DefaultFolderName = rootDestinationFolder;
            }
        }
        else
        {
            // Precedence for a user's own drive: an explicit destinationAccountUser wins.
            // Otherwise the directory lookup is used. Otherwise ImportName plus the domain is
            // used.
            if (destinationAccountUser == null)
            {
                string userEmail = googleAdminService.GetUserEmail(user.ImportName);

                if (userEmail != null)
                {
                    // A lookup result that is not a full address gets the configured domain
                    // appended. For example, "user1" becomes "user1@" followed by GMailDomain.
                    if (StringUtil.IsValidEmail(userEmail))
                    {
                        this.AdminEmail = userEmail;
                    }
                    else
                    {
                        //Convert first level user in account emaild
                        this.AdminEmail = userEmail + "@" +
                                                      this._configuration.GMailDomain;
                    }
                }
                else
                {
                    // The directory returned nothing, so the address is built from ImportName and
                    // the configured domain instead.
                    this.AdminEmail = this._user.ImportName + "@" +
                                                  this._configuration.GMailDomain;
                }
            }
            else
            {
                this.AdminEmail = destinationAccountUser;
            }
        }

        logger.Debug("DestinationAccount: {0}", AdminEmail);

        // The client impersonates whichever AdminEmail was chosen above, so this must stay after
        // every branch that sets it.
        this.DriveClient =
            this.ServiceFactory.Drive(this.AdminEmail, false);
    }

    private static readonly Logger logger =
        LogManager.GetLogger(nameof(DriveFileImporter));

    public void EnsureInitialized(bool useDomainAccount, bool useInternalLock)
    {
        // The flag is tested inside the lock, so concurrent callers wait for the first caller's
        // setup and then skip it. Arguments passed on later calls have no effect once the setup
        // has succeeded.
        lock (_useDomainAccountLock)
        {
            if (!_executePrepareToImport)
            {
                logger.Debug("{method} {useDomainAccount} {parameter} {useInternalLock}", nameof(EnsureInitialized), useDomainAccount, nameof(useInternalLock), useInternalLock);

                // With a domain account and DefaultFolderName equal to the literal
                // "TopMostFolder", the value is replaced by the Id returned from GetOrCreateDrive.
                // Every later root parent reference then points at that drive.
                if (useDomainAccount && this.DefaultFolderName == "TopMostFolder")
                {
                    this.DefaultFolderName = this.GetOrCreateDrive(_user.ImportName).Id;
                }

                // The existing folder tree is read only when the internal lock is requested,
                // starting from DefaultFolderName with an empty path.
                if (useInternalLock)
                    this.ImportFolderTree(this.DefaultFolderName, String.Empty, false, useDomainAccount, this.DefaultFolderName);

                // The user's existing Drive files are loaded only for a personal drive with the
                // internal lock requested.
                if (!useDomainAccount && useInternalLock)
                {
                    this.LoadUserDriveFiles(this.AdminEmail, false);
                }

                // The user cache is prepared before the lock manager is created. The flag is set
                // last, so a failure in either call leaves the instance uninitialized and the
                // setup is retried next time.
                this.PrepareUserCache();
                this._lockManager = this.CreateLockManager();
                this._executePrepareToImport = true;
                logger.Debug("Global tasks and lock prepared");
            }
        }
    }

    public List<UploadedDocument> ImportUserDocuments(IUserStatistics internalUserStat, string importMapId,
        List<AclItem> aclList, bool allMailUsers,
        bool skipStatisticsCollector)
    {
        var uploadedDocuments = new List<UploadedDocument>();
        // Only entries that match both this user's Id and the given importMapId are processed,
        // normally a single entry.
        TableEntry[] importItems = this._storeAdapter.GetEntries(new Dictionary<string, object>()
        {
            { "UserId", this._userId }, { "Id", importMapId }
        }, false);

        foreach (var tableEntry in importItems)
        {
            // Cancellation is checked before each entry and aborts the whole batch with an
            // exception rather than returning a partial list.
            if (Controller.Stop)
            {
                throw new GoogleImporterException("User cancelled operation");
            }

            var entryItem = new InternalDocument(this._configuration, this._userId);
            try
            {
                // A missing entry throws here, but the generic catch below catches it, so it ends
                // up as a HasException row rather than stopping the loop.
                if (entryItem.Load(tableEntry.Id))
                {
                    // The caller's ACL list replaces the entry's own. OriginalLocation is set to
                    // the entry Id, which the destination lookups and lock properties key on.
                    entryItem.AclList = aclList;
                    entryItem.OriginalLocation = entryItem.Id;
                    // The call passes a null stream, so content comes from FileBytes. It uses
                    // AdminEmail as the account, passes allMailUsers as the useInternalLock
                    // argument and sets throwException to true, so failures reach the catches
                    // below.
                    this.ImportDocument(entryItem, null, internalUserStat, uploadedDocuments, null, this.AdminEmail, false, skipStatisticsCollector, allMailUsers, false, null, null, true);
                }
                else
                    throw new GoogleImporterException("Cannot find table entry: " + tableEntry.Id);
            }
            catch (FailMigrationException)
            {
                // FailMigrationException is rethrown to stop the whole batch. ImportDocument
                // raises it when the destination storage quota is exceeded.
                throw;
            }
            catch (Exception)
            {
                // Any other failure becomes a placeholder row with HasException set, and the loop
                // moves on to the next entry.
                uploadedDocuments.Add(new UploadedDocument { HasException = true });
            }
            finally
            {
                entryItem = null;
            }
        }

        return uploadedDocuments;
    }

    protected override void Dispose(bool disposing)
    {
        // Repeated calls are ignored. The SQLite-backed map is released only on an explicit
        // dispose, but the base class is always given the call.
        if (!this._disposed)
        {
            if (disposing)
            {
                this._fileDestinationDictionary?.Dispose();
            }

            this._disposed = true;
        }

        base.Dispose(disposing);
    }

    private List<ParentReference> ConvertFoldersNamesInParentReference(
        IEnumerable<string> driveFoldersPath)
    {
        // One reference is built per entry, in input order. A null or empty entry stands for the
        // root: its Id becomes DefaultFolderName and IsRoot is true. For example, ["", "f1"] gives
        // [DefaultFolderName as root, "f1" not root].
        var parentCollection = new List<ParentReference>();
        foreach (string folderPath in driveFoldersPath)
        {
            parentCollection.Add(new ParentReference
            {
                Id = String.IsNullOrEmpty(folderPath)
                    ? this.DefaultFolderName
                    : folderPath,
                IsRoot = string.IsNullOrEmpty(folderPath)
            });
        }

        return parentCollection;
    }

    [SuppressMessage("ReSharper", "MethodTooLong")]
    public string ImportDocument(
        InternalDocument internalDocument, Stream stream,
        IUserStatistics userStat, List<UploadedDocument> uploadedDocuments,
        mireza.Migration.Core.Interfaces.GetSourceStreamDelegate getSourceStream, string importAccount,
        bool useDomainAccount, bool skipStatisticsCollector, bool useInternalLock,
        bool overrideOriginalLocation,
        string parentFolder, string folderId, bool throwException)
    {
        try
        {
            // Runs the one-time setup if needed. After the first success this is only a lock and a
            // flag check.
            this.EnsureInitialized(this.UseDomainAdmin, useInternalLock);
            // Statistics may be null, in which case no status is reported.
            this.Statistics?.UpdateStatus("Uploading to target", MigrationState.InProgress);

            // This fast path skips owner resolution and locking when this instance has already
            // imported the document. It returns the stored Id without a new upload or result row.
            if (_fileDestinationDictionary.ContainsKey(internalDocument.Id))
            {
                return _fileDestinationDictionary[internalDocument.Id];
            }

            // The owner may be replaced by an alternate user when the configuration allows it.
            // Every Drive call below uses the returned account.
            importAccount =
                ResolveOwnerForImport(internalDocument, importAccount,
                    this._configuration.ImportGoogleAllowAlternateUser);

            // The lock covers the whole lookup-then-create sequence, so two workers cannot both
            // create the same item. It is released when the using block ends, including on
            // exceptions.
            using (var @lock = _lockManager.AquireLock(internalDocument, importAccount, _configuration.MigrationPlatform, null, overrideOriginalLocation))
            {
                // The map is checked again because another worker may have finished this document
                // while this one waited for the lock.
                if (_fileDestinationDictionary.ContainsKey(internalDocument.Id))
                {
                    return _fileDestinationDictionary[internalDocument.Id];
                }

                File destFileMetadata = null;

                if (this._configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
                {
                    // For the Vault export platform, the only lookup is a property search by
                    // original location, document Id and previous locations. The cached mapping is
                    // not used.
                    destFileMetadata = this.FindExistingExport(internalDocument.OriginalLocation,
                        this.ServiceFactory.Drive(importAccount, false), this.DefaultFolderName,
                        true, false, internalDocument.Id, internalDocument.PreviousOriginalLocations);

                    // A non-folder match that TryDeleteForRemigration reports as handled is
                    // treated as absent, so it is uploaded again. A match that is kept is reused
                    // further down without a new upload.
                    if (!internalDocument.IsFolder
                        && TryDeleteForRemigration(internalDocument, destFileMetadata, this.ServiceFactory.Drive(importAccount, false)))
                    {
                        destFileMetadata = null;
                    }
                }
                else
                {
                    // The lock title is logged rather than the raw location. GetLockTitle adds the
                    // metadata Id on the Vault-users platform.
                    logger.Debug("{taskId} {platform} {useLookup}", internalDocument.Id, this.GetLockTitle(internalDocument), _configuration.UseCachedItemMappings);

                    if (this._configuration.UseCachedItemMappings)
                    {
                        // The cached mapping is keyed by the source OriginalLocation and stores
                        // the destination Id from an earlier run.
                        var internalDriveFileMapping = new InternalDriveFileMapping(_configuration)
                        {
                            Id = internalDocument.OriginalLocation
                        };

                        if (internalDriveFileMapping.Load(internalDocument.OriginalLocation))
                        {
                            FilesResource.GetRequest driveRequest = this.ServiceFactory.Drive(importAccount, false).Files.Get(internalDriveFileMapping.DestinationId);
                            driveRequest.SupportsAllDrives = this.UseDomainAdmin;
                            // A NotFound response returns null instead of throwing, so a mapped
                            // file that was deleted at the destination falls through to the
                            // property search below.
                            destFileMetadata = driveRequest
                                .ExecuteWithRetry<File>(_configuration, new List<HttpStatusCode>() { HttpStatusCode.NotFound }, ReturnBehaviour.Null, internalDriveFileMapping.DestinationId);
                        }
                    }

                    if (destFileMetadata == null)
                    {
                        // Fallback when there is no mapping or the mapped file is gone: search
                        // under DefaultFolderName by the private lookup properties.
                        destFileMetadata = this.FindExistingExport(internalDocument.OriginalLocation,
                            this.ServiceFactory.Drive(importAccount, false), this.DefaultFolderName, true,
                            false, internalDocument.Id, internalDocument.PreviousOriginalLocations);
                    }

                    if (destFileMetadata != null)
                    {
                        // In shared-drive mode DefaultFolderName holds the target drive Id. A
                        // match in My Drive or in another drive has a different DriveId and is
                        // dropped, so a new copy is made in the target drive.
                        if (this.UseDomainAdmin && this.DefaultFolderName != destFileMetadata.DriveId)
                        {
                            logger.Debug("{task} already uploaded On My Drive or to another drive: {document}/{oldParents}", internalDocument.Id, destFileMetadata.DriveId, destFileMetadata.Parents != null ? string.Join(",", destFileMetadata.Parents) : "not available");
                            destFileMetadata = null;
                        }

                        logger.Debug("found file: {task}/{document}", internalDocument.Id, this.GetLockTitle(internalDocument));
                    }
                    else
                    {
                        logger.Debug("Did not find file: {task}/{document}", internalDocument.Id, this.GetLockTitle(internalDocument));
                    }

                    if (destFileMetadata != null)
                    {
                        // An existing file that is not deleted for remigration is reported as
                        // already present. Folders skip this block so their metadata can be
                        // patched further down.
                        if (!internalDocument.IsFolder
                                && !TryDeleteForRemigration(internalDocument,
                                    destFileMetadata,
                                    this.ServiceFactory.Drive(importAccount, false)))
                        {
                            this.LogFileUploadDetails(internalDocument, destFileMetadata);
                            // The result row uses status 201 with message "exists" and the source
                            // hash, counted with size 0, so statistics show the item as migrated
                            // without any bytes transferred.
                            ItemResultsHelper.ProcessResults(_configuration,
                                this._storeAdapter, userStat,
                                new BatchResult[]
                                {
                                    new BatchResult(internalDocument.Id,(int)HttpStatusCode.Created,"exists",null,
                                    internalDocument.Hash, null)
                                },
                                MessageType.Document, new IImportMessage[]
                                {
                                    new ImportMessageBase(internalDocument.Id, 0L)
                                },
                                this._userId, false,
                                skipStatisticsCollector, true);

                            // IsFolder is always false inside this branch, so only the null check
                            // on the list matters here.
                            if (!internalDocument.IsFolder && uploadedDocuments != null)
                            {
                                uploadedDocuments.Add(new UploadedDocument
                                {
                                    Id = destFileMetadata.Id,
                                    DocumentUri =
                                        string.Format(@"https://drive.google.com/file/d/{0}/view", destFileMetadata.Id),
                                    FileName = internalDocument.Title
                                });
                            }

                            // Returns without adding to _fileDestinationDictionary, applying
                            // permissions or updating dates.
                            return destFileMetadata.Id;
                        }
                        else
                        {
                            // The old copy was deleted for remigration, so the file is forgotten
                            // and uploaded fresh. An existing folder keeps its metadata and is
                            // patched further down.
                            if (!internalDocument.IsFolder)
                            {
                                destFileMetadata = null;
                            }
                        }
                    }
                }

                // An existing item owned by another account is transferred to importAccount before
                // it is reused. This does nothing for new items or in shared-drive mode.
                this.AddImpersonatedAccountPermission(importAccount, destFileMetadata, false);
                // useInternalLock is passed into the path builder's third parameter. The result is
                // a list of destination folder Ids, which may be created on the way.
                var driveFoldersPath = this.GetAandCreateDriveFolderPath(internalDocument, importAccount, useInternalLock);
                // When the caller names a parentFolder that is one of the document's parents, that
                // folder replaces the root and folderId entries. For example, [DefaultFolderName]
                // with parentFolder "p1" becomes ["p1"].
                if (internalDocument.ParentFolders.Contains(parentFolder))
                {
                    //remove or override root folder as this is supposed to be exact folder
                    if (driveFoldersPath.Contains(DefaultFolderName))
                    {
                        driveFoldersPath.Remove(DefaultFolderName);
                    }

                    if (driveFoldersPath.Contains(folderId))
                    {
                        driveFoldersPath.Remove(folderId);
                    }

                    driveFoldersPath.Add(parentFolder);
                    logger.Trace("overriding root folder to parent: {0}", parentFolder);
                }

                // Every created or patched item carries private properties: the lookup property
                // from GetLockProperty, the content hash and the app version. The existing-copy
                // searches and FindUploadedDocument filter on the lookup property.
                var destFileMetadataToUpload = new File()
                {
                    Title = internalDocument.Title,
                    Properties = new List<Property>()
                        {
                           this.GetLockProperty(internalDocument,_configuration),
                            new Property()
                            {
                                Key = Defaults.GMigrationDocumentContentHash,
                                Value = internalDocument.Hash,
                                Visibility = "PRIVATE"
                            },
                            new Property()
                            {
                            Key = Defaults.GMigrationDocumentVersionPropertyKey,
                            Value = VersionHelper.GetAppVersionString(),
                            Visibility = "PRIVATE"
                            }
                        },
                    OriginalFilename = internalDocument.FileName,
                    Parents = (overrideOriginalLocation ?
                        this.ConvertFoldersNamesInParentReference(new List<string>() { internalDocument.AppointmentAttachmentFolderId })
                        : this.ConvertFoldersNamesInParentReference(driveFoldersPath)),
                    MimeType = internalDocument.IsFolder ? Defaults.FolderMimeType : null,
                    Labels = new File.LabelsData()
                    {
                        Trashed = false,
                        Starred = internalDocument.IsStarred
                    }
                };

                // Logs the combined length of the lookup property key and the lock title.
                logger.Debug("Location with {documentLength} bytes", string.Concat(Defaults.GMigrationDocumentOriginalLocationIdPropertyKey, this.GetLockTitle(internalDocument)).Length);

                // Key under which a created folder is cached: the first folder name, then "/",
                // then the title, or the title alone. For example, FolderNames[0] "Docs" and Title
                // "Reports" give "Docs/Reports", which is lowercased when stored.
                string folderCacheKey = internalDocument.FolderNames.Count == 0 || String.IsNullOrEmpty(internalDocument.FolderNames[0]) ?
                    internalDocument.Title :
                    internalDocument.FolderNames[0] + @"/" + internalDocument.Title;

                if (!internalDocument.IsFolder)
                {
                    if (this._configuration.IsDeprovisioningRestore || this._configuration.IsDeprovisioningRestoreBackup)
                    {
                        // During a deprovisioning restore with RestoreToOriginalFileType set, a
                        // Google Docs source type is written into the metadata so the file comes
                        // back as that type. This happens only if its size is within the limit for
                        // the type; otherwise the size is logged and the type stays unset.
                        if (_configuration.Deprovisioning.RestoreToOriginalFileType
                            && MimeTypesHelper.IsGoogleDocMimeTypes(internalDocument.MimeType))
                        {
                            if (GoogleDriveHelper.IsFileSizeAllowedForMimeType(internalDocument.MimeType, internalDocument.FileSize))
                            {
                                destFileMetadataToUpload.MimeType = internalDocument.MimeType;
                            }
                            else
                            {
                                logger.Debug($"Item {{id}} size {{size}} does not allow conversion to Google Docs type {{mimeType}}",
                                    internalDocument.Id, internalDocument.FileSize, internalDocument.MimeType);
                            }
                        }
                    }

                    // New content is sent only when no reusable destination file was found.
                    // Otherwise the existing file is taken as it is.
                    if (destFileMetadata == null)
                    {
                        // The folder MIME type starts as a marker value. ShouldConvert may replace
                        // it through ref. If it is still the folder type at the test below, the
                        // metadata-only insert is not used.
                        string mimeType = Defaults.FolderMimeType;
                        bool shouldConvert = GoogleDriveHelper.ShouldConvert(this._configuration, internalDocument.FileName.GetExtensionSafe(), internalDocument.FileSize, ref mimeType);

                        // For cloud-storage exports the source MIME type takes precedence over the
                        // one derived from the extension.
                        if (this._configuration.IsCloudStorageExport() && !string.IsNullOrEmpty(internalDocument.MimeType))
                        {
                            mimeType = internalDocument.MimeType;
                        }

                        // A shortcut has no content. Forcing conversion, the shortcut MIME type
                        // and size 0 sends it down the metadata-only insert below, pointing at the
                        // migrated target.
                        if (internalDocument.IsShortcut)
                        {
                            shouldConvert = true;
                            mimeType = Defaults.ShortcutMimeType;
                            internalDocument.FileSize = 0;

                            Google.Apis.Drive.v2.Data.File originalTargetDocument = null;
                            // The target is first looked up through the cached mapping. NotFound
                            // yields null, which leads to the search below.
                            if (this._configuration.UseCachedItemMappings)
                            {
                                logger.Debug("retrieving cached document id for target {targetId}", internalDocument.TargetFileId);

                                var internalDriveTargetFileMapping = new InternalDriveFileMapping(_configuration)
                                {
                                    Id = internalDocument.TargetFileId
                                };

                                if (internalDriveTargetFileMapping.Load(internalDocument.TargetFileId))
                                {
                                    FilesResource.GetRequest driveRequest = this.ServiceFactory.Drive(importAccount, false).Files.Get(internalDriveTargetFileMapping.DestinationId);
                                    driveRequest.SupportsAllDrives = this.UseDomainAdmin;
                                    originalTargetDocument = driveRequest
                                    .ExecuteWithRetry<File>(_configuration, new List<HttpStatusCode>() { HttpStatusCode.NotFound }, ReturnBehaviour.Null, internalDriveTargetFileMapping.DestinationId);
                                }
                            }

                            if (originalTargetDocument == null)
                            {
                                logger.Debug("retrieving original document {targetId}", internalDocument.TargetFileId);
                                // original document is not migrated. Force recovery
                                this.RetryExecuter.Execute(() =>
                                             {
                                                 originalTargetDocument = this.FindExistingExport(
                                                       internalDocument.TargetFileId, this.ServiceFactory.Drive(importAccount, false),
                                                       this.DefaultFolderName, true, true, null, null);
                                                 if (originalTargetDocument == null)
                                                 {
                                                     throw new GoogleImporterException($"Task {internalDocument.Id}: target document {internalDocument.TargetFileId} not found");
                                                 }
                                             }, nameof(ImportDocument), false, false);

                            }

                            // The shortcut points at the destination copy of the target, using
                            // that copy's Id and MIME type.
                            destFileMetadataToUpload.ShortcutDetails = new File.ShortcutDetailsData()
                            {
                                TargetId = originalTargetDocument.Id,
                                TargetMimeType = originalTargetDocument.MimeType,
                            };
                            destFileMetadataToUpload.WritersCanShare = null;
                        }

                        // Zero-size items that should become native types, such as shortcuts or
                        // empty documents, are created with a plain metadata insert and no media
                        // upload.
                        if (shouldConvert
                            && internalDocument.FileSize == 0
                            && !Defaults.FolderMimeType.Equals(mimeType))
                        {
                            destFileMetadataToUpload.MimeType = mimeType;

                            var filesInsertRequest = this.ServiceFactory.Drive(importAccount, false)
                                .Files.Insert(destFileMetadataToUpload);
                            filesInsertRequest.SupportsAllDrives = this.UseDomainAdmin;
                            destFileMetadataToUpload = filesInsertRequest.ExecuteWithRetry<File>(_configuration);
                        }
                        else
                        {
                            if (stream == null)
                            {
                                // No caller stream was given, so the stored bytes are wrapped. The
                                // variable is passed by ref because UploadMediaFile may replace it
                                // between attempts, and the finally block disposes whichever
                                // stream is current.
                                Stream byteStream = new MemoryStream(internalDocument.FileBytes);
                                try
                                {
                                    // Each retry calls UploadMediaFile again with the shared
                                    // shouldConvert and stream variables. A failed attempt can
                                    // turn conversion off or swap the stream before the next
                                    // attempt.
                                    destFileMetadataToUpload = this.RetryExecuter.Execute(() =>
                                        this.UploadMediaFile(internalDocument, mimeType, destFileMetadataToUpload,
                                            null, importAccount, ref byteStream,
                                            ref shouldConvert), string.Empty, null, false);
                                }
                                finally
                                {
                                    byteStream?.Dispose();
                                }
                            }
                            else
                            {
                                // The caller's stream is also passed by ref. After a failure on a
                                // non-seekable stream, getSourceStream supplies a fresh one for
                                // the next attempt.
                                destFileMetadataToUpload = this.RetryExecuter.Execute(() =>
                                    this.UploadMediaFile(internalDocument, mimeType, destFileMetadataToUpload,
                                        getSourceStream, importAccount, ref stream,
                                        ref shouldConvert), string.Empty, null, false);
                            }
                        }

                        if (uploadedDocuments != null)
                        {
                            uploadedDocuments.Add(new UploadedDocument
                            {
                                Id = destFileMetadataToUpload.Id,
                                DocumentUri =
                                    string.Format(@"https://drive.google.com/file/d/{0}/view", destFileMetadataToUpload.Id),
                                FileName = internalDocument.Title
                            });
                        }
                    }
                    else
                    {
                        // An existing non-folder file kept after lookup is reused without
                        // uploading. Permissions, dates and the mapping are still applied to it
                        // below.
                        destFileMetadataToUpload = destFileMetadata;
                    }
                }
                else if (destFileMetadata == null)
                {
                    // A new folder needs only its metadata inserted.
                    var filesInsertRequest = this.ServiceFactory.Drive(importAccount, false).Files.Insert(destFileMetadataToUpload);
                    filesInsertRequest.SupportsAllDrives = this.UseDomainAdmin;
                    destFileMetadataToUpload = filesInsertRequest
                        .ExecuteWithRetry(_configuration);
                }
                else
                {
                    // An existing folder is patched with the new metadata, which updates its
                    // title, properties, parents and labels in place.
                    var filesPatchRequest = this.ServiceFactory.Drive(importAccount, false).Files
                        .Patch(destFileMetadataToUpload, destFileMetadata.Id);
                    filesPatchRequest.SupportsAllDrives = this.UseDomainAdmin;
                    destFileMetadataToUpload = filesPatchRequest
                        .ExecuteWithRetry(_configuration);
                }

                // Permissions are written only when the document carries an ACL list and sharing
                // is enabled for its source type.
                if (ShouldInsertPermissionForDocument(internalDocument))
                {
                    var sharingOperations = this.BuildAclItems(internalDocument);

                    // A domain-account import applies permissions as importAccount; otherwise it
                    // uses AdminEmail.
                    string permissionAccountToUse = useDomainAccount
                        ? importAccount
                        : this.AdminEmail;

                    if (this.UseDomainAdmin)
                    {
                        if ((internalDocument.IsFolder
                             && this._configuration.TeamDriveFolderPermissions
                             == GoogleSharedDriveFolderPermissionsModel.TemporyOrganizerOnSpecificFiles)
                            || (!internalDocument.IsFolder
                                && this._configuration.TeamDriveFilePermissions
                                == GoogleSharedDriveFilePermissionsModel.TemporyOrganizerOnSpecificFiles)
                            || internalDocument.IsSharePointLibrary)
                        {
                            var deniedOwner = new File()
                            {
                                Id = this.DefaultFolderName,
                                Title = this._user.GivenName,
                                MimeType = destFileMetadataToUpload.MimeType,
                            };
                            this.ApplyPermissions(internalDocument,
                                deniedOwner, permissionAccountToUse, importAccount,
                                this.ServiceFactory.Drive(importAccount, false), sharingOperations,
                                true);
                        }
                        else if (!internalDocument.IsFolder
                                 && this._configuration.TeamDriveFilePermissions
                                 == GoogleSharedDriveFilePermissionsModel.MigrateItemPermissions)
                        {
                            this.ApplyPermissions(internalDocument,
                                destFileMetadataToUpload, permissionAccountToUse, importAccount,
                                this.ServiceFactory.Drive(importAccount, false), sharingOperations,
                                false);
                        }
                        else if (internalDocument.IsFolder
                                 && this._configuration.TeamDriveFolderPermissions
                                 == GoogleSharedDriveFolderPermissionsModel.MigrateItemPermissions)
                        {
                            this.ApplyPermissions(internalDocument,
                                destFileMetadataToUpload, permissionAccountToUse, importAccount,
                                this.ServiceFactory.Drive(importAccount, false), sharingOperations,
                                false);
                        }
                    }
                    else
                    {
                        // On a personal drive the applied permission records are then passed to
                        // SyncPermissions together with the same sharing operations.
                        Dictionary<string, PermissionRecord> permissions = this.ApplyPermissions(internalDocument,
                            destFileMetadataToUpload,
                            permissionAccountToUse, importAccount,
                            this.ServiceFactory.Drive(importAccount, false), sharingOperations,
                            false);

                        this.SyncPermissions(null,
                            destFileMetadataToUpload,
                            this.ServiceFactory.Drive(importAccount, false), permissions,
                            sharingOperations);
                    }
                }

                // The source modification date is copied only when the setting is on and the date
                // is not the epoch value, which stands for an unknown date.
                if (this._configuration.ImportGooglePreserveDocumentDate)
                {
                    var newFileDetails = new File()
                    {
                        Id = destFileMetadataToUpload.Id
                    };

                    if (internalDocument.LastModified != DateTimeUtility.EpochTime)
                    {
                        newFileDetails.ModifiedDateDateTimeOffset = internalDocument.LastModified;
                        this.SetLastModifiedDataOnNewFile(newFileDetails, this.ServiceFactory.Drive(importAccount, false));
                    }
                }

                if (internalDocument.IsFolder)
                {
                    // Created folders are indexed by the lowercased key built above, so later path
                    // resolution finds them instead of creating duplicates.
                    this.FilePathIndex[folderCacheKey.ToLowerInvariant()] = destFileMetadataToUpload.Id;
                }

                // The in-memory map is written first so that later calls on this instance hit the
                // fast path. The mapping is then saved, the upload details tracked, and the call
                // waits until the file shows up in Drive listings.
                this._fileDestinationDictionary[internalDocument.Id] = destFileMetadataToUpload.Id;
                this.SaveFileMapping(internalDocument, destFileMetadataToUpload.Id);
                this.LogFileUploadDetails(internalDocument, destFileMetadataToUpload);
                this.WaitForUploadedDocumentToBeListed(internalDocument, importAccount);

                // Some top-level restore folders are left out of the result rows so that restore
                // counts match the backup report.
                if (this.ShouldWriteImportItemResult(_configuration, _user, internalDocument))
                {
                    ItemResultsHelper.ProcessResults(_configuration, this._storeAdapter, userStat,
                        new BatchResult[]
                        {
                            new BatchResult(internalDocument.Id,(int)HttpStatusCode.OK,DefaultMessages.ImportProcessSucessfulMessage,null,null, null)
                            {
                                Hash = internalDocument.Hash
                            }
                        },
                        MessageType.Document, new IImportMessage[]
                        {
                            new ImportMessageBase(internalDocument.Id, internalDocument.FileSize)
                        },
                        this._userId, false,
                        skipStatisticsCollector, true);
                }

                return destFileMetadataToUpload.Id;
            }
        }
        catch (Exception error)
        {
            // Every failure is logged and recorded as a 500 result row for this document, whatever
            // the value of throwException.
            logger.Warn(error, "Error on upload: {details}", error.Message);
            ItemResultsHelper.ProcessResults(_configuration, _storeAdapter, userStat,
                new BatchResult[]
                {
                    new BatchResult(internalDocument.Id, (int) HttpStatusCode.InternalServerError,
                        error.Message,null,null,null)
                },
                MessageType.Document, this._userId);

            if (error is GoogleApiException)
            {
                var googleError = error as GoogleApiException;

                // A 403 whose full message contains "storageQuotaExceeded" becomes
                // FailMigrationException, so callers can stop the whole migration. This happens
                // even when throwException is false.
                if (googleError != null && googleError.HttpStatusCode == HttpStatusCode.Forbidden && GoogleApiExceptionExtensions.GetFullErrorMessage(googleError).Contains("storageQuotaExceeded"))
                {
                    throw new FailMigrationException(error.Message, error);
                }
            }

            // Otherwise the error is rethrown only on request. The method then falls through and
            // returns null instead of an Id.
            if (throwException)
                throw;
        }

        return null;
    }

    private bool ShouldWriteImportItemResult(Configuration configuration, UserConfiguration user, InternalDocument internalDocument)
    {
        bool shouldWriteItem = true;
        // The decision is made on the first call and cached. Comparison applies only in
        // deprovisioning mode with a GoogleApps import.
        if (!this._shouldCompareWithBackup.HasValue)
            this._shouldCompareWithBackup =
                //compare only on restore to original account
                this._configuration.IsDeprovisioningMode
                //avoid on saas case as new files would have different item Ids anyway
                && configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps;

        if (this._shouldCompareWithBackup.Value)
        {
            if (this._configuration.IsDeprovisioningRestore)
            {
                // In a standard restore only the generated top-level folder is hidden, and only
                // once: matching it turns the comparison off for the rest of the run.
                var topFolderName = FolderUtils.GenerateTopLevelFolderId(configuration, user);
                //On Standard deprovisioning restore we did not store top folder
                if (string.Compare(internalDocument.Id, topFolderName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    logger.Trace("top folder name skipping in reporting");
                    shouldWriteItem = false;
                    this._shouldCompareWithBackup = new bool?(false);
                }
            }
            else if (this._configuration.IsDeprovisioningRestoreBackup)
            {
                //full version of restore. Found folder to skip counting from original report doc
                if (this._configuration.BackupRestoreSettings?.FoldersToSkipCountingInStatistics?.Count > 0)
                {
                    //Restore version will report a success if folder is skipped once and remove folder from skipping list
                    if (this._configuration.BackupRestoreSettings.FoldersToSkipCountingInStatistics.Contains(internalDocument.Id))
                    {
                        shouldWriteItem = false;
                        this._configuration.BackupRestoreSettings.FoldersToSkipCountingInStatistics.Remove(internalDocument.Id);
                        logger.Trace("{document} top folder name skipping in reporting using restore backup", internalDocument.Id);
                    }

                    //stop checking as all folders were compared
                    if (this._configuration.BackupRestoreSettings.FoldersToSkipCountingInStatistics.Count == 0)
                    {
                        this._shouldCompareWithBackup = new bool?(false);
                    }
                }
            }
        }

        return shouldWriteItem;
    }

    private void LogFileUploadDetails(InternalDocument internalDocument, Google.Apis.Drive.v2.Data.File documentFromIdMapping)
    {
        logger.Trace("Migrated mapped : {taskId} - {documentId}", internalDocument.Id, internalDocument.OriginalLocation);
        // The first owner's address is used if there is one, otherwise an empty string.
        string documentOwner = documentFromIdMapping.Owners != null && documentFromIdMapping.Owners.Count > 0
            ? documentFromIdMapping.Owners[0].EmailAddress
            : string.Empty;
        // Records the destination title, an open link built from the Drive Id, the owner, the MIME
        // type and the source location for this document.
        ItemResultsHelper.TrackDocumentsIds(_configuration, _userId, documentFromIdMapping.Title, internalDocument.OriginalUriLocation,
            string.Format("https://drive.google.com/open?id={0}", documentFromIdMapping.Id), documentOwner,
            documentFromIdMapping.MimeType, documentFromIdMapping.Id, internalDocument.OriginalLocation);
    }

    private void AddImpersonatedAccountPermission(string importAccount, Google.Apis.Drive.v2.Data.File documentFromIdMapping, bool useDomainAccount)
    {
        if (documentFromIdMapping != null)
        {
            // Ownership is transferred only on a personal drive, only when the first owner has an
            // address and only when it differs from importAccount, compared case-insensitively.
            if (documentFromIdMapping.Owners != null && documentFromIdMapping.Owners.Count > 0 && !this.UseDomainAdmin)
            {
                var documentOwner = documentFromIdMapping.Owners.FirstOrDefault().EmailAddress;
                if (!string.IsNullOrEmpty(documentOwner)
                    && !documentOwner.Equals(importAccount, StringComparison.InvariantCultureIgnoreCase))
                {
                    this.TransferOwnership(documentFromIdMapping.Id, documentOwner, importAccount, true, useDomainAccount);
                }
            }
        }
    }

    private string GetLockTitle(InternalDocument internalDocument)
    {
        // On the Vault-users platform the title has " - " and the metadata Id appended. This title
        // is used in log messages.
        if (_configuration.MigrationPlatform == MigrationPlatformExport.GSuiteUsersWithGoogleVault)
        {
            return $"{GlobalLockManager.GetLockTitle(internalDocument.OriginalLocation, _configuration.MigrationPlatform)} - {GlobalLockManager.GetMetadataId(internalDocument.OriginalLocation)}";
        }
        else
        {
            return GlobalLockManager.GetLockTitle(internalDocument.OriginalLocation, _configuration.MigrationPlatform);
        }
    }

    private void WaitForUploadedDocumentToBeListed(InternalDocument internalDocument, string importAccount)
    {
        // Only files are polled; folders return at once.
        if (!internalDocument.IsFolder)
        {
            var stopwatch = Stopwatch.StartNew();
            logger.Debug("Waiting for {taskId} to be listed in destination", internalDocument.Id);
            int attempt = 0;
            // Up to 20 lookups with a 500 ms pause after each miss, so at most about 10 s of
            // sleeping. The loop ends without error even if the file never shows up.
            while (attempt++ < 20 && this.FindUploadedDocument(internalDocument, importAccount) == null)
            {
                // Joining the current thread only returns when the timeout ends, so this is a 500
                // ms blocking pause.
                Thread.CurrentThread.Join(500);
            }

            stopwatch.Stop();
            logger.Debug("Waited {elapsed} ms for {taskId} to be listed", stopwatch.ElapsedMilliseconds, internalDocument.Id);
        }
    }

    private bool ShouldInsertPermissionForDocument(InternalDocument internalDocument)
    {
        // A null ACL list means there is nothing to share. Stream types not listed below also
        // return false.
        if (internalDocument.AclList != null)
        {
            // Each source type is gated by its own sharing setting. AzureDataLakeStorageEmail is
            // gated by the on-premise SharePoint setting.
            if (
                (internalDocument.StreamType == DocumentLocationType.Internal
                    && _configuration.DocumentEmailSharingType != DocumentEmailSharingType.Off)
               || (internalDocument.StreamType == DocumentLocationType.FileSystem
                    && _configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.Off)
               || (internalDocument.StreamType == DocumentLocationType.FileSystemO365
                    && _configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.Off)
               || (internalDocument.StreamType == DocumentLocationType.MailAppointment
                    && _configuration.GoogleApointmentAttachmentSharing)
               || (internalDocument.StreamType == DocumentLocationType.SharePointOnline
                    && _configuration.SharePointDocumentSharingType != DocumentEmailSharingType.Off)
               || (internalDocument.StreamType == DocumentLocationType.BoxStorage
                    && _configuration.BoxDocumentSharingType != DocumentEmailSharingType.Off)
               || (internalDocument.StreamType == DocumentLocationType.DropBox
                    && _configuration.DropboxDocumentSharingType != DocumentEmailSharingType.Off)
               || (internalDocument.StreamType == DocumentLocationType.SharepointOnPremiseFile
                    && _configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.Off)
               || (internalDocument.StreamType == DocumentLocationType.SharepointOnPremiseList
                    && _configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.Off)
               || (internalDocument.StreamType == DocumentLocationType.SharepointOnPremiseFolder
                    && _configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.Off)
               || (internalDocument.StreamType == DocumentLocationType.AzureDataLakeStorageEmail
                    && _configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.Off)
                )
            {
                return true;
            }
        }

        return false;
    }

    private File FindUploadedDocument(InternalDocument internalDocument, string importAccount)
    {
        // Matches on the lookup property computed from both OriginalLocation and the document Id,
        // so either form of the property finds the file.
        var filterValues = new List<KeyValuePair<string, string>>
        {
            new(Defaults.GMigrationDocumentOriginalLocationIdPropertyKey, GlobalLockManager.GetLockTitle(internalDocument.OriginalLocation, _configuration.MigrationPlatform)),
            new(Defaults.GMigrationDocumentOriginalLocationIdPropertyKey, GlobalLockManager.GetLockTitle(internalDocument.Id, _configuration.MigrationPlatform))
        };

        // Previous locations are added only on the GoogleAppsMigration platform and only when the
        // list has elements.
        if (internalDocument.PreviousOriginalLocations != null
            && CollectionHelpers.HasListElements(internalDocument.PreviousOriginalLocations)
            && _configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration)
        {
            foreach (var previousLocation in internalDocument.PreviousOriginalLocations)
            {
                filterValues.Add(new(Defaults.GMigrationDocumentOriginalLocationIdPropertyKey, GlobalLockManager.GetLockTitle(previousLocation, _configuration.MigrationPlatform)));
            }
        }

        // GoogleAppsMigration also matches the other property key, the one GetLockProperty writes
        // for that platform.
        if (_configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration)
        {
            filterValues.Add(new(Defaults.GMigrationDocumentOriginalLocationPropertyKey, GlobalLockManager.GetLockTitle(internalDocument.OriginalLocation, _configuration.MigrationPlatform)));
        }

        if (_configuration.MigrationPlatform == MigrationPlatformExport.GSuiteUsersWithGoogleVault)
        {
            filterValues.Add(new(Defaults.GMigrationDocumentOriginalLocationIdPropertyKey, GlobalLockManager.GetMetadataId(internalDocument.OriginalLocation)));
        }

        // Searches private properties under DefaultFolderName, asking only for the listed fields,
        // and returns the first match or null.
        var fileList = this.ListFilesByLocks(filterValues, this.ServiceFactory.Drive(importAccount, false), "PRIVATE",
            this.DefaultFolderName, Defaults.OriginalItemLookupProperty,
            "items(id,title,exportLinks,mimeType,properties,downloadUrl,version,parents/id,fileExtension,originalFilename),nextPageToken");
        return fileList.Count > 0 ? fileList[0] : null;
    }

    private void SetLastModifiedDataOnNewFile(File newFileDetails, DriveService driveService)
    {
        try
        {
            logger.Debug("set last modified on {destinationId}", newFileDetails.Id);
            // SetModifiedDate makes Drive keep the supplied modification date, and ignoring the
            // ETag avoids a precondition check against the current version.
            var filesPatchRequest = driveService.Files.Patch(newFileDetails, newFileDetails.Id);
            filesPatchRequest.SupportsAllDrives = this.UseDomainAdmin;
            filesPatchRequest.SetModifiedDate = true;
            filesPatchRequest.ETagAction = ETagAction.Ignore;
            // PreconditionFailed is passed with ReturnBehaviour.Throw, so it ends up in the catch
            // below.
            filesPatchRequest.ExecuteWithRetry(_configuration, new List<HttpStatusCode>() { HttpStatusCode.PreconditionFailed }, ReturnBehaviour.Throw, newFileDetails.Id);

        }
        catch (Exception exception)
        {
            // Failures are only logged, so a date that cannot be set never fails the import.
            logger.Warn($"set last modified on {{destinationId}}: {{details}}",
                newFileDetails.Id, exception.Message);

        }
    }

    private File UploadMediaFile(InternalDocument internalDocument, string mimeType,
        File destFileMetadata, mireza.Migration.Core.Interfaces.GetSourceStreamDelegate getSourceStream,
        string requestImpersonationAccount, ref Stream stream,
        ref bool shouldConvert)
    {
        logger.Debug("Upload media {taskId} {title} with conversion {convert} and retry {retry}", internalDocument.Id, internalDocument.FileName, shouldConvert, mimeType);
        // A MIME type is guessed from the extension only when converting with no type given;
        // otherwise an empty string is passed. For example, converting "a.docx" with an empty
        // mimeType uses the type registered for ".docx".
        var suggestedMimeType = (shouldConvert && string.IsNullOrEmpty(mimeType))
            ? StringUtil.GetMimeTypeFromExtension(System.IO.Path.GetExtension(destFileMetadata.OriginalFilename))
            : string.Empty;

        logger.Debug("{taskId} convert to GoogleDoc using mimeType {suggestedMimeType}", internalDocument.Id, suggestedMimeType);
        var request = ServiceFactory.Drive(requestImpersonationAccount, false).Files.Insert(destFileMetadata,
            stream, suggestedMimeType);
        request.SupportsAllDrives = this.UseDomainAdmin;
        request.Convert = shouldConvert;
        // The resumable upload sends chunks of eight times the library's minimum chunk size.
        request.ChunkSize = ResumableUpload.MinimumChunkSize * 8;
        try
        {
            logger.Debug("{taskId} uploading", internalDocument.Id);
            var request_progress = request.Upload();

            // An upload that did not complete throws the exception captured by the upload, or a
            // generic one if none was captured, so the catch below can classify it.
            if (request_progress.Status != UploadStatus.Completed)
            {
                if (request_progress.Exception == null)
                {
                    throw new GoogleImporterException("Cannot upload document");
                }
                else
                {
                    throw request_progress.Exception;
                }
            }

            var result = request.ResponseBody;
            //wait for checkum to be available
            if (!shouldConvert && !string.IsNullOrEmpty(internalDocument.DestinationContentHash))
            {
                int retry = 0;
                while (result.Md5Checksum == null && retry < 5)
                {
                    try
                    {
                        logger.Debug("wait for checkum {fileId}", result.Id);
                        RetryHelper.Backoff(retry++, 500, 20000);
                        var destinationFileRequest = ServiceFactory.Drive(requestImpersonationAccount, false).Files.Get(result.Id);
                        destinationFileRequest.Fields = "id,md5Checksum";
                        result.Md5Checksum = destinationFileRequest
                         .ExecuteWithRetry<File>(_configuration).Md5Checksum;
                    }
                    catch (Exception exception)
                    {
                        logger.Warn("{fileId} {details}", result.Id, exception.Message);
                    }
                }

                // If the checksum is still null after polling, no comparison is made. A mismatch
                // throws, and the catch below sends it through the retry handling.
                if (result.Md5Checksum != null && internalDocument.DestinationContentHash != result.Md5Checksum)
                {
                    throw new InvalidSignatureException($"Source content hash {result.Md5Checksum} does not match destination hash {internalDocument.DestinationContentHash}");
                }
            }


            return result;
        }
        catch (Exception exception)
        {
            /*let retry without conversion*/
            if (exception is Google.Apis.Auth.OAuth2.Responses.TokenResponseException)
            {
                // An invalid_grant whose description starts with the expired or revoked text
                // becomes non-retryable. Other token errors fall through to the stream reset and
                // are rethrown for a retry.
                var tokenException = exception as TokenResponseException;
                if (tokenException.Error != null
                    && "invalid_grant".Equals(tokenException.Error.Error) && tokenException.Error.ErrorDescription != null
                    && (tokenException.Error.ErrorDescription.StartsWith("Token has been expired")
                    || tokenException.Error.ErrorDescription.StartsWith("Token has been revoked")))
                {
                    throw new NonRetryableException(new GoogleExporterException("Token used to connect expired or was revoked"));
                }
            }
            else if (exception is GoogleApiException)
            {
                var googleException = exception as GoogleApiException;
                var message = GoogleApiExceptionExtensions.GetFullErrorMessage(googleException);
                var httpStatus = googleException.HttpStatusCode;

                switch (httpStatus)
                {
                    // 400 and 401 are never retried.
                    case HttpStatusCode.BadRequest:
                    case HttpStatusCode.Unauthorized:
                        throw new NonRetryableException(exception);
                    case HttpStatusCode.Forbidden:
                        // A 403 is retried only for these two reasons; any other 403 is final.
                        if (!message.Contains("forbiddenForNonOrganizer") &&
                            !message.Contains("appNotAuthorizedToFile"))
                        {
                            throw new NonRetryableException(exception);
                        }
                        break;

                    case HttpStatusCode.InternalServerError:
                        // A 500 reporting invalid content is final. Any other 500 is retried
                        // without conversion.
                        if (message.Contains("Invalid object content"))
                        {
                            throw new NonRetryableException(exception);
                        }

                        shouldConvert = false;
                        break;

                    default: break;
                }
            }
            else
            {
                /*if anything happens with conversion fix it us upload original file*/
                shouldConvert = false;
            }

            // The next attempt's shouldConvert is already set at this point, because the variable
            // is shared by ref with the RetryExecuter lambda in ImportDocument.
            logger.Debug($"Upload entry error retry without convert: {{title}}: {{details}}", destFileMetadata.Title, exception.Message);

            // The next attempt needs the stream at position 0. A seekable stream is rewound;
            // otherwise a new one is fetched from the source, and without a source delegate the
            // error becomes final.
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }
            else if (getSourceStream != null)
            {
                stream.Dispose();
                stream = getSourceStream(internalDocument, 0, 0);
            }
            else
            {
                throw new NonRetryableException(exception);
            }

            // Rethrows the original exception so RetryExecuter can run another attempt with the
            // adjusted stream and conversion flag.
            throw;
        }
    }

    private List<string> GetAandCreateDriveFolderPath(
        InternalDocument internalDocument,
        string importAccount,
        bool overrideOriginalLocation)
    {
        lock (_useDomainAccountLock)
        {
            List<string> driveFoldersPath;
            // Central: a single folder named after DocumentsCollectionName with '/' replaced by
            // '-'. For example, "A/B" becomes one folder "A-B", not a nested pair.
            if (this._configuration.DocumentsCollectionType == DocumentCollectionType.Central)
            {
                driveFoldersPath = this.CheckAndCreateDriveFolderPath(internalDocument,
                    new List<string>()
                        {this._configuration.DocumentsCollectionName.Replace('/', '-')},
                    importAccount, overrideOriginalLocation);
            }
            else if (this._configuration.DocumentsCollectionType == DocumentCollectionType.PerUserCentral)
            {
                // PerUserCentral: the source folders first, then the central folder appended when
                // a collection name is configured.
                driveFoldersPath = this.CheckAndCreateDriveFolderPath(
                    internalDocument,
                    internalDocument.FolderNames, importAccount, overrideOriginalLocation);
                if (!string.IsNullOrEmpty(this._configuration.DocumentsCollectionName))
                {
                    driveFoldersPath.AddRange(this.CheckAndCreateDriveFolderPath(internalDocument,
                        new List<string>() { this._configuration.DocumentsCollectionName.Replace('/', '-') },
                        importAccount, overrideOriginalLocation));
                }
            }
            else if (this._configuration.DocumentsCollectionType == DocumentCollectionType.PerUser)
            {
                driveFoldersPath = this.CheckAndCreateDriveFolderPath(internalDocument,
                    internalDocument.FolderNames, importAccount, overrideOriginalLocation);
            }
            else
            {
                // Any other collection type places the item directly under the root destination.
                driveFoldersPath = new List<string> { this.DefaultFolderName };
            }

            return driveFoldersPath;
        }
    }

    private string CheckAndCreateDocFolder(string path, InternalDocument internalDocument, string importAccount)
    {
        logger.Debug("Check and create document folder: {path}", path);
        // The lock is named after the folder path and user, so concurrent workers do not create
        // the same folder twice.
        using var @lock = _lockManager.AquireLock(internalDocument, importAccount, _configuration.MigrationPlatform, $"Folder {path} in {this._userId}", false);
        // Empty segments are dropped. An empty path skips the loop and returns null.
        var driveFolders = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

        var folderStringBuilder = new System.Text.StringBuilder();
        string parentFolderId = null;
        string folderId = null;
        for (int i = 0; i < driveFolders.Length; i++)
        {
            string folder = driveFolders[i];
            // parentFolderId holds the parent's path, not its Id; the Id is read from
            // FilePathIndex. For "Docs/Reports" the keys are "docs" and then "docs/reports", and
            // the Id for "docs/reports" is returned.
            if (i > 0)
            {
                parentFolderId = folderStringBuilder.ToString();
                folderStringBuilder.Append('/');
            }

            folderStringBuilder.Append(folder);
            /*if no folder exists save this folder to cache */
            if (!this.FilePathIndex.ContainsKey(folderStringBuilder.ToString().ToLowerInvariant()))
            {
                // A missing segment is created under the previous segment's folder, or under
                // DefaultFolderName for the first one, and tagged with the lookup property.
                var driveFolder = new File()
                {
                    Title = folder,

                    MimeType = Defaults.FolderMimeType,
                    Properties =
                    new List<Property>() { this.GetLockProperty(internalDocument, _configuration) },
                    Parents = new[] { new ParentReference() { Id = (parentFolderId == null) ? DefaultFolderName : FilePathIndex[parentFolderId.ToLowerInvariant()] } }
                };
                var filesInsertRequest =
                    this.ServiceFactory.Drive(importAccount, false).Files
                        .Insert(driveFolder);
                filesInsertRequest.SupportsAllDrives = this.UseDomainAdmin;

                var newFolder = filesInsertRequest
                        .ExecuteWithRetry<File>(_configuration);
                folderId = newFolder.Id;
                // The new folder is indexed under its lowercased path, so later segments and later
                // documents find it.
                this.FilePathIndex[folderStringBuilder.ToString().ToLowerInvariant()] = newFolder.Id;
                continue;
            }
            else
            {
                folderId = this.FilePathIndex[folderStringBuilder.ToString().ToLowerInvariant()];
            }
        }

        return folderId;
    }

    private Property GetLockProperty(InternalDocument internalDocument, Configuration configuration)
    {
        // Vault-users platform: the metadata Id of the original location, under the Id property
        // key.
        if (configuration.MigrationPlatform == MigrationPlatformExport.GSuiteUsersWithGoogleVault)
        {
            return new Property()
            {
                Key = Defaults.GMigrationDocumentOriginalLocationIdPropertyKey,
                Value = GlobalLockManager.GetMetadataId(internalDocument.OriginalLocation),
                Visibility = "PRIVATE"
            };
        }
        else if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration)
        {
            // GoogleAppsMigration: the lock title, under the location property key rather than the
            // Id key.
            return new Property()
            {
                Key = Defaults.GMigrationDocumentOriginalLocationPropertyKey,
                Value = GlobalLockManager.GetLockTitle(internalDocument.OriginalLocation, _configuration.MigrationPlatform),
                Visibility = "PRIVATE"
            };
        }
        else
        {
            // Every other platform: the lock title under the Id property key, which is the key
            // FindUploadedDocument filters on first.
            return new Property()
            {
                Key = Defaults.GMigrationDocumentOriginalLocationIdPropertyKey,
                Value = GlobalLockManager.GetLockTitle(internalDocument.OriginalLocation, _configuration.MigrationPlatform),
                Visibility = "PRIVATE"
            };
        }
    }
}
