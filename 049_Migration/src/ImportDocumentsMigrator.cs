/*
 * Imports documents, folders and shortcuts into Google Drive through the v2 API, either into a
 * user's My Drive or, when UseDomainAdmin is set, into one shared drive whose id ends up in
 * DefaultFolderName. RunMigration must run once before anything else: it loads group and user
 * caches, builds the Drive client and lock manager, resolves the shared drive and its organizers,
 * and creates the DriveFileImporter. ImportDocuments then loads the stored InternalDocument
 * entries and hands each one to RunImport on a worker task, limited by a ThreadCountMonitor. Items
 * whose source is Google Drive are copied or moved by MigrateDocument and EnsureFolderMigrated,
 * which also apply permissions, place the item under its mapped parents and import comments; items
 * from other sources are streamed through CreateDocument. The shared mappings dictionary, the
 * per-item global lock and a second check under that lock keep concurrent workers from creating
 * one source item twice.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Google;
using Google;
using Google.Apis;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Requests;
using Google.GData.Client;
using Newtonsoft.Json;
using Constants = mireza.Migration.Core.Constants;
using File = Google.Apis.Drive.v2.Data.File;

internal sealed class ImportDocumentsMigrator : DriveMigrationBase
{
    /// <summary>
    /// Created at the end of the first RunMigration call; CreateDocument and CreateFileFromStream
    /// use it, so non-Drive sources can only be imported after that setup has run.
    /// </summary>
    private DriveFileImporter fileImporter;
    /// <summary>
    /// Makes RunMigration's setup run once per instance; later calls return at once and do not
    /// replace Statistics, the Drive client or the importer.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Maps a source document id to the destination Drive id for items handled in this run.
    /// MigrateDocument and EnsureFolderMigrated check it before and again after taking the global
    /// lock, so whichever worker finishes an item first wins and the others return its id. It is
    /// disposed in Dispose.
    /// </summary>
    private readonly SqliteBackedDictionary<string> mappings;
    /// <summary>
    /// Destination id of the item whose id equals _topLevelFolderId, recorded by RunImport once
    /// such an item is imported and passed to the file importer for every later CreateDocument
    /// call.
    /// </summary>
    private string topLevelFolderDestinationId;
    /// <summary>
    /// Id of the collection folder, cached by GetCollectionFolderId under collectionFolderLock; it
    /// stays null while lookup or creation fails, so a later call tries again.
    /// </summary>
    private string collectionFolderId;
    /// <summary>
    /// Created in RunMigration; per-item locks from it guard the create-or-reuse steps in
    /// MigrateDocument and EnsureFolderMigrated, and one lock keyed on the import name guards
    /// shared drive resolution.
    /// </summary>
    private IGlobalLockManager globalLockManager;
    /// <summary>
    /// Runs the access check on the shared drive during setup, with the retry count taken from
    /// GMailRetryCount.
    /// </summary>
    private readonly IRetryExecuter teamDriveMemeberRetryExecuter;
    /// <summary>
    /// True only when the mode resolver reports that mode and this instance migrates a shared drive
    /// only. In this mode IsValidMigrationUser accepts every well-formed email, member results are
    /// not reported, and the global admin is not added to the default organizer set.
    /// </summary>
    private readonly bool globalMigrationMode;
    private bool disposed;
    /// <summary>
    /// Organizer emails used round-robin as the operating account for each dispatched item in
    /// shared drive mode; SetupPersistentDefaultOrganizers fills it, and its Count multiplies the
    /// thread limit in GetDocumentThreadCount.
    /// </summary>
    private readonly Queue<string> administratorEmails = new Queue<string>();
    /// <summary>
    /// Default organizers that were added only for the migration. Addresses are taken out when they
    /// turn out to be existing organizers or real drive members, and whatever remains is what
    /// RemoveDefaultOrganizers deletes from the drive afterwards; comparison ignores case once the
    /// set is rebuilt in SetupPersistentDefaultOrganizers.
    /// </summary>
    private HashSet<string> teamdriveDefaultAdministrators = new HashSet<string>();
    /// <summary>
    /// Destination folder id to the account that owns the folder, written by EnsureFolderMigrated
    /// from worker tasks; GetFolderOwnerService reads it so a parent can be added as the folder
    /// owner when the operator is refused.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> alternateUserMinter = new ConcurrentDictionary<string, string>();
    /// <summary>
    /// Keys of parent, file and account for which AddParent already failed, so MoveToTargetParent
    /// does not repeat a request that was refused before.
    /// </summary>
    private readonly HashSet<string> aUserAclVerifyCache = new HashSet<string>();
    /// <summary>
    /// Keys of parent and file for which a shortcut was created, so AddShortcutInParent does not
    /// search or create again for the same pair.
    /// </summary>
    private readonly HashSet<string> checkedDestinationFolders = new HashSet<string>();
    /// <summary>
    /// Folder documents keyed by source OriginalLocation, filled by the folder pass of
    /// ImportDocuments and by CreateDestinationPathFolder; BuildFolderParents looks parents up here
    /// so missing parent folders are migrated recursively before their children.
    /// </summary>
    private Dictionary<string, InternalDocument> destinationFolders = new Dictionary<string, InternalDocument>();
    /// <summary>
    /// Group addresses loaded by PreloadUserGroups; compared case-insensitively. A group-scoped
    /// permission is only valid when its address is here, and organizers found here are given group
    /// scope and are never queued as operating accounts.
    /// </summary>
    protected HashSet<string> groupMembers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(StringLookup.bpk(-1515447844));
    /// <summary>
    /// Static, so one lock is shared by every instance in the process; it serializes the lookup or
    /// creation of the collection folder.
    /// </summary>
    private static readonly object collectionFolderLock = new object();

    /// <summary>
    /// Resolves AdminEmail, the account the main Drive client acts as: the configured global admin
    /// for shared-drive-only runs, the directory email for a user object, or the import name joined
    /// to the configured domain for any other object type. A user missing from the directory ends
    /// construction with a GoogleImporterException.
    /// </summary>
    public ImportDocumentsMigrator(Configuration configuration,
        UserConfiguration user, GoogleAdminService googleAdminService,
        GoogleDriveAclReader googleDriveAclReader, bool teamDriveMigrationOnly = false
    ) : base(configuration, user)
    {
        AclReader = googleDriveAclReader;
        AdminService = googleAdminService;
        UserDriveChecker = new GoogleUserDriveChecker(configuration, false);
        _userId = user.ImportName;
        UseDomainAdmin = teamDriveMigrationOnly;
        ServiceFactory = new GoogleServiceFactory(_configuration);

        // Global mode needs both the resolver's mode and a shared-drive-only run; a user run never
        // enters it.
        globalMigrationMode = MigrationModeResolver.IsMaasMigrationMode && teamDriveMigrationOnly;

        mappings = new SqliteBackedDictionary<string>(configuration, false);
        if (teamDriveMigrationOnly)
        {
            AdminEmail = _configuration.GMailAdminName;
        }
        else if (user.ObjectType.Equals(UserType.User))
        {
            var googleUserEmail = googleAdminService.GetUserEmail(user.ImportName);
            if (googleUserEmail != null)
            {
                // A directory value that is not a full address is completed with
                // Constants.Ampersand and GMailDomain, so a bare name such as jdoe becomes jdoe
                // followed by that constant and the domain.
                if (!StringUtil.IsValidEmail(googleUserEmail))
                {
                    AdminEmail = googleUserEmail + Constants.Ampersand + _configuration.GMailDomain;
                }
                else
                {
                    AdminEmail = googleUserEmail;
                }

                logger.Debug(Constants.MessageGoogleUserIdentified, AdminEmail);
            }
            else
            {
                throw new GoogleImporterException(string.Format(Constants.ErrorGoogleUserNotFoundOnDirectory,
                    user.ImportName));
            }
        }
        else
        {
            // Non-user objects never consult the directory; their address is always built from the
            // import name and the configured domain.
            AdminEmail = user.ImportName + Constants.Ampersand + _configuration.GMailDomain;
        }

        teamDriveMemeberRetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(
            _configuration.GMailRetryCount, 5000, 10000));
    }

    /// <summary>
    /// Performs one-time setup; the order matters. Groups are loaded before organizer setup because
    /// SetupPersistentDefaultOrganizers checks groupMembers, the Drive client exists before that
    /// setup lists and inserts permissions, and the lock manager exists before any lock is taken.
    /// </summary>
    public void RunMigration(IUserStatistics statistics)
    {
        if (!initialized)
        {
            initialized = true;

            Statistics = statistics;

            PreloadUserGroups();

            PrepareUserCache();

            // DriveClient acts as AdminEmail; it is used for the shared drive's permission list
            // and for inserting organizer and member permissions.
            DriveClient = ServiceFactory.Drive(AdminEmail);

            // The return value is discarded; only the call for the global admin account matters
            // here.
            var _ = ServiceFactory.Drive(_configuration.GMailAdminName);

            globalLockManager = CreateLockManager();

            // Only a shared drive run whose DefaultFolderName still equals Root resolves a drive.
            // The lock keyed on the import name keeps concurrent runs from creating the same drive
            // twice, and afterwards DefaultFolderName holds the drive id that every later parent,
            // drive check and permission call uses.
            if (UseDomainAdmin && Constants.Root.Equals(DefaultFolderName))
            {
                var lockDocument = new InternalDocument(_configuration, _user.ImportName)
                {
                    OriginalLocation = _user.ImportName
                };

                using (globalLockManager.AquireLock(lockDocument, _configuration.GMailAdminName,
                           _configuration.MigrationPlatform))
                {
                    DefaultFolderName = GetOrCreateDrive(_user.ImportName).Id;
                    // The access check runs through the retry executer built in the constructor,
                    // so a failing permission listing on the drive can be retried before
                    // organizers are set up.
                    teamDriveMemeberRetryExecuter.Execute(PreloadAdministratorsForDefaultRootFolder,
                        "PreloadAdministratorsForDefaultFolder", false, false);
                    SetupPersistentDefaultOrganizers();
                }
            }

            // The importer receives DefaultFolderName after it may have been replaced by the drive
            // id, and the RoleLevelByUser map that organizer setup has filled.
            fileImporter = new DriveFileImporter(_configuration, _user, AdminService, AdminEmail,
                UseDomainAdmin, DefaultFolderName, RoleLevelByUser);

            LogRootFolderDetails();
        }
    }

    /// <summary>
    /// Standard dispose pattern: the mappings store is released only when called from Dispose, and
    /// the base class is always called, even on a repeated call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                mappings?.Dispose();
            }

            disposed = true;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Diagnostic only: when trace logging is on, it fetches the root item as AdminEmail so the
    /// request is logged; the response is ignored and every exception is swallowed so logging can
    /// never stop the run.
    /// </summary>
    private void LogRootFolderDetails()
    {
        if (logger.IsTraceEnabled)
        {
            try
            {
                var request = ServiceFactory.Drive(AdminEmail).Files.Get(Constants.Root);
                request.SupportsAllDrives = UseDomainAdmin;
                request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, Constants.Root, -1, null,
                    ScopeMessageType.Unknown, null, StringLookup.bpk(-1515448299));
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Lists the shared drive's permissions with domain-admin access as a check that the drive is
    /// reachable. Any failure is logged and rethrown as a GoogleImporterException carrying only the
    /// message, which the retry executer in RunMigration sees.
    /// </summary>
    private void VerifyDefaultFolderAccess()
    {
        logger.Debug(StringLookup.bpk(-1515448274), DefaultFolderName);
        try
        {
            var request = DriveClient.Permissions.List(DefaultFolderName);
            request.UseDomainAdminAccess = true;
            request.SupportsAllDrives = UseDomainAdmin;
            if (request.Execute() != null)
            {
                logger.Debug(StringLookup.bpk(-1515448183), DefaultFolderName);
            }
        }
        catch (Exception exception)
        {
            logger.Debug(exception, StringLookup.bpk(-1515448116), DefaultFolderName);
            throw new GoogleImporterException(exception.Message);
        }
    }

    /// <summary>
    /// Returns the limit passed to ThreadCountMonitor.Wait for the next item. Unordered:
    /// DocumentsThreadCount, multiplied in shared drive mode by the number of operator accounts (at
    /// least 1), e.g. 4 threads and 3 organizers give 12. Ordered by depth: 1 when this item is
    /// deeper than the previous one, e.g. previous depth 2 and current 3 give 1, while equal or
    /// shallower depth gives DocumentsThreadCount.
    /// </summary>
    private int GetDocumentThreadCount(int previousDepth, int depth, bool orderedByDepth)
    {
        if (!orderedByDepth)
        {
            if (!UseDomainAdmin)
            {
                return _configuration.DocumentsThreadCount;
            }

            return _configuration.DocumentsThreadCount * Math.Max(1, administratorEmails.Count);
        }

        if (depth > previousDepth)
        {
            return 1;
        }

        return _configuration.DocumentsThreadCount;
    }

    /// <summary>
    /// Counts the non-empty path segments of the first folder name: "a/b/c" gives 3 and "/a//b/"
    /// gives 2; a null or empty list or an empty first entry gives 0.
    /// </summary>
    private static int CountFolderDepth(InternalDocument document)
    {
        if (document.FolderNames == null || document.FolderNames.Count == 0 ||
            string.IsNullOrEmpty(document.FolderNames[0]))
        {
            return 0;
        }

        return document.FolderNames[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length;
    }

    /// <summary>
    /// Runs one pass over stored documents, either folders only or everything else. Items are
    /// grouped as folders, files, then shortcuts, each dispatched to RunImport on a task once the
    /// thread monitor allows it, and the method waits for all started tasks before rethrowing the
    /// first stop reason. With a callback, errors are handed to it; without one, they propagate.
    /// </summary>
    internal void ImportDocuments(List<string> itemsIds,
        Action<Exception> documentMessageCallbackHandler, DisposableStreamGetter streamGetter,
        bool foldersOnly, GetRefreshedSourceFileHash hashRefresher)
    {
        Exception failure = null;
        try
        {
            // In the folder pass, when the user has a destination path but no destination folder
            // has been resolved and no SharePoint top-level folder is configured, the destination
            // folder is resolved once here; shared drive file ACLs are switched off in the shared
            // configuration object at the same time.
            if (foldersOnly && !string.IsNullOrEmpty(_user.DocumentsDestinationPath) &&
                string.IsNullOrEmpty(_destinationFolder) &&
                string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
            {
                _configuration.GoogleIgnoreSharedDriveFileAcls = true;
                _destinationFolder = GetDestinationFolder(_user.DocumentsDestinationPath);
            }

            if (foldersOnly)
            {
                // For these two collection types no folders are created: BuildParentFolders
                // returns before it reads ParentFolders, so files are placed under the collection
                // or default folder instead of a mirrored tree.
                if (_configuration.DocumentsCollectionType.Equals(DocumentCollectionType.Any) ||
                    _configuration.DocumentsCollectionType.Equals(DocumentCollectionType.MyFiles))
                {
                    return;
                }
            }

            InternalDocument level;

            // Keyed by OriginalLocation; when two entries share a location, the first one loaded
            // is kept and later ones are only logged.
            var newDestinationFolders = new Dictionary<string, InternalDocument>();
            var internalDocumentsDbAccess =
                DbAccessFactory.Create(_configuration, typeof(InternalDocument), _userId, true);

            List<string> documentIds;
            // Without explicit ids, every stored entry for this user whose IsFolder equals
            // foldersOnly is read, so the folder pass reads folders and the other pass reads
            // non-folders.
            if (itemsIds == null)
            {
                var documentsIdsFilter = new Dictionary<string, object>
                {
                    { nameof(InternalDocument.UserId), _userId },
                    { nameof(InternalDocument.IsFolder), foldersOnly },
                };

                documentIds = internalDocumentsDbAccess.GetEntries(documentsIdsFilter, false).Select(i => i.Id).ToList();
            }
            else
            {
                documentIds = itemsIds;
            }

            logger.Debug(Constants.MessageDocumentsCountToProcess, documentIds.Count);

            foreach (var entryId in documentIds)
            {
                level = new InternalDocument(_configuration, _userId);
                level.Load(entryId);
                level.AclList.Sort();
                if (!newDestinationFolders.ContainsKey(level.OriginalLocation))
                {
                    newDestinationFolders.Add(level.OriginalLocation, level);
                }
                else
                {
                    logger.Warn(Constants.WarnDestinationFolderDuplicateExcluded, level.OriginalLocation);
                }
            }

            if (foldersOnly)
            {
                // _topLevelFolderId is set only when a SharePoint top-level folder is configured
                // and some id contains the looked-up marker; it then holds the first such id,
                // otherwise it is empty. RunImport compares each imported id with it.
                _topLevelFolderId = !string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder)
                                    && documentIds.Any(i => i.Contains(StringLookup.bpk(-1515454254)))
                    ? documentIds.FirstOrDefault(i => i.Contains(StringLookup.bpk(-1515454254)))
                    : string.Empty;

                // Folders are also kept in destinationFolders, so BuildFolderParents can migrate a
                // missing parent on demand during this and later passes.
                foreach (var folder in newDestinationFolders)
                {
                    destinationFolders.Add(folder.Key, folder.Value);
                }
            }

            var threadMonitor = new ThreadCountMonitor();
            var documentRetryCount = -1;

            // The folder pass is ordered by path depth so parents are queued before their
            // children; the other pass keeps the stored order.
            var orderedFolderList = foldersOnly
                ? newDestinationFolders.Values.OrderBy(i => CountFolderDepth(i)).ToList()
                : newDestinationFolders.Values.ToList();

            // Three groups are processed in order: folders, ordinary files, then shortcuts, so
            // shortcut targets are normally migrated before CreateShortcut looks for them.
            var folderList = new List<List<InternalDocument>>();

            folderList.Add(orderedFolderList.Where(i => i.IsFolder).ToList());

            if (!foldersOnly &&
                _configuration.MigrationPlatform == MigrationPlatformExport.FileSystem)
            {
                // For the FileSystem platform in the non-folder pass, folders are ordered by depth
                // computed from ParentFolders within the folder group itself.
                folderList[0] = folderList[0]
                    .OrderBy(i => GetDocumentDepthReletiveToShareFolder(folderList[0], i)).ToList();
            }

            folderList.Add(orderedFolderList.Where(i => !i.IsShortcut && !i.IsFolder).ToList());

            folderList.Add(orderedFolderList.Where(i => i.IsShortcut).ToList());

            foreach (var childList in folderList)
            {
                foreach (var documentInfo in childList)
                {
                    // The stop flag is checked before each item; the thrown exception goes to the
                    // catch below and reaches the callback or the caller.
                    if (Controller.Stop)
                    {
                        throw new GoogleImporterException(Constants.MessageOperationCanceledByUser);
                    }

                    // Once a worker has reported a failure, no further items are dispatched: this
                    // loop breaks, and each following group breaks at its first item.
                    if (failure != null)
                    {
                        break;
                    }

                    MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, logger, documentInfo.Id);

                    logger.Debug(Constants.DebugWaitTillFreeThreadToExprot,
                        threadMonitor.Count, _configuration.DocumentsThreadCount);

                    var folderDepthCount = CountFolderDepth(documentInfo);
                    if (!foldersOnly && documentInfo.IsFolder &&
                        _configuration.MigrationPlatform == MigrationPlatformExport.FileSystem)
                    {
                        folderDepthCount = GetDocumentDepthReletiveToShareFolder(childList, documentInfo);
                    }

                    // documentRetryCount holds the depth of the previously dispatched item; it
                    // starts at -1 and takes the first item's depth, so the first item is never
                    // treated as deeper than its predecessor.
                    if (documentRetryCount == -1)
                    {
                        documentRetryCount = folderDepthCount;
                    }

                    // Depth ordering applies in the folder pass and to folders of the FileSystem
                    // platform; every other item uses the unordered limit.
                    threadMonitor.Wait(GetDocumentThreadCount(documentRetryCount,
                        folderDepthCount,
                        foldersOnly ||
                        documentInfo.IsFolder && _configuration.MigrationPlatform ==
                        MigrationPlatformExport.FileSystem));

                    // The count is raised only after Wait returns; RunImport lowers it in its
                    // finally block, so each increment is matched even when the import fails.
                    var waitingItemsCount = threadMonitor.Increment();

                    logger.Trace(Constants.TraceEnteredDocumentLoadOnQueue, waitingItemsCount);

                    documentRetryCount = folderDepthCount;

                    // In shared drive mode the operator account rotates: the head of the queue is
                    // taken and put back at the tail, so with organizers a, b, c items get a, b,
                    // c, a and so on. Otherwise every item runs as AdminEmail.
                    var tempGMail = AdminEmail;
                    if (UseDomainAdmin && administratorEmails.Count > 0)
                    {
                        tempGMail = administratorEmails.Dequeue();
                        administratorEmails.Enqueue(tempGMail);
                    }

                    // The item is copied to a local before the lambda captures it together with
                    // the chosen operator account.
                    var document = documentInfo;
                    // Each task reports errors through the lambda, which stores the exception in
                    // failure; the dispatch loop reads that variable to stop early.
                    Task.Factory.StartNew(() => RunImport(document, tempGMail, internalDocumentsDbAccess,
                        streamGetter, hashRefresher, threadMonitor, exception => failure = exception));
                }
            }

            logger.Trace(Constants.TraceWaitTillAllDocumentsProcessingIsFinish,
                threadMonitor.Count);

            // All started tasks are awaited before a reported failure is rethrown, so no worker is
            // still running when the exception leaves this method.
            threadMonitor.WaitForCompletion();
            if (failure != null)
            {
                throw failure;
            }
        }
        catch (Exception exception)
        {
            // A GData request error also has its response body logged; any other exception is
            // logged with its message only.
            var gDataException = exception as GDataRequestException;
            if (gDataException != null)
            {
                logger.Error(gDataException, Constants.ErrorOnItemImport, gDataException.Message);
                logger.Error(gDataException, Constants.ErrorResponseBody, gDataException.ResponseString);
            }
            else
            {
                logger.Error(exception, Constants.ErrorOnItemImport, exception.Message);
            }

            // With a callback the error is wrapped in an ImportException and passed on, and the
            // method returns normally; without one the original exception is rethrown with its
            // stack.
            if (documentMessageCallbackHandler != null)
            {
                documentMessageCallbackHandler(new ImportException(
                    Constants.ErrorDocumentMigrationFailed + exception.Message, exception));
            }
            else
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Worker body for one item. It picks the import route by the item's StreamType, reports any
    /// exception through reportFailure instead of throwing, and always releases its slot in the
    /// thread monitor. The logging scope tags every log line of this item with its
    /// OriginalLocation.
    /// </summary>
    private void RunImport(InternalDocument document, string ownerEmail, IDbAccess dbAccess,
        DisposableStreamGetter streamGetter, GetRefreshedSourceFileHash hashRefresher,
        ThreadCountMonitor threadMonitor, Action<Exception> reportFailure)
    {
        using (NLog.MappedDiagnosticsLogicalContext.SetScoped(StringLookup.bpk(-1515454213), document.OriginalLocation))
        {
            try
            {
                // Parent folders are set from the base class with Root as the fallback before any
                // route reads ParentFolders.
                document = SetParentFolders(document, Constants.Root);
                string destinationId;
                switch (document.StreamType)
                {
                    // Drive sources: folders go through EnsureFolderMigrated and files through
                    // MigrateDocument, which copy or move items inside Google Drive.
                    case DocumentLocationType.GoogleDrive:
                        logger.Debug(StringLookup.bpk(-1515452660), document.Title, document.Id, document.IsFolder,
                            ownerEmail);
                        if (document.IsFolder)
                        {
                            EnsureFolderMigrated(document, dbAccess, destinationFolders, ownerEmail);
                        }
                        else
                        {
                            MigrateDocument(document, dbAccess, ownerEmail);
                            // For items of one looked-up MIME type a second item is also created
                            // through CreateDocument, with id and title extended by fixed
                            // suffixes; it gets its own result record and counts as one more
                            // exported document.
                            if (document.MimeType == StringLookup.bpk(-1515404239))
                            {
                                document.Id = document.Id + StringLookup.bpk(-1515413117);
                                document.Title += StringLookup.bpk(-1515413203);
                                document.FileName = document.Title;
                                CreateDocument(document, dbAccess, streamGetter, ownerEmail, hashRefresher);
                                var itemResult = ItemExporterBase.GetItemResultExport(_configuration, document.Id,
                                    _user.ImportName, MessageType.Document);
                                itemResult.Details = document.Title;
                                itemResult.Save(true, true);
                                Statistics.DocumentExportSuccess++;
                            }
                        }

                        break;
                    // Local folder sources: folders are created through EnsureFolderMigrated and
                    // files are streamed, which needs a stream getter.
                    case DocumentLocationType.LocalFolder:
                        if (document.IsFolder)
                        {
                            EnsureFolderMigrated(document, dbAccess, destinationFolders, ownerEmail);
                        }
                        else
                        {
                            if (streamGetter == null)
                            {
                                throw new GoogleImporterException(StringLookup.bpk(-1515452580));
                            }

                            logger.Debug(StringLookup.bpk(-1515452506), document.Title, document.Id);
                            destinationId = CreateDocument(document, dbAccess, streamGetter, ownerEmail,
                                hashRefresher);
                            // The top-level destination id is recorded once: while it is empty
                            // each imported item is compared with _topLevelFolderId, and a
                            // non-matching item leaves it empty so a later match can still fill
                            // it.
                            if (string.IsNullOrEmpty(topLevelFolderDestinationId))
                            {
                                topLevelFolderDestinationId = string.Equals(document.Id, _topLevelFolderId)
                                    ? destinationId
                                    : string.Empty;
                            }
                        }

                        break;
                    case DocumentLocationType.OneDriveLocal:
                    case DocumentLocationType.OneDrive:
                    case DocumentLocationType.SharePoint:
                    case DocumentLocationType.Box:
                    case DocumentLocationType.Dropbox:
                    case DocumentLocationType.FileSystem:
                    case DocumentLocationType.AzureBlob:
                    case DocumentLocationType.Egnyte:
                    case DocumentLocationType.AmazonS3:
                        // Every other supported source is streamed, so a stream getter is
                        // required; the whole document is also serialized to the debug log.
                        if (streamGetter == null)
                        {
                            throw new GoogleImporterException(StringLookup.bpk(-1515452580));
                        }

                        logger.Debug(StringLookup.bpk(-1515452506), document.Title, document.Id);
                        logger.Debug(StringLookup.bpk(-1515452444), JsonConvert.SerializeObject(document));
                        destinationId = CreateDocument(document, dbAccess, streamGetter, ownerEmail, hashRefresher);
                        if (string.IsNullOrEmpty(topLevelFolderDestinationId))
                        {
                            topLevelFolderDestinationId = string.Equals(document.Id, _topLevelFolderId)
                                ? destinationId
                                : string.Empty;
                        }

                        break;
                    default:
                        // Any other source type fails the item; the catch below reports it and
                        // stops further dispatch.
                        throw new ArgumentOutOfRangeException();
                }

                // After the top-level item has been imported and the user has a destination path,
                // the destination folder is resolved and shared drive file ACLs are switched off
                // for the items that follow.
                if (document.Id == _topLevelFolderId && !string.IsNullOrEmpty(_user.DocumentsDestinationPath))
                {
                    _configuration.GoogleIgnoreSharedDriveFileAcls = true;
                    _destinationFolder = GetDestinationFolder(_user.DocumentsDestinationPath);
                }
            }
            catch (Exception exception)
            {
                // The exception is logged and reported rather than thrown, because nothing
                // observes the task; ImportDocuments then stops dispatching and rethrows it.
                logger.Warn(exception, StringLookup.bpk(-1515452928), document.Title, document.Id,
                    exception.Message);
                reportFailure(exception);
            }
            finally
            {
                // Runs on every path; without the decrement WaitForCompletion in ImportDocuments
                // would never return.
                MemoryUtils.FlushMemory(true, logger);
                var remaining = threadMonitor.Decrement();
                logger.Trace(StringLookup.bpk(-1515452834), remaining);
            }
        }
    }

    /// <summary>
    /// Counts how many ancestors of the document are in the given list by following
    /// ParentFolders[0] to an item with that OriginalLocation. For A with no listed parent, B under
    /// A and C under B the results are 0, 1 and 2; a document without parents or whose parent is
    /// not listed gives 0.
    /// </summary>
    private int GetDocumentDepthReletiveToShareFolder(List<InternalDocument> documents, InternalDocument document)
    {
        if (document.ParentFolders != null && CollectionHelpers.HasListElements(document.ParentFolders))
        {
            var parent = documents.FirstOrDefault(i => i.OriginalLocation.Equals(document.ParentFolders[0]));
            if (parent != null)
            {
                return GetDocumentDepthReletiveToShareFolder(documents, parent) + 1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Deletes from the shared drive the default organizers still listed in
    /// teamdriveDefaultAdministrators, i.e. those added only for the migration. It does nothing
    /// when the option is off or the list is empty, and any error is logged instead of thrown.
    /// </summary>
    public void RemoveDefaultOrganizers()
    {
        if (!_configuration.RemoveTeamDriveDefaultOrganizers)
        {
            logger.Debug(Constants.MessageTeamDriveOrganzierCleanupDisbaled, Constants.RemoveTeamDriveOrganizer);
            return;
        }

        try
        {
            if (!teamdriveDefaultAdministrators.Any())
            {
                logger.Debug(Constants.ErrorNoDefaultTeamDriveAdministrators);
                return;
            }

            logger.Debug(Constants.MessageRemovingPermissionsForDefaultSharedDriveOrganizers,
                string.Join(Constants.CommaSpace, teamdriveDefaultAdministrators), DefaultFolderName);

            // Permissions are listed as the global admin with domain-admin access, so organizers
            // can be seen even when the admin is not a member.
            var driveService = ServiceFactory.Drive(_configuration.GMailAdminName);
            var permissionsRequest = driveService.Permissions.List(DefaultFolderName);
            permissionsRequest.UseDomainAdminAccess = true;
            permissionsRequest.SupportsAllDrives = UseDomainAdmin;
            var permissions = permissionsRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default,
                null, -1, null, ScopeMessageType.Unknown, null, StringLookup.bpk(-1515446920));

            if (permissions != null && permissions.Items != null)
            {
                var ownerPermissions = permissions.Items
                    .Where(p => Constants.Organizer.Equals(p.Role)).ToList();

                Permission ownerPermission = null;

                // When no organizer is the global admin account, the first organizer's service
                // performs the deletions; that organizer is skipped in the loop and removed last,
                // so the deleting account keeps its role until the others are gone.
                if (!ownerPermissions.Any(IsAdminAccount))
                {
                    ownerPermission = ownerPermissions.FirstOrDefault();

                    if (ownerPermission != null)
                    {
                        driveService =
                            ServiceFactory.Drive(ownerPermission
                                .EmailAddress); // let the organizer delete the other organizers
                    }
                }

                foreach (var permission in ownerPermissions)
                {
                    var email = permission.EmailAddress;

                    if (ownerPermission != null && string.Equals(ownerPermission.EmailAddress, email))
                    {
                        continue;
                    }

                    // Only organizers in the default list are removed; organizers that existed
                    // before or came from migrated members are left in place.
                    if (!string.IsNullOrEmpty(email) && teamdriveDefaultAdministrators.Contains(email))
                    {
                        logger.Debug(
                            Constants.MessageRemovingPermissionsDefaultSharedDriveOrganizerDefaultListed, email);

                        RemovePermission(driveService, permission);

                        logger.Debug(Constants.DebugRemovedPermissions, email);
                    }
                }

                // The acting organizer is removed at the end, and only when it is itself one of
                // the default organizers.
                if (ownerPermission != null && !string.IsNullOrEmpty(ownerPermission.EmailAddress) &&
                    teamdriveDefaultAdministrators.Contains(ownerPermission.EmailAddress))
                {
                    logger.Debug(Constants.MessageRemovingPermissionsDefaultSharedDriveOrganizerAdministrator,
                        ownerPermission.EmailAddress);

                    RemovePermission(driveService, ownerPermission);

                    logger.Debug(StringLookup.bpk(-1515447225), ownerPermission.EmailAddress);
                }
            }
        }
        catch (Exception exception)
        {
            logger.Error(exception, Constants.ErrorRemoveDefaultSharedDriveOrganizerFailed);
        }
    }

    /// <summary>
    /// Deletes one permission from the shared drive with the given service. Failures are only
    /// traced, so one refused deletion does not stop RemoveDefaultOrganizers from removing the
    /// rest.
    /// </summary>
    private void RemovePermission(DriveService driveService, Permission permission)
    {
        var email = string.Empty;
        try
        {
            email = permission.EmailAddress;
            var deletePermissionsRequest =
                driveService.Permissions.Delete(DefaultFolderName, permission.Id);
            deletePermissionsRequest.SupportsAllDrives = UseDomainAdmin;
            deletePermissionsRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1,
                null, ScopeMessageType.Unknown, null, StringLookup.bpk(-1515447108));
        }
        catch (Exception exception)
        {
            logger.Trace(exception, Constants.TraceFailedToRemovePermissionsForUser, email);
        }
    }

    /// <summary>
    /// Copies the stored members of the source shared drive to the destination drive. Emails are
    /// mapped by domain replacement, duplicates keep one role, organizers already on the drive
    /// (excludeList) are skipped, and invalid users are left out. Any error is logged and the setup
    /// continues.
    /// </summary>
    private void MigrateDocumentMemberList(HashSet<string> excludeList)
    {
        try
        {
            if (!_configuration.MigrateTeamDriveMembers)
            {
                logger.Debug(Constants.MessageTeamDriveMembersMigrationDisabled,
                    nameof(_configuration.MigrateTeamDriveMembers));
                return;
            }

            logger.Debug(Constants.MessageStartMigrateTeamDriveMembers, Constants.MigrateTeamDriveMembers);

            var teamDriveMembers = new InternalTeamDriveMembers(_configuration, _user.ImportName);
            // Stored members are loaded by export name, Constants.SemiColon and import name.
            teamDriveMembers.Load(_user.ExportName + Constants.SemiColon + _user.ImportName);

            if (teamDriveMembers.Members == null)
            {
                logger.Debug(Constants.DebugNoSharedDriveMembers);
                return;
            }

            if (teamdriveDefaultAdministrators != null)
            {
                logger.Debug(Constants.MessageDefaultAdministratorsFound,
                    string.Join(Constants.CommaSpace, teamdriveDefaultAdministrators));
            }
            else
            {
                logger.Debug(Constants.WarnNoDefaultSharedDriveAdministratorsFound);
            }

            var removeDuplicates = new List<InternalTeamDriveMembers.Member>();
            foreach (var member in teamDriveMembers.Members)
            {
                var user = member.User;
                logger.Debug(Constants.MessageSharedDriveMemberFound, member.User);

                DomainReplacer.ReplaceDomainAddreses(ref user, DomainReplacementType.Email, _configuration, null);
                logger.Debug(Constants.MessageSharedDriveOriginalMember, member.User, user);

                member.User = user;

                // Duplicates are detected on the mapped email, so two source addresses that map to
                // one destination address become one member.
                var existing = removeDuplicates.FirstOrDefault(add =>
                    add.User == user
                );

                if (existing != null)
                {
                    // override with higher persmision
                    if (!GoogleDriveAclReader.RolePriorityMap.ContainsKey(member.Role))
                    {
                        logger.Warn(Constants.WarnUnkownSharedDriveRoleType, user, member.Role);
                    }
                    else if (GoogleDriveAclReader.RolePriorityMap[member.Role] <
                             GoogleDriveAclReader.RolePriorityMap[existing.Role])
                    {
                        logger.Debug(Constants.LogOverridingPermissions, DefaultFolderName, user,
                            existing.Role,
                            member.Role);
                        existing.Role = member.Role;
                    }
                }
                else
                {
                    removeDuplicates.Add(member);
                }
            }

            logger.Debug(Constants.DebugStartingSharedDriveMembersMigration);

            foreach (var member in removeDuplicates)
            {
                var memberEmail = member.User;
                // A member that is also a default organizer is dropped from the default set, so
                // RemoveDefaultOrganizers will not delete an address that is a real member.
                if (teamdriveDefaultAdministrators != null && teamdriveDefaultAdministrators.Remove(memberEmail))
                {
                    logger.Debug(Constants.MessageOrgnizerPreviouslyAddedToTeamDrive, memberEmail);
                }

                // External members are accepted only when MigrateExternalSharedDriveMembers is on;
                // group members are checked against the loaded groups.
                if (IsValidMigrationUser(memberEmail, member.Scope, _configuration.MigrateExternalSharedDriveMembers))
                {
                    if (string.Equals(member.Role, Constants.Organizer))
                    {
                        // Organizers already present on the drive are not inserted again; new
                        // organizers get Owner level in RoleLevelByUser, which
                        // RemoveExtraPermissions later uses as their allowed level.
                        if (excludeList.Any(i => string.Equals(i, memberEmail)))
                        {
                            logger.Debug(Constants.DebugOrganzierExistOnScope, memberEmail);
                        }
                        else
                        {
                            logger.Debug(Constants.DebugOrganizerIsntAddedInScope, memberEmail);

                            // Member results are reported except in global mode.
                            if (AddPermissionHelper(memberEmail, member.Role, member.Scope, !globalMigrationMode))
                            {
                                RoleLevelByUser[memberEmail] = DriveAclEnum.Owner;
                            }
                        }
                    }
                    else
                    {
                        logger.Debug(Constants.TraceMigratingTeamDriveMember, memberEmail);
                        AddPermissionHelper(memberEmail, member.Role, member.Scope, !globalMigrationMode);
                    }
                }
            }

            if (teamdriveDefaultAdministrators != null)
            {
                logger.Debug(Constants.DebugStartingToRemovedOldOrganziers, Constants.MigrateTeamDriveMembers,
                    string.Join(Constants.CommaSpace, teamdriveDefaultAdministrators));
            }
        }
        catch (Exception exception)
        {
            logger.Error(exception, Constants.ErrorBackupMemberMigrationFailed);
        }
    }

    /// <summary>
    /// Makes sure the shared drive has organizers to work with. Invalid addresses are removed from
    /// the configured list itself, existing organizers are recorded and dropped from the default
    /// set, stored members are migrated, and then the remaining defaults plus, outside global mode,
    /// the global admin are added as organizers. Finally every organizer that is not a group
    /// address is queued as an operating account.
    /// </summary>
    private void SetupPersistentDefaultOrganizers()
    {
        logger.Info(Constants.MessageStartingDefaultSharedDriveOrganizerSetupUserLabel, _user.GivenName,
            DefaultFolderName);

        _configuration.TeamDriveDefaultOrganizers.RemoveAll(i =>
            !StringUtil.IsValidEmail(i));
        teamdriveDefaultAdministrators =
            new HashSet<string>(_configuration.TeamDriveDefaultOrganizers, StringComparer.OrdinalIgnoreCase);

        logger.Debug(Constants.MessageDefaultOrganizerListFromCOnfigurationStart,
            nameof(_configuration.TeamDriveDefaultOrganizers), string.Join(Constants.CommaSpace,
                teamdriveDefaultAdministrators));

        // The drive's permissions are read once and used both to record existing organizers and to
        // skip defaults that already hold that role.
        var permissionsRequest = DriveClient.Permissions.List(DefaultFolderName);
        permissionsRequest.UseDomainAdminAccess = true;
        permissionsRequest.SupportsAllDrives = UseDomainAdmin;
        var teamDriveFolderPermissions = permissionsRequest.ExecuteWithRetry(_configuration, null,
            ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown, null,
            nameof(_configuration.TeamDriveDefaultOrganizers));
        var permissionEmails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (teamDriveFolderPermissions != null && teamDriveFolderPermissions.Items != null)
        {
            foreach (var permission in teamDriveFolderPermissions.Items)
            {
                logger.Debug(Constants.DebugReadingOrgenizerFromGivenName, _user.GivenName, DefaultFolderName,
                    JsonConvert.SerializeObject(permission));

                var item = GoogleDrivePermissionsHelper.ToPermissionRecord(permission, -1);

                // Existing organizers that pass validation get their parsed role in
                // RoleLevelByUser and are removed from the default set, so they are never deleted
                // at the end.
                if (item.Role.Equals(Constants.Organizer) &&
                    IsValidMigrationUser(item.User, item.PermissionType, false))
                {
                    RoleLevelByUser[item.User] = Enum<DriveAclEnum>.Parse(item.Role, true);
                    permissionEmails.Add(item.User);

                    logger.Debug(Constants.DebugOrgnizerFromSharedDriveFolders, item.User);

                    teamdriveDefaultAdministrators.Remove(item.User);
                }
            }
        }

        MigrateDocumentMemberList(permissionEmails);

        logger.Debug(Constants.DebugEnsuringPersistentOrganiazersIsnertedInSharedDrive);

        // The global admin is added for this loop so it also becomes an organizer, and taken out
        // again afterwards so RemoveDefaultOrganizers leaves it on the drive.
        if (!globalMigrationMode)
        {
            teamdriveDefaultAdministrators.Add(_configuration.GMailAdminName);
        }

        foreach (var teamdriveDefaultAdministrator in teamdriveDefaultAdministrators)
        {
            // Only addresses without an organizer permission are inserted; addresses in
            // groupMembers use group scope and all others use the looked-up user scope.
            if (!permissionEmails.Contains(teamdriveDefaultAdministrator, StringComparer.OrdinalIgnoreCase))
            {
                var scope = groupMembers.Contains(teamdriveDefaultAdministrator)
                    ? StringLookup.bpk(-1515409354)
                    : StringLookup.bpk(-1515396641);

                if (IsValidMigrationUser(teamdriveDefaultAdministrator, scope, false))
                {
                    logger.Debug(Constants.MessageAddingOrganizerFromUserInSharedDrive, _user.GivenName,
                        DefaultFolderName, teamdriveDefaultAdministrator);

                    // Results are not reported for default organizers; a successful insert gives
                    // the address Owner level and makes it an operating account.
                    if (AddPermissionHelper(teamdriveDefaultAdministrator, Constants.Organizer, scope, false))
                    {
                        RoleLevelByUser[teamdriveDefaultAdministrator] = DriveAclEnum.Owner;
                        permissionEmails.Add(teamdriveDefaultAdministrator);

                        logger.Debug(Constants.MessageOrgenizerAddedDefaultSharedDriveOrganizer,
                            teamdriveDefaultAdministrator);
                    }
                }
            }
        }

        if (!globalMigrationMode)
        {
            teamdriveDefaultAdministrators.Remove(_configuration.GMailAdminName);
        }

        // What remains in the default set now is exactly the organizers added only for the
        // migration.
        if (teamdriveDefaultAdministrators.Any())
        {
            logger.Debug(Constants.DebugDefaultOrgnizerListAfterCleanup,
                nameof(_configuration.TeamDriveDefaultOrganizers),
                string.Join(Constants.CommaSpace, teamdriveDefaultAdministrators));
        }
        else
        {
            logger.Debug(Constants.DebugNoPeristentOrganzierRemaingAfterCleanup,
                nameof(_configuration.TeamDriveDefaultOrganizers));
        }

        logger.Debug(Constants.DebugMigratingDocumentsForPersistentOrganzier,
            _user.GivenName,
            _user.ImportName, DefaultFolderName,
            StringUtil.GetListString(permissionEmails.ToList()));

        // Group addresses are skipped, so only individual accounts are rotated as operators in
        // ImportDocuments.
        foreach (var entryId in permissionEmails.Distinct())
        {
            if (!groupMembers.Contains(entryId))
            {
                administratorEmails.Enqueue(entryId);
            }
            else
            {
                logger.Debug(Constants.DebugOrgnizerIsExternalUser, entryId);
            }
        }
    }

    private void ReportMemberResult(string email, int code, string reason, string details)
    {
        try
        {
            var namePart = StringUtil.GetEmailNamePart(email);
            var resultId = StringLookup.bpk(-1515328548) + _userId + Constants.SemiColon + namePart;
            var result = new BatchResult { Id = resultId, Code = code, Reason = reason, ExtraDetail = details };
            var dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalDocument), _userId, true);
            ItemResultsHelper.ProcessResults(_configuration, dbAccess, Statistics, new[] { result },
                MessageType.TeamDriveMember, _userId);
        }
        catch (Exception exception)
        {
            logger.Error(exception, StringLookup.bpk(-1515328521));
        }
    }

    /// <summary>
    /// Inserts a permission on the shared drive with domain-admin access and no notification
    /// emails, and returns whether it succeeded. With reportResult a 200 or 500 result is saved,
    /// carrying a fixed detail text or the exception message.
    /// </summary>
    private bool AddPermissionHelper(string email, string role, string scope, bool reportResult)
    {
        bool added;
        string details;
        try
        {
            var permission = BuildPermission(email, scope, role, null, null, false);
            var request = DriveClient.Permissions.Insert(permission, DefaultFolderName);
            request.UseDomainAdminAccess = true;
            request.SendNotificationEmails = false;
            request.SupportsAllDrives = UseDomainAdmin;
            request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null,
                ScopeMessageType.Unknown, null, StringLookup.bpk(-1515328988));
            details = StringLookup.bpk(-1515328972);
            added = true;
        }
        catch (Exception exception)
        {
            added = false;
            logger.Error(exception, StringLookup.bpk(-1515328940), email, role);
            details = exception.Message;
        }

        if (reportResult)
        {
            var code = added ? 200 : 500;
            var reason = added ? Constants.Success : StringLookup.bpk(-1515328860);
            ReportMemberResult(email, code, reason, details);
        }

        return added;
    }

    /// <summary>
    /// Imports one item from a non-Drive source and returns its destination id. Folders and empty
    /// files go to the importer without a stream; other files are streamed, and a stream hash
    /// mismatch triggers one refresh of hash and size and a second upload. FailMigrationException
    /// is recorded and its inner exception rethrown; any other failure is recorded as a 500 result
    /// and null is returned.
    /// </summary>
    private string CreateDocument(InternalDocument documentInfo, IDbAccess dbAccess,
        DisposableStreamGetter streamGetter, string operatorAccount, GetRefreshedSourceFileHash hashRefresher)
    {
        try
        {
            // The condition is true for every folder and for every empty file, so nothing is
            // opened for items without content.
            if (documentInfo.IsFolder || documentInfo.FileSize == 0 && !documentInfo.IsFolder)
            {
                return fileImporter.ImportDocument(documentInfo, null, Statistics, null, null, operatorAccount,
                    true, false, true, false, _destinationFolder, topLevelFolderDestinationId,
                    documentInfo.IsFolder);
            }

            try
            {
                return CreateFileFromStream(documentInfo, operatorAccount, streamGetter);
            }
            catch (Exception exception)
            {
                // Only a hash mismatch of the stream with a refresher available gets the second
                // attempt; a failure of that attempt is logged and rethrown.
                if (hashRefresher != null && WebRequestHelper.IsHashedStreamException(exception))
                {
                    // Source File changed and stream hash don't match. updating document data and resubmiting for new upload
                    try
                    {
                        logger.Debug(Constants.TraceRefreshingFileHashAndSource, documentInfo.Id);
                        var sourceFileData = hashRefresher(documentInfo.OriginalLocation);

                        documentInfo.SourceContentHash = sourceFileData.Hash;
                        documentInfo.FileSize = sourceFileData.FileSize;

                        logger.Debug(Constants.DebugItemIdNewFileHashNewFileSize, documentInfo.Id,
                            sourceFileData.Hash,
                            sourceFileData.FileSize);

                        return CreateFileFromStream(documentInfo, operatorAccount, streamGetter);
                    }
                    catch (Exception hashRefreshException)
                    {
                        logger.Warn(hashRefreshException,
                            Constants.ErrorRefreshingHashAndMigratingDocument + documentInfo.Title +
                            Constants.COHTSItem + documentInfo.Id + Constants.ErrorRefreshingHashAndFileSize +
                            hashRefreshException.Message);
                        throw;
                    }
                }

                throw;
            }
        }
        catch (FailMigrationException exception)
        {
            logger.Warn(exception, Constants.ErrorGoogleDriveExportFailedHash,
                documentInfo.Title, documentInfo.Id, exception.Message);
            ItemResultsHelper.ProcessResults(_configuration, dbAccess, Statistics,
                new[]
                {
                    new BatchResult(documentInfo.Id, 500, exception.Message, null, null,
                        documentInfo.FailedItemRetry)
                },
                MessageType.Document, _userId);
            // The inner exception leaves the method, reaches RunImport and stops further dispatch,
            // while other errors only fail this item.
            throw exception.InnerException;
        }
        catch (Exception exception)
        {
            logger.Warn(Constants.ErrorExportingDocument,
                documentInfo.Title, documentInfo.Id, exception.Message);
            ItemResultsHelper.ProcessResults(_configuration, dbAccess, Statistics,
                new[]
                {
                    new BatchResult(documentInfo.Id, 500, exception.Message, null, null,
                        documentInfo.FailedItemRetry)
                },
                MessageType.Document, _userId);
        }

        return null;
    }

    /// <summary>
    /// Opens the source through the stream getter and passes the stream, starting at offset 0, to
    /// the importer; both the wrapper and the stream are disposed once the import returns.
    /// </summary>
    private string CreateFileFromStream(InternalDocument documentInfo, string operatorAccount,
        DisposableStreamGetter streamGetter)
    {
        // OneDriveLocal items are opened with length 0 instead of FileSize and give the importer
        // no stream delegate, while every other source passes sourceStreamWrapper.Stream so the
        // importer can open the source again.
        using (var sourceStreamWrapper = streamGetter(null))
        using (var stream = sourceStreamWrapper.Stream(documentInfo, 0,
                   documentInfo.StreamType == DocumentLocationType.OneDriveLocal ? 0 : documentInfo.FileSize))
        {
            return fileImporter.ImportDocument(documentInfo, stream, Statistics,
                null, documentInfo.StreamType !=
                      DocumentLocationType.OneDriveLocal
                    ? sourceStreamWrapper.Stream
                    : null, operatorAccount, true, false, true, false, _destinationFolder,
                topLevelFolderDestinationId, false);
        }
    }

    /// <summary>
    /// Migrates one Drive file: it reuses or recreates a destination copy, records the mapping and
    /// saves a result. The steps that create or reuse run under a per-item global lock, with the
    /// mappings check repeated inside it, so two workers never create the same item.
    /// FailMigrationException is reported and its inner exception rethrown; other errors are
    /// reported as a 500 result and swallowed.
    /// </summary>
    internal void MigrateDocument(InternalDocument documentInfo, IDbAccess dbAccess, string operatorAccount)
    {
        try
        {
            // For own items outside shared drive mode the operating account may switch to the
            // item's import owner, who must be a cached user.
            operatorAccount = ResolveOperatorAccount(documentInfo, operatorAccount, AllowAlternateUser());

            if (mappings.ContainsKey(documentInfo.Id))
            {
                logger.Debug(Constants.DebugAlreadyMigratedDocument, documentInfo.Title, documentInfo.Id);
                return;
            }

            File response;

            using (var _ = globalLockManager.AquireLock(documentInfo, operatorAccount, _configuration.MigrationPlatform))
            {
                if (mappings.ContainsKey(documentInfo.Id))
                {
                    logger.Debug(Constants.DebugAlreadyMigratedDocument, documentInfo.Title, documentInfo.Id);
                    return;
                }

                var aclExportStatus = 200;
                // Throws FileNotFoundException when the source is gone and sets Hash and
                // LastModified, which the new file's properties and dates use.
                CheckDocumentExistsOnSource(documentInfo);
                logger.Debug(Constants.DebugMigratingDocument, documentInfo.Title, documentInfo.Id);

                var childDocumentsPrefix = BuildParentFolders(documentInfo);

                // When the configured destination folder is one of the item's parents it is added
                // to the tracked parents as well.
                if (documentInfo.ParentFolders.Contains(_destinationFolder))
                {
                    childDocumentsPrefix.TrackName(_destinationFolder, ParentFolderKind.Folder);
                    logger.Debug(Constants.TraceSharedDriveRootContainerAdded, _destinationFolder);
                }

                var tracker = new InternalDriveFileMapping(_configuration) { Id = documentInfo.OriginalLocation };
                DateTime startTime;

                // A new item is created when cached mappings are off, remigration is forced or no
                // stored mapping exists; otherwise the stored destination is fetched.
                if (!_configuration.UseCachedItemMappings || documentInfo.ForceRemigration ||
                    !tracker.Load(documentInfo.OriginalLocation))
                {
                    response = CreateDocumentOnDrive(documentInfo, childDocumentsPrefix, out startTime,
                        operatorAccount);
                    // A null result from creation means the item was not created and nothing is
                    // recorded for it.
                    if (response == null)
                    {
                        return;
                    }
                }
                else
                {
                    logger.Debug(Constants.DebugUsingMigratedDocumentFromDatabase, documentInfo.Title,
                        documentInfo.Id,
                        tracker.DestinationId);

                    var fileGetRequest =
                        ServiceFactory.Drive(operatorAccount).Files.Get(tracker.DestinationId);
                    fileGetRequest.SupportsAllDrives = UseDomainAdmin;
                    fileGetRequest.Fields = StringLookup.bpk(-1515329323);
                    var existing = fileGetRequest.ExecuteWithRetry(_configuration,
                        new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null,
                        tracker.DestinationId, -1, null, ScopeMessageType.Unknown, null,
                        StringLookup.bpk(-1515327654));

                    // In shared drive mode a stored destination that lives in another drive is
                    // treated as missing.
                    if (existing != null && UseDomainAdmin && DefaultFolderName != existing.DriveId)
                    {
                        existing = null;
                    }

                    if (existing != null)
                    {
                        var owner = ResolveOwnerForImport(documentInfo, operatorAccount, AllowAlternateUser());
                        string account;
                        // The account that owns the reused item is the operator for own items,
                        // owners that are not cached users, or an owner equal to the operator;
                        // otherwise the resolved owner acts.
                        if (documentInfo.IsOwnDocument || !CachedUsers.ContainsKey(owner) ||
                            owner.Equals(operatorAccount))
                        {
                            logger.Debug(StringLookup.bpk(-1515327621), operatorAccount);
                            account = operatorAccount;
                            documentInfo.IsOwnDocument = true;
                        }
                        else
                        {
                            logger.Debug(StringLookup.bpk(-1515327570), owner);
                            account = owner;
                        }

                        var ownerService = ServiceFactory.Drive(account);
                        // When the base class deletes the stored destination for remigration, it
                        // is treated as missing and created again below.
                        if (TryDeleteForRemigration(documentInfo, existing, ownerService))
                        {
                            existing = null;
                        }
                    }

                    if (existing == null)
                    {
                        logger.Debug(StringLookup.bpk(-1515327534) + documentInfo.Title + Constants.COHTSItem +
                                     documentInfo.Id + StringLookup.bpk(-1515394623));
                        response = CreateDocumentOnDrive(documentInfo, childDocumentsPrefix, out startTime,
                            operatorAccount);
                        if (response == null)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // A reused item is reported with status 201 instead of 200 and is
                        // post-processed unless that is switched off.
                        response = existing;
                        aclExportStatus = 201;
                        if (!_configuration.SkipPostProcessingOfExistingItems)
                        {
                            UpdateExistingDocument(documentInfo, childDocumentsPrefix, existing, operatorAccount);
                        }
                    }
                }

                // The mapping is recorded in memory first, so waiting workers see it after the
                // lock is released, and then persisted.
                mappings[documentInfo.Id] = response.Id;
                SaveFileMapping(documentInfo, response.Id);

                // The first owner's email is tracked, or an empty string when the response has no
                // owners.
                var ownerEmail = (response.Owners != null && response.Owners.Count > 0)
                    ? response.Owners[0].EmailAddress
                    : string.Empty;
                ItemResultsHelper.TrackDocumentsIds(_configuration, _userId,
                    response.Title, documentInfo.OriginalUriLocation,
                    string.Format(Constants.DocumentExporterGoogleUriFormat, response.Id),
                    ownerEmail, response.MimeType, response.Id,
                    documentInfo.OriginalLocation);

                ItemResultsHelper.ProcessResults(_configuration, dbAccess, Statistics,
                    new[]
                    {
                        new BatchResult(documentInfo.Id, aclExportStatus, Constants.Success, null, null, null)
                        {
                            // The source hash goes with the result so a later run can compare it.
                            Hash = documentInfo.Hash,
                        }
                    }, MessageType.Document,
                    new IImportMessage[] { new ImportMessageBase(documentInfo.Id, documentInfo.FileSize) },
                    _userId, false, false, true);
            }
        }
        catch (FailMigrationException exception)
        {
            logger.Warn(exception, Constants.ErrorGoogleTeamDriveExportFailedHash,
                documentInfo.Title, documentInfo.Id, exception.Message);
            ItemResultsHelper.ProcessResults(_configuration, dbAccess, Statistics,
                new[] { new BatchResult(documentInfo.Id, 500, exception.Message, null, null, null) },
                MessageType.Document, _userId);
            throw exception.InnerException;
        }
        catch (Exception exception)
        {
            logger.Warn(exception, Constants.ErrorExportingDocument,
                documentInfo.Title, documentInfo.Id, exception.Message);
            ItemResultsHelper.ProcessResults(_configuration, dbAccess, Statistics,
                new[]
                {
                    new BatchResult(documentInfo.Id, 500, exception.Message, null, null,
                        documentInfo.FailedItemRetry)
                },
                MessageType.Document, _userId);
        }
    }

    /// <summary>
    /// Reads the source file as its owner, with shared drive support for team drive items. A 404 is
    /// treated as a null response and becomes a FileNotFoundException. On success the item's Hash
    /// is computed from the response and LastModified is set to its UTC modified date, or the epoch
    /// when the response has none.
    /// </summary>
    private void CheckDocumentExistsOnSource(InternalDocument documentInfo)
    {
        var requestDriveFile =
            ServiceFactory.Drive(documentInfo.OwnerEmail, true).Files.Get(documentInfo.OriginalLocation);
        requestDriveFile.SupportsAllDrives = documentInfo.IsTeamDriveItem;
        var response =
            requestDriveFile.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
                ReturnBehaviour.Null, documentInfo.OriginalLocation, -1, null, ScopeMessageType.Unknown, null,
                StringLookup.bpk(-1515327927));

        if (response == null)
        {
            logger.Warn(Constants.WarnDocumentNotExit, documentInfo.OriginalLocation);
            throw new FileNotFoundException(Constants.SourceDocumentErrorPrefix + documentInfo.OriginalLocation +
                                            Constants.SourceErrorIsMissingOnSource);
        }

        logger.Debug(Constants.DebugItemExistsOnSource, documentInfo.OriginalLocation);
        documentInfo.Hash = DriveFileHasher.ComputeFileHash(response);
        documentInfo.LastModified =
            response.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime;
    }

    /// <summary>
    /// Recreates source comments on the new file. Comments are grouped by author email and ordered
    /// by creation date; authors are mapped to destination addresses, and an author who is neither
    /// the file's first owner nor in permittedUsers has the name prefixed to the text and the
    /// comment posted as AdminEmail. Insert requests are grouped by posting account, then each
    /// group is batch-inserted and its replies added. Errors are logged, never thrown.
    /// </summary>
    private void ImportComments(InternalDocument document, File file, HashSet<string> permittedUsers)
    {
        try
        {
            if (document.Comments == null || document.Comments.Count == 0)
            {
                return;
            }

            // Anchors are copied only for one looked-up MIME type; for other types the new comment
            // has no anchor.
            var supportsAnchors = StringLookup.bpk(-1515403528).Equals(document.MimeType);
            var draftsByAuthor = new Dictionary<string, List<CommentDraft>>();
            // Comments without an author are dropped before grouping.
            var commentsByAuthor = document.Comments
                .Where(c => c.Author != null)
                .GroupBy(c => c.Author.EmailAddress)
                .Select(g => new Pair3<string, IOrderedEnumerable<DocumentComment>>(g.Key,
                    g.ToList().OrderBy(c => c.CreatedDate)));

            foreach (var group in commentsByAuthor)
            {
                var author = group.GetFirst();
                DomainReplacer.ReplaceDomainAddreses(ref author, DomainReplacementType.Email, _configuration, null);
                logger.Trace(StringLookup.bpk(-1515328175), group.GetFirst(), author);

                foreach (var comment in group.GetSecond())
                {
                    if (comment == null)
                    {
                        logger.Debug(StringLookup.bpk(-1515328493), file.Id);
                        continue;
                    }

                    try
                    {
                        var withoutAccess = IsAuthorWithoutAccess(file, author, permittedUsers);
                        var content = comment.Content;
                        if (withoutAccess)
                        {
                            content = PrefixCommentAuthor(comment.Author, content);
                            author = AdminEmail;
                        }

                        // Emails in the text are mapped first and can then be replaced by display
                        // names when that option is on.
                        content = ReplaceCommentEmails(content, document.Id);
                        content = ReplaceMentionsWithDisplayName(content, document.Id);

                        var newComment = new Comment
                        {
                            Content = content,
                            Context = comment.Context == null
                                ? null
                                : new Comment.ContextData
                                {
                                    Type = comment.Context.Type,
                                    Value = comment.Context.Value
                                },
                            Status = comment.Status,
                            CreatedDateDateTimeOffset = comment.CreatedDate,
                            ModifiedDateDateTimeOffset = comment.ModifiedDate,
                            CommentId = comment.CommentId
                        };

                        if (supportsAnchors)
                        {
                            newComment.Anchor = comment.Anchor;
                        }

                        var draft = new CommentDraft();
                        // The draft text holds the source comment id, which InsertComments uses as
                        // the key that links source comments to the new comment ids.
                        draft.SetDraftText(newComment.CommentId);
                        draft.SetInsertRequest(ServiceFactory.Drive(author).Comments.Insert(newComment, file.Id));

                        if (draftsByAuthor.ContainsKey(author))
                        {
                            draftsByAuthor[author].Add(draft);
                        }
                        else
                        {
                            draftsByAuthor.Add(author, new List<CommentDraft> { draft });
                        }
                    }
                    catch (Exception exception)
                    {
                        logger.Warn(exception, StringLookup.bpk(-1515328090), file.Id, comment.CommentId,
                            exception.Message);
                    }
                }
            }

            foreach (var entry in draftsByAuthor)
            {
                ImportCommentReplies(document, file, permittedUsers, entry.Value, ServiceFactory.Drive(entry.Key));
            }
        }
        catch (Exception exception)
        {
            logger.Warn(exception, StringLookup.bpk(-1515328435), document.Title, document.Id, exception.Message);
        }
    }

    /// <summary>
    /// Replaces every distinct email found by the base email pattern with its domain-mapped form,
    /// using string.Replace so all occurrences change. A match that starts with the looked-up
    /// prefix has its leading '+' characters trimmed before mapping and the prefix put back in
    /// front of the result; other matches are replaced whether or not an '@' precedes them, and a
    /// null mapping becomes an empty string.
    /// </summary>
    private string ReplaceCommentEmails(string text, string documentId)
    {
        var emails = Regex.Matches(text, StringUtil.BaseEmailPattern, RegexOptions.IgnoreCase)
            .Cast<Match>()
            .GroupBy(m => m.Value)
            .Select(g => g.Key)
            .ToList();

        foreach (var email in emails)
        {
            if (email.StartsWith(StringLookup.bpk(-1515328355)))
            {
                var original = email.TrimStart('+');
                var replaced = original;
                DomainReplacer.ReplaceDomainAddreses(ref replaced, DomainReplacementType.Email, _configuration, null);
                logger.Debug(StringLookup.bpk(-1515328347), original, replaced, documentId);
                text = text.Replace(email, StringLookup.bpk(-1515328355) + replaced);
            }
            else
            {
                var index = text.IndexOf(email);
                if (index >= 0)
                {
                    if (index > 0 && text[index - 1] == '@')
                    {
                        var replaced = email;
                        DomainReplacer.ReplaceDomainAddreses(ref replaced, DomainReplacementType.Email, _configuration,
                            null);
                        logger.Debug(StringLookup.bpk(-1515330806), email, replaced, documentId);
                        text = text.Replace(email, replaced ?? string.Empty);
                    }
                    else
                    {
                        try
                        {
                            var replaced = email;
                            DomainReplacer.ReplaceDomainAddreses(ref replaced, DomainReplacementType.Email,
                                _configuration, null);
                            logger.Debug(StringLookup.bpk(-1515330698), email, replaced, documentId);
                            text = text.Replace(email, replaced ?? string.Empty);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        return text;
    }

    /// <summary>
    /// Inserts one account's comments in a single batch, then imports the replies of each inserted
    /// comment in parallel.
    /// </summary>
    private void ImportCommentReplies(InternalDocument document, File file, HashSet<string> permittedUsers,
        List<CommentDraft> drafts, DriveService service)
    {
        Parallel.ForEach(InsertComments(drafts, service, file.Id),
            commentIds => ImportReplies(document, file, permittedUsers, commentIds));
    }

    /// <summary>
    /// Adds the replies of the source comments whose id equals commentIds.Key to the new comment
    /// commentIds.Value. Each reply is posted as its mapped author, or as AdminEmail with the
    /// author prefixed when that author has no access to the file. A failing or authorless reply is
    /// logged and the rest continue.
    /// </summary>
    private void ImportReplies(InternalDocument document, File file, HashSet<string> permittedUsers,
        KeyValuePair<string, string> commentIds)
    {
        logger.Debug(StringLookup.bpk(-1515452776), commentIds.Key, commentIds.Value);
        var newCommentId = commentIds.Value;

        foreach (var comment in document.Comments.Where(c => c.CommentId == commentIds.Key))
        {
            if (comment.Replies == null || comment.Replies.Count == 0)
            {
                continue;
            }

            foreach (var reply in comment.Replies)
            {
                try
                {
                    if (reply != null && reply.Author != null)
                    {
                        var authorEmail = reply.Author.EmailAddress;
                        DomainReplacer.ReplaceDomainAddreses(ref authorEmail, DomainReplacementType.Email,
                            _configuration, null);
                        var withoutAccess = IsAuthorWithoutAccess(file, authorEmail, permittedUsers);
                        var content = reply.Content;
                        DriveService service;
                        if (withoutAccess)
                        {
                            content = PrefixCommentAuthor(reply.Author, content);
                            service = ServiceFactory.Drive(AdminEmail);
                        }
                        else
                        {
                            service = ServiceFactory.Drive(authorEmail);
                        }

                        content = ReplaceCommentEmails(content, document.Id);
                        content = ReplaceMentionsWithDisplayName(content, document.Id);

                        var newReply = new CommentReply
                        {
                            CreatedDateDateTimeOffset = reply.CreatedDate,
                            ModifiedDateDateTimeOffset = reply.ModifiedDate,
                            Content = content,
                            Verb = reply.Verb
                        };

                        var insertedReply = service.Replies.Insert(newReply, file.Id, newCommentId)
                            .ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null,
                                ScopeMessageType.Unknown, null, StringLookup.bpk(-1515453157));
                        logger.Debug(StringLookup.bpk(-1515453134), file.Id, insertedReply.ReplyId);
                    }
                    else
                    {
                        logger.Debug(StringLookup.bpk(-1515453038), file.Id);
                    }
                }
                catch (Exception exception)
                {
                    logger.Warn(exception, StringLookup.bpk(-1515452986), file.Id, reply.ReplyId, exception.Message);
                }
            }
        }
    }

    private string ReplaceMentionsWithDisplayName(string text, string documentId)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return text;
        }

        if (_configuration.GoogleImportReplaceCommentMentionsWithDisplayName)
        {
            var mentions = Regex.Matches(text, StringUtil.BaseEmailPattern, RegexOptions.IgnoreCase)
                .Cast<Match>()
                .GroupBy(m => m.Value)
                .Select(g => g.Key)
                .ToList();

            foreach (var mention in mentions)
            {
                var email = mention;
                if (mention.StartsWith(StringLookup.bpk(-1515328355)))
                {
                    email = mention.TrimStart('+');
                }

                var replaced = email;
                DomainReplacer.ReplaceDomainAddreses(ref replaced, DomainReplacementType.Email, _configuration, null);
                logger.Debug(StringLookup.bpk(-1515330614), mention, replaced, documentId);

                var domain = StringUtil.GetEmailDomainPart(replaced);
                if (UserDomains.Contains(domain))
                {
                    string displayName = null;
                    if (CachedUsers != null && CachedUsers.ContainsKey(replaced))
                    {
                        displayName = CachedUsers[replaced];
                        logger.Debug(StringLookup.bpk(-1515331014), displayName, replaced);
                    }

                    if (string.IsNullOrEmpty(displayName))
                    {
                        displayName = StringUtil.GetEmailNamePart(replaced);
                    }

                    text = text.Replace(mention, displayName);
                }
            }
        }

        return text;
    }

    /// <summary>
    /// Builds the text of a comment posted for an author without access: a looked-up prefix with
    /// the author's email, else display name, else a looked-up fallback, followed by the content
    /// truncated to 2042 minus the prefix length. A 20-character prefix leaves 2022 characters for
    /// content. A null author or empty content throws.
    /// </summary>
    private string PrefixCommentAuthor(DocumentCommentUser author, string content)
    {
        if (author == null)
        {
            throw new ArgumentNullException(StringLookup.bpk(-1515330924));
        }

        if (string.IsNullOrEmpty(content))
        {
            throw new ArgumentException(StringLookup.bpk(-1515330917), StringLookup.bpk(-1515330891));
        }

        var authorName = (string.IsNullOrEmpty(author.EmailAddress) ? author.DisplayName : author.EmailAddress) ??
                         StringLookup.bpk(-1515330888);
        var prefix = StringLookup.bpk(-1515330857) + authorName + StringLookup.bpk(-1515454219);
        return prefix + StringUtil.Truncate(content, 2042 - prefix.Length);
    }

    /// <summary>
    /// Queues one insert per draft in a batch and returns source comment id to new comment id. A
    /// non-OK response is retried alone through ExecuteWithRetry and logged with the batch errors;
    /// a failed retry is logged and that comment is left out of the result, so it gets no replies.
    /// </summary>
    private Dictionary<string, string> InsertComments(List<CommentDraft> drafts, DriveService service, string fileId)
    {
        var batch = new BatchRequest(service, StringLookup.bpk(-1515444126));
        var resultIds = new Dictionary<string, string>();

        foreach (var draft in drafts)
        {
            batch.Queue<Comment>(draft.GetInsertRequest(), (comment, error, index, response) =>
            {
                if (response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    resultIds.Add(draft.GetDraftText(), comment.CommentId);
                    return;
                }

                try
                {
                    if (drafts[index] != null && drafts[index].GetInsertRequest() != null)
                    {
                        var insertedComment = drafts[index].GetInsertRequest().ExecuteWithRetry(_configuration, null,
                            ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown, null,
                            StringLookup.bpk(-1515453384));
                        resultIds.Add(drafts[index].GetDraftText(), insertedComment.CommentId);
                    }

                    if (error != null && error.Errors?.Count > 0)
                    {
                        logger.Warn(StringLookup.bpk(-1515453350), string.Join(StringLookup.bpk(-1515453285),
                            error.Errors.Select(e => e.Reason + StringLookup.bpk(-1515454219) + e.Message)));
                    }
                }
                catch (Exception exception)
                {
                    logger.Warn(exception, StringLookup.bpk(-1515453279), fileId, drafts[index].GetDraftText(),
                        exception.Message);
                }
            });
        }

        // The whole batch runs under RetryExecuter; ExecuteCommentBatch decides which failures may
        // be retried.
        RetryExecuter.Execute(() => ExecuteCommentBatch(batch), StringLookup.bpk(-1515453384), false, false);
        return resultIds;
    }

    /// <summary>
    /// Runs the batch and waits for it. Because Wait wraps errors, the inner exception is examined:
    /// a Google API error is passed to GoogleErrorHandler.ShouldRetry and rethrown for the retry
    /// executer, anything else is wrapped in NonRetryableException.
    /// </summary>
    private void ExecuteCommentBatch(BatchRequest batch)
    {
        try
        {
            batch.ExecuteAsync().Wait();
        }
        catch (Exception exception)
        {
            if (exception.InnerException != null && exception.InnerException is GoogleApiException)
            {
                GoogleErrorHandler.ShouldRetry(_configuration, exception.InnerException, null,
                    ReturnBehaviour.Default, null);
                throw;
            }

            throw new NonRetryableException(StringLookup.bpk(-1515330845), exception);
        }
    }

    /// <summary>
    /// Returns true when the email is neither the file's first owner nor one of permittedUsers,
    /// comparing without case; e.g. a commenter absent from both gets true and is posted as
    /// AdminEmail. Null file or permittedUsers throws.
    /// </summary>
    private bool IsAuthorWithoutAccess(File file, string email, HashSet<string> permittedUsers)
    {
        if (file == null)
        {
            throw new ArgumentNullException(StringLookup.bpk(-1515331298));
        }

        if (permittedUsers == null)
        {
            throw new ArgumentNullException(StringLookup.bpk(-1515331291));
        }

        var withoutAccess = false;
        var ownerEmail = string.Empty;
        if (file.Owners != null && file.Owners.Count > 0)
        {
            ownerEmail = file.Owners.First().EmailAddress;
        }

        if (!string.IsNullOrEmpty(ownerEmail) && ownerEmail.Equals(email, StringComparison.OrdinalIgnoreCase))
        {
            withoutAccess = false;
        }
        else if (!permittedUsers.Any(i =>
                     !string.IsNullOrEmpty(i) && i.Equals(email, StringComparison.OrdinalIgnoreCase)))
        {
            withoutAccess = true;
        }

        return withoutAccess;
    }

    /// <summary>
    /// Post-processes a destination item that already exists and returns its owner. It untrashes
    /// the item, re-syncs permissions outside shared drive mode or when re-patching is on, moves it
    /// when its parents lack the target parent (syncing again after a move), and patches star and
    /// modified date only when needed.
    /// </summary>
    private string UpdateExistingDocument(InternalDocument documentInfo, PathChangeTracker parents, File file,
        string operatorAccount)
    {
        logger.Debug(StringLookup.bpk(-1515331288), documentInfo.Title, documentInfo.Id);
        UntrashIfNeeded(documentInfo.OriginalLocation, ServiceFactory.Drive(operatorAccount), file);
        var owner = GetDocumentOwner(file, operatorAccount);
        logger.Trace(StringLookup.bpk(-1515331201), owner, documentInfo.Title, documentInfo.Id);

        if (!UseDomainAdmin || _configuration.RePatchSharedDrivePermissions)
        {
            SyncDocumentPermissions(documentInfo, owner, file);
        }

        var moved = false;
        // A parent marked as root is compared as DefaultFolderName, so an item already under the
        // default folder is not moved.
        if (!file.Parents
                .Select(p => p.IsRoot == true ? DefaultFolderName : p.Id)
                .Any(i => i.Equals(parents.GetCurrentName())))
        {
            file = MoveDocument(ServiceFactory.Drive(operatorAccount), parents, file, operatorAccount, ref moved);
        }

        if ((!UseDomainAdmin || _configuration.RePatchSharedDrivePermissions) && moved)
        {
            SyncDocumentPermissions(documentInfo, owner, file);
        }

        var preserveDocumentDate = false;
        var itemUpdateBody = new File { Id = file.Id };

        // Starring is applied only outside shared drive mode; the star also makes
        // preserveDocumentDate true so the patch is sent.
        if (documentInfo.IsStarred && !UseDomainAdmin)
        {
            preserveDocumentDate = true;
            itemUpdateBody.Labels = new File.LabelsData { Starred = true };
        }

        if (_configuration.ImportGooglePreserveDocumentDate)
        {
            // The date is patched when the destination has none or its UTC value differs from the
            // source's LastModified.
            if (!file.ModifiedDateDateTimeOffset.HasValue ||
                file.ModifiedDateDateTimeOffset.Value.UtcDateTime != documentInfo.LastModified)
            {
                preserveDocumentDate = true;
                itemUpdateBody.ModifiedDateDateTimeOffset = documentInfo.LastModified;
            }
        }

        if (preserveDocumentDate)
        {
            ModifyFile(itemUpdateBody, ServiceFactory.Drive(operatorAccount), false);
        }

        return owner;
    }

    /// <summary>
    /// Creates a new destination item for a Drive source and returns it. Temporary access for the
    /// target owner is granted on a parallel task, an earlier export is searched for, then the item
    /// is copied, moved, or created as a shortcut; permissions, parents, star, sharing and date are
    /// applied and comments are imported. The finally block waits for the access cleanup task even
    /// when creation throws.
    /// </summary>
    private File CreateDocumentOnDrive(InternalDocument documentInfo, PathChangeTracker parents,
        out DateTime startTime, string operatorAccount)
    {
        logger.Debug(documentInfo.ForceRemigration
            ? StringLookup.bpk(-1515331075) + documentInfo.Title + Constants.COHTSItem + documentInfo.Id +
              StringLookup.bpk(-1515394623)
            : StringLookup.bpk(-1515331115) + documentInfo.Title + Constants.COHTSItem + documentInfo.Id +
              StringLookup.bpk(-1515394623));

        var temporaryAccessGranted = false;
        Exception grantError = null;
        // Same domain means shared drive mode with equal import and export domains; only then can
        // the configured Copy operation apply.
        var sameDomain = UseDomainAdmin && _configuration.GMailDomain == _configuration.GoogleExportDomain;
        var copyWithinDomain = sameDomain && _configuration.TeamDriveDomainMigrationOperation ==
            GoogleSharedDriveDomainMigrationOperation.Copy;
        logger.Debug(StringLookup.bpk(-1515331540), documentInfo.Id, sameDomain, copyWithinDomain);

        var targetOwner = ResolveOwnerForImport(documentInfo, operatorAccount, AllowAlternateUser());
        var isOperatorOwner = true;
        Task grantTask = null;
        Task cleanupTask = null;

        try
        {
            // No temporary access is needed for a copy inside the domain or for a shortcut; the
            // task writes its outcome into the captured flag and error variables.
            if (!copyWithinDomain && !documentInfo.IsShortcut)
            {
                grantTask = Task.Factory.StartNew(() => GrantTemporaryAccess(documentInfo, targetOwner, sameDomain,
                    ref temporaryAccessGranted, ref grantError));
            }

            startTime = DateTime.Now;
            var file = BuildFileMetadata(documentInfo);

            string owner;
            // The operator creates the item for own documents, owners that are not cached users,
            // or an owner equal to the operator; otherwise the target owner creates it and later
            // patches are split between the two accounts.
            if (documentInfo.IsOwnDocument || !CachedUsers.ContainsKey(targetOwner) ||
                targetOwner.Equals(operatorAccount))
            {
                logger.Debug(StringLookup.bpk(-1515327621), operatorAccount);
                owner = operatorAccount;
                documentInfo.IsOwnDocument = true;
            }
            else
            {
                logger.Debug(StringLookup.bpk(-1515327570), targetOwner);
                owner = targetOwner;
                isOperatorOwner = false;
            }

            var ownerService = ServiceFactory.Drive(owner);
            logger.Debug(StringLookup.bpk(-1515331452), documentInfo.OriginalLocation, documentInfo.Id);
            // An earlier export of the same source is searched in the default folder before a copy
            // is made, so it can be reused or deleted for remigration.
            var existing = FindExistingExport(documentInfo.OriginalLocation, ownerService, DefaultFolderName, true,
                true, null, null);

            // The grant task must finish before anything is created; its error is thrown here,
            // before the copy starts.
            mireza.Migration.Core.TaskHelper.SafeTaskWait(grantTask, StringLookup.bpk(-1515331370));
            if (grantError != null)
            {
                logger.Warn(StringLookup.bpk(-1515331355), documentInfo.Id, grantError.Message);
                throw grantError;
            }

            if (TryDeleteForRemigration(documentInfo, existing, ownerService))
            {
                existing = null;
            }

            var permissions = new Dictionary<string, PermissionRecord>();
            if (documentInfo.IsShortcut)
            {
                file = CreateShortcut(documentInfo, file, ownerService, parents.GetCurrentName());
            }
            else
            {
                if (!UseDomainAdmin)
                {
                    // In My Drive mode the existing item is reused or a copy is made; the finally
                    // block starts access cleanup even when copying throws.
                    try
                    {
                        file = existing ?? CreateDocumentOnDriveClone(documentInfo, file, ownerService);
                    }
                    finally
                    {
                        cleanupTask = StartRemoveTemporaryAccess(documentInfo, temporaryAccessGranted, sameDomain,
                            targetOwner);
                    }

                    logger.Debug(StringLookup.bpk(-1515329745), documentInfo.Id);
                    var aclItems = BuildAclItems(documentInfo);
                    permissions = ApplyPermissions(documentInfo, file, targetOwner, owner, ownerService, aclItems,
                        false);
                }
                else
                {
                    // In shared drive mode the item is reused, moved or copied by
                    // CreateSharedDriveDocument. Permissions follow the file permission model: a
                    // copy gets ACLs unless the model is None, None strips permissions above the
                    // recorded levels, and the SharedDrive model on a moved item applies ACLs to
                    // the drive and then strips extras.
                    var copied = false;
                    file = existing ?? CreateSharedDriveDocument(documentInfo, file, ownerService, parents,
                        operatorAccount, sameDomain, copyWithinDomain, out copied);
                    cleanupTask = StartRemoveTemporaryAccess(documentInfo, temporaryAccessGranted, sameDomain,
                        targetOwner);

                    if (copied && _configuration.TeamDriveFilePermissions !=
                        GoogleSharedDriveFilePermissionsModel.None)
                    {
                        permissions = ApplySharedDrivePermissions(documentInfo, file, targetOwner, owner,
                            ownerService,
                            _configuration.TeamDriveFilePermissions ==
                            GoogleSharedDriveFilePermissionsModel.SharedDrive);
                    }
                    else if (_configuration.TeamDriveFilePermissions == GoogleSharedDriveFilePermissionsModel.None)
                    {
                        RemoveExtraPermissions(ownerService, file);
                    }
                    else if (_configuration.TeamDriveFilePermissions ==
                             GoogleSharedDriveFilePermissionsModel.SharedDrive)
                    {
                        permissions = ApplySharedDrivePermissions(documentInfo, file, targetOwner, owner,
                            ownerService, true);
                        RemoveExtraPermissions(ownerService, file);
                    }
                }

                var moved = false;
                logger.Trace(StringLookup.bpk(-1515329697), documentInfo.Id);
                // The item is placed under the tracked parents; in My Drive mode a move can change
                // inherited access, so ACLs are synced again.
                file = MoveDocument(ServiceFactory.Drive(operatorAccount), parents, file, operatorAccount,
                    ref moved);
                if (moved && !UseDomainAdmin)
                {
                    logger.Trace(StringLookup.bpk(-1515329662), file.Id);
                    var aclItems = BuildAclItems(documentInfo);
                    SyncPermissions(targetOwner, file, ownerService, permissions, aclItems);
                }
            }

            var updateNeeded = false;
            var disableSharing = false;
            var itemUpdateBody = new File { Id = file.Id };

            // Sharing by writers is turned off only when the source disallowed invites and the new
            // item still allows it.
            if (!documentInfo.WritersCanInvite)
            {
                if (file.WritersCanShare.HasValue)
                {
                    if (file.WritersCanShare.Value)
                    {
                        disableSharing = true;
                    }
                }
            }

            if (documentInfo.IsStarred)
            {
                updateNeeded = true;
                itemUpdateBody.Labels = new File.LabelsData { Starred = true };
            }

            // When the target owner created the item, the star is patched by the operator, then
            // the owner patches date and sharing; the second patch still carries the star label.
            if (!isOperatorOwner)
            {
                if (updateNeeded)
                {
                    ModifyFile(itemUpdateBody, ServiceFactory.Drive(operatorAccount), false);
                }

                if (_configuration.ImportGooglePreserveDocumentDate)
                {
                    itemUpdateBody.ModifiedDateDateTimeOffset = documentInfo.LastModified;
                }

                if (disableSharing)
                {
                    itemUpdateBody.WritersCanShare = false;
                }

                if (_configuration.ImportGooglePreserveDocumentDate || disableSharing)
                {
                    ModifyFile(itemUpdateBody, ownerService, false);
                }
            }
            else
            {
                // When the operator owns the item, star, sharing and date are sent in one patch,
                // and only if any of them is needed.
                if (disableSharing)
                {
                    updateNeeded = true;
                    itemUpdateBody.WritersCanShare = false;
                }

                if (_configuration.ImportGooglePreserveDocumentDate)
                {
                    updateNeeded = true;
                    itemUpdateBody.ModifiedDateDateTimeOffset = documentInfo.LastModified;
                }

                if (updateNeeded)
                {
                    ModifyFile(itemUpdateBody, ServiceFactory.Drive(operatorAccount), false);
                }
            }

            // Commenters count as having access when their address is a key of the permissions
            // applied above.
            ImportComments(documentInfo, file, new HashSet<string>(permissions.Keys));
            return file;
        }
        finally
        {
            mireza.Migration.Core.TaskHelper.SafeTaskWait(cleanupTask, StringLookup.bpk(-1515329623));
        }
    }

    /// <summary>
    /// Runs on a task before creation. As the source owner it checks whether targetOwner already
    /// has the access it needs; if not, it marks access as granted and either transfers ownership
    /// (same domain, entry with a lower role) or inserts a user permission, with owner role in the
    /// same domain and a looked-up role otherwise. Errors are stored in grantError for
    /// CreateDocumentOnDrive to throw.
    /// </summary>
    private void GrantTemporaryAccess(InternalDocument documentInfo, string targetOwner, bool sameDomain,
        ref bool temporaryAccessGranted, ref Exception grantError)
    {
        using (NLog.MappedDiagnosticsLogicalContext.SetScoped(StringLookup.bpk(-1515454213), documentInfo.OriginalLocation))
        {
            try
            {
                var service = ServiceFactory.Drive(documentInfo.OwnerEmail, true);
                bool needsOwnership;
                if (!HasRequiredAccess(documentInfo, service, targetOwner, sameDomain, out needsOwnership))
                {
                    // The flag is set before the request, so cleanup is attempted even when the
                    // grant itself fails.
                    temporaryAccessGranted = true;
                    if (needsOwnership)
                    {
                        logger.Debug(StringLookup.bpk(-1515447530), documentInfo.Id, targetOwner);
                        TransferOwnership(documentInfo.OriginalLocation, documentInfo.OwnerEmail, targetOwner,
                            sameDomain, false);
                    }
                    else
                    {
                        logger.Debug(StringLookup.bpk(-1515447422), documentInfo.Id, targetOwner);
                        var request = service.Permissions.Insert(new Permission
                        {
                            Value = targetOwner,
                            Role = sameDomain ? Constants.Owner : StringLookup.bpk(-1515423177),
                            Type = StringLookup.bpk(-1515396641)
                        }, documentInfo.OriginalLocation);
                        request.SendNotificationEmails = false;
                        request.SupportsAllDrives = documentInfo.IsTeamDriveItem;
                        request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default,
                            documentInfo.OriginalLocation, -1, null, ScopeMessageType.Unknown, null,
                            StringLookup.bpk(-1515447323));
                    }

                    logger.Debug(StringLookup.bpk(-1515447301), targetOwner, documentInfo.OriginalLocation);
                }
                else
                {
                    logger.Debug(StringLookup.bpk(-1515447708), documentInfo.Id, targetOwner);
                }
            }
            catch (Exception exception)
            {
                grantError = exception;
            }
        }
    }

    /// <summary>
    /// Starts removal of a temporary permission only when one was granted across domains;
    /// same-domain grants give ownership and are kept. Returns null when there is nothing to
    /// remove.
    /// </summary>
    private Task StartRemoveTemporaryAccess(InternalDocument documentInfo, bool temporaryAccessGranted,
        bool sameDomain, string email)
    {
        if (temporaryAccessGranted && !sameDomain)
        {
            return Task.Factory.StartNew(() => RemoveTemporaryAccess(documentInfo, email));
        }

        return null;
    }

    /// <summary>
    /// Removes the temporary permission of email from the source item. A 404 is tolerated and other
    /// failures are only logged. When export date preservation is on, the source item's modified
    /// date is then patched back to LastModified.
    /// </summary>
    private void RemoveTemporaryAccess(InternalDocument documentInfo, string email)
    {
        using (NLog.MappedDiagnosticsLogicalContext.SetScoped(StringLookup.bpk(-1515454213), documentInfo.OriginalLocation))
        {
            try
            {
                // The permission id for an address is looked up once, cached and read under
                // PermissionLock, because many items run concurrently for the same target user.
                string emailPermissionId;
                lock (PermissionLock)
                {
                    if (!PermissionIdsByEmail.ContainsKey(email))
                    {
                        var permissionId = ServiceFactory.Drive(documentInfo.OwnerEmail, true).Permissions
                            .GetIdForEmail(email)
                            .ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null,
                                ScopeMessageType.Unknown, null, StringLookup.bpk(-1515447628));
                        PermissionIdsByEmail.Add(email, permissionId.Id);
                    }
                    emailPermissionId = PermissionIdsByEmail[email];
                }

                logger.Debug(StringLookup.bpk(-1515447593), documentInfo.OriginalLocation, email);
                var deleteRequest = ServiceFactory.Drive(documentInfo.OwnerEmail, true).Permissions
                    .Delete(documentInfo.OriginalLocation, emailPermissionId);
                deleteRequest.SupportsAllDrives = documentInfo.IsTeamDriveItem;
                deleteRequest.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
                    ReturnBehaviour.Null, documentInfo.OriginalLocation, -1, null, ScopeMessageType.Unknown, null,
                    StringLookup.bpk(-1515447628));
            }
            catch (Exception exception)
            {
                logger.Warn(StringLookup.bpk(-1515448012), email, documentInfo.Id, exception.Message);
            }

            if (_configuration.ExportGooglePreserveDocumentDate)
            {
                UpdateDocumentModifiedDate(documentInfo);
            }
        }
    }

    /// <summary>
    /// Builds metadata for a new file under DefaultFolderName. Private properties record the source
    /// hash, the app version and, split across several properties by GooglePropertyUtil, the source
    /// id; shortcut details are set only when a target id exists. Clone checks and
    /// FindAndRemoveExistingFileOnRetry look for the source id property.
    /// </summary>
    private File BuildFileMetadata(InternalDocument documentInfo)
    {
        var labels = new File.LabelsData
        {
            Starred = documentInfo.IsStarred,
            Restricted = documentInfo.IsRestricted
        };

        var file = new File
        {
            Description = documentInfo.Description,
            ModifiedDateDateTimeOffset = documentInfo.LastModified,
            Title = documentInfo.Title,
            OriginalFilename = documentInfo.FileName,
            Labels = labels,
            WritersCanShare = documentInfo.WritersCanInvite,
            Parents = new List<ParentReference> { new ParentReference { Id = DefaultFolderName } },
            Properties = new List<Property>
            {
                new Property
                {
                    // Both properties use the same looked-up visibility.
                    Key = StringLookup.bpk(-1515431058), Value = documentInfo.Hash,
                    Visibility = StringLookup.bpk(-1515396666)
                },
                new Property
                {
                    Key = StringLookup.bpk(-1515451749), Value = VersionHelper.GetAppVersionString(),
                    Visibility = StringLookup.bpk(-1515396666)
                }
            },
            ShortcutDetails = !string.IsNullOrEmpty(documentInfo.TargetFileId)
                ? new File.ShortcutDetailsData
                {
                    TargetMimeType = documentInfo.TargetFileMimeType,
                    TargetId = documentInfo.TargetFileId
                }
                : null
        };

        ListExtentions.AddAll(file.Properties,
            GooglePropertyUtil.CreateSplitProperties(Constants.MigrationSourceIdProperty,
                documentInfo.OriginalLocation));
        return file;
    }

    /// <summary>
    /// Patches the source item's modified date as the source owner; drive support is requested when
    /// the export object type is File. Failures are logged only.
    /// </summary>
    private void UpdateDocumentModifiedDate(InternalDocument documentInfo)
    {
        try
        {
            logger.Trace(Constants.DebugUpdatingItemModifiedDate,
                documentInfo.Id, documentInfo.LastModified);
            var itemUpdateBody = new File
            {
                Id = documentInfo.OriginalLocation,
                ModifiedDateDateTimeOffset = documentInfo.LastModified
            };

            ModifyFile(itemUpdateBody, ServiceFactory.Drive(documentInfo.OwnerEmail,
                true), _user.ExportObjectType == UserType.File);
        }
        catch (Exception exception)
        {
            logger.Warn(Constants.WarnUnableToTouchItemToFixTimestamp, documentInfo.Id, exception.Message);
        }
    }

    /// <summary>
    /// Deletes permissions on a shared drive item that exceed what RoleLevelByUser allows.
    /// Organizer permissions are always kept; any other permission is deleted when its key has no
    /// recorded level or its parsed role compares greater than the recorded one. Deletions are sent
    /// through ExecuteDeleteBatch.
    /// </summary>
    private void RemoveExtraPermissions(DriveService service, File file)
    {
        logger.Debug(StringLookup.bpk(-1515329958), file.Id);
        var request = service.Permissions.List(file.Id);
        request.SupportsAllDrives = UseDomainAdmin;
        var permissionList = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null,
            ScopeMessageType.Unknown, null, StringLookup.bpk(-1515329903));
        var deleteRequests = new List<PermissionsResource.DeleteRequest>();

        if (permissionList != null && permissionList.Items != null)
        {
            foreach (var permission in permissionList.Items)
            {
                if (Constants.Organizer.Equals(permission.Role))
                {
                    continue;
                }

                var permissionKey = GoogleDrivePermissionsHelper.GetPermissionKey(permission);
                if (!RoleLevelByUser.ContainsKey(permissionKey) ||
                    Enum<DriveAclEnum>.Parse(permission.Role, true) > RoleLevelByUser[permissionKey])
                {
                    var deleteRequest = service.Permissions.Delete(file.Id, permission.Id);
                    deleteRequest.SupportsAllDrives = UseDomainAdmin;
                    deleteRequests.Add(deleteRequest);
                    logger.Debug(StringLookup.bpk(-1515329849), file.Id, permission.Id);
                }
            }

            if (deleteRequests.Count >= 100)
            {
                ExecuteDeleteBatch(deleteRequests, service, file.Id);
                deleteRequests.Clear();
            }
        }

        if (deleteRequests.Count > 0)
        {
            ExecuteDeleteBatch(deleteRequests, service, file.Id);
            deleteRequests.Clear();
        }
    }

    /// <summary>
    /// Applies the item's ACLs either to the file itself or, with applyToDrive, to a File object
    /// whose Id is the drive id, titled with the user's given name; the last argument to
    /// ApplyPermissions is true only for the drive in shared drive mode.
    /// </summary>
    private Dictionary<string, PermissionRecord> ApplySharedDrivePermissions(InternalDocument documentInfo,
        File file, string targetOwner, string owner, DriveService service, bool applyToDrive)
    {
        logger.Debug(StringLookup.bpk(-1515330284), documentInfo.Id, applyToDrive);
        File target;
        if (!applyToDrive)
        {
            target = file;
        }
        else
        {
            target = new File
            {
                Id = DefaultFolderName,
                Title = _user.GivenName,
                MimeType = file.MimeType
            };
        }

        var aclItems = BuildAclItems(documentInfo);
        return ApplyPermissions(documentInfo, target, targetOwner, owner, service, aclItems,
            UseDomainAdmin && applyToDrive);
    }

    /// <summary>
    /// Copies the source file into the destination, with up to GMailRetryCount attempts; a count of
    /// 0 fails at once. A null copy result (500, 503 or some 403 replies) waits and removes partial
    /// copies before the next attempt. A copy whose title, description and source id property match
    /// is returned; otherwise its properties are patched by UpdateFileProperties.
    /// </summary>
    private File CreateDocumentOnDriveClone(InternalDocument documentInfo, File metadata, DriveService service)
    {
        logger.Debug(Constants.DebugCreatingClonedDocument, documentInfo.Id);

        try
        {
            for (var retryAttemp = 0; retryAttemp < _configuration.GMailRetryCount; retryAttemp++)
            {
                var itemUniqueId = Guid.NewGuid().ToString();

                var file = new File
                {
                    Description = metadata.Description,
                    Properties = metadata.Properties,
                    Labels = metadata.Labels,
                    Title = metadata.Title,
                    WritersCanShare = metadata.WritersCanShare,
                    Parents = new List<ParentReference>
                    {
                        new ParentReference
                        {
                            // The copy is placed under root and moved later, as the existing
                            // comment says.
                            Id =
                                Constants.Root //Ensure that created file will not be added to a folder but as an orphan to be moved and checked later
                        }
                    }
                };
                var request = service.Files.Copy(file, documentInfo.OriginalLocation);
                request.SupportsAllDrives = UseDomainAdmin || documentInfo.IsTeamDriveItem;
                var createdFile = ExecuteCreateRequest(documentInfo, request);

                if (createdFile == null)
                {
                    logger.Warn(Constants.WarnAppAttemptedFailedRetry, documentInfo.Id, itemUniqueId,
                        documentInfo.Title);
                    // Blocks the current thread for 2000 ms plus a random multiple of 100 ms
                    // before searching for partial copies.
                    System.Threading.Thread.CurrentThread.Join(2000 + SafeRandom.Next(1, 21) * 100);
                    // The title is escaped for the query so quotes and backslashes in names do not
                    // break it.
                    var query = string.Format(Constants.QueryExistTeamDriveCopyWithProperties,
                        EscapeQueryValue(documentInfo.Title));

                    if (!FindAndRemoveExistingFileOnRetry(documentInfo, service, query))
                    {
                        logger.Warn(Constants.WarnAttemtpToRemoveExistingFileOnRetryFailed, query);
                    }

                    continue;
                }

                if (metadata.Title == createdFile.Title &&
                    metadata.Description == createdFile.Description &&
                    createdFile.Properties != null)
                {
                    if (createdFile.Properties.FirstOrDefault(i =>
                            i.Key == Constants.MigrationSourceIdProperty) != null)
                    {
                        logger.Debug(Constants.DebugJsonExportId,
                            documentInfo.Id,
                            createdFile.Id);
                        return createdFile;
                    }
                }

                logger.Debug(Constants.DebugApiAttemptToCreateFailedProperties,
                    documentInfo.Id,
                    createdFile.Id);
                return UpdateFileProperties(service, metadata, createdFile);
            }

            throw new GoogleImporterException(Constants.MessageOperationCancelCausedByACopyDocFailure);
        }
        catch (Exception exception)
        {
            logger.Warn(StringLookup.bpk(-1515324668), documentInfo.Id, exception.Message);
            throw;
        }
    }

    /// <summary>
    /// Escapes a value for a Drive query string: backslashes are doubled first, then apostrophes
    /// are escaped, so O'Brien becomes O\'Brien; null becomes an empty string.
    /// </summary>
    private static string EscapeQueryValue(string value)
    {
        return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
    }

    /// <summary>
    /// Re-patches title, description, labels, sharing and properties onto a copy, up to five times,
    /// until title and description match and the source id property is present. The counter
    /// reaching 5 ends the loop, and a count of 5 raises GoogleImporterException.
    /// </summary>
    private File UpdateFileProperties(DriveService service, File metadata, File createdFile)
    {
        var retryAttemp = 0;
        while (true)
        {
            createdFile.Description = metadata.Description;
            createdFile.Properties = metadata.Properties;
            createdFile.Labels = metadata.Labels;
            createdFile.Title = metadata.Title;
            createdFile.WritersCanShare = metadata.WritersCanShare;
            var request = service.Files.Patch(createdFile, createdFile.Id);
            request.ETagAction = ETagAction.Ignore;
            request.SupportsAllDrives = UseDomainAdmin;
            createdFile = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, createdFile.Id, -1,
                null, ScopeMessageType.Unknown, null, StringLookup.bpk(-1515324594));
            retryAttemp++;
            if (retryAttemp >= 5)
            {
                break;
            }

            if (metadata.Title != createdFile.Title)
            {
                continue;
            }

            if (metadata.Description != createdFile.Description)
            {
                continue;
            }

            if (createdFile.Properties != null &&
                createdFile.Properties.FirstOrDefault(i =>
                    i.Key == Constants.MigrationSourceIdProperty) != null)
            {
                break;
            }
        }

        if (retryAttemp == 5)
        {
            throw new GoogleImporterException(Constants.MessageOperationCancelCausedByACopyDocFailure);
        }

        return createdFile;
    }

    /// <summary>
    /// Creates a shortcut as a new file. It requires shortcut details, sets the looked-up MIME type
    /// and parent, and for targets inside the migration points the shortcut at the target's
    /// destination id. The source target id and target hash are stored as private properties.
    /// </summary>
    private File CreateShortcut(InternalDocument documentInfo, File metadata, DriveService service, string parentId)
    {
        logger.Debug(StringLookup.bpk(-1515324514), documentInfo.Id);
        if (metadata?.ShortcutDetails == null)
        {
            throw new GoogleImporterException(StringLookup.bpk(-1515324477) + documentInfo.Id +
                                              StringLookup.bpk(-1515394639));
        }

        metadata.MimeType = StringLookup.bpk(-1515452012);
        metadata.WritersCanShare = null;
        if (!string.IsNullOrEmpty(parentId))
        {
            metadata.Parents = new List<ParentReference> { new ParentReference { Id = parentId } };
        }

        if (!documentInfo.IsTargetFileExternal)
        {
            File targetFile = null;
            // With cached mappings the stored destination of the target is fetched first; a 404
            // leaves it null.
            if (_configuration.UseCachedItemMappings)
            {
                logger.Debug(StringLookup.bpk(-1515451973), documentInfo.TargetFileId);
                var mapping = new InternalDriveFileMapping(_configuration) { Id = documentInfo.TargetFileId };
                if (mapping.Load(documentInfo.TargetFileId))
                {
                    var getRequest = service.Files.Get(mapping.DestinationId);
                    getRequest.SupportsAllDrives = UseDomainAdmin;
                    targetFile = getRequest.ExecuteWithRetry(_configuration,
                        new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null,
                        mapping.DestinationId, -1, null, ScopeMessageType.Unknown, null,
                        StringLookup.bpk(-1515324430));
                }
            }

            if (targetFile == null)
            {
                logger.Debug(StringLookup.bpk(-1515452369), documentInfo.TargetFileId);
                // Otherwise the target is searched by its source id; the lambda throws while it is
                // not found, so RetryExecuter keeps looking until its limit.
                RetryExecuter.Execute(() =>
                {
                    targetFile = FindExistingExport(documentInfo.TargetFileId, service, DefaultFolderName, true, true,
                        null, null);
                    if (targetFile == null)
                    {
                        throw new GoogleImporterException(StringLookup.bpk(-1515440536) + documentInfo.Id +
                                                          StringLookup.bpk(-1515440493) + documentInfo.TargetFileId +
                                                          StringLookup.bpk(-1515440458));
                    }
                }, StringLookup.bpk(-1515444725), false, false);
            }

            metadata.ShortcutDetails.TargetId = targetFile.Id;
        }

        ListExtentions.AddAll(metadata.Properties,
            GooglePropertyUtil.CreateSplitProperties(StringLookup.bpk(-1515324917), documentInfo.TargetFileId));
        metadata.Properties.Add(new Property
        {
            Key = StringLookup.bpk(-1515431039),
            Value = documentInfo.TargetFileHash,
            Visibility = StringLookup.bpk(-1515396666)
        });

        var insertRequest = service.Files.Insert(metadata);
        insertRequest.SupportsAllDrives = UseDomainAdmin;
        return ExecuteCreateRequest(documentInfo, insertRequest);
    }

    /// <summary>
    /// Runs a create or copy request. 500 and 503 return null so the caller retries; a 403 whose
    /// full message contains the looked-up text becomes a FailMigrationException, which ends the
    /// migration of the item; any other 403 also returns null; other API errors are rethrown.
    /// </summary>
    private File ExecuteCreateRequest(InternalDocument documentInfo, DriveBaseServiceRequest<File> request)
    {
        File createdFile = null;
        try
        {
            createdFile = request.ExecuteWithRetry(_configuration,
                new List<HttpStatusCode>
                {
                    HttpStatusCode.InternalServerError, HttpStatusCode.ServiceUnavailable, HttpStatusCode.Forbidden
                },
                ReturnBehaviour.Throw, documentInfo.Id, -1, null, ScopeMessageType.Unknown, null,
                StringLookup.bpk(-1515324874));
        }
        catch (GoogleApiException exception)
        {
            if (exception.HttpStatusCode == HttpStatusCode.InternalServerError ||
                exception.HttpStatusCode == HttpStatusCode.ServiceUnavailable)
            {
                return null;
            }

            if (exception.HttpStatusCode == HttpStatusCode.Forbidden)
            {
                if (GoogleApiExceptionExtensions.GetFullErrorMessage(exception)
                    .Contains(StringLookup.bpk(-1515324861)))
                {
                    throw new FailMigrationException(exception.Message, exception);
                }
            }
            else
            {
                throw;
            }
        }

        return createdFile;
    }

    /// <summary>
    /// Lists files matching query, in the shared drive's corpus or the user's, and deletes those
    /// without the source id property, i.e. copies not completed by a previous attempt. Returns
    /// true when at least one was deleted; a 404 on delete is tolerated.
    /// </summary>
    private bool FindAndRemoveExistingFileOnRetry(InternalDocument documentInfo, DriveService service,
        string query)
    {
        var removed = false;
        var request = service.Files.List();
        request.SupportsAllDrives = UseDomainAdmin;
        request.IncludeItemsFromAllDrives = UseDomainAdmin;
        request.Corpora = UseDomainAdmin ? StringLookup.bpk(-1515432356) : StringLookup.bpk(-1515429342);
        request.DriveId = UseDomainAdmin ? DefaultFolderName : null;
        request.Q = string.Format(StringLookup.bpk(-1515324833), query);
        request.Fields = StringLookup.bpk(-1515324821);
        var files = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null,
            ScopeMessageType.Unknown, null, StringLookup.bpk(-1515324769));

        if (files != null && files.Items != null && files.Items.Count > 0)
        {
            logger.Debug(StringLookup.bpk(-1515324747), files.Items.Count, documentInfo.Id);
            foreach (var file in files.Items.Where(i => i.Properties == null ||
                                                         i.Properties.FirstOrDefault(p =>
                                                             p.Key.Equals(Constants.MigrationSourceIdProperty)) ==
                                                         null))
            {
                logger.Debug(StringLookup.bpk(-1515324683), documentInfo.Id, file.Id);
                var deleteRequest = service.Files.Delete(file.Id);
                deleteRequest.SupportsAllDrives = UseDomainAdmin;
                deleteRequest.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
                    ReturnBehaviour.Null, file.Id, -1, null, ScopeMessageType.Unknown, null,
                    StringLookup.bpk(-1515324769));
                removed = true;
            }
        }

        return removed;
    }

    /// <summary>
    /// Returns the first owner's email, or reads the ACL as the operator to find the owner when the
    /// file lists none.
    /// </summary>
    private string GetDocumentOwner(File file, string operatorAccount)
    {
        var parentIds = new List<string>();
        var owner = GetFirstOwnerEmail(file);
        if (string.IsNullOrEmpty(owner))
        {
            logger.Debug(StringLookup.bpk(-1515325124), file.Id, operatorAccount);
            AclReader.ReadAcl(ServiceFactory.Drive(operatorAccount), file.Id, ref owner, ref parentIds,
                UseDomainAdmin, false);
        }

        return owner;
    }

    /// <summary>
    /// Creates the shared drive item. Same domain with move: permissions marked unknown are deleted
    /// from the source and the source item itself is moved into the parent, leaving copied false.
    /// Otherwise a copy is made, by the source owner in the same domain, the operator is granted
    /// owner on it when the owner differs, and the copy is moved; copied becomes true.
    /// </summary>
    private File CreateSharedDriveDocument(InternalDocument documentInfo, File metadata, DriveService service,
        PathChangeTracker parents, string operatorAccount, bool sameDomain, bool copyWithinDomain, out bool copied)
    {
        copied = false;
        logger.Debug(StringLookup.bpk(-1515325053), documentInfo.Id, sameDomain,
            _configuration.TeamDriveDomainMigrationOperation);

        if (sameDomain && !copyWithinDomain)
        {
            if (documentInfo.UnknownPermissionIds != null && documentInfo.UnknownPermissionIds.Count > 0)
            {
                logger.Debug(StringLookup.bpk(-1515324988), documentInfo.UnknownPermissionIds.Count,
                    documentInfo.OriginalLocation);
                var deleteRequests = new List<PermissionsResource.DeleteRequest>();
                foreach (var permissionId in documentInfo.UnknownPermissionIds)
                {
                    var deleteRequest = service.Permissions.Delete(documentInfo.OriginalLocation, permissionId);
                    deleteRequest.SupportsAllDrives = UseDomainAdmin;
                    deleteRequests.Add(deleteRequest);
                }

                ExecuteDeleteBatch(deleteRequests, service, documentInfo.OriginalLocation);
            }

            return MoveToParent(documentInfo.OriginalLocation, service, parents.GetCurrentName());
        }

        var copyService = sameDomain ? ServiceFactory.Drive(documentInfo.OwnerEmail) : service;
        var copy = CreateDocumentOnDriveClone(documentInfo, metadata, copyService);
        if (sameDomain && documentInfo.OwnerEmail != operatorAccount)
        {
            logger.Debug(StringLookup.bpk(-1515324943), operatorAccount);
            var insertRequest = copyService.Permissions.Insert(new Permission
            {
                Value = operatorAccount,
                Role = Constants.Owner,
                Type = StringLookup.bpk(-1515396641)
            }, copy.Id);
            insertRequest.SendNotificationEmails = false;
            insertRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, copy.Id, -1, null,
                ScopeMessageType.Unknown, null, StringLookup.bpk(-1515325384));
        }

        copied = true;
        return MoveToParent(copy.Id, service, parents.GetCurrentName());
    }

    /// <summary>
    /// Replaces the item's parents with parentId and returns the updated item; an empty parent id
    /// returns null without any request.
    /// </summary>
    private File MoveToParent(string fileId, DriveService service, string parentId)
    {
        if (!string.IsNullOrEmpty(parentId))
        {
            logger.Debug(StringLookup.bpk(-1515325352), fileId, parentId);
            var request = service.Files.Patch(new File
            {
                Parents = new List<ParentReference> { new ParentReference { Id = parentId } }
            }, fileId);
            request.SupportsAllDrives = UseDomainAdmin;
            return request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null,
                ScopeMessageType.Unknown, null, StringLookup.bpk(-1515325291));
        }

        return null;
    }

    /// <summary>
    /// Creates or reuses the destination folder and returns it, with owner set to the account that
    /// acted. An earlier export found by source id is reused and optionally post-processed; a new
    /// folder gets ACLs according to mode and folder model, is moved under its parents and is
    /// patched for star, title, description and date. The mapping is saved in both cases.
    /// </summary>
    private File CreateFolder(InternalDocument documentInfo, PathChangeTracker parents, string operatorAccount,
        out string owner)
    {
        logger.Debug(StringLookup.bpk(-1515325265), documentInfo.Title, documentInfo.Id);
        var labels = new File.LabelsData();
        // The starred label is set at creation only for own folders; a later patch stars any
        // starred folder regardless.
        if (documentInfo.IsOwnDocument)
        {
            labels.Starred = documentInfo.IsStarred;
        }

        var folderOwner = ResolveOwnerForImport(documentInfo, operatorAccount, AllowAlternateOrListedUsers());
        DriveService ownerService;
        // Same choice as for files: the operator creates own folders, owners that are not cached
        // users, or an owner equal to the operator.
        if (documentInfo.IsOwnDocument || !CachedUsers.ContainsKey(folderOwner) ||
            folderOwner.Equals(operatorAccount))
        {
            ownerService = ServiceFactory.Drive(operatorAccount);
            owner = operatorAccount;
            folderOwner = operatorAccount;
            documentInfo.IsOwnDocument = true;
            logger.Debug(StringLookup.bpk(-1515325198), operatorAccount, documentInfo.IsOwnDocument,
                CachedUsers.ContainsKey(folderOwner), folderOwner.Equals(operatorAccount));
        }
        else
        {
            ownerService = ServiceFactory.Drive(folderOwner);
            owner = folderOwner;
            logger.Debug(StringLookup.bpk(-1515323502), folderOwner);
        }

        File folder;
        logger.Debug(StringLookup.bpk(-1515323449), documentInfo.OriginalLocation, documentInfo.Id);
        var existing = FindExistingExport(documentInfo.OriginalLocation, ownerService, DefaultFolderName, true, true,
            null, null);
        if (existing != null)
        {
            folder = existing;
            if (!_configuration.SkipPostProcessingOfExistingItems)
            {
                UpdateExistingDocument(documentInfo, parents, existing, folderOwner);
            }
        }
        else
        {
            logger.Debug(StringLookup.bpk(-1515323893), documentInfo.Id);
            var insertRequest = ownerService.Files.Insert(BuildFolderMetadata(documentInfo, parents, labels));
            insertRequest.SupportsAllDrives = UseDomainAdmin;
            folder = insertRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null,
                ScopeMessageType.Unknown, null, StringLookup.bpk(-1515323817));

            Dictionary<string, PermissionRecord> permissions;
            // ACLs are applied outside shared drive mode, or in it unless the folder model is
            // None; the SharedDrive model applies them to the drive instead of the folder.
            if (!UseDomainAdmin ||
                _configuration.TeamDriveFolderPermissions != GoogleSharedDriveFolderPermissionsModel.None)
            {
                logger.Debug(StringLookup.bpk(-1515323788), documentInfo.Id);
                File target;
                if (!UseDomainAdmin ||
                    _configuration.TeamDriveFolderPermissions != GoogleSharedDriveFolderPermissionsModel.SharedDrive)
                {
                    target = folder;
                }
                else
                {
                    target = new File
                    {
                        Id = DefaultFolderName,
                        Title = _user.GivenName,
                        MimeType = folder.MimeType
                    };
                }

                var aclItems = BuildAclItems(documentInfo);
                permissions = ApplyPermissions(documentInfo, target, folderOwner, owner, ownerService, aclItems,
                    UseDomainAdmin && _configuration.TeamDriveFolderPermissions ==
                    GoogleSharedDriveFolderPermissionsModel.SharedDrive);
            }
            else
            {
                permissions = new Dictionary<string, PermissionRecord>();
            }

            logger.Trace(StringLookup.bpk(-1515323740), folder.Id, documentInfo.Id);
            var moved = false;
            folder = MoveDocument(ServiceFactory.Drive(operatorAccount), parents, folder, operatorAccount, ref moved);
            if (moved && !UseDomainAdmin)
            {
                logger.Trace(StringLookup.bpk(-1515323703), folder.Id);
                var aclItems = BuildAclItems(documentInfo);
                SyncPermissions(folderOwner, folder, ownerService, permissions, aclItems);
            }

            var updateNeeded = false;
            var itemUpdateBody = new File { Id = folder.Id };
            if (documentInfo.IsStarred)
            {
                itemUpdateBody.Labels = new File.LabelsData { Starred = true };
                updateNeeded = true;
            }

            // Title and description are compared with the created folder and patched only where
            // they differ.
            if (folder.Title != documentInfo.Title)
            {
                itemUpdateBody.Title = documentInfo.Title;
                updateNeeded = true;
            }

            if (folder.Description != documentInfo.Description)
            {
                itemUpdateBody.Description = documentInfo.Description;
                updateNeeded = true;
            }

            if (_configuration.ImportGooglePreserveDocumentDate)
            {
                updateNeeded = true;
                itemUpdateBody.ModifiedDateDateTimeOffset = documentInfo.LastModified;
            }

            if (updateNeeded)
            {
                ModifyFile(itemUpdateBody, ServiceFactory.Drive(operatorAccount), false);
            }
        }

        SaveFileMapping(documentInfo, folder.Id);
        return folder;
    }

    /// <summary>
    /// Builds folder metadata with the looked-up folder MIME type and the same hash, version and
    /// source id properties as files. A parent is set only in shared drive mode; in My Drive the
    /// folder is created without one and moved by MoveDocument.
    /// </summary>
    private File BuildFolderMetadata(InternalDocument documentInfo, PathChangeTracker parents,
        File.LabelsData labels)
    {
        List<ParentReference> parentReferences = null;
        if (!string.IsNullOrEmpty(parents.GetCurrentName()))
        {
            parentReferences = new List<ParentReference> { new ParentReference { Id = parents.GetCurrentName() } };
        }

        var folder = new File
        {
            Title = documentInfo.Title,
            MimeType = StringLookup.bpk(-1515433400),
            Description = documentInfo.Description,
            Labels = labels,
            Properties = new List<Property>
            {
                new Property
                {
                    Key = StringLookup.bpk(-1515431058), Value = documentInfo.Hash,
                    Visibility = StringLookup.bpk(-1515396666)
                },
                new Property
                {
                    Key = StringLookup.bpk(-1515451749), Value = VersionHelper.GetAppVersionString(),
                    Visibility = StringLookup.bpk(-1515396666)
                }
            },
            Parents = UseDomainAdmin ? parentReferences : null
        };

        ListExtentions.AddAll(folder.Properties,
            GooglePropertyUtil.CreateSplitProperties(Constants.MigrationSourceIdProperty,
                documentInfo.OriginalLocation));
        return folder;
    }

    /// <summary>
    /// Resolves destination parents for a Drive file. MyFiles uses only the default folder, Any the
    /// collection folder then the default folder, Default the collection folder followed by mapped
    /// parents, any other type only mapped parents. MoveDocument later moves to GetCurrentName and
    /// puts shortcuts in GetPreviousNames.
    /// </summary>
    private PathChangeTracker BuildParentFolders(InternalDocument documentInfo)
    {
        var parents = new PathChangeTracker();
        switch (_configuration.DocumentsCollectionType)
        {
            case DocumentCollectionType.MyFiles:
                parents.TrackName(DefaultFolderName, ParentFolderKind.Folder);
                return parents;
            case DocumentCollectionType.Any:
                if (GetCollectionFolderId() != null)
                {
                    parents.TrackName(collectionFolderId, ParentFolderKind.Collection);
                }

                parents.TrackName(DefaultFolderName, ParentFolderKind.Folder);
                return parents;
            case DocumentCollectionType.Default:
                if (GetCollectionFolderId() != null)
                {
                    parents.TrackName(collectionFolderId, ParentFolderKind.Collection);
                }

                break;
        }

        // Parents are visited from last to first; root becomes the default folder, others are
        // taken from stored mappings, and an unmapped parent is only logged.
        for (var index = documentInfo.ParentFolders.Count - 1; index >= 0; index--)
        {
            var parentId = documentInfo.ParentFolders[index];
            if (parentId.Equals(Constants.Root))
            {
                parents.TrackName(DefaultFolderName, ParentFolderKind.Folder);
            }
            else
            {
                var mapping = new InternalDriveFileMapping(_configuration) { Id = parentId };
                if (mapping.Load(parentId))
                {
                    parents.TrackName(mapping.DestinationId, ParentFolderKind.Folder);
                }
                else
                {
                    logger.Warn(StringLookup.bpk(-1515323654), parentId, documentInfo.Id);
                }
            }
        }

        return parents;
    }

    /// <summary>
    /// Returns the id of the collection folder, searching folders for an exact title match and
    /// creating one when none is found. The result is cached; any failure is logged and returns
    /// null without caching, so a later call tries again.
    /// </summary>
    private string GetCollectionFolderId()
    {
        lock (collectionFolderLock)
        {
            if (collectionFolderId != null)
            {
                return collectionFolderId;
            }

            try
            {
                var service = ServiceFactory.Drive(AdminEmail);
                var listRequest = service.Files.List();
                listRequest.MaxResults = _configuration.ImportGoogleDriveMaxItems;
                listRequest.Q = string.Format(StringLookup.bpk(-1515324058), StringLookup.bpk(-1515433400));
                var files = listRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1,
                    null, ScopeMessageType.Unknown, null, StringLookup.bpk(-1515323993));

                foreach (var file in files.Items)
                {
                    if (file.Title.Equals(_configuration.DocumentsCollectionName))
                    {
                        collectionFolderId = file.Id;
                        return collectionFolderId;
                    }
                }

                var insertRequest = service.Files.Insert(new File
                {
                    Title = _configuration.DocumentsCollectionName,
                    MimeType = StringLookup.bpk(-1515433400)
                });
                collectionFolderId = insertRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default,
                    null, -1, null, ScopeMessageType.Unknown, null, StringLookup.bpk(-1515323993)).Id;
                return collectionFolderId;
            }
            catch (Exception exception)
            {
                logger.Warn(StringLookup.bpk(-1515323964), _configuration.DocumentsCollectionName,
                    exception.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// Migrates a folder on the destination path as AdminEmail and registers the document in
    /// destinationFolders under the returned destination id.
    /// </summary>
    protected override string CreateDestinationPathFolder(InternalDocument documentInfo)
    {
        var dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalDocument), _userId, true);
        var folderId = EnsureFolderMigrated(documentInfo, dbAccess, destinationFolders, AdminEmail);
        destinationFolders.Add(folderId, documentInfo);
        return folderId;
    }

    /// <summary>
    /// Returns the destination id of a folder, creating or reusing it once. The mappings check is
    /// repeated under the per-item lock; parent folders are ensured first through
    /// BuildFolderParents, which calls back into this method for parents in folders. The owner is
    /// recorded for GetFolderOwnerService and a result is saved.
    /// </summary>
    internal string EnsureFolderMigrated(InternalDocument documentInfo, IDbAccess dbAccess,
        Dictionary<string, InternalDocument> folders, string operatorAccount)
    {
        if (mappings.ContainsKey(documentInfo.Id))
        {
            return mappings[documentInfo.Id];
        }

        if (UseDomainAdmin)
        {
            // In shared drive mode every folder is treated as own, so the operator creates it.
            documentInfo.IsOwnDocument = true;
        }

        using (var _ = globalLockManager.AquireLock(documentInfo, operatorAccount, _configuration.MigrationPlatform))
        {
            if (mappings.ContainsKey(documentInfo.Id))
            {
                return mappings[documentInfo.Id];
            }

            var parentFolders = BuildFolderParents(documentInfo, dbAccess, folders, operatorAccount);
            logger.Debug(StringLookup.bpk(-1515324370), parentFolders.GetCurrentName(),
                parentFolders.GetPreviousNames().Count, documentInfo.Title, documentInfo.Id);

            var aclExportStatus = 200;
            operatorAccount = ResolveOperatorAccount(documentInfo, operatorAccount, AllowAlternateOrListedUsers());

            var tracker = new InternalDriveFileMapping(_configuration) { Id = documentInfo.OriginalLocation };
            File response;
            string owner;

            // As for files, a stored mapping is used only when cached mappings are on; a missing
            // or foreign-drive destination leads to a new folder.
            if (!_configuration.UseCachedItemMappings || !tracker.Load(documentInfo.OriginalLocation))
            {
                logger.Debug(StringLookup.bpk(-1515324275), documentInfo.Title, documentInfo.Id);
                response = CreateFolder(documentInfo, parentFolders, operatorAccount, out owner);
            }
            else
            {
                logger.Debug(StringLookup.bpk(-1515324194), documentInfo.Title, documentInfo.Id,
                    tracker.DestinationId);
                response = GetExistingDestinationFile(documentInfo, operatorAccount, tracker.DestinationId);

                if (response == null)
                {
                    logger.Debug(StringLookup.bpk(-1515326642), documentInfo.Title, documentInfo.Id);
                    response = CreateFolder(documentInfo, parentFolders, operatorAccount, out owner);
                }
                else
                {
                    // A reused folder is reported with 201; its owner comes from post-processing
                    // or, when that is skipped, from GetDocumentOwner.
                    aclExportStatus = 201;
                    if (!_configuration.SkipPostProcessingOfExistingItems)
                    {
                        owner = UpdateExistingDocument(documentInfo, parentFolders, response, operatorAccount);
                    }
                    else
                    {
                        owner = GetDocumentOwner(response, operatorAccount);
                    }
                }
            }

            mappings[documentInfo.Id] = response.Id;
            alternateUserMinter[response.Id] = owner;

            ItemResultsHelper.TrackDocumentsIds(_configuration, _userId,
                response.Title, documentInfo.OriginalUriLocation,
                string.Format(Constants.DocumentExporterGoogleUriFormat, response.Id),
                owner, response.MimeType, response.Id,
                documentInfo.OriginalLocation);

            ItemResultsHelper.ProcessResults(_configuration, dbAccess, Statistics,
                new[] { new BatchResult(documentInfo.Id, aclExportStatus, Constants.Success, null, null, null) },
                MessageType.Document,
                new IImportMessage[] { new ImportMessageBase(documentInfo.Id, 0) }, _userId, false, false,
                documentInfo.IncrementItemStats);

            return response.Id;
        }
    }

    /// <summary>
    /// Fetches a stored destination item; a 404 returns null, and in shared drive mode an item in
    /// another drive also returns null.
    /// </summary>
    private File GetExistingDestinationFile(InternalDocument documentInfo, string operatorAccount,
        string destinationId)
    {
        var request = ServiceFactory.Drive(operatorAccount).Files.Get(destinationId);
        request.SupportsAllDrives = UseDomainAdmin;
        request.Fields = StringLookup.bpk(-1515326567);
        var file = request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
            ReturnBehaviour.Null, destinationId, -1, null, ScopeMessageType.Unknown, null,
            StringLookup.bpk(-1515326930));

        if (UseDomainAdmin && file != null && DefaultFolderName != file.DriveId)
        {
            logger.Debug(StringLookup.bpk(-1515326920), documentInfo.Id);
            file = null;
        }

        return file;
    }

    /// <summary>
    /// Outside shared drive mode, for own items that are not team drive items, the operating
    /// account becomes the item's import owner; an owner that is not a cached user throws. All
    /// other items keep the given account.
    /// </summary>
    private string ResolveOperatorAccount(InternalDocument documentInfo, string operatorAccount,
        bool allowAlternateUser)
    {
        if (!UseDomainAdmin && !documentInfo.IsTeamDriveItem && documentInfo.IsOwnDocument)
        {
            operatorAccount = ResolveOwnerForImport(documentInfo, operatorAccount, allowAlternateUser);
            if (!CachedUsers.ContainsKey(operatorAccount))
            {
                throw new GoogleImporterException(string.Format(StringLookup.bpk(-1515326811), operatorAccount));
            }
        }

        return operatorAccount;
    }

    /// <summary>
    /// Makes the item's permissions match its source ACLs. Public permissions are downgraded first
    /// where the destination does not allow them; owner permissions are skipped, permissions
    /// without a matching ACL are deleted, and matched ones are patched when roles differ. ACLs
    /// left unmatched are inserted unless they are owner or organizer roles or ShouldImportAcl
    /// rejects them.
    /// </summary>
    private void SyncDocumentPermissions(InternalDocument documentInfo, string operatorAccount, File file)
    {
        var aclList = BuildAclItems(documentInfo);
        GoogleDrivePermissionsHelper.DowngradePublicPermissionsIfNotAllowedAtDestination(operatorAccount,
            aclList, UserDriveChecker);
        var permissionRequest = ServiceFactory.Drive(operatorAccount).Permissions.List(file.Id);
        permissionRequest.SupportsAllDrives = UseDomainAdmin;
        var permissionList = permissionRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default,
            file.Id, -1, null, ScopeMessageType.Unknown, null, StringLookup.bpk(-1515326738));

        foreach (var permission in permissionList.Items)
        {
            if (GoogleDrivePermissionsHelper.IsOwnerPermission(permission))
            {
                logger.Debug(Constants.DebugSkippingDocumentOwnerPermission, permission.EmailAddress,
                    permission.Role, permission.Id);
                continue;
            }

            var acl = FindAclListMatch(aclList, permission);
            if (acl == null)
            {
                logger.Debug(Constants.DebugDeletedRemovedPermissionOnFile, file.Id,
                    permission.EmailAddress,
                    permission.Id);
                var deleteRequest = ServiceFactory.Drive(operatorAccount).Permissions.Delete(file.Id, permission.Id);
                deleteRequest.SupportsAllDrives = UseDomainAdmin;
                try
                {
                    deleteRequest.ExecuteWithRetry(_configuration,
                        new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null, null, -1, null,
                        ScopeMessageType.Unknown, null, StringLookup.bpk(-1515326738));
                }
                catch (Exception exception)
                {
                    logger.Warn(Constants.WarnFailedToRemovePermissionOnFile, permission.Id,
                        exception.Message);
                }

                continue;
            }

            // A matched ACL is removed from the list, so only unmatched ACLs reach the insert
            // loop.
            aclList.Remove(acl);

            if (acl.Role.Equals(permission.Role))
            {
                continue;
            }

            // Owner roles are never patched onto an existing permission.
            if (GoogleDrivePermissionsHelper.IsOwnerPermission(acl))
            {
                logger.Debug(StringLookup.bpk(-1515327420), acl.Role);
                continue;
            }

            logger.Trace(Constants.DebugUpdatePermreissionOnFileOrFolder, file.Id, acl.User, acl.Role,
                acl.Scope, acl.WithLink);

            PatchPermission(BuildPermission(acl.User, acl.Scope, acl.Role, acl.WithLink, null, false), file.Id,
                permission.Id, ServiceFactory.Drive(operatorAccount), false);
        }

        foreach (var acl in aclList)
        {
            Permission permissionToInsert = null;

            try
            {
                if (acl.Role.Equals(Constants.Organizer) ||
                    acl.Role.Equals(Constants.Owner) ||
                    !ShouldImportAcl(documentInfo, acl, operatorAccount, false))
                {
                    continue;
                }

                logger.Debug(Constants.DebugAddingMissingPermreissionOnFileOrFolder, file.Id,
                    acl.User, acl.Role);

                permissionToInsert = BuildPermission(acl.User, acl.Scope, acl.Role,
                    acl.WithLink, acl.ExpiryDate, false);

                InsertPermission(ServiceFactory.Drive(operatorAccount), file.Id,
                    permissionToInsert, false);
            }
            catch (Exception exception)
            {
                // A rejected share request is passed to HandleInvalidSharing; other insert
                // failures are logged and the loop continues.
                if (exception is GoogleInvalidSharingRequestException && permissionToInsert != null)
                {
                    HandleInvalidSharing(ServiceFactory.Drive(operatorAccount), file.Id,
                        false, permissionToInsert,
                        new Dictionary<string, PermissionRecord>(), acl.ExpiryDate, exception);
                }
                else
                {
                    logger.Warn(Constants.WarnPermissionAddFailiure, acl.User, acl.Role, file.Id,
                        exception.Message);
                }
            }
        }
    }

    /// <summary>
    /// Finds the ACL matching a permission: user and group types by email, the domain type by
    /// domain and WithLink, and one more type by comparing the ACL's User with the permission's
    /// Type string itself and WithLink. Any other type returns null, which SyncDocumentPermissions
    /// treats as a permission to delete.
    /// </summary>
    private static AclItem FindAclListMatch(List<AclItem> aclList, Permission permission)
    {
        AclItem match = null;
        if (StringLookup.bpk(-1515396641).Equals(permission.Type) ||
            StringLookup.bpk(-1515409354).Equals(permission.Type))
        {
            match = aclList.FirstOrDefault(i =>
                i.User.Equals(permission.EmailAddress, StringComparison.OrdinalIgnoreCase));
        }
        else if (StringLookup.bpk(-1515426262).Equals(permission.Type))
        {
            match = aclList.FirstOrDefault(i =>
                i.User.Equals(permission.Domain, StringComparison.OrdinalIgnoreCase) &&
                i.WithLink == permission.WithLink);
        }
        else if (StringLookup.bpk(-1515436859).Equals(permission.Type))
        {
            match = aclList.FirstOrDefault(i =>
                i.User.Equals(permission.Type, StringComparison.OrdinalIgnoreCase) &&
                i.WithLink == permission.WithLink);
        }

        return match;
    }

    /// <summary>
    /// Patches a file while setting its modified date and ignoring ETags; a 412 is listed with the
    /// throwing behaviour. Failures are logged and not thrown, so callers continue after a failed
    /// patch.
    /// </summary>
    private void ModifyFile(File file, DriveService driveService, bool supportsAllDrives)
    {
        try
        {
            logger.Debug(StringLookup.bpk(-1515450734), file.Id);
            var request = driveService.Files.Patch(file, file.Id);
            request.SetModifiedDate = true;
            request.SupportsAllDrives = supportsAllDrives || UseDomainAdmin;
            request.ETagAction = ETagAction.Ignore;
            request.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.PreconditionFailed },
                ReturnBehaviour.Throw, file.Id, -1, null, ScopeMessageType.Unknown, null,
                StringLookup.bpk(-1515450693));
        }
        catch (Exception exception)
        {
            logger.Warn(StringLookup.bpk(-1515450668), file.Id, exception.Message);
        }
    }

    /// <summary>
    /// Moves a file to the tracked current parent and adds shortcuts in the previous parents. When
    /// the parent changed, the file is fetched again and moved is set. On failure a 404 adds text
    /// to the message, and the error is rethrown unless failed folder moves are configured to be
    /// ignored.
    /// </summary>
    private File MoveDocument(DriveService driveService, PathChangeTracker parents, File file,
        string operatorAccount, ref bool moved)
    {
        var sharingScope = GetSharingScope(file);
        try
        {
            var parentChanged = MoveToTargetParent(file, operatorAccount, sharingScope, parents);
            foreach (var previousParent in parents.GetPreviousNames())
            {
                AddShortcutInParent(file, previousParent, operatorAccount);
            }

            if (parentChanged)
            {
                moved = true;
                var request = driveService.Files.Get(file.Id);
                request.SupportsAllDrives = UseDomainAdmin;
                return request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, file.Id, -1, null,
                    ScopeMessageType.Unknown, null, StringLookup.bpk(-1515325462));
            }

            return file;
        }
        catch (Exception exception)
        {
            var message = exception.Message;
            if (exception is GoogleApiException apiException && apiException.HttpStatusCode == HttpStatusCode.NotFound)
            {
                message += StringLookup.bpk(-1515325938);
            }

            logger.Warn(StringLookup.bpk(-1515325767), sharingScope, file.Id, parents.GetCurrentName(),
                StringUtil.GetListString(parents.GetPreviousNames().ToList()), message);

            if (!_configuration.GoogleImportIgnoreFailedFolderMoves)
            {
                throw;
            }

            return file;
        }
    }

    /// <summary>
    /// Puts the file under the current tracked parent and returns whether it changed. In shared
    /// drive mode the parents are patched and a failure is only warned about. In My Drive mode
    /// nothing happens when the operator owns the file and it is already there; otherwise AddParent
    /// is tried as the operator, then as the folder's owner, each account at most once per key.
    /// </summary>
    private bool MoveToTargetParent(File file, string operatorAccount, string sharingScope,
        PathChangeTracker parents)
    {
        var changed = false;
        logger.Trace(StringLookup.bpk(-1515326158), sharingScope, file.Id, parents.GetCurrentName(),
            string.Join(Constants.CommaSpace, file.Parents.Select(i => i.Id)));

        if (string.IsNullOrEmpty(parents.GetCurrentName()))
        {
            return changed;
        }

        if (UseDomainAdmin)
        {
            try
            {
                var patchBody = new File
                {
                    Parents = new[] { new ParentReference { Id = parents.GetCurrentName() } }
                };
                var request = ServiceFactory.Drive(operatorAccount).Files.Patch(patchBody, file.Id);
                request.SupportsAllDrives = UseDomainAdmin;
                request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, file.Id, -1, null,
                    ScopeMessageType.Unknown, null, StringLookup.bpk(-1515326041));
                changed = true;
            }
            catch
            {
                logger.Warn(StringLookup.bpk(-1515326022), file.Title, file.Id, parents.GetCurrentName());
            }
        }
        else
        {
            if (file.Owners != null && file.Owners.Count > 0 &&
                operatorAccount.Equals(file.Owners[0].EmailAddress, StringComparison.OrdinalIgnoreCase) &&
                file.Parents.FirstOrDefault(p =>
                    (p.IsRoot == true ? DefaultFolderName : p.Id) == parents.GetCurrentName()) != null)
            {
                logger.Trace(StringLookup.bpk(-1515326460), sharingScope, file.Id, parents.GetCurrentName());
                return changed;
            }

            // The key joins parent, file and account with a looked-up separator, e.g. parent P,
            // file F and account a give P, separator, F, separator, a; failed keys are cached.
            var verifyKey = parents.GetCurrentName() + StringLookup.bpk(-1515326371) + file.Id +
                            StringLookup.bpk(-1515326371) + operatorAccount;
            if (!aUserAclVerifyCache.Contains(verifyKey))
            {
                var service = ServiceFactory.Drive(operatorAccount);
                changed = AddParent(service, file, parents.GetCurrentName(), operatorAccount);
                if (!changed)
                {
                    aUserAclVerifyCache.Add(verifyKey);
                    string folderOwner;
                    service = GetFolderOwnerService(parents.GetCurrentName(), operatorAccount, out folderOwner);
                    if (!folderOwner.Equals(operatorAccount, StringComparison.OrdinalIgnoreCase))
                    {
                        var alternateKey = parents.GetCurrentName() + StringLookup.bpk(-1515326371) + file.Id +
                                           StringLookup.bpk(-1515326371) + folderOwner;
                        if (!aUserAclVerifyCache.Contains(alternateKey))
                        {
                            changed = AddParent(service, file, parents.GetCurrentName(), folderOwner);
                            if (!changed)
                            {
                                aUserAclVerifyCache.Add(alternateKey);
                            }
                        }
                    }
                }
            }
        }

        return changed;
    }

    /// <summary>
    /// Adds a shortcut to the file in parentId once per parent and file. It tries as the operator;
    /// on any exception it retries as the folder's owner when that differs, and otherwise the
    /// failure is dropped.
    /// </summary>
    private void AddShortcutInParent(File file, string parentId, string operatorAccount)
    {
        var shortcutKey = parentId + StringLookup.bpk(-1515326371) + file.Id;
        if (checkedDestinationFolders.Contains(shortcutKey))
        {
            return;
        }

        DriveService service;
        try
        {
            service = ServiceFactory.Drive(operatorAccount);
            CreateShortcutIfMissing(file, parentId, shortcutKey, service, operatorAccount);
        }
        catch (Exception exception)
        {
            string folderOwner;
            service = GetFolderOwnerService(parentId, operatorAccount, out folderOwner);
            if (!folderOwner.Equals(operatorAccount, StringComparison.OrdinalIgnoreCase))
            {
                logger.Warn(exception, StringLookup.bpk(-1515326363), parentId, file.Id, operatorAccount,
                    folderOwner);
                CreateShortcutIfMissing(file, parentId, shortcutKey, service, folderOwner);
            }
        }
    }

    /// <summary>
    /// Creates the shortcut only when no file with its key property exists, and marks the key as
    /// checked only after a successful create.
    /// </summary>
    private void CreateShortcutIfMissing(File file, string parentId, string shortcutKey, DriveService service,
        string account)
    {
        if (!ShortcutExists(service, shortcutKey))
        {
            logger.Trace(StringLookup.bpk(-1515326233), parentId, file.Id);
            if (CreateShortcutFile(service, file, parentId, shortcutKey, account) != null)
            {
                checkedDestinationFolders.Add(shortcutKey);
            }
        }
    }

    /// <summary>
    /// Searches for files with the private shortcut-key property equal to shortcutKey, through the
    /// base class's ListFilesByLocks.
    /// </summary>
    private bool ShortcutExists(DriveService service, string shortcutKey)
    {
        var properties = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>(StringLookup.bpk(-1515336921), shortcutKey)
        };
        var files = ListFilesByLocks(properties, service, StringLookup.bpk(-1515396666), null,
            StringLookup.bpk(-1515429342), StringLookup.bpk(-1515445505));
        logger.Trace(StringLookup.bpk(-1515336896), files.Count, StringLookup.bpk(-1515336921), shortcutKey);
        return CollectionHelpers.HasListElements(files);
    }

    /// <summary>
    /// Builds a shortcut that copies title, description, modified date, filename and labels of the
    /// target and stores the app version and shortcut key as private properties. A 403 is treated
    /// as a null result, so the caller does not mark the key as checked.
    /// </summary>
    private File CreateShortcutFile(DriveService service, File file, string parentId, string shortcutKey,
        string account)
    {
        var modified = file.ModifiedDateDateTimeOffset?.UtcDateTime;
        var shortcut = new File
        {
            Title = file.Title,
            Description = file.Description,
            ModifiedDateDateTimeOffset = modified.HasValue
                ? new DateTimeOffset(modified.Value)
                : (DateTimeOffset?)null,
            OriginalFilename = file.OriginalFilename,
            MimeType = StringLookup.bpk(-1515452012),
            Labels = file.Labels,
            Parents = new List<ParentReference> { new ParentReference { Id = parentId } },
            ShortcutDetails = new File.ShortcutDetailsData
            {
                TargetMimeType = file.MimeType,
                TargetId = file.Id
            },
            Properties = new List<Property>
            {
                new Property
                {
                    Key = StringLookup.bpk(-1515451749), Value = VersionHelper.GetAppVersionString(),
                    Visibility = StringLookup.bpk(-1515396666)
                },
                new Property
                {
                    Key = StringLookup.bpk(-1515336921), Value = shortcutKey,
                    Visibility = StringLookup.bpk(-1515396666)
                }
            }
        };

        logger.Trace(StringLookup.bpk(-1515336847), parentId, file.Title, file.Id, account);
        var insertRequest = service.Files.Insert(shortcut);
        insertRequest.SupportsAllDrives = UseDomainAdmin;
        var created = insertRequest.ExecuteWithRetry(_configuration,
            new List<HttpStatusCode> { HttpStatusCode.Forbidden }, ReturnBehaviour.Null, null, -1, null,
            ScopeMessageType.Unknown, null, StringLookup.bpk(-1515336741));
        logger.Trace(StringLookup.bpk(-1515336705),
            created != null ? StringLookup.bpk(-1515337105) : StringLookup.bpk(-1515328860), parentId, file.Title,
            file.Id, account);
        return created;
    }

    /// <summary>
    /// Adds parentId to the file with EnforceSingleParent and returns whether it worked; a 403
    /// returns false. On a 404 it logs whether the error names the new parent or any current
    /// parent; every error returns false.
    /// </summary>
    private bool AddParent(DriveService service, File file, string parentId, string account)
    {
        var currentParents = string.Join(Constants.CommaSpace, file.Parents.Select(i => i.Id));
        try
        {
            logger.Trace(StringLookup.bpk(-1515337089), currentParents, parentId, file.Title, file.Id, account);
            var request = service.Files.Update(new File(), file.Id);
            request.AddParents = parentId;
            request.EnforceSingleParent = true;
            request.SupportsAllDrives = UseDomainAdmin;
            var success = request.ExecuteWithRetry(_configuration,
                new List<HttpStatusCode> { HttpStatusCode.Forbidden }, ReturnBehaviour.Null, file.Id, -1, null,
                ScopeMessageType.Unknown, null, StringLookup.bpk(-1515336971)) != null;
            logger.Trace(StringLookup.bpk(-1515337460),
                success ? StringLookup.bpk(-1515337105) : StringLookup.bpk(-1515328860), currentParents, parentId,
                file.Title, file.Id, account);
            return success;
        }
        catch (GoogleApiException exception)
        {
            var details = GoogleApiExceptionExtensions.GetFullErrorMessage(exception);
            if (exception.HttpStatusCode == HttpStatusCode.NotFound)
            {
                if (details.Contains(parentId))
                {
                    logger.Debug(StringLookup.bpk(-1515337333), currentParents, parentId, file.Title, file.Id,
                        account);
                }

                foreach (var missingParent in currentParents.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                             .Where(i => details.Contains(i)))
                {
                    logger.Debug(StringLookup.bpk(-1515337697), missingParent, parentId, file.Title, file.Id,
                        account);
                }
            }

            logger.Warn(StringLookup.bpk(-1515337566), currentParents, parentId, file.Title, file.Id, details);
            return false;
        }
        catch (Exception exception)
        {
            logger.Warn(StringLookup.bpk(-1515337566), currentParents, parentId, file.Title, file.Id,
                exception.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns a Drive service for the folder's recorded owner, or for the operator when no owner
    /// was recorded.
    /// </summary>
    private DriveService GetFolderOwnerService(string folderId, string operatorAccount, out string folderOwner)
    {
        if (alternateUserMinter.ContainsKey(folderId))
        {
            logger.Trace(StringLookup.bpk(-1515335918), folderId, alternateUserMinter[folderId]);
            folderOwner = alternateUserMinter[folderId];
        }
        else
        {
            logger.Trace(StringLookup.bpk(-1515335836), folderId, operatorAccount);
            folderOwner = operatorAccount;
        }

        return ServiceFactory.Drive(folderOwner);
    }

    /// <summary>
    /// Resolves parent destinations for a folder, visiting ParentFolders from last to first. Null
    /// or root becomes the default folder, a folder in folders is migrated recursively first,
    /// otherwise a stored mapping or an earlier export found by source id is used; a parent found
    /// nowhere is logged and skipped.
    /// </summary>
    private PathChangeTracker BuildFolderParents(InternalDocument documentInfo, IDbAccess dbAccess,
        Dictionary<string, InternalDocument> folders, string operatorAccount)
    {
        logger.Debug(StringLookup.bpk(-1515335754), documentInfo.Title, documentInfo.Id,
            string.Join(Constants.CommaSpace, documentInfo.ParentFolders));
        var parents = new PathChangeTracker();
        for (var index = documentInfo.ParentFolders.Count - 1; index >= 0; index--)
        {
            var parentId = documentInfo.ParentFolders[index];
            if (parentId == null || parentId.Equals(Constants.Root))
            {
                parents.TrackName(DefaultFolderName, ParentFolderKind.Folder);
                logger.Trace(StringLookup.bpk(-1515336162), documentInfo.Title, documentInfo.Id, DefaultFolderName);
            }
            else if (folders.ContainsKey(parentId))
            {
                var destinationId = EnsureFolderMigrated(folders[parentId], dbAccess, folders, operatorAccount);
                if (destinationId != null)
                {
                    parents.TrackName(destinationId, ParentFolderKind.Folder);
                    logger.Trace(StringLookup.bpk(-1515336082), documentInfo.Title, documentInfo.Id, destinationId);
                }
            }
            else
            {
                logger.Debug(StringLookup.bpk(-1515335995), parentId);
                var mapping = new InternalDriveFileMapping(_configuration) { Id = parentId };
                if (mapping.Load(parentId))
                {
                    parents.TrackName(mapping.DestinationId, ParentFolderKind.Folder);
                }
                else
                {
                    logger.Debug(StringLookup.bpk(-1515336418), parentId);
                    var service = ServiceFactory.Drive(operatorAccount);
                    var existing = FindExistingExport(parentId, service, DefaultFolderName, true, true, null, null);
                    if (existing != null)
                    {
                        parents.TrackName(existing.Id, ParentFolderKind.Folder);
                    }
                    else
                    {
                        logger.Debug(StringLookup.bpk(-1515336344), parentId);
                    }
                }
            }
        }

        return parents;
    }

    /// <summary>
    /// Checks the ACL entry of email on the source item. No entry returns false with needsOwnership
    /// false. In the same domain only owner or organizer counts, and a lower role sets
    /// needsOwnership; across domains any entry counts.
    /// </summary>
    private bool HasRequiredAccess(InternalDocument documentInfo, DriveService service, string email,
        bool sameDomain, out bool needsOwnership)
    {
        needsOwnership = false;
        string owner = null;
        var acl = AclReader.ReadAcl(service, documentInfo.OriginalLocation, ref owner, UseDomainAdmin)
            .FirstOrDefault(i => email.Equals(i.User, StringComparison.OrdinalIgnoreCase));
        if (acl == null)
        {
            return false;
        }

        if (sameDomain)
        {
            needsOwnership = !Constants.Owner.Equals(acl.Role) && !Constants.Organizer.Equals(acl.Role);
            return !needsOwnership;
        }

        return true;
    }

    /// <summary>
    /// Decides whether an address may receive a permission. Empty or malformed addresses fail and
    /// global mode accepts every well-formed one; a group scope needs the address in groupMembers,
    /// and any other scope needs a cached user with Drive enabled unless allowExternal is true.
    /// </summary>
    private bool IsValidMigrationUser(string email, string scope, bool allowExternal)
    {
        if (string.IsNullOrEmpty(email))
        {
            return false;
        }

        if (!StringUtil.IsValidEmail(email))
        {
            logger.Debug(StringLookup.bpk(-1515336293), email);
            return false;
        }

        if (globalMigrationMode)
        {
            logger.Debug(StringLookup.bpk(-1515336217), email);
            return true;
        }

        if (scope.Equals(StringLookup.bpk(-1515409354)))
        {
            if (!groupMembers.Contains(email))
            {
                logger.Debug(StringLookup.bpk(-1515336680), email);
                return false;
            }
        }
        else if (!CachedUsers.ContainsKey(email) || !UserDriveChecker.ValidateUserHasDriveEnabled(email))
        {
            if (!allowExternal)
            {
                logger.Debug(StringLookup.bpk(-1515336591), email);
                return false;
            }
        }

        return true;
    }

    private bool AllowAlternateOrListedUsers()
    {
        return _configuration.ImportGoogleAllowAlternateUser || _configuration.GoogleMigrateItemsFromListedUsers;
    }

    private bool AllowAlternateUser()
    {
        return _configuration.ImportGoogleAllowAlternateUser;
    }

    private void PreloadUserGroups()
    {
        try
        {
            // The out argument replaces groupMembers; a failure is logged and setup continues.
            AdminService.LoadCachedGroups(string.Empty, CancellationToken.None, out groupMembers, null);
        }
        catch (Exception exception)
        {
            logger.Error(exception, StringLookup.bpk(-1515336471));
        }
    }

    /// <summary>
    /// Wraps the access check as an action for the retry executer.
    /// </summary>
    private void PreloadAdministratorsForDefaultRootFolder()
    {
        VerifyDefaultFolderAccess();
    }

    private bool IsAdminAccount(Permission permission)
    {
        // Compares with the global admin name exactly, with case.
        return string.Equals(permission.EmailAddress, _configuration.GMailAdminName);
    }
}
