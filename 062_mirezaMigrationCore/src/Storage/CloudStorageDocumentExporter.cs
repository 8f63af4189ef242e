/*
 * Reads exported document, folder and shortcut records from cloud storage and passes each record,
 * once filtered and de-duplicated, to a per-item exporter that saves it for import.
 * ProcessDocuments is the entry point: it resets the shared set of exported ids, then either walks
 * an explicit list of ids (partial migration) or lists storage prefixes, with folders first, then
 * documents, then shortcuts (full migration). Both paths send every storage object through
 * DocumentCloudStorageObjectCallbackPartialMigration, which parses metadata, checks rules and
 * migration history, builds an InternalDocument and saves it. GetFileStream is separate: it later
 * downloads one document's content and checks its hash. Controller.Stop is polled per object to
 * cancel a run.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace mireza.Migration.Core.Storage
{
    public class CloudStorageDocumentExporter : CloudStorageExporter
    {
        /// <summary>
        /// Required by the constructor; its stored ids are processed after each listing pass, and
        /// its ProcessFolders flag is turned off after the folder pass.
        /// </summary>
        private readonly IImportMonitor _importMonitor;
        /// <summary>
        /// Set once in the constructor from the migration platform and passed to every
        /// ProcessTopLevelFolder call.
        /// </summary>
        private readonly DocumentLocationType _gmDriveLocation;
        /// <summary>
        /// Copied from configuration at construction; it chooses the partial or full path and
        /// enables the archive-folder skip rule.
        /// </summary>
        private readonly bool _isPartialMigration;


        /*****************************************************************************
                public constructors and destructors
        *****************************************************************************/

        public CloudStorageDocumentExporter(Configuration configuration,
            UserConfiguration userConfiguration, UserStatistics userStatistics,
            CloudStorageService storageService, IImportMonitor importMonitor)
            : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Documents)
        {
            // Once this check passes, _importMonitor is never null, so the later null checks on it
            // always see a value.
            ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));

            _importMonitor = importMonitor;

            // Any platform not listed falls back to GoogleStorage, the same value as the Google
            // case.
            switch (_configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.AzureStorage:
                    _gmDriveLocation = DocumentLocationType.AzureStorage;
                    break;
                case MigrationPlatformExport.GoogleCloudStorage:
                    _gmDriveLocation = DocumentLocationType.GoogleStorage;
                    break;
                case MigrationPlatformExport.AmazonStorage:
                    _gmDriveLocation = DocumentLocationType.AmazonStorage;
                    break;
                default:
                    _gmDriveLocation = DocumentLocationType.GoogleStorage;
                    break;
            }

            _isPartialMigration = _configuration.IsPartialMigration;
        }


        /*****************************************************************************
                public methods
        *****************************************************************************/

        private static readonly Logger _logger = LogManager.GetLogger(nameof(CloudStorageDocumentExporter));

        public void ProcessDocuments()
        {
            try
            {
                // A fresh set per run means duplicates are detected only within this call; the
                // finally block empties it again.
                _exportedIds = new HybridSet<string>(false);

                if (_isPartialMigration)
                {
                    PartialMigrationProcessDocuments();
                }
                else
                {
                    FullMigrationProcessDocuments();
                }
            }
            catch (Exception e)
            {
                // When the user cancels, the per-object callback throws CoreExportException.
                // Logging is suppressed in that case, but the exception is still rethrown to the
                // caller.
                if (!Controller.Stop)
                {
                    _logger.Error(e, "ProcessDocuments Exception");
                }

                throw;
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the id set does not keep
                // entries after the run ends.
                _exportedIds.Clear();
            }
        }

        private void PartialMigrationProcessDocuments()
        {
            var docIds = _configuration.PartialMigrationDocumentIds;
            // A null or empty list logs a warning and exports nothing, not even the top-level
            // folder.
            if (docIds == null || docIds.Count == 0)
            {
                _logger.Warn("Doc export: list of Ids is empty");
                return;
            }

            _logger.Info("Doc export: total documents to export {0}", _configuration.PartialMigrationDocumentIds.Count);
            // The top-level folder is handled before any listed document reaches the callback.
            FolderUtils.ProcessTopLevelFolder(_configuration, _importMonitor, _userStatistics, _userConfiguration, _gmDriveLocation, null);

            // Each id goes to the single-object callback. The failure handler records a Document
            // export error and increments the failure counter. Any exception raised while
            // recording is logged here and does not leave the handler.
            _storageService.PartialMigration(docIds, DocumentCloudStorageObjectCallbackPartialMigration,
                (ex, id) =>
                {
                    try
                    {
                        var result = ItemExporterBase.GetItemResultExport(_configuration, id, _userStatistics.UserId, MessageType.Document);
                        _userStatistics.DocumentExportFailure++;
                        ItemExporterBase.SaveItemError(result, null, MessageType.Document, ex, null);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Error saving document export failure. Document ID {0}.", id);
                    }
                });

            // Stored ids are processed once, after the whole id list has been handled.
            _importMonitor.ProcessStoredIds(_userStatistics, MessageType.Document, null);
        }

        private void FullMigrationProcessDocuments()
        {
            // These prefixes carry no date range, and only the first prefix of each kind is used
            // to test for items; the date range applies only in ProcessDocuments(objectType).
            var folderPrefixes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType, null, null, StorageFileObjectType.Folder);
            var docPrefixes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType, null, null, StorageFileObjectType.Doc);
            var shortcutPrefixes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType, null, null, StorageFileObjectType.Shortcut);

            bool hasFolders = _storageService.HasItems(folderPrefixes.First());
            bool hasDocuments = _storageService.HasItems(docPrefixes.First());
            bool hasShortcuts = _storageService.HasItems(shortcutPrefixes.First());

            // If none of the three kinds has items, only a warning is logged and the top-level
            // folder is not processed.
            if (hasFolders | hasDocuments | hasShortcuts)
            {
                FolderUtils.ProcessTopLevelFolder(_configuration, _importMonitor, _userStatistics, _userConfiguration, _gmDriveLocation, null);

                if (hasFolders)
                {
                    _userStatistics.UpdateStatus("Processing: Folders", MigrationState.InProgress);
                    //add all folders before we process anything else
                    _storageService.ListObjects(folderPrefixes.First(), DocumentCloudStorageObjectCallback, true);

                    if (_importMonitor != null)
                    {
                        _importMonitor.ProcessStoredIds(_userStatistics, MessageType.Document, null);
                        // Processing the folder pass's stored ids, then clearing the flag, happens
                        // before any document or shortcut is listed.
                        _importMonitor.ProcessFolders = false;
                    }
                }

                if (hasDocuments)
                {
                    // Documents are always listed before shortcuts.
                    ProcessDocuments(StorageFileObjectType.Doc);
                }

                if (hasShortcuts)
                {
                    ProcessDocuments(StorageFileObjectType.Shortcut);
                }
            }
            else
            {
                _logger.Warn("No exported documents for {0}", _exportUserId);
            }
        }

        private void ProcessDocuments(StorageFileObjectType objectType)
        {
            _userStatistics.UpdateStatus("Processing: " + objectType.GetDescription() + "s", MigrationState.InProgress);
            // The configured from/to dates narrow this listing, and it can return several
            // prefixes. Stored ids are processed after each prefix rather than once at the end.
            var prefixes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType, _configuration.DocumentsFromDate, _configuration.DocumentsToDate, objectType);

            foreach (var p in prefixes)
            {
                _storageService.ListObjects(p, DocumentCloudStorageObjectCallback, true);
                _importMonitor?.ProcessStoredIds(_userStatistics, MessageType.Document, null);
            }
        }

        public Stream GetFileStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0)
        {
            // An empty document skips any download and gets an empty stream.
            if (document.FileSize == 0)
            {
                return new MemoryStream();
            }

            var streamType = StreamType.File;

            //Small files are stored in memory, so that we don't block on writing before reading
            if (!_configuration.IsDeprovisioningMode && document.FileSize > 0 && document.FileSize < 10485760L)
            {
                streamType = StreamType.Memory;
            }

            IHashedStream outputHashStream = null;

            try
            {
                _logger.Debug("Add ContentStream. Document ID: {0}", document.Id);

                // Folders and shortcuts have no content to download, so they fall through to the
                // empty stream at the end.
                if (!document.IsFolder && !document.IsShortcut)
                {
                    outputHashStream = _storageService.DownloadObject(document.CloudStorageObjectReference, streamType, tempFile);

                    // A known destination hash from earlier must equal the source hash computed
                    // during this download. A mismatch throws InvalidSignatureException before the
                    // document is changed.
                    if (!string.IsNullOrEmpty(document.DestinationContentHash))
                    {
                        if (!outputHashStream.SourceHash.Equals(document.DestinationContentHash))
                        {
                            throw new InvalidSignatureException("Source and Destination hash don't match");
                        }

                        _logger.Trace("Content hash verified for {0}", document.DestinationContentHash);
                    }

                    // The document's hash and size are replaced with the values measured from the
                    // downloaded stream.
                    document.DestinationContentHash = outputHashStream.DestinationHash;
                    document.FileSize = outputHashStream.Stream.Length;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }

            return outputHashStream?.Stream ?? new MemoryStream();
        }


        /*****************************************************************************
                internal and private methods
        *****************************************************************************/

        private void DocumentCloudStorageObjectCallback(List<InternalCloudStorageObject> objects)
        {
            // A batch callback for ListObjects. An exception on one object, such as cancellation
            // or malformed metadata, stops the rest of the batch and propagates.
            foreach (var o in objects)
            {
                DocumentCloudStorageObjectCallbackPartialMigration(o);
            }
        }

        private void DocumentCloudStorageObjectCallbackPartialMigration(InternalCloudStorageObject o)
        {
            // Cancellation is checked per object, so a stop request takes effect at the next
            // object rather than the next batch.
            if (Controller.Stop)
            {
                throw new CoreExportException("User cancelled action");
            }

            _logger.Debug("Processing document: {0}", o.Id);
            string messageId;

            string mimeType = o.GetMetadata(CloudStorageConstants.MetadataKeyMimeType);
            // The skip check needs only the mime type and runs before any other metadata is
            // parsed.
            if (DocumentCloudStorageObjectSkip(o.Id, mimeType))
            {
                return;
            }

            // The user suffix is trimmed from the end of the original id, then BuildIdWithUserId
            // rebuilds the message id. Duplicate checks, rules and history all use this message
            // id.
            var originalId = o.OriginalId.TrimFromEnd(_exportUserIdSuffix);
            // These Parse calls sit outside the try block. A missing or malformed created,
            // updated, folder or size value throws out of the callback instead of saving an item
            // result.
            var created = DateTime.Parse(o.GetMetadata(CloudStorageConstants.MetadataKeyCreated));
            var lastModified = DateTime.Parse(o.GetMetadata(CloudStorageConstants.MetadataKeyUpdated));
            var ext = o.GetMetadata(CloudStorageConstants.MetadataKeyExtension);
            var isFolder = bool.Parse(o.GetMetadata(CloudStorageConstants.MetadataKeyIsFolder));
            var title = o.GetMetadata(CloudStorageConstants.MetadataKeyTitle);
            var size = long.Parse(o.GetMetadata(CloudStorageConstants.MetadataKeySize));
            var hash = o.GetHash();

            messageId = BuildIdWithUserId(originalId);

            // Add returns false if the message id was already seen in this run. The repeat is
            // skipped without recording any result.
            if (!_exportedIds.Add(messageId))
            {
                _logger.Debug("Document \"{0}\" with messageId \"{1}\" is duplicated", title, messageId);
                return; //continue to next
            }

            //check rules to skip this document
            if (!DocumentFilter.CheckDocumentRules(_configuration, new DocumentFilterModel
            {
                MessageId = messageId,
                UserId = _importUserId,
                Created = created,
                Extension = ext,
                IsFolder = isFolder,
                LastModified = lastModified,
                MimeType = mimeType,
                Title = title,
            }))
            {
                // Documents rejected by the configured rules are dropped silently, with no result
                // saved.
                return; //continue to next
            }

            bool forceRemigration = false;

            // History is checked only for non-folders, so folders are always re-exported. For a
            // previously migrated item, ForceRemigration decides from the stored reference, the
            // current hash and the size. Otherwise an "Already migrated" result is saved and the
            // item is skipped.
            if (!isFolder && DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _importUserId, messageId, out string existingCloudStorageRef))
            {
                if (FileUtils.ForceRemigration(_configuration, messageId, existingCloudStorageRef, hash, size, false, false, false))
                {
                    _logger.Debug("Force remigration for {0} with hash {1}, cloud storage ref {2}", messageId, hash, existingCloudStorageRef);
                    forceRemigration = true;
                }
                else
                {
                    _logger.Debug("Doc already migrated {0}", messageId);
                    ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, messageId, _importUserId, MessageType.Document, true, true, "Already migrated");
                    return; //continue to next
                }
            }

            InternalDocument document = null;

            try
            {
                // Full document metadata is loaded by object id. A null result logs a warning and
                // skips the item without saving a result.
                document = GetObjectFromMetadata<InternalDocument>(o.Id);

                if (document == null)
                {
                    _logger.Warn("Skip document. Unable to extract metadata for {0}", o.Url);
                    return; //continue to next
                }

                document.FolderNames = InternalDocument.SetFolderNames(_configuration, document.FolderNames, _userConfiguration);
                InternalDocument.SetParentFolderIds(_configuration, document.ParentFolders, _userConfiguration);

                // Content is not loaded here. GetFileStream later downloads it through the
                // CloudStorageObjectReference set below.
                document.FileBytes = new byte[] { };
                SetDocumentLocationProperties(document);
                document.ForceRemigration = forceRemigration;

                document.OriginalUriLocation = _storageService.GetCloudStorageContentUrl(o.GetRefObjectName());
                document.CloudStorageObjectReference = o.GetRefObjectName();

                ReplaceDomains(document);

                // A document without parent folders is placed under the user's MyFiles folder.
                if (!document.ParentFolders.IsAny())
                {
                    document.ParentFolders = new List<string>() { _userConfiguration.MyFilesFolderId };
                }
            }
            catch (Exception ex)
            {
                //notify user
                ItemResult.SaveDocumentExportResult(_configuration, _userStatistics, messageId, _importUserId,
                    "Unable to extract metadata for document", ex, 500, null);
                // Any failure while building the document is recorded as an export result with
                // code 500, and the next object is processed.
                return; //continue to next
            }

            //export document to storage
            using var docExporter = new CloudStorageItemExporter(
                                            _configuration, _userConfiguration, _userStatistics,
                                            messageId, MessageType.Document);

            // The using declaration disposes the exporter when this method returns, after the
            // document has been saved.
            docExporter.SaveDocument(document, _importMonitor);
        }

        private void ReplaceDomains(InternalDocument document)
        {
            //Document owner
            if (!string.IsNullOrEmpty(document.OwnerEmail))
            {
                // A local copy is needed because the replacer takes the address by ref.
                string replacedDocOwnerEmail = document.OwnerEmail;
                DomainReplacer.ReplaceDomainAddreses(
                                ref replacedDocOwnerEmail,
                                DomainReplacementType.Document,
                                _configuration,
                                null);

                document.OwnerEmail = replacedDocOwnerEmail;
            }

            //ACL List
            if (_configuration.ReplaceDomainAddresses)
            {
                foreach (var a in document.AclList)
                {
                    string replacedDocUserEmail = a.User;
                    DomainReplacer.ReplaceDomainAddreses(
                                        ref replacedDocUserEmail,
                                        DomainReplacementType.Document,
                                        _configuration,
                                        null);

                    a.User = replacedDocUserEmail;
                    // Each rewritten ACL entry also has its permission id cleared.
                    a.PermissionId = null;
                }
            }
        }

        private bool DocumentCloudStorageObjectSkip(string id, string mimeType)
        {
            bool result = false;

            // Archive folders are skipped only in partial migrations that run in one of the
            // deprovisioning restore modes. In every other case nothing is skipped.
            if (_isPartialMigration && (_configuration.IsDeprovisioningRestore || _configuration.IsDeprovisioningRestoreBackup))
            {
                if (mimeType == StorageFileMimeTypes.ArchiveFolder)
                {
                    _logger.Warn("Skipping Vault archive folder for item {0}", id);
                    result = true; //continue to next
                }
            }

            return result;
        }
    }
}
