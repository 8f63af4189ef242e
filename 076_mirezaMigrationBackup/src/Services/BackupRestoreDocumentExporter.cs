/*
 * Restores backed-up documents for one user or shared drive from cloud storage into the migration
 * pipeline. Process drives the run in a fixed order: it loads previously failed ids on a restore,
 * records shared-drive members, builds folders, then pages through folder items. It then hands the
 * collected folder mapping to the document processor for permission and path fix-up and drains the
 * import monitor. Finally it pages through document items. GetFileStream is the download side: it
 * fetches each file's blob, checks its hash and refreshes its size.
 */
using mireza.Common;
using mireza.Migration.Backup.Exceptions;
using mireza.Migration.Backup.Interfaces;
using mireza.Migration.Backup.Models;
using mireza.Migration.Backup.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace mireza.Migration.Backup.Services
{
    public sealed partial class BackupRestoreDocumentExporter : CloudStorageExporter, IBackupRestoreDocumentExporter
    {
        /// <summary>
        /// Named NLog logger shared by all instances of the exporter.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("BackupRestoreDocumentExporter");
        private readonly IImportMonitor importMonitor;
        private readonly IBackupRestoreDocumentProcessor backupRestoreDocumentProcessor;
        private readonly IBackupItemsProvider backupItemsProvider;
        private readonly IFailedItemManager failedItemManager;
        /// <summary>
        /// Folder mappings keyed by id; passed to the document processor after the folder pass so
        /// it can inherit ACLs and build folder paths.
        /// </summary>
        private readonly Dictionary<string, BackupItemMapping> folderList = new Dictionary<string, BackupItemMapping>();
        /// <summary>
        /// Root folder handed to the processor with the mapping; the processor tolerates it being
        /// null.
        /// </summary>
        private InternalDocument rootFolder;
        /// <summary>
        /// Ids of documents that failed in an earlier run; stays empty unless the migration type is
        /// Restore.
        /// </summary>
        private List<string> failedIds = new List<string>();
        private string fileUrl;
        private readonly string userEmail;
        private readonly string fileOwnerEmail;
        /// <summary>
        /// Copied from configuration; when false, ConvertToInternalDocument discards every ACL from
        /// the backup metadata.
        /// </summary>
        private readonly bool isApplyPermissions;
        private readonly bool isSharedDrive;
        /// <summary>
        /// True only when the configured migration type is Restore; it limits the document pass to
        /// previously failed ids.
        /// </summary>
        private readonly bool isRestoreOrDeltaMigration;

        /// <summary>
        /// The four extra dependencies are required and throw ArgumentNullException when null; the
        /// base exporter is bound to the Documents storage object type.
        /// </summary>
        public BackupRestoreDocumentExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            ICloudStorageService storageService,
            IImportMonitor importMonitor,
            IBackupItemsProvider backupItemsProvider,
            IBackupRestoreDocumentProcessor backupRestoreDocumentProcessor,
            IFailedItemManager failedItemManager)
           : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Documents)
        {
            this.importMonitor = importMonitor ?? throw new ArgumentNullException("importMonitor");
            this.backupItemsProvider = backupItemsProvider ?? throw new ArgumentNullException("backupItemsProvider");
            this.backupRestoreDocumentProcessor = backupRestoreDocumentProcessor ?? throw new ArgumentNullException("backupRestoreDocumentProcessor");
            this.failedItemManager = failedItemManager ?? throw new ArgumentNullException("failedItemManager");

            // A shared drive takes its owner from the organizer email in settings and uses the raw
            // export name as the file owner. A user instead gets both addresses composed from a
            // name plus the import or export domain.
            if (this._userConfiguration.ObjectType == UserType.TeamDrive)
            {
                this.userEmail = this._configuration.MaasSettings.TeamDriveOrganizerEmail;
                this.fileOwnerEmail = this._userConfiguration.ExportName;
                this.isSharedDrive = true;
            }
            else
            {
                this.userEmail = EmailAddressUtil.GetEmail(this._userConfiguration.ImportName, this._configuration.ImportDomain);
                this.fileOwnerEmail = EmailAddressUtil.GetEmail(this._userConfiguration.ExportName, this._configuration.ExportDomain);
            }

            // Both flags are read once here, so configuration changes after construction do not
            // affect this exporter.
            this.isApplyPermissions = this._configuration.IsApplyPermissions;
            this.isRestoreOrDeltaMigration = this._configuration.MigrationType == MigrationType.Restore;
            logger.Trace("Export Owner: {0}, Import Owner: {1}", this.userEmail, this.fileOwnerEmail);
        }

        /// <summary>
        /// The steps must stay in this order: folders have to be processed and the stored ids
        /// drained before documents are uploaded.
        /// </summary>
        public void Process()
        {
            try
            {
                // On a restore, failed items are reduced to document ids; entries from which no id
                // can be extracted come back empty and are dropped.
                if (this.isRestoreOrDeltaMigration)
                {
                    logger.Trace("query failed items for user: {0}, exportName: {1}", this._userStatistics.UserId, this._userStatistics.UserExportName);
                    this.failedIds = this.failedItemManager.GetFailedItems(this._configuration, this._userStatistics.UserId, MessageType.Document, this._userStatistics.UserExportName).Select(failedItem =>
                    {
                        BackupFailedItemHelper.GetDocumentId(failedItem.SourceIds, out string documentId);
                        return documentId;
                    }).Where(id => !string.IsNullOrEmpty(id)).ToList();
                    logger.Trace("total failed items for user: {0}, count: {1}", this.failedIds.Count);
                }

                // Shared-drive membership is recorded before any items; failures there are logged
                // inside ProcessTeamDriveMembers and do not stop the run.
                if (this._userConfiguration.ObjectType == UserType.TeamDrive)
                {
                    this.ProcessTeamDriveMembers(this._configuration.MaasSettings.TeamDrivePermissions);
                }

                ////// Update status to executing
                this._userStatistics.UpdateStatus("Exporting documents", MigrationState.InProgress);

                // Initialize the HashSet... We delay this until now to avoid allocating unless we actually need it
                this._exportedIds = new HybridSet<string>(false);

                // Folder creation runs for users, and for shared drives only when partial
                // migration is enabled.
                if (this._userConfiguration.ObjectType == UserType.User || (this._userConfiguration.ObjectType == UserType.TeamDrive && this._configuration.PartialMigration.Enabled))
                {
                    logger.Trace("Creating backup folders");
                    this.ProcessFolders();
                }

                // The first pass requests folder items, so the folder mapping is filled before
                // permissions are fixed up.
                this.ProcessItems(true);

                // Merges inherited ACLs and computes folder paths for every mapped folder, saving
                // and reporting each one.
                this.backupRestoreDocumentProcessor.SetPermissionsAndFolderNames(this.folderList, this.rootFolder);

                this._userStatistics.UpdateStatus("Exporting documents", MigrationState.InProgress);
                logger.Debug("ProcessStoredIds - Pre");

                // Drains ids queued by the folder pass before the monitor's folder handling is
                // switched off for the document pass.
                this.importMonitor.ProcessStoredIds(this._userStatistics, MessageType.Document);

                this.importMonitor.ProcessFolders = false;
                logger.Debug("ProcessStoredIds - Post");
                // Update status to uploading
                this._userStatistics.UpdateStatus("Uploading documents", MigrationState.InProgress);

                // Second pass requests non-folder items; on a restore only failed ids are
                // processed.
                this.ProcessItems(false);
            }
            catch (Exception ex)
            {
                // During a controller stop the error is not logged, but it is still rethrown.
                if (!Controller.Stop)
                {
                    logger.Error(ex, "Error processing Exports");
                }
                throw;
            }
            finally
            {
                // The exported-id set is emptied on success and on failure.
                this._exportedIds.Clear();
            }
        }

        /// <summary>
        /// Returns the downloaded content of a document and updates its DestinationContentHash and
        /// FileSize from the download. Zero-size documents yield an empty stream without any
        /// download; folders and shortcuts yield null.
        /// </summary>
        public Stream GetFileStream(InternalDocument document, string tempFile)
        {
            if (document.FileSize == 0)
            {
                return new MemoryStream();
            }

            StreamType streamType = StreamType.Unknown;
            // Only sizes strictly between 0 and 10485760 bytes are buffered in memory, and never
            // in deprovisioning mode. For example, 5,000,000 bytes gives Memory, while 20,000,000
            // bytes or a negative size leaves Unknown.
            if (!this._configuration.IsDeprovisioningMode && document.FileSize > 0 && document.FileSize < 10485760)
            {
                ////StreamType determines whether this is processed in RAM or on disk, we'll go by a cutoff of 10MB since that is the point where GC will consider it LOH (which shouldn't matter on .NET core, but, still)
                streamType = StreamType.Memory;
            }
            IHashedStream hashedStream = null;
            try
            {
                logger.Debug("GetFileStream for document.Id: {ID}", document.Id);

                if (!document.IsFolder && !document.IsShortcut)
                {
                    hashedStream = this._storageService.DownloadObject(document.CloudStorageObjectReference, streamType, tempFile);
                    // A stored destination hash must match the hash of the source bytes just
                    // downloaded, otherwise the document is rejected with
                    // InvalidSignatureException. With no stored hash the check is skipped.
                    if (!string.IsNullOrEmpty(document.DestinationContentHash))
                    {
                        if (!hashedStream.SourceHash.Equals(document.DestinationContentHash))
                        {
                            throw new InvalidSignatureException("The downloaded file does not match the expected Hash value associated to the document!");
                        }
                        else
                        {
                            logger.Trace("The downloaded file matches the expected Hash value associated to the document {0}", document.DestinationContentHash);
                        }
                    }
                    // The hash and length of the fresh download overwrite the metadata values, so
                    // later steps see the real size.
                    document.DestinationContentHash = hashedStream.DestinationHash;
                    document.FileSize = hashedStream.Stream.Length;
                }
            }
            catch (Exception ex)
            {
                // Every download or hash failure is logged here and then propagated unchanged.
                logger.Error(ex);
                throw;
            }

            if (hashedStream == null) { return null; }

            return hashedStream.Stream;
        }

        /// <summary>
        /// Pages through the backup item endpoint until no next-page token comes back. When the
        /// flag is true the request asks for folder items (IsFolder = true); otherwise it asks for
        /// documents.
        /// </summary>
        private void ProcessItems(bool ignoreFolders)
        {
            // The backup owner is identified by fileOwnerEmail, and the restore id scopes results
            // to one restore.
            BackupItemsRequest backupItemsRequest = new BackupItemsRequest()
            {
                Domain = this._configuration.ImportDomain,
                BucketName = this._configuration.GetBackupCloudStorageExportBucketName(),
                UserId = this.fileOwnerEmail,
                IsFolder = ignoreFolders,
                RestoreId = this._configuration.BackupRestoreSettings.DocumentsRestoreId,
            };

            string nextPageToken;
            do
            {
                // The async provider call is run synchronously, so each page completes before the
                // next is requested.
                var response = TaskHelper.ExecuteSyncTask(() => this.backupItemsProvider.GetAsync<BackupDocumentItem>(
                            backupItemsRequest,
                            this._configuration.BackupRestoreSettings.DocumentsEndpoint));

                if (response?.Result?.Items?.Any() == true)
                {
                    // Filtering by failed ids applies only to the document pass of a restore;
                    // folder pages are processed in full.
                    if (this.isRestoreOrDeltaMigration && !ignoreFolders)
                    {
                        //// in a restore only the failed documents are processed again, folders are always processed
                        foreach (var item in response.Result.Items.Where(i => this.failedIds.Contains(i.Id)))
                        {
                            this.ProcessBackupItem(item);
                        }
                    }
                    else
                    {
                        foreach (var item in response.Result.Items)
                        {
                            this.ProcessBackupItem(item);
                        }
                    }

                    // wait for stored ids to process to reduce total memory
                    if (!ignoreFolders && this.importMonitor != null)
                    {
                        this.importMonitor.ProcessStoredIds(this._userStatistics, MessageType.Document);
                    }
                }

                // The token is copied into the request so the next iteration fetches the following
                // page; an empty token ends the loop.
                nextPageToken = response?.Result.NextPageToken;
                backupItemsRequest.NextPageToken = nextPageToken;
            }
            while (!string.IsNullOrEmpty(nextPageToken));
        }

        /// <summary>
        /// Rewrites the owner address and, when domain replacement is enabled, every ACL user into
        /// the target domain. Permission ids are cleared on each rewritten ACL entry.
        /// </summary>
        private void AssignPermissions(InternalDocument internalDocument)
        {
            if (!string.IsNullOrEmpty(internalDocument.OwnerEmail))
            {
                var newVal = internalDocument.OwnerEmail;
                ////Note, here we use user domain always because we always apply the new domain onto whatever non-external-whitelist domain is assigned...
                DomainReplacer.ReplaceDomainAddreses(ref newVal, DomainReplacementType.User, this._configuration);
                internalDocument.OwnerEmail = newVal;
            }

            ////Note, we do not apply the task-performer for permissions on documents because the permissions telling us about a user refers to that users personal-drive, so, that's whats causing user to acquire access!
            if (this._configuration.ReplaceDomainAddresses)
            {
                foreach (AclItem aclItem in internalDocument.AclList)
                {
                    var newVal = aclItem.User;
                    ////Note, here we use user domain always because we always apply the new domain onto whatever non-external-whitelist domain is assigned...
                    DomainReplacer.ReplaceDomainAddreses(ref newVal, DomainReplacementType.User, this._configuration);
                    aclItem.User = newVal;

                    //// As of now we have not figure out how to map PermissionId from SourceTenant to DestinationTenant.
                    //// Hence, not to send wrong PermissionId from Source to Destination once the ACL item has been updated.
                    //// There is no graceful failure (Failed while importing the document) so removing wrong PermissionId
                    aclItem.PermissionId = null;
                }
            }
        }

        /// <summary>
        /// Converts a <see cref="BackupDocumentItem"/> to <see cref="InternalDocument"/>
        /// </summary>
        /// <param name="document"><see cref="BackupDocumentItem"/> to convert</param>
        /// <returns>the converted document</returns>
        private InternalDocument ConvertToInternalDocument(BackupDocumentItem document)
        {
            // Every failure, including a null item or metadata that cannot be deserialized,
            // surfaces as BackupRestoreException wrapping the cause.
            try
            {
                ThrowIf.Argument.IsNull(document, nameof(document));
                var meta = JsonConvert.DeserializeObject<BackupDocumentMetadata>(document.JsonMetadata);
                // Ids are hashed, so the same backup item in the same restore for the same user
                // always maps to the same document id.
                var documentId = this.GetDocumentId(document.DriveItemId);
                // With permissions disabled the ACL list is replaced by an empty one before
                // mapping.
                if (!this.isApplyPermissions)
                {
                    meta.AclList = new List<AclItem>();
                }

                // Missing metadata strings and lists default to empty values. Ownership is always
                // assigned to userEmail and the item is marked as own-domain and own-document.
                var internalDocument = new InternalDocument
                {
                    Id = documentId,
                    UserId = this._userStatistics.UserId,
                    AclChangedItemSpecific = document.AclChangedItemSpecific,
                    AclList = meta.AclList ?? new List<AclItem>(),
                    Description = meta.Description ?? string.Empty,
                    Extension = meta.Extension ?? string.Empty,
                    FileName = meta.FileName ?? string.Empty,
                    FileSize = meta.FileSize,
                    SourceContentHash = meta.SourceMd5Hash ?? string.Empty,
                    IsFolder = document.IsFolder,
                    IsGoogleDocument = true,
                    IsOwnDomain = true,
                    IsPresentation = false,
                    IsRestricted = false,
                    MimeType = meta.MimeType ?? string.Empty,
                    OwnerEmail = this.userEmail,
                    IsOwnDocument = true,
                    IsStarred = meta.IsStarred,
                    OriginalLocation = document.IsFolder ? document.DriveItemId : documentId,
                    ParentFolders = meta.ParentFolders ?? new List<string>(),
                    Title = meta.Title ?? string.Empty,
                    CloudStorageObjectReference = document.BlobReference ?? string.Empty,
                    CloudStorageOriginalLocation = documentId,
                    StreamType = DocumentLocationType.CloudStorage,
                    FileBytes = new byte[0],
                    OriginalUriLocation = document.IsFolder ? string.Empty : this._storageService.GetCloudStorageContentUrl(document.BlobReference),
                    FolderNames = new List<string>(),
                };

                return internalDocument;
            }
            catch (Exception ex)
            {
                throw new BackupRestoreException($"Failed to convert for Backup item to restore", ex);
            }
        }

        /// <summary>
        /// Builds the id as SHA1 of "driveItemId/restoreId/userId". For example, item "a1", restore
        /// "r7" and user "u2" hash the string "a1/r7/u2".
        /// </summary>
        private string GetDocumentId(string id)
        {
            return StringUtil.SHA1(id + "/" + this._configuration.BackupRestoreSettings.DocumentsRestoreId + "/" + this._userStatistics.UserId);
        }

        /// <summary>
        /// Create a new folder <see cref="InternalDocument"/> from specific folder Id. It's used to create parent folder
        /// </summary>
        private InternalDocument CreateDocumentTypeFolderFromId(string id, string name, string parentId)
        {
            var internalDocument = new InternalDocument
            {
                Id = id,
                UserId = this._userStatistics.UserId,
                AclChangedItemSpecific = false,
                AclList = new List<AclItem>(),
                Description = string.Empty,
                Extension = string.Empty,
                FileName = name,
                FileSize = 0,
                SourceContentHash = string.Empty,
                IsFolder = true,
                IsGoogleDocument = true,
                IsOwnDomain = true,
                IsPresentation = false,
                IsRestricted = false,
                MimeType = string.Empty,
                OwnerEmail = this.userEmail,
                IsOwnDocument = true,
                IsStarred = false,
                OriginalLocation = id,
                ParentFolders = new List<string>() { parentId },
                Title = name,
                CloudStorageObjectReference = string.Empty,
                CloudStorageOriginalLocation = id,
                StreamType = DocumentLocationType.CloudStorage,
                FileBytes = new byte[0],
                OriginalUriLocation = string.Empty,
                FolderNames = new List<string>(),
            };

            return internalDocument;
        }

        /// <summary>
        /// Stores shared-drive membership as one record keyed "exportName/importName", with each
        /// permission's email, role and type. Any exception is logged as a warning and swallowed.
        /// </summary>
        private void ProcessTeamDriveMembers(List<Core.RestoreBackup.Permission> permissions)
        {
            try
            {
                logger.Trace("BEGIN ProcessTeamDriveMembers");
                // A null or empty permission list saves nothing and only logs a trace.
                if (permissions?.Count > 0)
                {
                    var internalMembers = new InternalTeamDriveMembers(this._configuration, this._userConfiguration.ImportName);
                    internalMembers.Id = this._userConfiguration.ExportName + "/" + this._userConfiguration.ImportName;
                    internalMembers.Members = permissions.Select(permission => new InternalTeamDriveMembers.Member()
                    {
                        User = permission.EmailAddress,
                        Role = permission.Role,
                        Scope = permission.Type
                    }).ToList();

                    // Save is called with false, and its boolean result decides between a trace
                    // and a warning.
                    if (internalMembers.Save(false))
                    {
                        logger.Trace("ProcessTeamDriveMembers: inserted {CountMembers}", permissions.Count);
                    }
                    else
                    {
                        logger.Warn("ProcessTeamDriveMembers: failed to save");
                    }
                }
                else
                {
                    logger.Trace("ProcessTeamDriveMembers: permissions has no items");
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Failed to process TeamDrive permissions");
            }
        }
    }
}
