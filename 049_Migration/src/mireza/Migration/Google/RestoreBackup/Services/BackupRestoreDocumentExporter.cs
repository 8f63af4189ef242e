/*
 * Restores a user's backed-up Drive items to their drive in two paged passes: folders first, then
 * files. Process builds the restore's container folders and pages folder items from the backup
 * items provider. It then hands foldersMapping and the deepest container to the document
 * processor, waits on the import monitor, and pages file items. The _exportedIds set lasts for one
 * Process call and is cleared in its finally block. GetFileStream serves content downloads from
 * cloud storage and checks the recorded destination hash when one is set. Item ids are derived
 * from item, restore and user, so they repeat when the same restore is rerun.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;
using mireza.Migration.Google.RestoreBackup.Exceptions;
using mireza.Migration.Google.RestoreBackup.Interfaces;
using mireza.Migration.Google.RestoreBackup.Models;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace mireza.Migration.Google.RestoreBackup.Services
{
    /// <summary>
    /// Restores backup documents and folders to a user's drive
    /// </summary>
    public partial class BackupRestoreDocumentExporter : CloudStorageExporter, IBackupRestoreDocumentExporter
    {


        private static readonly Logger log = LogManager.GetLogger(nameof(BackupRestoreDocumentExporter));
        /// <summary>
        /// Deepest restore container chosen by ProcessTopLevel; it is passed to
        /// SetPermissionsAndFolderNames as the root for items that have no parent.
        /// </summary>
        private InternalDocument topLevel;
        private string backupImportStatus;
        private readonly IImportMonitor _importMonitor;
        private readonly IBackupRestoreDocumentProcessor _backupRestoreDocumentProcessor;
        private readonly IBackupItemsProvider _backupItemsProvider;
        /// <summary>
        /// Folder mappings keyed by id; SetPermissionsAndFolderNames reads them only after the
        /// whole folder pass has finished.
        /// </summary>
        private readonly Dictionary<string, BackupItemMapping> foldersMapping = new Dictionary<string, BackupItemMapping>();
        private readonly string _importUser;
        private readonly string _exportUser;

        public BackupRestoreDocumentExporter(Configuration configuration, UserConfiguration userConfiguration,
            IUserStatistics userStatistics, ICloudStorageService storageService, IImportMonitor importMonitor, 
            IBackupItemsProvider backupItemsProvider, IBackupRestoreDocumentProcessor backupRestoreDocumentProcessor) : 
            base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Documents)
        {
            _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            _backupItemsProvider = backupItemsProvider ?? throw new ArgumentNullException(nameof(backupItemsProvider));
            _backupRestoreDocumentProcessor = backupRestoreDocumentProcessor ?? throw new ArgumentNullException(nameof(backupRestoreDocumentProcessor));
            // The import user is the owner set on every document built here; the export user
            // selects whose backup items are requested.
            _importUser = EmailAddressUtil.GetEmail(_userConfiguration.ImportName, _configuration.ImportDomain);
            _exportUser = EmailAddressUtil.GetEmail(_userConfiguration.ExportName, _configuration.ExportDomain);
        }


        public void Process()
        {
            try
            {
                _userStatistics.UpdateStatus(backupImportStatus, MigrationState.InProgress);
                // A fresh set for each run; the finally block clears it, so nothing carries into
                // the next call.
                _exportedIds = new HybridSet<string>(true);

                // Containers are built first so that this.topLevel is set before the permission
                // step uses it as the root.
                ProcessTopLevel();
                // Folder pass: every folder page is read before any file is requested.
                ProcessBackupDriveItems(true);

                // Runs only after all folder pages are in, because inheriting permissions walks
                // each folder's full parent chain in foldersMapping.
                _backupRestoreDocumentProcessor.SetPermissionsAndFolderNames(foldersMapping, topLevel);

                _userStatistics.UpdateStatus(backupImportStatus, MigrationState.InProgress);

                log.Debug("Waiting for drive item emails to be processed.");
                // Blocks until the monitor has handled the document ids stored during the folder
                // pass; folder handling in the monitor is then switched off before the file pass.
                _importMonitor.ProcessStoredIds(_userStatistics, MessageType.Document);
                _importMonitor.ProcessFolders = false;
                log.Debug("Drive item emails processed.");

                _userStatistics.UpdateStatus($"{backupImportStatus} files and folders", MigrationState.InProgress);
                // File pass; here the monitor is drained after each page.
                ProcessBackupDriveItems(false);
            }
            catch (Exception ex)
            {
                // Errors are logged only when no stop was requested, and the exception is rethrown
                // either way.
                if (!Controller.Stop)
                {
                    log.Error(ex, "Error importing Drive Item");
                }

                throw;
            }
            finally
            {
                _exportedIds.Clear();
            }
        }

        /// <summary>
        /// Returns the Stream for the BackupDocument as a streaming type supporting seek.
        /// </summary>
        /// <param name="document">Document Drive Item</param>
        /// <param name="tempFile">Temp File location</param>
        /// <returns>Memory Stream</returns>
        public Stream GetFileStream(InternalDocument document, string tempFile)
        {
            // Zero-size documents get an empty MemoryStream, with no download and no hash check.
            if (document.FileSize == 0)
            {
                return new MemoryStream();
            }

            // For performance reasons, create MemoryStreams for blobs smaller than 10Mb
            StreamType streamType = StreamType.File;
            // Outside deprovisioning mode, sizes from 1 byte up to one byte under 10 MiB are
            // buffered in memory. For example, 5,242,880 gives Memory, while exactly 10,485,760
            // stays File. Deprovisioning mode always uses File.
            if (!_configuration.IsDeprovisioningMode)
            {
                if (document.FileSize > 0 && document.FileSize < 10 * 1024 * 1024)
                {
                    streamType = StreamType.Memory;
                }
            }

            IHashedStream stream = null;

            try
            {
                log.Debug("Getting Backup from Storage '{0}'", document.Id);
                // Folders and shortcuts download nothing, so a nonzero size on them leads to a
                // null return.
                if (!document.IsFolder && !document.IsShortcut)
                {
                    stream = _storageService.DownloadObject(document.CloudStorageObjectReference, streamType, tempFile);

                    // When a destination hash is already recorded, the download's source hash must
                    // equal it; otherwise InvalidSignatureException is thrown, logged and
                    // rethrown.
                    if (!string.IsNullOrEmpty(document.DestinationContentHash))
                    {
                        if (!stream.SourceHash.Equals(document.DestinationContentHash))
                        {
                            throw new InvalidSignatureException("Destination hash does not match requested hash");
                        }

                        log.Trace($"Raw Hash Match: {document.DestinationContentHash}");
                    }

                    // Update the destination hash in the document accordingly
                    document.DestinationContentHash = stream.DestinationHash;
                    // The metadata size is replaced with the actual stream length.
                    document.FileSize = stream.Stream.Length;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw;
            }

            return stream?.Stream;
        }

        private void ProcessBackupDriveItems(bool isFolder)
        {
            string nextPageToken;
            // BucketName is filled only for the Google Apps migration platform and is empty
            // otherwise. The same request object is reused across pages; only NextPageToken
            // changes.
            var request = new BackupItemsRequest
            {
                Domain = _configuration.ImportDomain,
                BucketName = _configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration
                    ? _configuration.GoogleCloudStorageBucketNameExport
                    : string.Empty,
                UserId = _exportUser,
                IsFolder = isFolder,
                RestoreId = _configuration.BackupRestoreSettings.DocumentsRestoreId
            };

            do
            {
                var response = _backupItemsProvider.GetAsync<BackupDocumentItem>(request, _configuration.BackupRestoreSettings.DocumentsEndpoint).GetAwaiter().GetResult();
                // An empty or missing page is skipped, but its token is still read, so paging
                // continues past empty pages.
                if (response?.Result?.Items?.Any() == true)
                {
                    foreach (var item in response.Result.Items)
                    {
                        ProcessBackupDriveItem(item);
                    }

                    if (!isFolder)
                    {
                        _importMonitor?.ProcessStoredIds(_userStatistics, MessageType.Document);
                    }
                }

                // A null or empty token ends the loop.
                nextPageToken = response?.Result.NextPageToken;
                request.NextPageToken = nextPageToken;
            } while (!string.IsNullOrEmpty(nextPageToken));
        }

        /// <summary>
        /// The owner email is rewritten whenever it is present. ACL users are rewritten only when
        /// ReplaceDomainAddresses is on, and in that case every PermissionId is cleared as well.
        /// </summary>
        private void ProcessDocumentPermissions(InternalDocument document)
        {
            // replace the owner
            if (!string.IsNullOrEmpty(document.OwnerEmail))
            {
                var ownerEmail = document.OwnerEmail;
                DomainReplacer.ReplaceDomainAddreses(ref ownerEmail, DomainReplacementType.OwnerFullDocument, _configuration);
                document.OwnerEmail = ownerEmail;
            }

            // replace the owner on the permissions
            if (_configuration.ReplaceDomainAddresses)
            {
                foreach (var aclItem in document.AclList)
                {
                    var user = aclItem.User;
                    DomainReplacer.ReplaceDomainAddreses(ref user, DomainReplacementType.OwnerFullDocument, _configuration);
                    aclItem.User = user;
                    aclItem.PermissionId = null;
                }
            }
        }

        private InternalDocument ConvertBackupDocumentItemToDocument(BackupDocumentItem item)
        {
            try
            {
                // Any failure here, including a null item or bad JSON, surfaces as
                // BackupRestoreException with the original exception as its inner exception.
                ThrowIf.Argument.IsNull(item, nameof(BackupDocumentItem));
                var metadata = JsonConvert.DeserializeObject<BackupDocumentMetadata>(item.JsonMetadata);
                // The id is derived rather than copied; the raw drive item id is kept in
                // OriginalLocation.
                var id = MakeUniqueId(item.DriveItemId);

                // The owner is always the import user, not any owner found in the metadata.
                // Missing metadata strings and lists become empty values instead of null, and
                // folders get an empty content URL.
                var document = new InternalDocument()
                {
                    // General Properties
                    Id = id,
                    UserId = _userStatistics.UserId,
                    AclChangedItemSpecific = item.AclChangedItemSpecific,
                    AclList = metadata.AclList ?? new List<AclItem>(),
                    Description = metadata.Description ?? string.Empty,
                    Extension = metadata.Extension ?? string.Empty,
                    FileName = metadata.FileName ?? string.Empty,
                    FileSize = metadata.FileSize,
                    SourceContentHash = metadata.SourceMd5Hash ?? string.Empty,
                    IsFolder = item.IsFolder,
                    IsGoogleDocument = true,
                    IsOwnDomain = true,
                    IsPresentation = false,
                    IsRestricted = false,
                    MimeType = metadata.MimeType ?? string.Empty,
                    OwnerEmail = _importUser,
                    IsOwnDocument = true,
                    IsStarred = metadata.IsStarred,
                    OriginalLocation = item.DriveItemId,
                    ParentFolders = metadata.ParentFolders ?? new List<string>(),
                    Title = metadata.Title ?? string.Empty,
                    CloudStorageObjectReference = item.BlobReference ?? string.Empty,
                    CloudStorageOriginalLocation = id,
                    StreamType = DocumentLocationType.CloudStorage,
                    FileBytes = new byte[0],
                    OriginalUriLocation = item.IsFolder ? string.Empty : _storageService.GetCloudStorageContentUrl(item.BlobReference),

                    // Not loaded -- Set here
                    FolderNames = new List<string>(),
                };
                return document;
            }
            catch (Exception ex)
            {
                throw new BackupRestoreException("Could not deserialize BackupDocumentMetadata", ex);
            }
        }

        private string MakeUniqueId(string driveItemId)
        {
            // The same drive item, restore and user always yield the same id, and changing any one
            // of them yields a different id. For example, item X in restore R1 for user U hashes
            // "X@R1@U".
            return StringUtil.SHA1($"{driveItemId}@{_configuration.BackupRestoreSettings.DocumentsRestoreId}@{_userStatistics.UserId}");
        }

        private void ProcessTopLevel()
        {
            // Suffix that makes the sub-container and SharePoint folder ids unique per restore and
            // user.
            var restoreId = $"{_configuration.BackupRestoreSettings.DocumentsRestoreId}@{_userStatistics.UserId}";
            // This local shadows the field. The root's id is the fixed title itself, so it is the
            // same for every restore and user.
            var topLevel = MakeUniqueFolder("_Restored Shared", "_Restored Shared", string.Empty);
            
            ProcessFolder(topLevel, null);

            // Replaces any earlier skip list; container ids are kept out of success counts and
            // folder-path building later on.
            _configuration.BackupRestoreSettings.FoldersToSkipCountingInStatistics = new List<string> { topLevel.Id };
            
            InternalDocument subLevel = null;
            // Optional sub-container named after RestoreIdentifier, with @SourceUserName appended
            // when set. For example, R1 with source src gives "R1@src", parented under the root
            // with folder name "_Restored Shared".
            if (!string.IsNullOrEmpty(_configuration.BackupRestoreSettings.RestoreIdentifier))
            {
                var subLevelName = _configuration.BackupRestoreSettings.RestoreIdentifier;
                if (!string.IsNullOrEmpty(_configuration.BackupRestoreSettings.SourceUserName))
                {
                    subLevelName = $"{subLevelName}@{_configuration.BackupRestoreSettings.SourceUserName}";
                }
                subLevel = MakeUniqueFolder(StringUtil.SHA1($"{subLevelName}@{restoreId}"), subLevelName, topLevel.Id);
                subLevel.FolderNames = new List<string> { topLevel.Title };
                ProcessFolder(subLevel, subLevel.FolderNames.First());
                _configuration.BackupRestoreSettings.FoldersToSkipCountingInStatistics.Add(subLevel.Id);
            }

            // Optional third level placed under the deepest existing container. Its folder name is
            // "_Restored Shared/R1@src" when a sub-container exists, else "_Restored Shared".
            if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
            {
                var parentFolderId = string.IsNullOrEmpty(subLevel?.Id) ? topLevel.Id : subLevel?.Id;
                var folderName = string.IsNullOrEmpty(subLevel?.Id) ? topLevel.Title : $"{topLevel.Title}/{subLevel.Title}";
                this.topLevel = MakeUniqueFolder(StringUtil.SHA1($"{_configuration.SharePointTopLevelFolder}@{restoreId}"), _configuration.SharePointTopLevelFolder, parentFolderId);
                this.topLevel.FolderNames = new List<string> { folderName };
                ProcessFolder(this.topLevel, this.topLevel.FolderNames.First());
                _configuration.BackupRestoreSettings.FoldersToSkipCountingInStatistics.Add(this.topLevel.Id);
            }
            else
            {
                // Without a SharePoint folder, the deepest container is the sub-container if one
                // was made, otherwise the root.
                this.topLevel = subLevel ?? topLevel;
            }
            // Cleared after use, so a later call on the same configuration creates no SharePoint
            // folder.
            _configuration.SharePointTopLevelFolder = string.Empty;
        }

        /// <summary>
        /// Builds a zero-size folder document owned by the import user under parentFolderId; the
        /// given id also serves as OriginalLocation and CloudStorageOriginalLocation.
        /// </summary>
        private InternalDocument MakeUniqueFolder(string id, string title, string parentFolderId)
        {
            return new InternalDocument()
            {
                Id = id,
                UserId = _userStatistics.UserId,
                AclChangedItemSpecific = false,
                AclList = new List<AclItem>(),
                Description = string.Empty,
                Extension = string.Empty,
                FileName = title,
                FileSize = 0,
                SourceContentHash = string.Empty,
                IsFolder = true,
                IsGoogleDocument = true,
                IsOwnDomain = true,
                IsPresentation = false,
                IsRestricted = false,
                MimeType = string.Empty,
                OwnerEmail = _importUser,
                IsOwnDocument = true,
                IsStarred = false,
                OriginalLocation = id,
                ParentFolders = new List<string> { parentFolderId },
                Title = title,
                CloudStorageObjectReference = string.Empty,
                CloudStorageOriginalLocation = id,
                StreamType = DocumentLocationType.CloudStorage,
                FileBytes = new byte[0],
                OriginalUriLocation = string.Empty,

                // Not loaded -- Set here
                FolderNames = new List<string>(),
            };
        }
    }
}
