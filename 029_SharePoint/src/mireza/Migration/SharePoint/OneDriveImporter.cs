/*
 * Imports documents from a local document store into a SharePoint Online or OneDrive destination
 * through the injected service. ProcessDocuments loads stored documents by id and drops those
 * whose original location repeats. It resolves the top-level and destination folders, then takes
 * one of two paths. Folder documents go to the service's folder map and folder import. Files are
 * uploaded on background tasks, capped at the configured thread count. ProcessBatch sends id lists
 * stored in a SQLite-backed batch dictionary through the same file path and closes the service
 * batch after each one. Folder state kept in instance fields carries over from a folders-only pass
 * to a later files pass.
 */
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Exceptions;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace mireza.Migration.SharePoint
{
    /// <summary>
    /// Migration onedrive importer
    /// </summary>
    public partial class OneDriveImporter : DriveBase, IOneDriveImporter
    {
        #region Fields

        private static readonly Logger Logger = LogManager.GetLogger("OneDriveImporter");
        private readonly ISharePointOnlineService _service;
        private readonly IDbAccess _documentDb;
        /// <summary>
        /// Pending folder documents keyed by id. ProcessTopLevelFolder adds to it;
        /// ProcessFoldersToDictionary hands the entries to the service and then clears it.
        /// </summary>
        private readonly Dictionary<string, InternalDocument> _folders = new Dictionary<string, InternalDocument>();
        /// <summary>
        /// Set when a folder pass has nothing left, or when a file pass has a destination path
        /// whose folder is not yet resolved. It decides which pass creates the top-level and
        /// destination folders, and a file pass resets it after flushing the pending folders.
        /// </summary>
        private bool _emptyFolder;
        private string _importedLists = string.Empty;
        /// <summary>
        /// Suffix after "|" in the composite id that ProcessTopLevelFolder builds for the top-level
        /// folder.
        /// </summary>
        private string _listId = string.Empty;

        /// <summary>
        /// Maps a batch id to the document ids of that batch, persisted under the
        /// "concurrentbatches" name; ProcessBatch reads from it.
        /// </summary>
        private readonly SqliteBackedDictionary<List<string>> _concurrentBatchesDictionary;

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="configuration">configuration</param>
        /// <param name="user">user</param>
        /// <param name="service"></param>
        public OneDriveImporter(Configuration configuration, UserConfiguration user, ISharePointOnlineService service) : base(configuration, user)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            // Per-user document store, used to look up entries by id and to record failed-file
            // results.
            _documentDb = DbAccessFactory.Create(Configuration, typeof(InternalDocument), User.ImportName);
            _concurrentBatchesDictionary = new SqliteBackedDictionary<List<string>>(Configuration, User.ImportName, "concurrentbatches") { CacheSize = 0 };
        }

        #endregion

        #region Private/Public methods

        /// <summary>
        /// process files
        /// </summary>
        /// <param name="statistics">migration statistics</param>
        /// <param name="ids"></param>
        /// <param name="threadExceptionCallback"></param>
        /// <param name="streamGetterGetter"></param>
        /// <param name="foldersOnly"></param>
        /// <param name="refreshFileHash"></param>
        /// <param name="isManagedBatch"></param>
        // ReSharper disable once CognitiveComplexity
        public void ProcessDocuments(IUserStatistics statistics, List<string> ids, Action<Exception> threadExceptionCallback, DisposableStreamGetter streamGetterGetter, bool foldersOnly, GetRefreshedSourceFileHash refreshFileHash, bool isManagedBatch = false)
        {
            try
            {
                if (ids == null)
                {
                    // With no ids given, every stored document for this user whose IsFolder flag
                    // equals foldersOnly is selected.
                    var documentDb = DbAccessFactory.Create(Configuration, typeof(InternalDocument), User.ImportName);
                    ids = documentDb.GetEntries(new Dictionary<string, object> { { "UserId", User.ImportName }, { "IsFolder", foldersOnly } }, false).Select(as1 => as1.Id).ToList();
                }

                // A null or empty id list returns before any folder state is touched.
                if (!(ids?.Count > 0)) return;
                // Written by worker tasks. Once set, the dispatch loop schedules no more workers,
                // and the error is rethrown after all running workers end.
                var exceptionThrown = (Exception)null;
                // Counts running upload tasks. It goes up before each task starts and down in the
                // task's finally block, and it drives both the throttle and the final wait.
                var activeWorkers = 0;
                // Keyed by original location; Dictionary.Add throws on a repeated key, which the
                // duplicate check below prevents for loaded documents.
                var resultsOfUploadedFiles = new Dictionary<string, InternalDocument>();
                var generateFilesList = new List<InternalDocument>();

                Logger.Debug("Number of documents received {ids}", ids.Count);
                foreach (var id in ids)
                {
                    var document = new InternalDocument(Configuration, User.ImportName);
                    document.Load(id);

                    // Ordinal, case-sensitive linear scan where the first document with a location
                    // wins. For example, ids A and B that both point to "/x/a.txt" leave only A in
                    // the list.
                    if (generateFilesList.Any(as1 => string.Equals(as1.OriginalLocation, document.OriginalLocation)))
                    {
                        Logger.Debug("Will skip import for file {location} because element with the same location exists in the list for import", document.OriginalLocation);
                        continue;
                    }

                    // Sources other than Office365 may lack a file name, so the title stands in
                    // before upload.
                    if (Configuration.MigrationPlatform != MigrationPlatformExport.Office365 && string.IsNullOrEmpty(document.FileName))
                    {
                        document.FileName = document.Title;
                    }

                    generateFilesList.Add(document);
                }

                PreProcessDocuments(generateFilesList);

                if (!string.IsNullOrEmpty(Configuration.SharePointTopLevelFolder) && string.IsNullOrEmpty(_topLevelFolderOrig))
                {
                    // Picks the first id containing a fixed path segment, compared
                    // case-insensitively, as the original top-level folder.
                    _topLevelFolderOrig = ids.Where(as1 => as1.ToLowerInvariant().Contains("/dc8c5f3efbfc426ba9cab88039932dd9/".ToLowerInvariant())).Any() ? ids.Where(id => id.ToLowerInvariant().Contains("/dc8c5f3efbfc426ba9cab88039932dd9/".ToLowerInvariant())).FirstOrDefault() : string.Empty;
                    if (!string.IsNullOrEmpty(_topLevelFolderOrig))
                    {
                        // Dropping it from ids matters for the count check below: if it was the
                        // only id, the folder pass is treated as empty.
                        ids.Remove(_topLevelFolderOrig);
                    }
                }

                // && binds tighter than ||. The flag is set by a folder pass with no ids left, or
                // by a file pass whose destination path has no resolved folder yet. Clearing
                // mutates the list the caller passed in.
                if (foldersOnly && ids.Count == 0 || !foldersOnly && !string.IsNullOrEmpty(User.DocumentsDestinationPath) && string.IsNullOrEmpty(_destinationFolder))
                {
                    _emptyFolder = true;
                    ids.Clear();
                }

                // Folder creation runs in a folder pass that still has content, or in a file pass
                // flagged empty. For example, foldersOnly=false with _emptyFolder=true runs it;
                // foldersOnly=true with _emptyFolder=true does not.
                if ((foldersOnly && !_emptyFolder) || (!foldersOnly && _emptyFolder))
                {
                    if (ProcessTopLevelFolder())
                    {
                        // The top-level folder is queued in _folders under its composite id, so
                        // its original entry must not be processed again as an ordinary item.
                        generateFilesList.RemoveAll(x => x.Id == this._topLevelFolderOrig);
                    }

                    ProcessDestinationFolder();
                }


                foreach (var fileDoc in generateFilesList)
                {
                    // Each remaining document gets its parent folders set before import and is
                    // keyed by original location.
                    resultsOfUploadedFiles.Add(fileDoc.OriginalLocation, SetParentFolders(fileDoc, "One Drive"));
                }

                if (foldersOnly)
                {
                    try
                    {
                        // Pending folders join the folder results so they are mapped and imported
                        // in one service call.
                        foreach (var item in _folders)
                        {
                            resultsOfUploadedFiles.Add(item.Key, item.Value);
                        }

                        ProcessFoldersToDictionary(resultsOfUploadedFiles);
                    }
                    catch (Exception e)
                    {
                        // Folder failures, including a repeated key in the merge, go to the
                        // callback without reaching the outer handler.
                        threadExceptionCallback(e);
                    }
                }
                else
                {
                    // Folders left over from the flagged-empty branch above are imported before
                    // any file upload, so files have their parents in place.
                    if (_folders.Count > 0)
                    {
                        ProcessFoldersToDictionary(_folders);
                        _emptyFolder = false;
                        _folders.Clear();
                    }

                    // Since we are importing now files can be imported in parallel as well.
                    activeWorkers = 0;
                    foreach (var key in resultsOfUploadedFiles.Keys)
                    {
                        // A stop request is checked before each file is scheduled, and the outer
                        // handler reports it.
                        if (Controller.Stop)
                        {
                            throw new SharePointMigrationException("Migration stopped by user");
                        }
                        if (exceptionThrown != null) break;

                        MemoryUtils.CheckMemoryAvailableToPerformOperation(this.Configuration, Logger, key);

                        Logger.Trace("DriveBase worker thread count  {chk}/{t2}", activeWorkers, Configuration.DocumentsThreadCount);
                        // Polls every 100 ms until a slot frees. For example, with
                        // DocumentsThreadCount 4 and four tasks running, this thread waits until
                        // one task's finally block decrements the counter.
                        while (activeWorkers >= Configuration.DocumentsThreadCount)
                        {
                            Thread.CurrentThread.Join(100);
                        }
                        // The counter rises before the task starts, so the next iteration's
                        // throttle check already sees this worker.
                        Interlocked.Increment(ref activeWorkers);

                        Logger.Trace("Start worker thread count {c1}", activeWorkers);

                        // Each iteration gets its own foreach variable, so every task captures its
                        // own key.
                        void Execute()
                        {
                            var file = resultsOfUploadedFiles[key];

                            try
                            {
                                // Only the listed location types are uploaded; any other type
                                // throws and is recorded as the worker error.
                                switch (file.StreamType)
                                {
                                    case DocumentLocationType.Graph:
                                    case DocumentLocationType.Stream:
                                    case DocumentLocationType.WayBackMachine:
                                    case DocumentLocationType.Url:
                                    case DocumentLocationType.Base64String:
                                    case DocumentLocationType.AzureBlob:
                                    case DocumentLocationType.GoogleDrive:
                                    case DocumentLocationType.Box:
                                    case DocumentLocationType.Dropbox:
                                    case DocumentLocationType.Egnyte:
                                    case DocumentLocationType.AmazonS3:
                                        if (streamGetterGetter == null) throw new OneDriveImporterException("Stream Getter should not be null");
                                        ProcessFile(file, statistics, streamGetterGetter, refreshFileHash, isManagedBatch);
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException(file.StreamType.ToString());
                                }
                            }
                            catch (Exception foldersException)
                            {
                                // Worker errors are stored rather than thrown, because nothing
                                // observes the task's own exception.
                                exceptionThrown = foldersException;
                            }
                            finally
                            {
                                file = null;
                                // ReSharper disable once InvokeAsExtensionMethod
                                MemoryUtils.FlushMemory(true, Logger);
                                // The decrement sits in finally so that the throttle and the final
                                // wait make progress even when a file fails.
                                Interlocked.Decrement(ref activeWorkers);
                                Logger.Trace("End worker thread count {c1}", activeWorkers);
                            }
                        }

                        Task.Factory.StartNew(Execute);
                    }

                    Logger.Trace("Wait for any worker threads to finish {count2}", activeWorkers);
                    // Blocks until every started task has finished before any error is reported.
                    while (activeWorkers > 0)
                    {
                        Thread.CurrentThread.Join(100);
                    }

                    if (exceptionThrown != null) throw exceptionThrown;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "DriveBase", e.Message);
                // FailMigrationException reaches the callback unwrapped. Other errors are wrapped
                // with a "Process documents: " prefix, or rethrown with their original stack when
                // no callback is given.
                if (e is FailMigrationException failMigrationException)
                {
                    threadExceptionCallback(failMigrationException);
                    return;
                }

                if (threadExceptionCallback != null)
                {
                    threadExceptionCallback(new OneDriveImporterException("Process documents: " + e.Message, e));
                }
                else
                {
                    throw;
                }
            }
        }

        private void ProcessSiteMetadata(string metadataId)
        {
            // No metadata id means there is nothing to push to the site.
            if (string.IsNullOrEmpty(metadataId))
            {
                Logger.Trace("Provided metadataId was null or empty");
                return;
            }

            // if structure, or list with metadata IF structure
            if (Configuration.SharePointDocumentMetadata && Configuration.MigrationPlatform != MigrationPlatformExport.Office365)
            {
                return;
            }

            var metadata = new InternalSharePointListMetadata(Configuration, User.ImportName);
            metadata.Load(metadataId);

            // Null custom fields are treated as metadata that was not found.
            if (metadata?.CustomFields == null)
            {
                Logger.Trace("Unable to find such metadata {metadataId}", metadataId);
                return;
            }

            foreach (var field in metadata.CustomFields)
            {
                // Each custom field is sent to the service separately, tagged with the metadata
                // id.
                _service.ProcessSiteMetadata(field, metadataId);
            }
        }

        private bool ProcessTopLevelFolder()
        {
            if (!string.IsNullOrEmpty(_topLevelFolderOrig))
            {
                // Builds a composite id, so an original "abc" with list id "L1" becomes "abc|L1".
                // The loaded document is re-keyed under it and does not clash with its original
                // entry.
                _topLevelFolderId = _topLevelFolderOrig + "|" + _listId;

                var document = new InternalDocument(Configuration, User.ImportName);
                document.Load(_topLevelFolderOrig);

                document.Id = _topLevelFolderId;
                document.OriginalLocation = _topLevelFolderId;

                // Dictionary.Add throws if the same composite id is added again before _folders is
                // cleared.
                _folders.Add(_topLevelFolderId, document);

                return true;
            }

            return false;
        }

        private void ProcessDestinationFolder()
        {
            // ReSharper disable once CommentTypo
            if (!string.IsNullOrEmpty(User.DocumentsDestinationPath) && string.IsNullOrEmpty(_destinationFolder) && Configuration.SharePointOnlineMigrationApi)
            {
                // return only new id forsubfolder and don't create folder if I know it already exists
                // ReSharper disable once InvokeAsExtensionMethod
                _destinationFolder = GetDestinationFolder(User.DocumentsDestinationPath);
            }
        }

        private void CleanFoldersFromPreviousProcessing()
        {
            // Resets the folder fields and pending folders, so the next run resolves the top-level
            // and destination folders again.
            _topLevelFolderId = string.Empty;
            _topLevelFolderOrig = string.Empty;
            _destinationFolder = string.Empty;
            _destinationFolderRoot = string.Empty;
            _folders.Clear();
        }

        private void ProcessFoldersToDictionary(Dictionary<string, InternalDocument> folders)
        {
            // ReSharper disable once InvokeAsExtensionMethod
            if (Configuration.MigrationPlatform.Equals(MigrationPlatformExport.SharePointSite) || Configuration.MigrationPlatform.Equals(MigrationPlatformExport.SharePointGroupSite)
                || Configuration.MigrationPlatform.Equals(MigrationPlatformExport.SharePointTeamsChannel) || Configuration.MigrationPlatform.Equals(MigrationPlatformExport.SharePointOneDriveSite)
                || Configuration.MigrationPlatform.Equals(MigrationPlatformExport.SharePointGroupSharedWithMeFile))
            {
                //Removes all documents with multiple parent folders and returns a new dictionary with one parent folder per document.
                folders = new SharePointMultipleParentDuplicateItemResolver(folders, Configuration,
                    _service.DocumentListUniqueId,
                    User.ImportName).ProcessToDictionary();
            }

            // The folder map is given to the service before ImportFolders runs.
            _service.FolderMap(folders);
            _service.ImportFolders();

            _folders.Clear();
        }

        /// <summary>
        /// PostImport
        /// </summary>
        public void PostImport()
        {
            // Null-conditional, so it does nothing when no service is set.
            _service?.PostImport();
        }

        private void ProcessFile(InternalDocument doc, IUserStatistics statistics, DisposableStreamGetter streamGetter, GetRefreshedSourceFileHash refreshFileHash, bool isManagedBatch)
        {
            try
            {
                // Folders are created by the folder path, so folder documents are skipped here.
                if (doc.IsFolder)
                {
                    return;
                }

                Logger.Debug("Process file {id}", doc.Id);
                _service.ImportFile(doc, null, streamGetter, refreshFileHash, isManagedBatch, false);
            }
            catch (FailMigrationException)
            {
                // FailMigrationException is rethrown so it can end the whole migration through the
                // caller's handler.
                throw;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Import Document for user: {filename} - {id} - Error: {message} ", doc.FileName, doc.Id, e.Message);
                // Other errors are recorded as a failed item with status 500, the error message
                // and the document's retry count, and the remaining files keep going.
                ItemResultsHelper.ProcessResults(Configuration, _documentDb, statistics,
                  new[] {
                            new BatchResult(doc.Id, 500, e.Message, null, null, doc.FailedItemRetry)
                  },
                MessageType.Exported, User.ImportName);
            }
        }

        /// <summary>
        /// process a document
        /// </summary>
        /// <param name="statistics">user migration status</param>
        /// <param name="source">source path</param>
        /// <param name="recipients">recipients list</param>
        public List<UploadedDocument> ProcessDocumentId(IUserStatistics statistics, string source, List<AclItem> recipients)
        {
            // Fetches the stored entries whose id matches source for this user, which may be zero
            // or more.
            var entries = _documentDb.GetEntries(new Dictionary<string, object> { { "UserId", User.ImportName }, { "id", source } }, false);
            var uploadedDocuments = new List<UploadedDocument>();
            for (int i = 0; i < entries.Length; i++)
            {
                // The stop check sits outside the try block, so it leaves the loop instead of
                // being turned into a failed result.
                if (Controller.Stop)
                {
                    throw new SharePointMigrationException("Migration stopped by user");
                }

                var document = new InternalDocument(Configuration, User.ImportName);
                try
                {
                    if (document.Load(entries[i].Id))
                    {
                        // The given recipients replace the document's ACL before import; the
                        // service adds its upload results to uploadedDocuments.
                        document.AclList = recipients;
                        _service.ImportFile(document, uploadedDocuments);
                    }
                    else
                    {
                        throw new SharePointMigrationException("Unable to find document at " + entries[i].Id);
                    }
                }
                catch (Exception)
                {
                    // A document that is missing or fails to import adds a placeholder flagged
                    // HasException, so the caller can count failures.
                    uploadedDocuments.Add(new UploadedDocument { HasException = true });
                }
                finally
                {
                    document = null;
                }
            }
            return uploadedDocuments;
        }

        /// <summary>
        /// Processes the channel messages
        /// </summary>
        /// <param name="statistics">user migration status</param>
        /// <param name="source">source channel message id</param>
        public List<UploadedDocument> ProcessChannelMessages(IUserStatistics statistics, string source)
        {
            var entries = _documentDb.GetEntries(new Dictionary<string, object> { { "UserId", User.ImportName }, { "id", source } }, false);
            var uploadedDocuments = new List<UploadedDocument>();

            for (int i = 0; i < entries.Length; i++)
            {
                if (Controller.Stop)
                {
                    throw new SharePointMigrationException("Migration stopped by user");
                }

                var document = new InternalDocument(Configuration, User.ImportName);
                try
                {
                    // Unlike ProcessDocumentId, no ACL is set here, a document that fails to load
                    // is skipped silently, and import errors reach the caller.
                    if (document.Load(entries[i].Id))
                    {
                        _service.ImportFile(document, uploadedDocuments,null,null,false, false);
                    }
                }
                finally
                {
                    document = null;
                }
            }

            return uploadedDocuments;
        }

        public void ProcessBatch(IUserStatistics statistics, List<string> batchIds, Action<Exception> threadExceptionCallback, DisposableStreamGetter streamGetterGetter, bool foldersOnly, GetRefreshedSourceFileHash refreshFileHash)
        {
            // Batches are imported only when the platform requires a versions batch migration.
            if (!PlatformHelper.ShouldMigrateVersionsBatch(Configuration, foldersOnly))
            {
                Logger.Trace("Skipping batch import: {reason}", "versions batch migration not required");
                return;
            }

            // A null list gives null here, which ?? turns into true, so both null and empty
            // return.
            if (!batchIds?.Any() ?? true) return;

            foreach (var batchId in batchIds)
            {
                // A missing batch id throws and leaves any later batches unprocessed.
                if (!_concurrentBatchesDictionary.ContainsKey(batchId)) throw new Exception($"Batch not found {batchId}");

                var documents = _concurrentBatchesDictionary[batchId];
                // Each batch runs as a file pass with isManagedBatch set, using the document ids
                // stored for that batch.
                ProcessDocuments(statistics, documents, threadExceptionCallback, streamGetterGetter, false, refreshFileHash, true);

                // done batch import, closing mgirated batch
                _service.CloseBatch();
            }
        }
        #endregion
    }
}
