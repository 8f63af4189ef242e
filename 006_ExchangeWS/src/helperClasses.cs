/*
 * Moves documents recorded in the migration database to OneDrive or SharePoint through a
 * OneDriveMigrator. ImportDocuments loads the stored records for an import, trims them to a
 * per-account item limit and ensures the target library. It then either hands every item to the
 * migrator in path-depth order or uploads the items on a bounded set of background threads.
 * Smaller entry points upload the documents tied to one source message, optionally with ACLs, and
 * recreate site groups, columns and views.
 */
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using System;
using System.Collections.Generic;
using NLog;
using System.Threading;

/// <summary>
/// A OneDriveMigrator2 whose OneDriveReader is set to the reader service passed in.
/// </summary>
sealed class OneDriveImportWorker : OneDriveMigrator2
{
    public OneDriveImportWorker(Configuration cfg, IOneDriveServiceReader service, 
        UserConfiguration userConfig, IImportMonitor monitor, UserStatistics stats) : base(cfg, service, userConfig, monitor, stats)
    {
        this.OneDriveReader = service;
    }
    static readonly Logger logger = LogManager.GetLogger("OneDriveProcessor");
}

sealed class DocumentImporter
{
    static readonly Logger logger = LogManager.GetLogger("ExchangeWSProcessor");

    readonly OneDriveMigrator _oneDriveMigrator;
    GoogleMultipleParentDuplicateItemResolver _googleDriveFileItemResolver;
    readonly UserConfiguration _userConfiguration;
    readonly IDbAccess _db;
    /// <summary>
    /// Item ceiling: 5000 with the classic API, 20000 otherwise. It is checked against this batch
    /// plus earlier successes and warnings.
    /// </summary>
    readonly int maxOneDriveItemsToProcess;
    Configuration _Orc;
    /// <summary>
    /// Id of the library last passed to EnsureLibrary. It starts empty, so the first SharePoint
    /// batch always ensures its library.
    /// </summary>
    string _currentDocumentLibraryId = string.Empty;

    public DocumentImporter(Configuration cfg, UserConfiguration userConfig, OneDriveMigrator oneDriveMigrator)
    {
        _Orc = cfg ?? throw new ArgumentNullException("manager");
        _oneDriveMigrator = oneDriveMigrator ?? throw new ArgumentNullException("oneDriveServiceReadWriter");
        _userConfiguration = userConfig ?? throw new ArgumentNullException("userConfiguration");
        _db = DbAccessFactory.Create(_Orc, typeof(InternalDocument), _userConfiguration.ImportName, true, false);

        if (_oneDriveMigrator.UsesClassicApi())
        {
            maxOneDriveItemsToProcess = 5000;
        }
        else
        {
            maxOneDriveItemsToProcess = 20000;
        }
    }

    /// <summary>
    /// Failures are reported through FaultedCallback when one is given and rethrown otherwise.
    /// Errors raised inside the migrator's upload are recorded per item and do not stop the batch;
    /// errors raised before an upload starts do.
    /// </summary>
    public void ImportDocuments(UserStatistics oneDriveUploadStats, 
                                List<string> itemsToProcess,  
                                ExceptionHandler FaultedCallback,
                                DisposableStreamGetter streamGetter,
                                bool isGetListIds,
                                GetRefreshedSourceFileHash getSha1)
    {
        UserStatistics uploadStats = oneDriveUploadStats;

        bool hasError = false;
        try
        {
            InternalDocument aInternalDocument;

            IDbAccess saveDb = DbAccessFactory.Create(_Orc, typeof(InternalDocument), _userConfiguration.ImportName, true, false);

            // With no explicit list, every stored document of this import whose folder flag
            // matches isGetListIds is taken.
            if (itemsToProcess == null)
            {
                Dictionary<string, object> criteria = new Dictionary<string, object>
                {
                    {"migrationid", _userConfiguration.ImportName},
                    {"isFolder", isGetListIds}
                };
                itemsToProcess = saveDb.GetEntries(criteria, false).Select<TableEntry, string>(o => o.Id)
                                                                         .ToList<string>();
            }

            if (!_Orc.SharePointIgnoreSyncLimits)
            {
                // True means the list was cut to the remaining quota. The kept items still run,
                // and the batch then ends with ImportAbortedException.
                hasError = VerifyOneDriveLimit(uploadStats, ref itemsToProcess);
            }

            Dictionary<string, InternalDocument> uniqueItems = new Dictionary<string, InternalDocument>();
            logger.Debug($"itemsToProcess.Count()={itemsToProcess.Count}");
            foreach (string item in itemsToProcess)
            {
                aInternalDocument = new InternalDocument(_Orc, _userConfiguration.ImportName);
                aInternalDocument.Load(item);   //Load from database

                // Keyed by original location. Add throws on a second record with the same
                // location, which aborts the whole batch through the outer catch.
                uniqueItems.Add(aInternalDocument.OriginalLocation, aInternalDocument);
            }
            EnsureDocumentLibrary(uniqueItems);
            Exception thrownException = null;
            // List mode processes items one at a time on the calling thread; the other mode
            // uploads in parallel.
            if (isGetListIds)
            {
                try
                {
                    if (_Orc.MigrationPlatform.Equals(MigrationPlatformExport.GoogleToOneDrive))
                    {
                        _googleDriveFileItemResolver = new GoogleMultipleParentDuplicateItemResolver(uniqueItems);
                        // Google items with several parents are resolved into a replacement
                        // dictionary before the migrator sees them.
                        uniqueItems = _googleDriveFileItemResolver.ProcessToDictionary();
                    }
                    _oneDriveMigrator.SetDocumentsByPath(uniqueItems);
                    ProcessDocumentsByDepth(uniqueItems);
                }
                catch (Exception ex)
                {
                    thrownException = ex;
                    throw;
                }
            }
            else
            {
                int runningThreads = 0;
                foreach (string itemKey in uniqueItems.Keys)
                {
                    if (Controller.Stop)
                        throw new ImportAbortedException("Aborted by user (ctrl+c)");
                    // Once any worker has recorded an error, no more workers start; running ones
                    // are still awaited below.
                    if (thrownException != null)
                        break;

                    MemoryUtils.CheckMemoryAvailableToPerformOperation(_Orc, logger, itemKey);

                    logger.Debug($"Currently running Exchange upload threads: {runningThreads} of {_Orc.DocumentsThreadCount}.");
                    // Polls every 100 ms until a slot frees, so at most DocumentsThreadCount
                    // workers run at once.
                    while (runningThreads >= _Orc.DocumentsThreadCount)
                    {
                        Thread.CurrentThread.Join(100);
                    }

                    // Counted before the thread starts, so the loop cannot overshoot the limit
                    // while threads spin up.
                    Interlocked.Increment(ref runningThreads);
                    logger.Debug($"Processing next thread. Running threads count = {runningThreads}");
                    // Each iteration's itemKey is a fresh variable, so every thread reads its own
                    // dictionary entry.
                    new Thread(() =>
                    {
                        InternalDocument internalDocument = uniqueItems[itemKey];
                        try
                        {
                            DocumentLocationType documentLocationType = internalDocument.StreamType;
                            // Only non-folder stream types up to SharePoint are uploaded. Any
                            // other type, folders included, is recorded as an error and stops
                            // further dispatch.
                            if (documentLocationType != DocumentLocationType.Folder && documentLocationType <= DocumentLocationType.SharePoint)
                            {
                                if (streamGetter == null)
                                {
                                    throw new AutodiscoverException(nameof(DisposableStreamGetter) + " parameter cannot be null");
                                }
                                TryUploadDocument(internalDocument, uploadStats, streamGetter, getSha1);
                            }
                            else
                            {
                                throw new ArgumentOutOfRangeException("StreamType");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Shared across threads; when several workers fail, whichever writes
                            // last is rethrown.
                            thrownException = ex;
                        }
                        finally
                        {
                            internalDocument = null;

                            MemoryUtils.FlushMemory(true, logger);
                            // Decremented in finally, so a failing worker still frees its slot and
                            // the wait loop can finish.
                            Interlocked.Decrement(ref runningThreads);
                            logger.Debug($"Currently running Exchange upload threads: {runningThreads}.");
                        }
                    }).Start();
                }

                logger.Debug($"Waiting for running Exchange upload threads: {runningThreads}.");
                // All workers must end before the stored error is rethrown or the method returns.
                while (runningThreads > 0)
                {
                    Thread.CurrentThread.Join(100);
                }

                if (thrownException != null) throw thrownException;
            }

            if (hasError)
            {
                logger.Debug<string, int, int>("VerifyOneDriveLimit Completed with Error. Success: {0}; Fail: {1}; Total: {2}",
                    (_oneDriveMigrator.UsesClassicApi() ? "user account" : "tenant"),
                    maxOneDriveItemsToProcess, _oneDriveMigrator.GetWarningCount());

                // Thrown after the trimmed items were processed, so the caller learns that the
                // limit cut the batch.
                throw new ImportAbortedException("VerifyOneDriveLimit Completed with Error. Success: {0}; Fail: {1}; Total: {2}",
                    new object[] { (_oneDriveMigrator.UsesClassicApi() ? "user account" : "tenant"),
                    maxOneDriveItemsToProcess, _oneDriveMigrator.GetWarningCount() });
            }
        }
        catch (Exception err)
        {
            logger.Error("ERROR: " + err.Message);
            if (FaultedCallback != null)
            {
                // The message separates the limit case from other errors; only the second keeps
                // the original exception as the inner exception.
                if (hasError) FaultedCallback.Invoke(new ImportAbortedException(string.Format("OneDrive item limit reached. {0}", err.Message)));
                else FaultedCallback.Invoke(new ImportAbortedException(string.Format("Aborted on errors found on SaveDocuments. Please check logs. {0}", err.Message), err));
            }
            else
                throw;
        }
    }

    void EnsureDocumentLibrary(Dictionary<string, InternalDocument> cycleItems)
    {
        // Only SharePoint targets need a library; other platforms skip this step.
        if (cycleItems.Count() > 0)
        {
            if (_Orc.IsSharePointOnPremise() || _Orc.MigrationPlatform == MigrationPlatformExport.SharePointOnline)
            {
                // The library comes from the first item that carries a serialized library title,
                // so the whole batch is treated as sharing one library.
                SharePointDocumentLibrary documentLibrary = CollectionHelper.Deserialize<SharePointDocumentLibrary>(
                    cycleItems.FirstOrDefault(o => o.Value.SharePointDocumentLibraryTitle != null).Value.SharePointDocumentLibraryTitle);
                // The case-insensitive id comparison avoids ensuring the same library again for
                // consecutive batches.
                if (!_currentDocumentLibraryId.Equals(documentLibrary.Id, StringComparison.InvariantCultureIgnoreCase))
                {
                    _oneDriveMigrator.EnsureLibrary(documentLibrary);
                    _currentDocumentLibraryId = documentLibrary.Id;
                }
            }
        }
    }

    private bool VerifyOneDriveLimit(UserStatistics stats, ref List<string> itemsToProcess)
    {
        // Example: limit 5000, 4000 earlier successes, 200 warnings and 1500 new items total 5700,
        // which is over the limit. Available is then 800, and only the first 800 items are kept. A
        // negative available value leaves an empty list.
        if (itemsToProcess.Count + stats.DocumentImportSuccess + _oneDriveMigrator.GetWarningCount() > maxOneDriveItemsToProcess)
        {
            int available = maxOneDriveItemsToProcess - (stats.DocumentImportSuccess + _oneDriveMigrator.GetWarningCount());

            itemsToProcess = itemsToProcess.Take(available).ToList();
            return true;
        }

        return false;
    }

    private void TryUploadDocument(InternalDocument anInternalDocument, UserStatistics uploadStats, DisposableStreamGetter streamGetter, GetRefreshedSourceFileHash getSha1)
    {
        try
        {
            // Folders pass through without an upload.
            if (!anInternalDocument.IsFolder)
            {
                logger.Debug("Uploading document " + anInternalDocument.Id);
                _oneDriveMigrator.UploadDocument(anInternalDocument, null, streamGetter, getSha1);
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, "Error uploading document {0} ({1}): {2}", anInternalDocument.Title, anInternalDocument.Id, ex.Message);
            // The failure is stored as a result with code 500 for this document instead of being
            // thrown, so the batch continues.
            ItemResultsHelper.ProcessResults(_Orc, _db, uploadStats,
                new BatchResult[] { new BatchResult(anInternalDocument.Id, 500, ex.Message, null, null) },
                MessageType.Document, _userConfiguration.ImportName);
        }
    }

    private void ProcessDocumentsByDepth(Dictionary<string, InternalDocument> cycleItems)
    {
        // The sort key is the length of the alphabetically first folder name, a slash and the
        // title. For example, folders "b" and "a/x" with title "doc" give "a/x/doc", length 7.
        // Longest keys go first; with no folder names the key is "/" plus the title.
        IOrderedEnumerable<InternalDocument> orderedItems = cycleItems.Values.OrderByDescending(
            o => string.Join("/", new string[] { o.FolderNames.OrderBy(name => name).FirstOrDefault(), o.Title }).Length);
        logger.Debug("Processing documents by path depth");
        foreach (InternalDocument anInternalDocument in orderedItems)
        {
            logger.Debug("Processing document " + anInternalDocument.Id);
            _oneDriveMigrator.ProcessDocument(anInternalDocument);
        }
    }

    public List<UploadedDocument> ImportFolderDocumentsWithAcl(UserStatistics stats, string msgId, List<AclItem> acls)
    {
        // Only records in this import whose OriginalURI equals msgId are uploaded.
        TableEntry[] itemsToProcess = _db.GetEntries(new Dictionary<string, object> { { "migrationid", _userConfiguration.ImportName }, { "OriginalURI", msgId } }, false);
        List<UploadedDocument> uploadedDocuments = new List<UploadedDocument>();
        for (int i = 0; i < itemsToProcess.Length; i++)
        {
            if (Controller.Stop)
                throw new ImportAbortedException("Aborted by user (ctrl+c)");

            InternalDocument anInternalDocument = new InternalDocument(_Orc, _userConfiguration.ImportName);
            try
            {
                // Records that fail to load are skipped without an error.
                if (anInternalDocument.Load(itemsToProcess[i].Id))
                {
                    // The given ACLs replace the document's ACL list before upload.
                    anInternalDocument.AclList = acls;
                    // Upload results are appended to the list returned below.
                    _oneDriveMigrator.UploadDocument(anInternalDocument, uploadedDocuments, null, null);
                }
            }
            finally
            {
                anInternalDocument = null;
            }
        }
        return uploadedDocuments;
    }

    public void ImportSharePointSiteMetadata()
    {
        // Does nothing unless export of views, fields and groups is enabled.
        if (_Orc.SharePointViewsFieldsGroupsExport)
        {
            InternalSharePointSite anInternalSharePointSite;

            IDbAccess db = DbAccessFactory.Create(_Orc, typeof(InternalSharePointSite), _userConfiguration.ImportName, true, false);
            TableEntry[] sites = db.GetEntries("migrationid", _userConfiguration.ImportName);
            if (sites.Count() > 0)
            {
                anInternalSharePointSite = new InternalSharePointSite(_Orc, _userConfiguration.ImportName);
                // Only the first stored site record is used.
                db.Load(anInternalSharePointSite, sites[0].Id);
                logger.Debug("Exporting Sharepoint Groups ...");

                // Groups are ensured before columns and views.
                foreach (OneDriveGroupCollection.Result aSharePointGroup in anInternalSharePointSite.SharePointGroups)
                {
                    _oneDriveMigrator.EnsureGroup(aSharePointGroup);
                }
                logger.Debug("Exporting Sharepoint Columns");
                foreach (SharePointFieldResourceCollection.Result aSharePointColumn in anInternalSharePointSite.SharePointListFields)
                {
                    // Columns are added to the list identified by the site's document list id.
                    _oneDriveMigrator.EnsureField(aSharePointColumn, anInternalSharePointSite.DocumentListUniqueId);
                }
                logger.Debug("Exporting Sharepoint Views");
                foreach (SharePointViewCollection.Result aSharePointView in anInternalSharePointSite.SharePointListViews)
                {
                    _oneDriveMigrator.EnsureView(aSharePointView);
                }
            }
            else
            {
                logger.Debug("No need to export folder structure.");
            }
        }
    }

    /// <summary>
    /// Works like ImportFolderDocumentsWithAcl but leaves each document's ACL list as loaded.
    /// </summary>
    public List<UploadedDocument> ImportFolderDocuments(UserStatistics stats, string msgId)
    {
        TableEntry[] itemsToProcess = _db.GetEntries(new Dictionary<string, object> { { "migrationid", _userConfiguration.ImportName }, { "OriginalURI", msgId } }, false);
        List<UploadedDocument> uploadedDocuments = new List<UploadedDocument>();
        for (int i = 0; i < itemsToProcess.Length; i++)
        {
            if (Controller.Stop)
                throw new ImportAbortedException("Aborted by user (ctrl+c)");

            InternalDocument anInternalDocument = new InternalDocument(_Orc, _userConfiguration.ImportName);
            try
            {
                if (anInternalDocument.Load(itemsToProcess[i].Id))
                {
                    _oneDriveMigrator.UploadDocument(anInternalDocument, uploadedDocuments, null, null);
                }
            }
            finally
            {
                anInternalDocument = null;
            }
        }
        return uploadedDocuments;
    }
}
