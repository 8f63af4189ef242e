/*
 * Exports one user's Box files and web links into the migration pipeline, one document at a time.
 * ProcessAccount and ProcessAccountFailedItems both call InitiateServiceReader first. It stores
 * the statistics object, gives the monitor its stream and hash callbacks, and builds the Box
 * reader. Every export method relies on _boxReader and _statisticsCurrent, so that call must come
 * first. ProcessDocuments gives ExportItem to the reader's folder walk as the per-item callback,
 * then registers the returned web links and files with the monitor. ExportItem filters each item,
 * checks migration history, hands the upload to BoxFileExporter and records the result along with
 * a retry record.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Box.Exceptions;
using mireza.Migration.Box.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.Interfaces;
using MelveVia.Grpc.Common;
using Newtonsoft.Json;
using NLog;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Linq;


namespace mireza.Migration.Box
{
    public class BoxUserExporter : UserExporterBase
    {
        /// <summary>
        /// Set by InitUserService or InitTests and null until then, so GetStream,
        /// GetRefreshedFileSha1 and every export path need one of those calls first.
        /// </summary>
        private BoxServiceReader _boxReader;

        /// <summary>
        /// Assigned in InitiateServiceReader; ExportItem and ProcessEntities update its counters
        /// and status for the current run.
        /// </summary>
        private UserStatistics _statisticsCurrent;

        /// <summary>
        /// Matches ExportItem: the bool reports whether the item was actually uploaded, not merely
        /// visited.
        /// </summary>
        public delegate bool ProcessBoxItemDelegate(BoxItem item, BoxCollection<BoxCollaboration> collaboration);

        private ProcessBoxItemDelegate _processBoxItemDelegate;

        /// <summary>
        /// Folder created by FolderUtils.ProcessTopLevelFolder; when it is set, ExportItem moves
        /// items whose parent id is the Box root "0" under this folder's id.
        /// </summary>
        private InternalDocument _topLevelFolder;

        /// <summary>
        /// Login an item's owner must match, ignoring case, for the item to be exported; taken from
        /// ExportName in InitUserService or from the argument in InitTests.
        /// </summary>
        private string _userEmail = string.Empty;

        static BoxUserExporter()
        {
            _logger = LogManager.GetLogger(StringResolver.Resolve(-1449148501));
        }

        public BoxUserExporter(Configuration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Each call takes a fresh temp file name and returns a stream whose range reads are served
        /// by _boxReader.GetBoxStream with that file, so content is pulled from Box only for the
        /// ranges requested.
        /// </summary>
        public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
        {
            var file = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
            IDisposableSourceStream tmpStream = new FileSourceStream(file, (originalLocation, start, end) => _boxReader.GetBoxStream(originalLocation, start, end, file));
            return tmpStream;
        }

        /// <summary>
        /// Reads current file metadata by id; Size is read with .Value, so an item returned without
        /// a size makes this throw.
        /// </summary>
        public FileHashRefresh GetRefreshedFileSha1(string originalLocation)
        {
            var item = _boxReader.GetFileInformation(originalLocation);
            return new FileHashRefresh {Hash = item.Sha1, FileSize = item.Size.Value};
        }

        /// <summary>
        /// Returns true only when BoxFileExporter reports success. Folders, .bnote files, filtered
        /// items, unchanged items and items owned by another account all return false. A caught
        /// exception is counted and saved. It is then rethrown for web links, thread join timeouts
        /// and an inner FailMigrationException, and swallowed otherwise.
        /// </summary>
        internal bool ExportItem(BoxItem item, BoxCollection<BoxCollaboration> collaboration)
        {
            if (item.Type == "folder")
            {
                return false;
            }

            // Web links are handled as Box notes: they skip the .bnote check, the size-based
            // remigration rule, the history lookup and the retry record.
            var isBoxNote = item.Type == "web_link";
            if (!isBoxNote)
            {
                var extension = StringUtil.GetExtensionSafe(item.Name);
                // Only the exact, case-sensitive extension ".bnote" is skipped; an empty extension
                // passes through.
                if (!string.IsNullOrEmpty(extension) && extension.Equals(".bnote"))
                {
                    return false;
                }
            }

            // Key shared with ProcessEntities and the history store, e.g. item id 123 and import
            // name "jane" give "123@jane".
            var uniqueDocumentId = $"{item.Id}@{_user.ImportName}";

            // filter out document
            var documentFilterModel =
                DocumentFilter.GetDocumentToFilter(uniqueDocumentId, _user.ImportName, isBoxNote, item.Name,
                    item.CreatedAt, item.ModifiedAt);
            if (!DocumentFilter.CheckDocumentRules(_configuration, documentFilterModel))
            {
                return false;
            }
            // The path is used only for logging and the result details.
            var replacedLocation = GetBoxPath(item, null);
            var ownerAccount = string.Empty;
            if (item.OwnedBy != null)
            {
                ownerAccount = item.OwnedBy.Login;
            }

            // Mutates the item's Parent, so everything after this point, including the hash and
            // the file exporter, sees the top-level folder id instead of root "0".
            if (_topLevelFolder != null && item.Parent != null && item.Parent.Id == "0")
            {
                item.Parent.Id = _topLevelFolder.Id;
            }

            var anyVersionUploaded = false;
            // Hash of the item and its collaborations; it is compared with the stored history hash
            // to tell whether the item changed since it was last migrated.
            var readerIdentifier = BoxItemHasher.ComputeHash(item, collaboration);
            // If the size rule already forces remigration for a file, the history lookup below is
            // skipped entirely.
            var forceRemigration = !isBoxNote
                                   && FileUtils.ForceRemigrationOverSize(_configuration, uniqueDocumentId,
                                       item.Size.GetValueOrDefault());

            string historyHash = null;
            // HadHistoryResult fills historyHash through its out parameter; the block runs only
            // when a prior result exists.
            if (!forceRemigration && !isBoxNote
                && DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration,
                    _user.ImportName, uniqueDocumentId, out historyHash))
            {
                forceRemigration = FileUtils.ForceRemigration(_configuration, uniqueDocumentId, historyHash,
                    readerIdentifier, item.Size.GetValueOrDefault(), false, false, false);
                // Unchanged item: it is recorded as already migrated in the statistics and
                // skipped, returning false without an upload.
                if (!forceRemigration)
                {
                    _logger.Debug(StringResolver.Resolve(-1449148491), uniqueDocumentId);
                    ItemResult.SaveAlreadyMigratedResult(_configuration, _statisticsCurrent, uniqueDocumentId,
                        _user.ImportName, MessageType.Document, true, true, StringResolver.Resolve(-1449148425));
                    return false;
                }

                _logger.Debug(StringResolver.Resolve(-1449148450), uniqueDocumentId, readerIdentifier, historyHash);
            }

            // Created before the try so the catch block can attach the error to the same result.
            var itemResult = ItemExporterBase.GetItemResultExport(_configuration, uniqueDocumentId, _user.ImportName,
                MessageType.Document);
            itemResult.Details = string.Format(StringResolver.Resolve(-1449148561), replacedLocation,
                isBoxNote ? StringResolver.Resolve(-1449148598) : StringResolver.Resolve(-1449148545));

            // Retry record keyed by the Box item id, which ProcessDocFailedItems reads back later;
            // it is attached to the result only when a file, not a web link, fails.
            var failedItem = GetFailedItemManager().CreateFailedItemRetry(_configuration, _user.ImportName, item.Id,
                MessageType.Document, BoxFailedItemHelper.CreateFailedDocumentDictionary(item.Id),
                _statisticsCurrent.UserExportName);

            try
            {
                // Items owned by someone else are only logged: no result is saved, no failure is
                // counted, and the method returns false.
                if (!ownerAccount.Equals(_userEmail, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Debug("Item owner ({ExportName}) is no the same one: ({OwnerAccount}) - Type: {Type} - Location: {Location} - Id: {Id} - ParentId: {ParentId}",
                        _user.ExportName, isBoxNote ? "web_link" : "file", replacedLocation, item.Id,
                        item.Parent?.Id ?? string.Empty);
                }
                else
                {
                    // A new file exporter is created and disposed for every item.
                    using (var fileExporter =
                        new BoxFileExporter(_configuration, _user, uniqueDocumentId, MessageType.Document))
                    {
                        // A false return without an exception saves nothing and leaves the
                        // counters unchanged.
                        if (fileExporter.ExportItem(item, collaboration, _statisticsCurrent,
                            isBoxNote, readerIdentifier, forceRemigration))
                        {
                            itemResult.Save();
                            _statisticsCurrent.DocumentExportSuccess++;
                            _logger.Debug("Item {ItemName} migrated successfully !", item.Name);
                            anyVersionUploaded = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception is counted and saved before the rethrow decision, so rethrown
                // errors are recorded too.
                _statisticsCurrent.DocumentExportFailure++;
                if (!isBoxNote)
                {
                    itemResult.FailedItem = failedItem;

                }
                ItemExporterBase.SaveItemError(itemResult, uniqueDocumentId, MessageType.Document, e);

                // Other file errors are swallowed so the folder walk continues with the next item,
                // and this item returns false.
                if (isBoxNote)
                {
                    throw;
                }

                if (e is ThreadJoinTimeoutIsOverException)
                {
                    throw;
                }
                if (e?.InnerException is Common.Exceptions.FailMigrationException)
                {
                    throw;
                }
            }

            return anyVersionUploaded;
        }

        /// <summary>
        /// Validates the user's process flags against the import target. For an Exchange WS import,
        /// exactly one of ProcessDocuments and ProcessSites must be set. For a Box or cloud storage
        /// import, ProcessDocuments is required. Any other target throws.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            if (_configuration.IsExchangeWsImport())
            {
                if (_user.ProcessDocuments && _user.ProcessSites)
                {
                    throw new BoxUserExporterException("Both codes cannot be included in the same process run in Exchange OR. Enter:  11/55/S/XU  ");
                }

                if (!_user.ProcessDocuments && !_user.ProcessSites)
                {
                    throw new BoxUserExporterException(
                        "Both codes cannot be empty in Exchange push configuration. Enter:  99/55/S/XU  ");
                }
            }
            else
            {
                // The Box target is tested before the general cloud storage check; both need the
                // same flag but give different messages.
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Box)
                {
                    if (!_user.ProcessDocuments)
                    {
                        throw new BoxUserExporterException(
                            "Documents process flag was not set on user list. Enter: Name-Email@XXXXX.com  YES  NO  YES  NO");
                    }
                }
                else if (_configuration.IsCloudStorageImport())
                {
                    if (!_user.ProcessDocuments)
                    {
                        throw new BoxUserExporterException(
                            "Documents process flag was not set on user list. Enter: Name-Email@XXXXX.com  YES  NO  ");
                    }
                }
                else
                {
                    throw new BoxUserExporterException(
                        "Package can only be imported to Box and SharePoint online & Onedrive");
                }
            }
        }

        /// <summary>
        /// Initialisation must come before ProcessDocuments, which needs the reader, the statistics
        /// and the delegate.
        /// </summary>
        protected override void ProcessAccount(UserStatistics statistics)
        {
            InitiateServiceReader(statistics);

            ProcessDocuments();
        }

        /// <summary>
        /// Uses the same initialisation as a full run, because the retry path also goes through
        /// ExportItem.
        /// </summary>
        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            InitiateServiceReader(statistics);

            ProcessDocFailedItems(statistics);
        }

        /// <summary>
        /// Exports again each document whose retry record this user holds: the Box file is read by
        /// the id kept in the record and goes through ExportItem as in a full run.
        /// </summary>
        private void ProcessDocFailedItems(UserStatistics statistics)
        {
            var failedItems = GetFailedItemManager()
                .GetFailedItems(_configuration, _user.ImportName, MessageType.Document, _user.ExportName)?.ToList();
            // A null or empty list returns before any top-level folder is created.
            if (failedItems == null || failedItems.Count == 0)
            {
                _logger.Debug("No failed items for retry to export {user}", _user.ImportName);
                return;
            }

            statistics.UpdateStatus("Processing failed documents", MigrationState.InProgress);
            // Setting this makes ExportItem re-parent root items exactly as a full run does.
            _topLevelFolder = FolderUtils.ProcessTopLevelFolder(_configuration, _monitor, _statisticsCurrent, _user,
                DocumentLocationType.Drive);
            foreach (var failedItem in failedItems)
            {
                var fileId = BoxFailedItemHelper.GetFailedDocumentItem(failedItem.SourceIds);
                // A record with no stored id, or whose file Box no longer returns, is skipped with
                // a warning and left as it is.
                var file = string.IsNullOrEmpty(fileId) ? null : _boxReader.GetFileInformation(fileId);
                if (file == null)
                {
                    _logger.Warn("Failed item {id} has no Box file to export again", failedItem.Id);
                    continue;
                }

                ExportItem(file, _boxReader.GetCollaborations(file, file.Name));
            }
        }

        /// <summary>
        /// Walks up from the entity's parent, fetching each ancestor from Box, and returns the
        /// ancestors root-first. It stops at root "0", at a null parent, at a failed lookup, or at
        /// a folder already in folders or already collected. For example, parent A (id 5) under B
        /// (id 3) under the root gives [B, A]. boxEntity.Parent must not be null.
        /// </summary>
        private List<BoxItem> GetBoxNotesFolders(BoxItem boxEntity, List<BoxItem> folders)
        {
            var folderList = new List<BoxItem>();
            var parentFolderId = boxEntity.Parent.Id;

            while (parentFolderId != null && parentFolderId != "0")
            {
                if (folderList.Any(f => f.Id == parentFolderId) || folders.Any(x => x.Id == parentFolderId))
                {
                    parentFolderId = null;
                    continue;
                }

                var folder = _boxReader.GetFolderInformation(parentFolderId);
                // Cleared before the check, so a lookup that returns null ends the loop.
                parentFolderId = null;
                if (folder != null)
                {
                    folderList.Insert(0, folder);
                    parentFolderId = folder.Parent?.Id;
                }
            }

            return folderList;
        }

        /// <summary>
        /// Sets up the monitor callbacks, so the monitor fetches file content and refreshed hashes
        /// through this exporter, then stores the per-item delegate and builds the reader.
        /// </summary>
        private void InitiateServiceReader(UserStatistics statistics)
        {
            // create a new instance of box service 
            if (_monitor != null)
            {
                _monitor.SourceStreamGetter = GetStream;
                _monitor.GetRefreshedFileHash = GetRefreshedFileSha1;
            }

            _statisticsCurrent = statistics;
            _processBoxItemDelegate = ExportItem;

            InitUserService();
        }

        private void ProcessDocuments()
        {
            _statisticsCurrent.UpdateStatus("Processing documents", MigrationState.InProgress);

            // Asks the reader for the collaborations field, using the JSON key names of BoxFolder
            // joined by "; ".
            var fields = new System.Collections.Specialized.NameValueCollection
                {{"collaborations", ObjectExtensions.GetJsonKeys(new BoxFolder(), "; ")}};

            // migration of top level folder
            _topLevelFolder =
                FolderUtils.ProcessTopLevelFolder(_configuration, _monitor, _statisticsCurrent, _user,
                    DocumentLocationType.Drive);

            // Defaults start the walk at the Box root, with no folder name and level 0.
            var folderId = "0";
            var folder = string.Empty;
            var level = 0;

            // DocumentsPath is used as a folder id. The level is the count of non-empty segments
            // in BuiltPath, e.g. "/A/B" gives 2.
            if (!string.IsNullOrEmpty(_user.DocumentsPath))
            {
                folderId = _user.DocumentsPath;
                var boxFolder = _boxReader.GetFolderInformation(folderId);
                if (boxFolder != null && !string.IsNullOrEmpty(boxFolder.Name))
                {
                    folder = boxFolder.Name;
                    level = boxFolder.BuiltPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length;
                }
                else
                {
                    // A folder that cannot be found, or has no name, stops the whole run.
                    throw new BoxUserExporterException($"Folder {_user.DocumentsPath} was not found as owner?");
                }
            }

            // The reader receives ExportItem as the per-item delegate; the returned entities are
            // then registered by type.
            var entities = _boxReader.GetAllFilesFolders(folderId, fields, folder, 1000, _processBoxItemDelegate, level);

            // Web links go first, and that pass turns off the monitor's folder processing before
            // the files pass.
            ProcessEntities(entities.Where(item => item.Type == "web_link").ToList(), true);
            ProcessEntities(entities.Where(item => item.Type == "file").ToList(), false);
        }


        private string GetBoxPath(BoxItem item, string path)
        {
            var folderPath = string.Empty;
            if (path != null)
            {
                folderPath = $"@{path}";
            }

            var location =
                string.Join("///", item.PathCollection.Entries.Where(x => !x.Id.Equals("0")).Select(f => f.Name)) +
                $"///{item.Name}{folderPath}";
            return ! location.StartsWith("///") ? $"///{location}" : location;
        }

        /// <summary>
        /// Registers each item's unique id with the monitor through CheckImport with size 0, then
        /// has the monitor process the stored ids. Without a monitor it only logs the paths.
        /// </summary>
        private void ProcessEntities(List<BoxItem> items, bool isBoxNote)
        {
            for (var idx = 0; idx < items.Count; idx++)
            {
                var item = items[idx];
                var uniqueDocumnetId = item.Id + "@" + _user.ImportName;
                var replacedLocation = GetBoxPath(item, null);
                _logger.Debug("Item location: {ReplacedLocation}", replacedLocation);
                _monitor?.CheckImport(uniqueDocumnetId, 0, _statisticsCurrent, MessageType.Document);
            }

            if (_monitor != null)
            {
                _monitor.ProcessStoredIds(_statisticsCurrent, MessageType.Document);
                if (isBoxNote)
                {
                    _monitor.ProcessFolders = false;
                }
            }
        }

        /// <summary>
        /// Initiate service reader
        /// </summary>
        private void InitUserService()
        {
            // Throws BoxException when the user cannot migrate documents or when ExportName is not
            // a valid email.
            if (_user.CanMigrateDocuments())
            {
                _userEmail = _user.ExportName;
                if (!StringUtil.IsValidEmail(_userEmail))
                {
                    throw new BoxException($"{_userEmail} is not valid!");
                }

                _logger.Debug("Creating a new instance of Box Service for Box service (exporting)");
                _boxReader = new BoxServiceReader(_configuration, 
                    _user.ImportName, 
                    _userEmail, 
                    _configuration.BoxClientIdExport,
                    _configuration.BoxClientSecretExport,
                    _configuration.BoxAdminEmailExport);
                // SetUp runs here; InitTests skips it, which is why TestFolderFileRead calls it
                // itself.
                _boxReader.SetUp();
            }
            else
            {
                throw new BoxException("Not supported export scenario");
            }
        }

        /// <summary>
        /// Initializes the test.
        /// </summary>
        /// <param name="exportName">Name of the export.</param>
        /// <param name="exportEmail">The export email.</param>
        public void InitTests(string exportName, string exportEmail)
        {
            _userEmail = exportEmail;
            // Builds a minimal user whose export and import names are both exportName, so unique
            // ids match those of a real run for that name.
            _user = new UserConfiguration(_configuration)
            {
                ExportName = exportName,
                ImportName = exportName
            };

            _boxReader = new BoxServiceReader(_configuration,
                _user.ImportName,
                _userEmail,
                _configuration.BoxClientIdExport,
                _configuration.BoxClientSecretExport,
                _configuration.BoxAdminEmailExport);
        }

        /// <summary>
        /// Needs InitTests first, since _boxReader is null before it.
        /// </summary>
        public void TestUsers(string userEmail)
        {
            _boxReader.GetUsers(1, userEmail);
        }

        public void TestFolderFileRead()
        {
            _boxReader.SetUp();

            _boxReader.GetFolderInformation("0");
        }
    }
}
