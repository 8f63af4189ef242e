/*
 * Imports exported Google Drive work items into a destination Google Drive, which is either a
 * user's My Drive or a shared drive. Init must run before anything else: it creates the drive
 * services and the lock manager, and for shared drives it resolves the root folder and fills the
 * organizer queue, then builds the file importer. ProcessDocuments loads work items from the
 * database and starts one thread per item, throttled by a ThreadCountMonitor. Google-native items
 * and folders go through ProcessGoogleDriveDocument and ProcessGoogleDriveFolder, and
 * stream-backed items go through ImportMappedFile. Each item is handled under a lock from the lock
 * manager and recorded in alreadyImportedDocumentMappingDictionary, so parallel threads reuse a
 * destination id instead of creating the item twice.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Google.Export;
using Google;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Newtonsoft.Json;
using NLog;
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
using mireza.Migration.Core.Interfaces;
using File = Google.Apis.Drive.v2.Data.File;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Import Google Drive Document work item into google drive
    /// </summary>
    internal class GoogleDriveImporter : GoogleDriveBase
    {
        /// <summary>
        /// class logger
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// static random generator
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Lock object for the shared documents collection folder
        /// </summary>
        private static readonly object sharedLock = new object();

        /// <summary>
        /// queue of organizers used in team drive import to impersonate each thread
        /// </summary>
        private readonly Queue<string> teamDriveOrganizerQueue = new Queue<string>();

        /// <summary>
        /// file importer instance
        /// </summary>
        private GoogleDriveFileImporter fileImporter;

        /// <summary>
        /// Flag that indicated the importer has been initialized
        /// </summary>
        private bool isInitalized = false;

        /// <summary>
        /// The shared root id
        /// </summary>
        private string sharedRootId;

        /// <summary>
        /// drive lock manager
        /// </summary>
        private GoogleDriveLockManager lockManager;

        /// <summary>
        /// doc mapping exists: key work item id, value is the destination id
        /// </summary>
        private readonly ConcurrentDictionary<string, string>
            alreadyImportedDocumentMappingDictionary = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// folder mapping: key destination folder id, value is the owner email
        /// </summary>
        private readonly ConcurrentDictionary<string, string> exisingParentFolderMapping =
            new ConcurrentDictionary<string, string>();

        /// <summary>
        /// used in team drive import to exclude organizers
        /// </summary>
        private HashSet<string> teamDriveOrgenaizers = new HashSet<string>();

        /// <summary>
        /// map key of date. doc
        /// </summary>
        private Dictionary<string, InternalDocument> workItemsMap =
            new Dictionary<string, InternalDocument>();

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleDriveImporter" /> class.
        /// </summary>
        /// <param name="settings">import configuration settings</param>
        /// <param name="user">user configuration settings</param>
        /// <param name="googleAdminService">da drive service instance</param>
        /// <param name="aCLReader">Acls Reader class</param>
        /// <param name="supportsTeamDrives">import to google share drive</param>
        /// <exception cref="GoogleImporterException">GoogleImporterException</exception>
        public GoogleDriveImporter(Configuration settings, UserConfiguration user,
            GoogleAdminService googleAdminService, GoogleDriveAclReader aCLReader,
            bool supportsTeamDrives = false) : base(settings)
        {
            // The constructor only stores collaborators and works out _userEmail; no DriveService
            // is requested from _serviceFactory until Init runs, so every other method depends on
            // Init having been called first.
            _user = user;
            _aclReader = aCLReader;
            _googleAdminService = googleAdminService;
            // This checker is created here and reused later: it is passed to the lock manager in
            // Init, used by LoadTeamDriveMembers to skip members without Drive, and used by
            // ApplyPermissionsToExistingFile when public permissions are downgraded.
            _userDriveChecker = new GoogleUserDriveChecker(settings, false);

            // _userId is the import name; it keys the database access, the lock manager, the
            // permission result ids and the cached user-existence checks throughout this class.
            _userId = user.ImportName;
            _supportsTeamDrives = supportsTeamDrives;
            _serviceFactory = new GoogleServiceFactory(_configuration);

            // initialize user email
            if (supportsTeamDrives)
            {
                // For a shared drive import the admin account is the default acting user, because
                // the import name is later passed to GetSharedDriveRootFolder in Init to find the
                // drive rather than being resolved as a mailbox.
                _userEmail = _configuration.GMailAdminName;
            }
            else if (user.ObjectType.Equals(UserType.User))
            {
                // The admin service turns the import name into an address; a null answer means the
                // user cannot be found, and the constructor throws so that no importer exists for
                // that user.
                var useremail = googleAdminService.GetUserEmail(user.ImportName);
                if (useremail == null)
                {
                    throw new GoogleImporterException(string.Format(
                        "user {0} not exists",
                        user.ImportName));
                }

                if (!StringUtil.IsValidEmail(useremail))
                {
                    _userEmail = useremail + "@" + _configuration.GMailDomain;
                }
                else
                {
                    _userEmail = useremail;
                }

                logger.Debug("UserEmail found:" + _userEmail);
            }
            else
            {
                // Any object type that is neither a shared drive import nor a user builds the
                // address from the import name and the configured domain, without a lookup.
                _userEmail = user.ImportName + "@" + _configuration.GMailDomain;
            }
        }

        /// <summary>
        /// Loads import configuration data
        /// </summary>
        /// <param name="statistics">user statistics instance to record work item status</param>
        public void Init(UserStatistics statistics)
        {
            // Only the first call does any work, because the flag is set right away; later calls
            // are ignored, including the statistics instance they pass.
            if (!isInitalized)
            {
                isInitalized = true;
                _statistics = statistics;

                // Domain users are loaded before the lock manager and organizers are set up, since
                // the steps below check addresses against the user lists.
                LoadDomainUsers();
                _defaultService = _serviceFactory.Drive(_userEmail);
                // The returned service is discarded here; the call is made only for its effect
                // inside the factory, and it must happen before the admin service is needed by
                // other threads.
                _serviceFactory.Drive(_configuration.GMailAdminName); //called to initialized security decorator

                // A single lock manager is shared by every import thread.
                // ProcessGoogleDriveDocument and ProcessGoogleDriveFolder take their per-item
                // locks from it, so it must exist before ProcessDocuments starts threads.
                lockManager = new GoogleDriveLockManager(
                    _configuration,
                    _serviceFactory,
                    GetLockUsers(),
                    _userId,
                    _supportsTeamDrives,
                    _userDriveChecker);

                // Load user drive permissions if supported
                if (_supportsTeamDrives && "root".Equals(_rootFolderId))
                {
                    // The shared drive is resolved only while _rootFolderId is still the
                    // placeholder 'root', so a root id that is already resolved is kept. This
                    // document exists only to give the lock manager a key built from the import
                    // name, so the setup of one drive is done under that lock.
                    InternalDocument lockDocument = new InternalDocument(_configuration, _user.ImportName)
                    {
                        OriginalLocation = _user.ImportName
                    };

                    using (lockManager.AquireLock(lockDocument, _configuration.GMailAdminName, _configuration.MigrationPlatform))
                    {
                        // The shared drive root replaces the placeholder and becomes the parent
                        // and permission target for every item. LoadTeamDriveOrganizers lists and
                        // inserts permissions on this id, so it must be called after this line.
                        _rootFolderId = GetSharedDriveRootFolder(_user.ImportName).Id;
                        LoadTeamDriveOrganizers();
                    }
                }

                // The file importer is built last because it receives _rootFolderId and
                // _sharedDriveRootPermissions, and the shared drive branch above may have just
                // changed both.
                fileImporter = new GoogleDriveFileImporter(
                    _configuration,
                    _user,
                    _googleAdminService,
                    _userEmail,
                    _supportsTeamDrives,
                    _rootFolderId,
                    _sharedDriveRootPermissions);
            }
        }

        /// <summary>
        /// Determins the number of threads to be used in the import
        /// </summary>
        /// <param name="currentDocumentPriority">current doc priorty</param>
        /// <param name="previousDocumentPriority">previous doc priority</param>
        /// <param name="hasDocsWithParentPriority">
        /// Flag indicating if the set of documents have docs with parents
        /// </param>
        /// <returns>number fo threads to use</returns>
        private int CalculateThreadsToUse(
            int currentDocumentPriority,
            int previousDocumentPriority,
            bool hasDocsWithParentPriority)
        {
            // hasDocsWithParentPriority receives isCachedContentMap from ProcessDocuments, and
            // only that mode sorts items by depth. Without it there is no parent-before-child
            // order to protect, so the full count is used. On a shared drive it is multiplied by
            // the organizer count; for example, DocumentsThreadCount 4 with three queued
            // organizers allows 12 threads.
            if (!hasDocsWithParentPriority)
            {
                // if no doc is a parent, the doc namespsace is flat
                if (_supportsTeamDrives)
                {
                    // Otherwise, multiple drives, means, multiple threads
                    return _configuration.DocumentsThreadCount * teamDriveOrganizerQueue.Count;
                }

                // A flat My Drive import uses the configured thread count unchanged.
                return _configuration.DocumentsThreadCount;
            }

            // An ordered import that exports to the local file system runs one item at a time at
            // every depth, not only when the depth changes.
            if (_configuration.MigrationPlatform == MigrationPlatformExport.FileSystem)
            {
                // block on foldes when exporting to local
                return 1;
            }

            // The first item of a deeper level gets a limit of 1 and every other item gets the
            // configured count. For example, with a count of 4, items at depths 0, 0, 1, 1, 2 get
            // limits 4, 4, 1, 4, 1, so items of one level run in parallel and each new level
            // starts with a single-thread limit.
            return currentDocumentPriority > previousDocumentPriority
                ? 1
                : _configuration.DocumentsThreadCount;
        }

        /// <summary>
        /// Returns the priority of the document, which is the folder depth of the document
        /// </summary>
        /// <param name="document">document to check</param>
        /// <returns>The priority of the document, which is the folder depth of the document</returns>
        private static int GetDocumentPriority(InternalDocument document)
        {
            // The depth is taken from the first folder path only, split on '/' with empty segments
            // dropped. 'a/b/c' gives 3 and '/a//b/' gives 2. A null list, an empty list or an
            // empty first entry gives 0, so such items are ordered before every folder level.
            return document.FolderNames == null ||
                   document.FolderNames.Count == 0 ||
                   string.IsNullOrEmpty(document.FolderNames[0])
                ? 0
                : document.FolderNames[0].Split(
                    new[] { '/' },
                    StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>
        /// Process documents in the collection
        /// </summary>
        /// <param name="workItemIds">
        /// List of document ids to process
        /// Pass null if all items in the collection will be processed
        /// </param>
        /// <param name="callback">Callback function to report exceptions</param>
        /// <param name="streamGetter">method to get stream</param>
        /// <param name="isCachedContentMap">if cached contents map mode</param>
        /// <param name="refreshSourceFileHash">methid delegate to refresh source hash</param>
        /// <exception cref="GoogleImporterException">GoogleImporterException</exception>
        internal void ProcessDocuments(
            List<string> workItemIds,
            ThreadExceptionCallback callback,
            DisposableStreamGetter streamGetter,
            bool isCachedContentMap,
            GetRefreshedSourceFileHash refreshSourceFileHash)
        {
            // Everything is wrapped in one try, so any failure is logged and then either passed to
            // callback or rethrown. This includes a failure raised by a worker thread, which is
            // rethrown after all threads have finished.
            try
            {
                // In cached contents map mode the categorized layouts return at once.
                // AssignParentFolders puts their items in fixed folders and does not use the
                // hierarchy that this mode builds.
                if (isCachedContentMap &&
                    (_configuration.DocumentsCollectionType.Equals(
                         DocumentCollectionType.CategorizeDirectories) ||
                     _configuration.DocumentsCollectionType.Equals(
                         DocumentCollectionType.OneDirectoryPerDoc)))
                {
                    // if collection is categorized in different way then none, ignore this step
                    return;
                }

                // docMap is keyed by the source location, the same key that GetDestinationParents
                // looks up when it finds a parent folder inside the batch.
                Dictionary<string, InternalDocument> docMap = new Dictionary<string, InternalDocument>();

                // get work items metadata
                IDbAccess dbaccess = DbAccessFactory.Create(
                    _configuration,
                    typeof(InternalDocument),
                    _userId,
                    true);

                // A null id list means every entry of this user. Ids are read filtered by user
                // name and by the contents-map flag, so a contents-map run and a normal run see
                // different rows.
                if (workItemIds == null)
                {
                    Dictionary<string, object> whereParameters = new Dictionary<string, object>
                    {
                        { Configuration.ENTRY_NAME_COLUMN, _userId },
                        { Configuration.CONTENTS_MAP_ONLY, isCachedContentMap },
                    };

                    workItemIds = dbaccess.GetEntries(whereParameters, false)
                        .Select(_ => _.Id).ToList();
                }

                logger.Debug(string.Format("Categorizing {0} items in date map", workItemIds.Count));
                foreach (string workItemId in workItemIds)
                {
                    // All items are loaded on the calling thread before any worker starts, so the
                    // map is complete before GetDestinationParents reads it.
                    InternalDocument document = new InternalDocument(
                        _configuration,
                        _userId);

                    document.Load(workItemId);

                    // stable order for cociled content access comparisons
                    document.AclList.Sort();

                    // organize in the date dictionayr
                    if (!docMap.ContainsKey(document.OriginalLocation))
                    {
                        // When several work items share a source location, the first one loaded is
                        // kept and the others are only logged, so they are not imported in this
                        // run.
                        docMap.Add(document.OriginalLocation, document);
                    }
                    else
                    {
                        logger.Warn("Duplicate file path ID:" + document.OriginalLocation);
                    }
                }

                // Only a contents-map run replaces workItemsMap. Other runs keep the map from an
                // earlier contents-map run, or the empty initial map, and GetDestinationParents
                // then falls back to saved mappings and a search of the destination.
                if (isCachedContentMap)
                {
                    workItemsMap = docMap;
                }

                // Worker threads write exceptionToPropagate and this loop reads it; it holds the
                // last failure reported and stops further dispatch once set.
                Exception exceptionToPropagate = null;
                // tcm counts running workers: this thread increments it before each start, each
                // worker decrements it in finally, and WaitForCompletion is called once dispatch
                // ends.
                ThreadCountMonitor tcm = new ThreadCountMonitor();

                // -1 means nothing has been dispatched yet; the first item sets it to its own
                // depth, so it is never treated as the start of a deeper level.
                int currentDocumentPriority = -1;

                // create folders first
                List<InternalDocument> workItemsToProcess = isCachedContentMap
                    ? docMap.Values.OrderBy(_ => GetDocumentPriority(_)).ToList()
                    : docMap.Values.ToList();

                foreach (InternalDocument workItemDocument in workItemsToProcess)
                {
                    // A stop request is checked only before each dispatch. Throwing here skips
                    // WaitForCompletion, so threads that have already started run on while the
                    // catch below reports the stop.
                    if (Controller.Stop)
                    {
                        throw new GoogleImporterException(
                            "Halted due to Stop Migration request");
                    }

                    if (exceptionToPropagate != null)
                    {
                        // stop dispatching if an exceptrion has been reported
                        break;
                    }

                    // Available memory is checked before each new thread is started, with the item
                    // id passed in.
                    MemoryUtils.CheckMemoryAvailableToPerformOperation(
                        _configuration,
                        logger,
                        workItemDocument.Id);

                    logger.Debug(
                        "currentThreadCount={0} documentsThreadCount={1}",
                        tcm.Count,
                        _configuration.DocumentsThreadCount);

                    int workItemPriority = GetDocumentPriority(workItemDocument);

                    // determine how many threads to use based on doc priority on container namee
                    if (currentDocumentPriority == -1)
                    {
                        currentDocumentPriority = workItemPriority;
                    }

                    // The limit compares this item's depth with the previous item's depth, so it
                    // must be computed before currentDocumentPriority is moved on below.
                    tcm.Wait(this.CalculateThreadsToUse(
                        workItemPriority,
                        currentDocumentPriority,
                        isCachedContentMap));

                    // The count is raised on the dispatching thread rather than inside the worker,
                    // so the next Wait already includes this thread; the worker's finally block
                    // lowers it again.
                    int currentThreadCount = tcm.Increment();

                    logger.Debug(
                        $"New thread created. currentThreadCount={currentThreadCount}");
                    // The depth of the item just dispatched becomes the baseline for the next
                    // comparison.
                    currentDocumentPriority = workItemPriority;

                    // Outside shared drives every thread impersonates the importing user.
                    string teamDriveImpersonatorUser = _userEmail;

                    // if using team drive, impersonator the next user in the queue each time
                    if (_supportsTeamDrives)
                    {
                        // Organizers are used round-robin: the one taken from the front is put
                        // back at the end, so organizers A, B and C give threads A, B, C, A and so
                        // on. Only this dispatching thread touches the queue. An empty queue makes
                        // Dequeue throw, which the outer catch reports.
                        teamDriveImpersonatorUser = teamDriveOrganizerQueue.Dequeue();
                        teamDriveOrganizerQueue.Enqueue(teamDriveImpersonatorUser);
                    }

                    // The item is copied into a local for the lambda, so each thread keeps its own
                    // document reference.
                    InternalDocument document = workItemDocument;
                    Thread thread = new Thread(
                        () =>
                        {
                            // Log lines written by this thread carry the item's source location as
                            // 'resource' until the scope is disposed.
                            using (MappedDiagnosticsContext.SetScoped(
                                "resource",
                                document.OriginalLocation))
                            {
                                try
                                {
                                    // Inline items are Google-native documents and folders, which
                                    // are copied through the Drive API; all the stream-backed
                                    // types are uploaded from content.
                                    switch (document.StreamType)
                                    {
                                        case DocumentLocationType.Inline:
                                            // Google Doc
                                            {
                                                logger.Debug(
                                                    @"ProcessDocuments title:{0} id:{1} isFolder:{2} userEmail={3}",
                                                    document.Title,
                                                    document.Id,
                                                    document.IsFolder,
                                                    teamDriveImpersonatorUser);
                                                // Folders take their own path because
                                                // ProcessGoogleDriveFolder returns an id and may
                                                // process parent folders recursively through
                                                // GetDestinationParents.
                                                if (document.IsFolder)
                                                {
                                                    this.ProcessGoogleDriveFolder(
                                                        document,
                                                        dbaccess,
                                                        workItemsMap,
                                                        teamDriveImpersonatorUser);
                                                }
                                                else
                                                {
                                                    this.ProcessGoogleDriveDocument(
                                                        document,
                                                        dbaccess,
                                                        workItemsMap,
                                                        teamDriveImpersonatorUser);
                                                }
                                            }

                                            break;
                                        // All stream-backed types share one path and need
                                        // streamGetter to open the content.
                                        case DocumentLocationType.ZipFile:
                                        case DocumentLocationType.Disk:
                                        case DocumentLocationType.Data:
                                        case DocumentLocationType.WebLink:
                                        case DocumentLocationType.WebLinkData:
                                            {
                                                // exported content direct from web link
                                                if (streamGetter == null)
                                                {
                                                    throw new GoogleImporterException(
                                                        "Raw export not supported when importing WebLinks");
                                                }

                                                logger.Debug(
                                                    "ProcessFile title:" + document.Title +
                                                    " id=" + document.Id + ".");
                                                ImportMappedFile(
                                                    document,
                                                    dbaccess,
                                                    streamGetter,
                                                    teamDriveImpersonatorUser,
                                                    refreshSourceFileHash);
                                            }

                                            break;
                                        default:
                                            {
                                                // A stream type that is not listed here fails the
                                                // item like any other exception.
                                                throw new ArgumentOutOfRangeException();
                                            }
                                    }
                                }
                                catch (Exception documentProcessingException)
                                {
                                    // Failures are logged and stored rather than rethrown, because
                                    // an unhandled exception on a plain Thread ends the process
                                    // instead of reaching the caller.
                                    logger.Warn(
                                        documentProcessingException,
                                        "ProcessDocuments failed. Title={0} ItemId{1} errorMessage={2}",
                                        document.Title,
                                        document.Id,
                                        documentProcessingException.Message);

                                    exceptionToPropagate = documentProcessingException;
                                }
                                finally
                                {
                                    // The finally block runs on both success and failure, so the
                                    // running count always drops and WaitForCompletion can return.
                                    MemoryUtils.FlushMemory(true, logger);
                                    int newThreadCount = tcm.Decrement();
                                    logger.Debug(
                                        $"Removing thread from count. currentThreadCount={newThreadCount}");
                                }
                            }
                        });

                    thread.Start();
                }

                logger.Debug(
                    $"awating for completion of threadCount={tcm.Count}");
                // The stored failure is rethrown only after every thread has ended, so one failure
                // stops new dispatch but lets items already running finish.
                tcm.WaitForCompletion();
                if (exceptionToPropagate != null)
                {
                    throw exceptionToPropagate;
                }
            }
            catch (Exception ex)
            {
                // GData request exceptions also log their ResponseString in a second entry.
                if (ex is global::Google.GData.Client.GDataRequestException)
                {
                    logger.Error(
                        ex,
                        "ProcessDocuments exception with message:" + ex.Message);
                    logger.Error(
                        "ProcessDocuments (GDATA Response):{0}",
                        ((global::Google.GData.Client.GDataRequestException)ex).ResponseString);
                }
                else
                {
                    logger.Error(
                        ex,
                        "ProcessDocuments exception with message:" + ex.Message);
                }

                // With a callback the failure is wrapped in DocumentImporterException and the
                // method returns normally; without one the original exception is rethrown with its
                // stack trace.
                if (callback != null)
                {
                    callback(
                        new DocumentImporterException(
                            $"Error processing documents:{ex.Message}",
                            ex));
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Cleanups remaining default shared drive admins
        /// </summary>
        public void CleanupDefaultSharedDriveOrganizers()
        {
            // Cleanup removes from the shared drive root only the users still in
            // teamDriveOrgenaizers. Those are the default organizers and the admin, minus anyone
            // who already held a valid organizer role or was an exported member. The method is
            // meant to run after the import, because the organizers in the queue are the accounts
            // the import threads impersonate.
            if (!_configuration.RemoveTeamDriveDefaultOrganizers)
            {
                logger.Trace(
                    "RemoveTeamDriveDefaultOrganizers false, skipping default organizers cleanup");
                return;
            }

            try
            {
                // The set is empty for My Drive imports, where Init never loads organizers, and
                // when every candidate was already an organizer or a member.
                if (!this.teamDriveOrgenaizers.Any())
                {
                    logger.Trace("No default organizers to cleanup");
                    return;
                }

                logger.Trace(
                    "Removing organizers:" +
                    string.Join(Environment.NewLine, this.teamDriveOrgenaizers) +
                    "from rootFolderId=" + _rootFolderId);

                // The permissions are listed as the admin with domain admin access, so the listing
                // does not depend on the admin being a member of the drive.
                DriveService driveService = _serviceFactory.Drive(_configuration.GMailAdminName);
                PermissionsResource.ListRequest listRequest =
                    driveService.Permissions.List(_rootFolderId);
                listRequest.UseDomainAdminAccess = true;
                listRequest.SupportsTeamDrives = _supportsTeamDrives;

                PermissionList currentPermissions = listRequest.ExecuteWithRetry(_configuration);
                if (currentPermissions == null || currentPermissions.Items == null)
                {
                    return;
                }

                // get user permission (not domain permission)
                IEnumerable<Permission> userPermissions = currentPermissions.Items.Where(
                    _ => "user".Equals(_.Type));

                // If the admin holds no user permission on the drive, the first user holding a
                // permission provides the service used for the deletes. That user is skipped in
                // the loop and removed last, so the service keeps access while it deletes the
                // others. Address comparisons here are ordinal and case-sensitive.
                Permission usedGooglePermission = null;
                if (!userPermissions.Any(_ => string.Equals(_.EmailAddress, _configuration.GMailAdminName)))
                {
                    usedGooglePermission = userPermissions.FirstOrDefault();
                    if (usedGooglePermission != null)
                    {
                        driveService = _serviceFactory.Drive(usedGooglePermission.EmailAddress);
                    }
                }

                // Only user-type permissions whose address is in teamDriveOrgenaizers are deleted;
                // domain, group and anyone permissions and all other users are left in place.
                foreach (Permission userPermission in userPermissions)
                {
                    string organizerEmail = userPermission.EmailAddress;
                    if (usedGooglePermission != null &&
                        string.Equals(usedGooglePermission.EmailAddress, organizerEmail))
                    {
                        // exclude current impersonated user
                        continue;
                    }

                    if (string.IsNullOrEmpty(organizerEmail))
                    {
                        continue;
                    }

                    if (!this.teamDriveOrgenaizers.Contains(organizerEmail))
                    {
                        continue;
                    }

                    // if is in the list, remove it
                    logger.Trace(
                        "About to call RemoveTeamDriveExcessOrgenaizer for emailToRemove:" +
                        organizerEmail);

                    this.RemoveTeamDriveExcessOrgenaizer(driveService, userPermission);

                    logger.Trace(
                        "Finished call RemoveTeamDriveExcessOrgenaizer for emailToRemove:" +
                        organizerEmail);
                }

                // The impersonated user is removed after the loop, and only if it is one of the
                // organizers to clean up.
                if (usedGooglePermission != null && !string.IsNullOrEmpty(usedGooglePermission.EmailAddress) && this.teamDriveOrgenaizers.Contains(usedGooglePermission.EmailAddress))
                {
                    logger.Trace("About to call RemoveTeamDriveExcessOrgenaizer for emailToRemove:" + usedGooglePermission.EmailAddress);
                    this.RemoveTeamDriveExcessOrgenaizer(driveService, usedGooglePermission);
                    logger.Trace("Finished call RemoveTeamDriveExcessOrgenaizer for emailToRemove:" + usedGooglePermission.EmailAddress);
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged, so cleanup never fails the migration.
                logger.Error(ex, "Exception in CleanupDefaultSharedDriveOrganizers");
            }
        }

        /// <summary>
        /// Removes a team drive extra orgenaizer
        /// </summary>
        /// <param name="driveService">drive servide instance</param>
        /// <param name="permission">permission to delete</param>
        private void RemoveTeamDriveExcessOrgenaizer(
            DriveService driveService,
            Permission permission)
        {
            // emailAddress is assigned before the request so the trace message can name the user.
            // A failed delete is logged at trace level and the caller goes on with the next
            // organizer.
            string emailAddress = string.Empty;
            try
            {
                emailAddress = permission.EmailAddress;
                PermissionsResource.DeleteRequest deleteRequest =
                    driveService.Permissions.Delete(_rootFolderId, permission.Id);
                deleteRequest.SupportsTeamDrives = _supportsTeamDrives;
                deleteRequest.ExecuteWithRetry(_configuration);
            }
            catch (Exception ex)
            {
                // treat as a warning
                logger.Trace(
                    ex,
                    "Exception in RemoveTeamDriveExcessOrgenaizer to remove :" + emailAddress);
            }
        }

        /// <summary>
        /// Load Team Drive Members to pass thuth
        /// the orgenaizer queue later used by each thread
        /// </summary>
        /// <param name="addedOrgenaizers">organizers already added to the drive</param>
        private void LoadTeamDriveMembers(HashSet<string> addedOrgenaizers)
        {
            // Applies the exported member list of the shared drive to the destination root.
            // addedOrgenaizers is shared with LoadTeamDriveOrganizers, so a user is never inserted
            // as organizer twice.
            if (!_configuration.MigrateTeamDriveMembers)
            {
                logger.Trace("MigrateTeamDriveMembers false, skiping migration");
                return;
            }

            // Members were stored under the export and import names joined by a dash; for example,
            // export 'src' and import 'dst' load 'src-dst'.
            InternalTeamDriveMembers members = new InternalTeamDriveMembers(_configuration, _user.ImportName);

            // should has already been exported
            members.Load($"{_user.ExportName}-{_user.ImportName}");

            // A missing member list ends member migration without an error.
            if (members.Members == null)
            {
                logger.Trace("No Team Drive Members found! Exiting migration");
                return;
            }

            if (this.teamDriveOrgenaizers != null)
            {
                logger.Trace(
                    $"Loading team drive organizers :{string.Join(Environment.NewLine, this.teamDriveOrgenaizers)}");
            }
            else
            {
                logger.Trace("loading team drive new organizers");
            }

            logger.Trace($"iterating members");
            foreach (InternalTeamDriveMembers.Member member in members.Members)
            {
                string userEmail = member.User;
                logger.Trace($"importing (unchecked) permission for {member.User}");

                // use domain replacement configuration if exists
                DomainReplacer.ReplaceDomainAddreses(
                    ref userEmail,
                    DomainReplacementType.UserEmail,
                    _configuration);

                logger.Trace($"importing domain replacement for {member.User}=>{userEmail}");

                // The address has already been mapped to the destination domain, so the removal
                // and the checks below use the destination address. A member is removed from
                // teamDriveOrgenaizers even when it is skipped afterwards, so cleanup will not
                // delete that user.
                if (this.teamDriveOrgenaizers != null && this.teamDriveOrgenaizers.Remove(userEmail))
                {
                    logger.Trace($"{userEmail} removed from the new organizers list");
                }

                // Members that are unknown in the destination domain or have Drive disabled are
                // skipped without a report entry.
                if (!_allUsers.ContainsKey(userEmail) ||
                    !_userDriveChecker.ValidateUserHasDriveEnabled(userEmail))
                {
                    logger.Debug("user " + userEmail + " can not be migrated");
                    continue;
                }

                string role = member.Role;
                string scope = member.Scope;

                // For an organizer member, the insert is skipped if the user is already in
                // addedOrgenaizers. On success the root permission map and addedOrgenaizers are
                // updated, so the user joins the impersonation queue and
                // RevokeUnwantedDocumentPermissions treats the user as an organizer.
                if (string.Equals(role, DriveAclRoleEnum.ORGANIZER.ToString()))
                {
                    if (addedOrgenaizers.Any(_ => string.Equals(_, userEmail)))
                    {
                        logger.Trace(userEmail + " has already been added as a orgenaizer");
                        continue;
                    }

                    logger.Trace(
                        $"Mapping team member {userEmail} to 'Organizer'");

                    if (this.ApplyPermissionOrCollectFailureForReport(
                        userEmail,
                        string.Empty,
                        string.Empty,
                        true,
                        true))
                    {
                        _sharedDriveRootPermissions[userEmail] =
                            DriveAclEnum.ORGANIZER;
                        addedOrgenaizers.Add(userEmail);
                    }

                    continue;
                }

                logger.Trace($"Migrating {userEmail}");

                // Any other role is inserted with its exported role and scope, and the outcome is
                // written to the results; it is not recorded in _sharedDriveRootPermissions.
                this.ApplyPermissionOrCollectFailureForReport(
                    userEmail,
                    role,
                    scope,
                    false,
                    true);
            }

            if (this.teamDriveOrgenaizers != null)
            {
                logger.Trace("remaining organizers" + string.Join(Environment.NewLine, this.teamDriveOrgenaizers));
            }
        }

        /// <summary>
        /// Initializes the queue of users/organizers to impersonate
        /// </summary>
        private void LoadTeamDriveOrganizers()
        {
            logger.Info(
                $"Loading team drive organizers for user {_user.GivenName} rootFolderId={_rootFolderId}");
            // The candidates start as the configured default organizers plus the admin. Each one
            // that is not already an organizer is inserted below and then used as an impersonation
            // identity.
            this.teamDriveOrgenaizers =
                new HashSet<string>(_configuration.TeamDriveDefaultOrganizers)
                                     {
                                         _configuration.GMailAdminName
                                     };

            logger.Trace(
                $"Initial drive organizesrs:{string.Join(Environment.NewLine, this.teamDriveOrgenaizers)}");

            // get current user permissions
            PermissionsResource.ListRequest permissionRequest = _defaultService.Permissions.List(_rootFolderId);
            // The existing root permissions are read with domain admin access through the default
            // service, which acts as the admin in shared drive imports.
            permissionRequest.UseDomainAdminAccess = true;
            permissionRequest.SupportsTeamDrives = _supportsTeamDrives;

            PermissionList currentPermissions = permissionRequest.ExecuteWithRetry(_configuration);
            // addedOrgenaizers collects every user who is or becomes an organizer; at the end it
            // becomes the impersonation queue.
            HashSet<string> addedOrgenaizers = new HashSet<string>();
            if (currentPermissions != null && currentPermissions.Items != null)
            {
                foreach (Permission permission in currentPermissions.Items)
                {
                    logger.Debug(
                        "[{0}][{1}] permission:{2}",
                        _user.GivenName,
                        _rootFolderId,
                        JsonConvert.SerializeObject(permission));
                    GoogleDriveAcl currentPermission = GoogleDrivePermissionsHelper.GetPermissionResult(
                        permission,
                        -1);

                    // Every existing root permission is recorded with its parsed role;
                    // RevokeUnwantedDocumentPermissions later compares file permissions against
                    // this map.
                    _sharedDriveRootPermissions[currentPermission.User] =
                        Common.Enum<DriveAclEnum>.Parse(currentPermission.Role, true);

                    // check if is OK role, and exclude it for removal
                    if (GoogleDrivePermissionsHelper.IsAclValidForDomainRole(
                        currentPermission,
                        DriveAclRoleEnum.ORGANIZER.ToString(),
                        _allUsers,
                        _suspendedUsers))
                    {
                        // A user who already holds a valid organizer role counts as added and
                        // leaves the candidate set, so that user is neither inserted again nor
                        // removed by cleanup.
                        addedOrgenaizers.Add(currentPermission.User);
                        logger.Trace("User " + currentPermission.User + " remove from organizers as already is owner");
                        this.teamDriveOrgenaizers.Remove(currentPermission.User);
                    }
                }
            }

            // Members are applied before the default organizers are inserted. A member who is also
            // a default organizer therefore leaves the candidate set, and an organizer added by
            // the member step is skipped in the loop below.
            this.LoadTeamDriveMembers(addedOrgenaizers);

            foreach (string organizer in this.teamDriveOrgenaizers)
            {
                // This comparison ignores case, unlike the ordinal comparisons in the member step,
                // so a differently cased address of an existing organizer is not inserted again.
                if (addedOrgenaizers.Contains(organizer, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }

                // add organnizer
                if (!_googleAdminService.UserExistsAndNotSuspendedCached(
                    organizer,
                    _userId))
                {
                    logger.Warn(
                        "User" + organizer + " is not a valid for team drive organizer");
                    continue;
                }

                logger.Debug(
                    "Checked Migrating for teamDrive:{0} with rootFolderId={1} organizer={2}",
                    _user.GivenName,
                    _rootFolderId,
                    organizer);
                // writeLog is false, so inserting default organizers writes nothing to the
                // permission results; a failed insert keeps the user out of the queue.
                if (!this.ApplyPermissionOrCollectFailureForReport(organizer, string.Empty, string.Empty, true, false))
                {
                    continue;
                }

                _sharedDriveRootPermissions[organizer] =
                    DriveAclEnum.ORGANIZER;
                addedOrgenaizers.Add(organizer);
            }

            logger.Trace(
                $"Left default organizers{Environment.NewLine}{string.Join(Environment.NewLine, this.teamDriveOrgenaizers)}");

            logger.Debug(
                "Migrating users to teamDrive:{0} rootFolderId={1} orgenaizers{2}",
                _user.GivenName,
                _rootFolderId,
                StringUtil.GetListString(addedOrgenaizers.ToList()));

            // do multi threading only later
            foreach (string organizer in addedOrgenaizers)
            {
                // The queue follows HashSet enumeration order. Its length is also the multiplier
                // in CalculateThreadsToUse, and an empty queue makes the first shared drive
                // dispatch throw.
                this.teamDriveOrganizerQueue.Enqueue(organizer);
            }
        }

        /// <summary>
        /// Write failure for batch report
        /// </summary>
        /// <param name="emailAssress">Permission assigned email</param>
        /// <param name="role">Permission role</param>
        /// <param name="code">Request return code</param>
        /// <param name="reason">Request Reason</param>
        /// <param name="extraDetail">Requets optional extra detail</param>
        private void WriteImportPermissionMessageSuccessOrFailureLog(
            string emailAssress,
            string role,
            int code,
            string reason,
            string extraDetail)
        {
            // The result id is built as 'permission-', then _userId, then '-', then the name part
            // of the address, so each user gets one permission entry per import.
            string emailNamePart = StringUtil.GetEmailNamePart(emailAssress);
            BatchResult batchResult = new BatchResult
            {
                Id = "permission-" + _userId + "-" + emailNamePart,
                Code = code,
                Reason = reason,
                ExtraDetail = extraDetail
            };

            // A new database access is created for every result written.
            IDbAccess dbLogAccess = DbAccessFactory.Create(
                _configuration,
                typeof(InternalDocument),
                _userId,
                true);

            ItemResultsHelper.ProcessResults(
                _configuration,
                dbLogAccess,
                _statistics,
                new[] { batchResult },
                MessageType.PermissionAdded,
                _userId);
        }

        /// <summary>
        /// Apply Team Drive permission trapping all errors to report
        /// </summary>
        /// <param name="emailAssress">Permission email assress</param>
        /// <param name="role">Permission role</param>
        /// <param name="scope">Permission scope</param>
        /// <param name="asOrgenaizer">Flag indicating if the permission is an organizer</param>
        /// <param name="writeLog">Flag indicating if the result should be written to the log</param>
        /// <returns>Boolean indicating that the permisison was correctly applied</returns>
        private bool ApplyPermissionOrCollectFailureForReport(
            string emailAssress,
            string role,
            string scope,
            bool asOrgenaizer,
            bool writeLog)
        {
            // For organizer requests the passed role and scope are replaced, so the insert is
            // always a user-scoped organizer permission.
            if (asOrgenaizer)
            {
                role = DriveAclRoleEnum.ORGANIZER.ToString();
                scope = DriveAclScopeTypeEnum.USER.ToString();
            }

            bool result;
            string extraDetail;
            try
            {
                // An address that does not exist or is suspended fails without any API call, and
                // the reason is kept as extra detail.
                if (!_googleAdminService.UserExistsAndNotSuspendedCached(
                    emailAssress,
                    _userId))
                {
                    result = false;
                    extraDetail = "user" + emailAssress + " not exists placeholder" + role;
                    logger.Warn(extraDetail);
                }
                else
                {
                    // The permission is placed on the root with domain admin access, no
                    // notification mails and the default service.
                    PermissionsResource.InsertRequest request =
                        _defaultService.Permissions
                            .Insert(
                                new Permission
                                {
                                    Role = role,
                                    Type = scope,
                                    Value = emailAssress
                                },
                                _rootFolderId);
                    request.UseDomainAdminAccess = true;
                    request.SendNotificationEmails = false;
                    request.SupportsTeamDrives = _supportsTeamDrives;

                    request.ExecuteWithRetry(_configuration);

                    extraDetail = StatusMessages.Ok;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Every failure becomes a false result, so callers move on to the next user.
                result = false;
                logger.Error(
                    ex,
                    "Error setting permission for (email,role)=(" + emailAssress + "," + role + ")");
                extraDetail = ex.Message;
            }

            if (writeLog)
            {
                // Success is written as 200 with Created and failure as 500 with Error;
                // extraDetail carries Ok or the failure text.
                int code = result ? (int)HttpStatusCode.OK : (int)HttpStatusCode.InternalServerError;
                string reason = result ? StatusMessages.Created : StatusMessages.Error;

                this.WriteImportPermissionMessageSuccessOrFailureLog(
                    emailAssress,
                    role,
                    code,
                    reason,
                    extraDetail);
            }

            return result;
        }

        /// <summary>
        /// Imports a file whose content is read from a stream
        /// </summary>
        /// <param name="document">document to import</param>
        /// <param name="connection">import DB connection</param>
        /// <param name="streamGetter">method to get stream</param>
        /// <param name="userEmailAddress">impersonated email address</param>
        /// <param name="refreshSourceFileHash">method delegate to refresh source hash</param>
        private void ImportMappedFile(
            InternalDocument document,
            IDbAccess connection,
            DisposableStreamGetter streamGetter,
            string userEmailAddress,
            GetRefreshedSourceFileHash refreshSourceFileHash)
        {
            try
            {
                // Folders and zero-byte files have no content to stream, so the importer is called
                // without a stream.
                if (document.IsFolder || document.FileSize == 0L)
                {
                    fileImporter.ImportFile(document, null, _statistics, null, null, userEmailAddress, true, false, false);
                }
                else
                {
                    // A stream failure that WebRequestHelper reports as a hash problem gets one
                    // retry after the source hash and size are refreshed. Any other failure, or a
                    // hash failure when no refresh delegate was given, goes straight to the outer
                    // catch.
                    try
                    {
                        this.ImportFileStream(document, userEmailAddress, streamGetter);
                    }
                    catch (Exception importException) when (refreshSourceFileHash != null &&
                        WebRequestHelper.IsHashedStreamException(importException))
                    {
                        try
                        {
                            logger.Debug("Refreshing source hash for itemId=" + document.Id);
                            FileHashRefresh refreshedHash = refreshSourceFileHash(document.OriginalLocation);
                            // The refreshed hash and size are written to the document before the
                            // retry, so ImportFileStream requests the new length.
                            document.SourceContentHash = refreshedHash.Hash;
                            document.FileSize = refreshedHash.FileSize;
                            logger.Debug(string.Format(
                                "Refreshed source hash for itemId={0} hash={1} size={2}",
                                document.Id,
                                refreshedHash.Hash,
                                refreshedHash.FileSize));
                            this.ImportFileStream(document, userEmailAddress, streamGetter);
                        }
                        catch (Exception retryException)
                        {
                            logger.Warn(
                                retryException,
                                "Retry after hash refresh failed title=" + document.Title + " id=" + document.Id +
                                " message=" + retryException.Message);
                            // A failed retry is rethrown to the outer catch, which records it as
                            // the item's result.
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures never leave this method: the item is recorded as a 500 result, so the
                // worker thread does not set exceptionToPropagate for it.
                logger.Warn(
                    "Error exporting google doc:[Title={0} docId={1}] and message {2}",
                    document.Title,
                    document.Id,
                    ex.Message);

                ItemResultsHelper.ProcessResults(
                    _configuration,
                    connection,
                    _statistics,
                    new[]
                    {
                        new BatchResult(
                            document.Id,
                            (int)HttpStatusCode.InternalServerError,
                            ex.Message)
                    },
                    MessageType.DocumentCreated,
                    _userId);
            }
        }

        /// <summary>
        /// Imports the file content from the source stream
        /// </summary>
        /// <param name="document">document to import</param>
        /// <param name="userEmailAddress">impersonated email address</param>
        /// <param name="streamGetter">method to get stream</param>
        private void ImportFileStream(
            InternalDocument document,
            string userEmailAddress,
            DisposableStreamGetter streamGetter)
        {
            // Both the source and the range stream are disposed after the upload. Zip entries are
            // opened with length 0 and no method group; other types use the document size and pass
            // sourceStream.Stream itself to the importer.
            using (IDisposableSourceStream sourceStream = streamGetter())
            using (Stream stream = sourceStream.Stream(
                document,
                0L,
                document.StreamType == DocumentLocationType.ZipFile ? 0L : document.FileSize))
            {
                fileImporter.ImportFile(
                    document,
                    stream,
                    _statistics,
                    null,
                    document.StreamType != DocumentLocationType.ZipFile ? sourceStream.Stream : null,
                    userEmailAddress,
                    true,
                    false,
                    false);
            }
        }

        /// <summary>
        /// Check a Google Drive Documnet item for import
        /// </summary>
        /// <param name="document">Google Drive Document instnace</param>
        /// <param name="connection">MYSQL connection instance</param>
        /// <param name="workItemMap">google drive map</param>
        /// <param name="userEmailAddress">assigment email address for item</param>
        internal void ProcessGoogleDriveDocument(
            InternalDocument document,
            IDbAccess connection,
            Dictionary<string, InternalDocument> workItemMap,
            string userEmailAddress)
        {
            try
            {
                // The impersonated address may be replaced before the lock is taken, so the lock
                // and every call below use the resolved address.
                userEmailAddress = CheckUserIsValidOrFallbackToAdminUser(
                    document,
                    userEmailAddress,
                    GetAllowFallbackToDomainUser());

                // This check outside the lock avoids waiting for items another thread has already
                // finished. It is repeated inside the lock because another thread may finish the
                // item between the two checks.
                if (this.alreadyImportedDocumentMappingDictionary.ContainsKey(
                    document.Id))
                {
                    logger.Debug(
                        $"Document already imported, not impersonating. title={document.Title} Id={document.Id}");
                    return;
                }

                File existentDriveFile;
                InternalDriveFileMapping driveItemMappoing;
                HashSet<string> files;
                // The lock covers the copy, the mapping save and the result write for this item.
                using (lockManager.AquireLock(
                    document,
                    userEmailAddress,
                    _configuration.MigrationPlatform))
                {
                    // check again if document has been imported by other thread
                    if (this.alreadyImportedDocumentMappingDictionary.ContainsKey(
                        document.Id))
                    {
                        logger.Debug(
                            $"Document already imported, not impersonating. title={document.Title} Id={document.Id}");
                        return;
                    }

                    int statusCode = (int)HttpStatusCode.OK;

                    // The source is read as its owner. A missing source throws
                    // FileNotFoundException, which sends the item to the catch as a failure. The
                    // read also refreshes Hash and LastModified, which the properties and patches
                    // below use.
                    this.CheckItemIsAccessibleByOwner(document);
                    logger.Debug(
                        $"ProcessWorkItem {document.Title} [ID={document.Id}]");

                    // convert file parents from list of string, to list of folders for drive.insert
                    files = this.AssignParentFolders(document);

                    InternalDriveFileMapping mapping = new InternalDriveFileMapping(_configuration)
                    {
                        Id = document.OriginalLocation
                    };

                    driveItemMappoing = mapping;
                    // A new destination is created when cached mappings are off, when re-migration
                    // is forced, or when no saved mapping exists; otherwise the mapped item is
                    // fetched and reused.
                    if (!_configuration.UseCachedItemMappings || document.ForceRemigration
                        || !driveItemMappoing.Load(document.OriginalLocation))
                    {
                        // A null destination ends the item without a result being written.
                        existentDriveFile = this.CreateDestinationDocument(document, files, out _, userEmailAddress);

                        // if does not exist, null or cannot be modified
                        if (existentDriveFile == null)
                        {
                            return;
                        }
                    }
                    else
                    {
                        logger.Debug(
                            "Using mapped dest file doc={0} itemId={1} internalDriveId={2}",
                            document.Title,
                            document.Id,
                            driveItemMappoing.DestinationId);

                        // The mapped item is read as the impersonated user. A 404 gives null
                        // instead of retries, and null means the saved mapping is stale.
                        FilesResource.GetRequest getRequest = _serviceFactory.Drive(userEmailAddress)
                            .Files.Get(driveItemMappoing.DestinationId);
                        getRequest.SupportsTeamDrives = _supportsTeamDrives;
                        getRequest.Fields = GoogleConstants.DriveDocumentFields;
                        File mappedDriveFile = getRequest.ExecuteWithRetry(
                            _configuration,
                            preventRetryDueToExceptionList: new List<HttpStatusCode>
                                                            {
                                                                HttpStatusCode.NotFound
                                                            },
                            defaultBehaviourInCaseOfExpectedException: ReturnBehaviour.Null,
                            logKey: driveItemMappoing.DestinationId);

                        // A mapped item that belongs to another shared drive is treated as
                        // missing, so a new one is created in the drive being imported.
                        if (mappedDriveFile != null && _supportsTeamDrives && _rootFolderId != mappedDriveFile.TeamDriveId)
                        {
                            mappedDriveFile = null;
                        }

                        // CheckForceMigration can also discard the mapped item, which leads to a
                        // fresh copy below.
                        if (CheckForceMigration(document, mappedDriveFile, _serviceFactory.Drive(userEmailAddress)))
                        {
                            mappedDriveFile = null;
                        }

                        if (mappedDriveFile == null)
                        {
                            logger.Debug(
                                $"Mapped drive file not found doc={document.Title} itemId={document.Id}");
                            existentDriveFile = this.CreateDestinationDocument(document, files, out _, userEmailAddress);
                            if (existentDriveFile == null)
                            {
                                return;
                            }
                        }
                        else
                        {
                            // A reused item is reported as 201 Created, while a newly created one
                            // keeps 200 OK.
                            existentDriveFile = mappedDriveFile;
                            statusCode = (int)HttpStatusCode.Created;
                            this.PatchGoogleDriveDocument(document, files, mappedDriveFile, userEmailAddress);
                        }
                    }

                    // create mapping for future references
                    this.alreadyImportedDocumentMappingDictionary[document.Id] =
                        existentDriveFile.Id;
                    // The in-memory entry stops other threads from redoing this item, and the
                    // saved mapping lets later runs reuse the destination id.
                    this.SaveDriveFileMapping(document, existentDriveFile.Id);

                    // return some properties representing the object created
                    string documentOwnerEmail = existentDriveFile.Owners != null && existentDriveFile.Owners.Count > 0 ? existentDriveFile.Owners[0].EmailAddress : string.Empty;

                    // keep map to be used on versions and permissions
                    ItemResultsHelper.TrackDocumentsIds(
                        _configuration,
                        _userId,
                        existentDriveFile.Title,
                        document.OriginalUriLocation,
                        string.Format(GoogleConstants.DriveFileUrlTemplate, existentDriveFile.Id),
                        documentOwnerEmail,
                        existentDriveFile.MimeType,
                        existentDriveFile.Id,
                        document.OriginalLocation);

                    // track import status
                    ItemResultsHelper.ProcessResults(
                        _configuration,
                        connection,
                        _statistics,
                        new[]
                        {
                            new BatchResult(document.Id, statusCode, StatusMessages.Created) { Hash = document.Hash }
                        },
                        MessageType.DocumentCreated,
                        new IImportMessage[] { new ImportMessageBase(document.Id, document.FileSize) },
                        _userId,
                        false,
                        false);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing source, is logged and stored as a 500 result;
                // nothing is rethrown, so the worker does not halt dispatch.
                logger.Warn(
                    ex,
                    "Error exporting google doc:[Title={0} docId={1}] and message {2}",
                    document.Title,
                    document.Id,
                    ex.Message);

                // track import status
                ItemResultsHelper.ProcessResults(
                    _configuration,
                    connection,
                    _statistics,
                    new[]
                    {
                        new BatchResult(
                            document.Id,
                            (int)HttpStatusCode.InternalServerError,
                            ex.Message)
                    },
                    MessageType.DocumentCreated,
                    _userId);
            }
        }

        /// <summary>
        /// Checks the source item is accessible by its owner and refreshes hash and modification date
        /// </summary>
        /// <param name="document">document to check</param>
        private void CheckItemIsAccessibleByOwner(InternalDocument document)
        {
            // The source is read through the owner's service with the second argument set to true,
            // as in the other source reads. SupportsTeamDrives follows the source item, not the
            // destination.
            FilesResource.GetRequest request = _serviceFactory.Drive(document.OwnerEmail, true)
                .Files.Get(document.OriginalLocation);
            request.SupportsTeamDrives = document.IsTeamDriveItem;
            File sourceFile = request.ExecuteWithRetry(
                _configuration,
                preventRetryDueToExceptionList: new List<HttpStatusCode>
                                                {
                                                    HttpStatusCode.NotFound
                                                },
                defaultBehaviourInCaseOfExpectedException: ReturnBehaviour.Null,
                logKey: document.OriginalLocation);

            if (sourceFile == null)
            {
                logger.Warn("[" + document.OriginalLocation + "] source item not found");
                throw new FileNotFoundException("[" + document.OriginalLocation + "] source item not found");
            }

            logger.Debug("[" + document.OriginalLocation + "] source item found");
            // The hash and date come from the live source, so changes made after export are picked
            // up; a missing ModifiedDate falls back to the epoch.
            document.Hash = DriveFileExtension.GetHash(sourceFile);
            document.LastModified = sourceFile.ModifiedDate ?? DateTimeUtility.EpochTime;
        }

        /// <summary>
        /// Imports the document comments into the destination file
        /// </summary>
        /// <param name="document">source document</param>
        /// <param name="destinationFile">destination drive file</param>
        /// <param name="permittedUsers">users with access to the destination file</param>
        private void ImportComments(
            InternalDocument document,
            File destinationFile,
            HashSet<string> permittedUsers)
        {
            try
            {
                // Comments are grouped by author, mapped to destination addresses and queued for
                // each posting user. Each user's queue is sent as one batch, and the replies of
                // each created comment follow. Anchors are kept only when the mime type equals
                // GoogleConstants.DocumentMimeType.
                if (document.Comments == null || document.Comments.Count == 0)
                {
                    return;
                }

                bool supportsAnchors = GoogleConstants.DocumentMimeType.Equals(document.MimeType);
                Dictionary<string, List<CommentsResource.InsertRequest>> requestsByUser =
                    new Dictionary<string, List<CommentsResource.InsertRequest>>();

                // Comments without an author are dropped, and each author's comments are ordered
                // by creation date, so they are queued in that order.
                var commentsByAuthor = document.Comments
                    .Where(_ => _.Author != null)
                    .GroupBy(_ => _.Author.EmailAddress)
                    .Select(_ => new { Email = _.Key, Items = _.ToList().OrderBy(comment => comment.CreatedDate) });

                foreach (var authorComments in commentsByAuthor)
                {
                    string authorEmail = authorComments.Email;
                    DomainReplacer.ReplaceDomainAddreses(
                        ref authorEmail,
                        DomainReplacementType.UserEmail,
                        _configuration);
                    logger.Trace("Comment author " + authorComments.Email + "=>" + authorEmail);

                    foreach (DocumentComment comment in authorComments.Items)
                    {
                        try
                        {
                            if (comment != null)
                            {
                                string commentUserEmail = authorEmail;
                                // An author without access to the destination posts through
                                // _userEmail instead, with the original author named at the start
                                // of the text.
                                bool useAlternateAuthor = this.IsCommentAuthorWithoutAccess(destinationFile, commentUserEmail, permittedUsers);
                                string content = comment.Content;
                                if (useAlternateAuthor)
                                {
                                    content = this.FormatCommentFromAlternateAuthor(comment.Author, content);
                                    commentUserEmail = _userEmail;
                                }

                                // The source CommentId is kept in the request body, so
                                // SendCommentsBatch can map it to the new destination id that the
                                // replies need.
                                Comment driveComment = new Comment
                                {
                                    Content = this.ReplaceCommentMentions(content, document.Id),
                                    Context = comment.Context == null
                                        ? null
                                        : new Comment.ContextData
                                        {
                                            Type = comment.Context.Type,
                                            Value = comment.Context.Value
                                        },
                                    Status = comment.Status,
                                    CreatedDate = comment.CreatedDate,
                                    ModifiedDate = comment.ModifiedDate,
                                    CommentId = comment.CommentId
                                };

                                if (supportsAnchors)
                                {
                                    driveComment.Anchor = comment.Anchor;
                                }

                                // Requests are built now and sent later, grouped under the address
                                // whose service built them.
                                CommentsResource.InsertRequest insertRequest = _serviceFactory.Drive(commentUserEmail)
                                    .Comments.Insert(driveComment, destinationFile.Id);
                                if (!requestsByUser.TryGetValue(commentUserEmail, out List<CommentsResource.InsertRequest> userRequests))
                                {
                                    userRequests = new List<CommentsResource.InsertRequest>();
                                    requestsByUser.Add(commentUserEmail, userRequests);
                                }

                                userRequests.Add(insertRequest);
                            }
                            else
                            {
                                logger.Debug("Empty comment skipped for driveFileId=" + destinationFile.Id);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while preparing one comment is logged, and the other
                            // comments continue.
                            logger.Warn(
                                ex,
                                "Failed to prepare comment for driveFileId=" + destinationFile.Id + " commentId=" +
                                comment.CommentId + " message=" + ex.Message);
                        }
                    }
                }

                // Each user's batch is sent in turn, and the replies for that batch are imported
                // from the id map it returns.
                foreach (KeyValuePair<string, List<CommentsResource.InsertRequest>> userRequests in requestsByUser)
                {
                    this.ImportCommentReplies(
                        document,
                        destinationFile,
                        permittedUsers,
                        userRequests.Value,
                        _serviceFactory.Drive(userRequests.Key));
                }
            }
            catch (Exception ex)
            {
                // A comment import failure is only logged and never fails the document.
                logger.Warn(
                    ex,
                    "Failed to import comments title=" + document.Title + " id=" + document.Id + " message=" + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the domain of the email addresses mentioned in a comment
        /// </summary>
        /// <param name="content">comment content</param>
        /// <param name="documentId">document id for logging</param>
        /// <returns>content with replaced mentions</returns>
        private string ReplaceCommentMentions(string content, string documentId)
        {
            List<string> mentions = Regex.Matches(content, StringUtil.BaseEmailPattern, RegexOptions.IgnoreCase)
                .Cast<Match>()
                .GroupBy(_ => _.Value)
                .Select(_ => _.Key)
                .ToList();

            foreach (string mention in mentions)
            {
                if (mention.StartsWith("+"))
                {
                    string mentionEmail = mention.TrimStart('+');
                    string replacedEmail = mentionEmail;
                    logger.Debug("Replacing mention " + mentionEmail + "=>" + replacedEmail + " documentId=" + documentId);
                    DomainReplacer.ReplaceDomainAddreses(
                        ref replacedEmail,
                        DomainReplacementType.UserEmail,
                        _configuration);
                    // Replace changes every occurrence in the text, so a mention repeated several
                    // times needs only its one distinct entry.
                    content = content.Replace(mention, "+" + replacedEmail);
                }
            }

            return content;
        }

        /// <summary>
        /// Sends the comments and imports their replies
        /// </summary>
        /// <param name="document">source document</param>
        /// <param name="destinationFile">destination drive file</param>
        /// <param name="permittedUsers">users with access to the destination file</param>
        /// <param name="insertRequests">comment insert requests</param>
        /// <param name="driveService">drive service of the comment author</param>
        private void ImportCommentReplies(
            InternalDocument document,
            File destinationFile,
            HashSet<string> permittedUsers,
            List<CommentsResource.InsertRequest> insertRequests,
            DriveService driveService)
        {
            // The batch is sent first. Replies are then posted in parallel across comments, while
            // the replies of one comment stay in source order.
            Parallel.ForEach(
                this.SendCommentsBatch(insertRequests, driveService, destinationFile.Id),
                commentMapping =>
                {
                    logger.Debug("Importing replies for comment " + commentMapping.Key + "=>" + commentMapping.Value);
                    string destinationCommentId = commentMapping.Value;
                    // Source comments are matched on the source id, which is the key of the map
                    // returned by SendCommentsBatch.
                    foreach (DocumentComment comment in document.Comments.Where(_ => _.CommentId == commentMapping.Key))
                    {
                        if (comment.Replies == null || comment.Replies.Count == 0)
                        {
                            continue;
                        }

                        foreach (DocumentCommentReply reply in comment.Replies)
                        {
                            try
                            {
                                if (reply != null && reply.Author != null)
                                {
                                    string replyUserEmail = reply.Author.EmailAddress;
                                    DomainReplacer.ReplaceDomainAddreses(
                                        ref replyUserEmail,
                                        DomainReplacementType.UserEmail,
                                        _configuration);
                                    // Each reply chooses its own posting user: the reply author,
                                    // or _userEmail with a name prefix when the author has no
                                    // access.
                                    bool useAlternateAuthor = this.IsCommentAuthorWithoutAccess(destinationFile, replyUserEmail, permittedUsers);
                                    string content = reply.Content;
                                    DriveService replyService;
                                    if (useAlternateAuthor)
                                    {
                                        content = this.FormatCommentFromAlternateAuthor(reply.Author, content);
                                        replyService = _serviceFactory.Drive(_userEmail);
                                    }
                                    else
                                    {
                                        replyService = _serviceFactory.Drive(replyUserEmail);
                                    }

                                    CommentReply driveReply = new CommentReply
                                    {
                                        CreatedDate = reply.CreatedDate,
                                        Content = this.ReplaceCommentMentions(content, document.Id),
                                        ModifiedDate = reply.ModifiedDate,
                                        Verb = reply.Verb
                                    };

                                    // Each reply is sent as a single request with retry, not as
                                    // part of a batch.
                                    CommentReply createdReply = replyService.Replies
                                        .Insert(driveReply, destinationFile.Id, destinationCommentId)
                                        .ExecuteWithRetry(_configuration);
                                    logger.Debug("Reply created for driveFileId=" + destinationFile.Id + " replyId=" + createdReply.ReplyId);
                                }
                                else
                                {
                                    logger.Debug("Empty reply skipped for driveFileId=" + destinationFile.Id + ".");
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed reply is logged, and the remaining replies continue.
                                logger.Warn(
                                    ex,
                                    "Failed to import reply for driveFileId=" + destinationFile.Id + " replyId=" +
                                    reply.ReplyId + " message=" + ex.Message);
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Builds the content of a comment written on behalf of another author
        /// </summary>
        /// <param name="author">original author</param>
        /// <param name="content">comment content</param>
        /// <returns>content prefixed with the original author</returns>
        private string FormatCommentFromAlternateAuthor(DocumentCommentUser author, string content)
        {
            // A null author or empty content throws; in the comment and reply loops, that lands in
            // the per-item catch and the item is skipped.
            if (author == null)
            {
                throw new ArgumentNullException(nameof(author));
            }

            if (string.IsNullOrEmpty(content))
            {
                throw new ArgumentException("Comment content is empty", nameof(content));
            }

            string authorName = (string.IsNullOrEmpty(author.EmailAddress) ? author.DisplayName : author.EmailAddress) ?? "unknown";
            string header = "[" + authorName + "]: ";
            return header + StringUtil.Truncate(content, 2042 - header.Length);
        }

        /// <summary>
        /// Sends the comment insert requests in a batch
        /// </summary>
        /// <param name="insertRequests">comment insert requests</param>
        /// <param name="driveService">drive service used for the batch</param>
        /// <param name="destinationFileId">destination drive file id</param>
        /// <returns>map of source comment id to destination comment id</returns>
        private Dictionary<string, string> SendCommentsBatch(
            List<CommentsResource.InsertRequest> insertRequests,
            DriveService driveService,
            string destinationFileId)
        {
            // All queued inserts go into one batch request, and the callbacks fill commentIdMap
            // from source comment id to destination comment id.
            BatchRequest batchRequest = new BatchRequest(driveService, GoogleConstants.DriveBatchUri);
            Dictionary<string, string> commentIdMap = new Dictionary<string, string>();

            foreach (CommentsResource.InsertRequest insertRequest in insertRequests)
            {
                CommentsResource.InsertRequest currentRequest = insertRequest;
                batchRequest.Queue<Comment>(
                    currentRequest,
                    (Comment comment, RequestError error, int index, HttpResponseMessage message) =>
                    {
                        // On 200 the new id is mapped at once. On any other status that single
                        // request is re-sent alone with retry and its result is mapped, and any
                        // errors the batch reported are then logged.
                        if (message.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            commentIdMap.Add(currentRequest.Body.CommentId, comment.CommentId);
                            return;
                        }

                        try
                        {
                            if (insertRequests[index] != null && insertRequests[index].Body != null)
                            {
                                Comment retriedComment = insertRequests[index].ExecuteWithRetry(_configuration);
                                commentIdMap.Add(insertRequests[index].Body.CommentId, retriedComment.CommentId);
                            }

                            if (error != null && error.Errors?.Count > 0)
                            {
                                logger.Warn(
                                    "Comment batch errors: " +
                                    string.Join(", ", error.Errors.Select(_ => _.Reason + ": " + _.Message)));
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Warn(
                                ex,
                                "Failed to insert comment for driveFileId=" + destinationFileId + " commentId=" +
                                insertRequests[index].Body.CommentId + " message=" + ex.Message);
                        }
                    });
            }

            // The batch runs through the retry executor, and the map is returned after execution
            // so every callback has already run.
            _retryExecuter.Execute(() => this.ExecuteBatch(batchRequest), "comments batch");
            return commentIdMap;
        }

        /// <summary>
        /// Executes a batch request
        /// </summary>
        /// <param name="batchRequest">batch to execute</param>
        private void ExecuteBatch(BatchRequest batchRequest)
        {
            try
            {
                // Wait blocks until the batch completes and wraps failures in an
                // AggregateException, so the Google error is found as the inner exception.
                batchRequest.ExecuteAsync().Wait();
            }
            catch (Exception ex)
            {
                // A Google API error is passed to the shared handler and then rethrown to the
                // retry executor; any other failure is wrapped in NonRetryableException.
                if (ex.InnerException != null && ex.InnerException is GoogleApiException)
                {
                    GoogleExtensionHelpers.HandleGoogleApiException(ex.InnerException, null, ReturnBehaviour.Default);
                    throw;
                }

                throw new NonRetryableException("Comments batch failed", ex);
            }
        }

        /// <summary>
        /// Checks if the comment author has no access to the destination file
        /// </summary>
        /// <param name="destinationFile">destination drive file</param>
        /// <param name="authorEmail">comment author email</param>
        /// <param name="permittedUsers">users with access to the destination file</param>
        /// <returns>True if the author has no access</returns>
        private bool IsCommentAuthorWithoutAccess(
            File destinationFile,
            string authorEmail,
            HashSet<string> permittedUsers)
        {
            if (destinationFile == null)
            {
                throw new ArgumentNullException(nameof(destinationFile));
            }

            if (permittedUsers == null)
            {
                throw new ArgumentNullException(nameof(permittedUsers));
            }

            // The file's first owner always counts as having access; anyone else needs a
            // case-insensitive match in permittedUsers. For example, with owner 'a@x' and
            // permitted users {'b@x'}, 'A@x' and 'b@x' give false and 'c@x' gives true.
            bool result = false;
            string ownerEmail = string.Empty;
            if (destinationFile.Owners != null && destinationFile.Owners.Count > 0)
            {
                ownerEmail = destinationFile.Owners.First().EmailAddress;
            }

            if (!string.IsNullOrEmpty(ownerEmail) && ownerEmail.Equals(authorEmail, StringComparison.OrdinalIgnoreCase))
            {
                result = false;
            }
            else if (!permittedUsers.Any(_ => !string.IsNullOrEmpty(_) && _.Equals(authorEmail, StringComparison.OrdinalIgnoreCase)))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Updates an already existing destination item
        /// </summary>
        /// <param name="document">source document</param>
        /// <param name="parents">destination parents</param>
        /// <param name="existingFile">existing destination file</param>
        /// <param name="userEmailAddress">impersonated email address</param>
        /// <returns>owner email address of the destination item</returns>
        private string PatchGoogleDriveDocument(
            InternalDocument document,
            HashSet<string> parents,
            File existingFile,
            string userEmailAddress)
        {
            logger.Debug("Patching existing item title=" + document.Title + " id=" + document.Id + ".");
            // The existing item is first taken out of the trash, so it can be reused.
            UntrashItem(document.OriginalLocation, _serviceFactory.Drive(userEmailAddress), existingFile);

            // The owner is read from the item, or from its ACL when the item shows none.
            string ownerEmail = this.GetOwnerEmail(existingFile, userEmailAddress, out PermissionList _);
            logger.Trace("Owner " + ownerEmail + " for title=" + document.Title + " id=" + document.Id + ".");
            // My Drive items have their permissions synced to the source ACL; shared drive items
            // keep their permissions here.
            if (!_supportsTeamDrives)
            {
                this.ApplyPermissionsToExistingFile(document, ownerEmail, existingFile);
            }

            // Parents are compared as sets, with root references resolved to _rootFolderId. For
            // example, existing {A, root} and wanted {B, R}, where R is the root id, give remove
            // {A} and add {B}.
            List<string> parentsToRemove = existingFile.Parents
                .Select(_ => this.GetCorrectParentFromParentReference(_))
                .Except(parents)
                .ToList();
            List<string> parentsToAdd = parents
                .Except(existingFile.Parents.Select(this.GetCorrectParentFromParentReference))
                .ToList();

            bool parentsChanged = false;
            if (parentsToRemove.Count > 0 || parentsToAdd.Count > 0)
            {
                existingFile = this.UpdateParents(
                    _serviceFactory.Drive(userEmailAddress),
                    parentsToAdd,
                    parentsToRemove,
                    existingFile,
                    userEmailAddress,
                    ref parentsChanged);
            }

            // A parent change can change inherited access, so permissions are synced again after a
            // move.
            if (!_supportsTeamDrives && parentsChanged)
            {
                this.ApplyPermissionsToExistingFile(document, ownerEmail, existingFile);
            }

            bool patchRequired = false;
            File patchFile = new File { Id = existingFile.Id };
            // Starring is skipped in shared drives, and the date is patched only when it is
            // missing or differs from the source.
            if (document.IsStarred && !_supportsTeamDrives)
            {
                patchRequired = true;
                patchFile.Labels = new File.LabelsData { Starred = true };
            }

            if (_configuration.ImportGooglePreserveDocumentDate &&
                (!existingFile.ModifiedDate.HasValue || existingFile.ModifiedDate.Value != document.LastModified))
            {
                patchRequired = true;
                patchFile.ModifiedDate = document.LastModified;
            }

            if (patchRequired)
            {
                // Star and date go in one patch, sent with the user's service.
                this.PatchDriveItem(patchFile, _serviceFactory.Drive(userEmailAddress), false);
            }

            return ownerEmail;
        }

        /// <summary>
        /// Copies the source document to the destination and applies its properties
        /// </summary>
        /// <param name="document">source document</param>
        /// <param name="parents">destination parents</param>
        /// <param name="startTime">time when the copy started</param>
        /// <param name="userEmailAddress">impersonated email address</param>
        /// <returns>destination drive file</returns>
        private File CreateDestinationDocument(
            InternalDocument document,
            HashSet<string> parents,
            out DateTime startTime,
            string userEmailAddress)
        {
            // Creating a destination overlaps two steps. A pool thread grants the assigned owner
            // access to the source, acting as the source owner, while this thread looks up an
            // existing destination item, and the result is used only after accessEvent is set.
            // Copy, permissions, parents, patches and comments follow, and access granted here is
            // revoked in finally.
            logger.Debug(document.ForceRemigration
                ? "Forcing remigration of title=" + document.Title + " id=" + document.Id + "."
                : "Creating destination document title=" + document.Title + " id=" + document.Id + ".");

            bool accessGranted = false;
            // In a same-domain shared drive, the source item is either moved in or copied,
            // depending on TeamDriveDomainMigrationOperation. The Copy path skips the access grant
            // because CopyToSharedDrive copies as the source owner.
            bool isSameDomainSharedDrive = _supportsTeamDrives && _configuration.GMailDomain == _configuration.GoogleExportDomain;
            bool copySharedDriveItem = isSameDomainSharedDrive &&
                _configuration.TeamDriveDomainMigrationOperation == GoogleSharedDriveDomainMigrationOperation.Copy;
            logger.Debug(
                "itemId={0} sameDomainSharedDrive={1} copySharedDriveItem={2}",
                document.Id,
                isSameDomainSharedDrive,
                copySharedDriveItem);

            // The owner may be replaced by its domain-mapped address or, when that is allowed, by
            // a fallback user.
            string assignedOwnerEmail = SetOwnerFromDomainReplacement(document, userEmailAddress, GetAllowFallbackToDomainUser());
            bool isOwnDestination = true;
            Exception accessException = null;
            // accessEvent starts unset and is set by the access worker, or directly when no grant
            // is needed; WaitOne below blocks until then.
            AutoResetEvent accessEvent = new AutoResetEvent(false);
            try
            {
                if (!copySharedDriveItem)
                {
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        using (MappedDiagnosticsContext.SetScoped("resource", document.OriginalLocation))
                        {
                            try
                            {
                                DriveService ownerService = _serviceFactory.Drive(document.OwnerEmail, true);
                                // With no ACL entry for the assigned owner, a permission is
                                // inserted: owner role in a same-domain shared drive, writer
                                // otherwise. An entry below writer in a same-domain shared drive
                                // is upgraded. Any other existing entry is left alone and
                                // accessGranted stays false, so nothing is revoked at the end.
                                if (!this.GetNeedsPermissionRevocationResult(
                                    document,
                                    ownerService,
                                    assignedOwnerEmail,
                                    isSameDomainSharedDrive,
                                    out bool upgradeToWriter))
                                {
                                    // accessGranted records that this call changed the source ACL,
                                    // which decides whether RevokeTemporaryAccess runs in finally.
                                    accessGranted = true;
                                    if (upgradeToWriter)
                                    {
                                        logger.Debug("[" + document.Id + "] upgrading access for " + assignedOwnerEmail);
                                        PatchOwnershipOrWriterPermission(
                                            document.OriginalLocation,
                                            document.OwnerEmail,
                                            assignedOwnerEmail,
                                            isSameDomainSharedDrive,
                                            false);
                                    }
                                    else
                                    {
                                        logger.Debug("[" + document.Id + "] granting access to " + assignedOwnerEmail);
                                        PermissionsResource.InsertRequest insertRequest = ownerService.Permissions.Insert(
                                            new Permission
                                            {
                                                Value = assignedOwnerEmail,
                                                Role = isSameDomainSharedDrive
                                                    ? DriveAclRoleEnum.OWNER.ToString()
                                                    : DriveAclRoleEnum.WRITER.ToString(),
                                                Type = DriveAclScopeTypeEnum.USER.ToString()
                                            },
                                            document.OriginalLocation);
                                        insertRequest.SendNotificationEmails = false;
                                        insertRequest.SupportsTeamDrives = document.IsTeamDriveItem;
                                        insertRequest.ExecuteWithRetry(_configuration, logKey: document.OriginalLocation);
                                    }

                                    logger.Debug("Access granted to " + assignedOwnerEmail + " on " + document.OriginalLocation);
                                }
                                else
                                {
                                    logger.Debug("[" + document.Id + "] access already granted to " + assignedOwnerEmail);
                                    accessEvent.Set();
                                }
                            }
                            catch (Exception ex)
                            {
                                // The exception is handed to the waiting thread, which rethrows it
                                // after WaitOne.
                                accessException = ex;
                            }
                            finally
                            {
                                // Setting the event in finally makes sure the waiting thread wakes
                                // even when the grant fails.
                                accessEvent.Set();
                            }
                        }
                    });
                }
                else
                {
                    // The copy path needs no grant, so the event is set at once.
                    accessEvent.Set();
                }

                startTime = DateTime.Now;
                File destinationFile = this.BuildDestinationFileTemplate(document);
                string destinationUserEmail;
                // The destination belongs to the importing user when the item is its own, when the
                // assigned owner is not a domain user, or when both are the same address;
                // otherwise it belongs to the assigned owner. The own-document flag is set, so
                // later parent handling treats the item as the importer's.
                if (document.IsOwnDocument || !_allUsers.ContainsKey(assignedOwnerEmail) || assignedOwnerEmail.Equals(userEmailAddress))
                {
                    logger.Debug("Destination user:" + userEmailAddress);
                    destinationUserEmail = userEmailAddress;
                    document.IsOwnDocument = true;
                }
                else
                {
                    logger.Debug("Destination user:" + assignedOwnerEmail);
                    destinationUserEmail = assignedOwnerEmail;
                    isOwnDestination = false;
                }

                DriveService destinationService = _serviceFactory.Drive(destinationUserEmail);
                logger.Debug("Looking up existing item " + document.OriginalLocation + " id=" + document.Id);
                // The lookup searches for an item whose ExternalIdKey property holds the source
                // location, as written by GetMigrationProperties.
                File existingFile = LocateExistingDriveItem(
                    document.OriginalLocation,
                    destinationService,
                    GoogleConstants.ExternalIdKey,
                    _rootFolderId,
                    true,
                    true,
                    null);

                // No copy is made before the grant has finished, and a failed grant aborts the
                // item.
                accessEvent.WaitOne();
                if (accessException != null)
                {
                    logger.Warn("[" + document.Id + "] granting access failed with message " + accessException.Message);
                    throw accessException;
                }

                if (CheckForceMigration(document, existingFile, destinationService))
                {
                    existingFile = null;
                }

                // permissions collects the ACL applied to the destination; its keys become the
                // users allowed to post comments under their own names.
                Dictionary<string, GoogleDriveAcl> permissions = new Dictionary<string, GoogleDriveAcl>();
                if (!_supportsTeamDrives)
                {
                    // In My Drive the found item is reused or a new copy is made, and the source
                    // ACL is then applied to it.
                    destinationFile = existingFile ?? this.CopyFileToDestination(document, destinationFile, destinationService);
                    logger.Debug("Applying permissions itemId=" + document.Id);
                    List<AclItem> aclItems = CopyDocumentAclListWithReplacement(document);
                    permissions = ApplyDrivePermissionsToFile(
                        document,
                        destinationFile,
                        assignedOwnerEmail,
                        destinationUserEmail,
                        destinationService,
                        aclItems,
                        false);
                }
                else
                {
                    bool copied = false;
                    // With the None model, extra permissions are always revoked. A copied item
                    // under any other model gets the source ACL, on the drive root for SharedDrive
                    // and on the item otherwise. A reused or moved item under SharedDrive gets the
                    // ACL on the root and is then revoked; under other models it is left
                    // unchanged.
                    destinationFile = existingFile ?? this.CopyToSharedDrive(
                        document,
                        destinationFile,
                        destinationService,
                        parents,
                        userEmailAddress,
                        isSameDomainSharedDrive,
                        copySharedDriveItem,
                        out copied);

                    if (copied && _configuration.TeamDriveFilePermissions != GoogleSharedDriveFilePermissionsModel.None)
                    {
                        permissions = this.HandleSharedDrivePermissions(
                            document,
                            destinationFile,
                            assignedOwnerEmail,
                            destinationUserEmail,
                            destinationService,
                            _configuration.TeamDriveFilePermissions == GoogleSharedDriveFilePermissionsModel.SharedDrive);
                    }
                    else if (_configuration.TeamDriveFilePermissions == GoogleSharedDriveFilePermissionsModel.None)
                    {
                        this.RevokeUnwantedDocumentPermissions(destinationService, destinationFile);
                    }
                    else if (_configuration.TeamDriveFilePermissions == GoogleSharedDriveFilePermissionsModel.SharedDrive)
                    {
                        permissions = this.HandleSharedDrivePermissions(
                            document,
                            destinationFile,
                            assignedOwnerEmail,
                            destinationUserEmail,
                            destinationService,
                            true);
                        this.RevokeUnwantedDocumentPermissions(destinationService, destinationFile);
                    }
                }

                // The root is removed as a parent only for own items whose wanted parents do not
                // include the root.
                bool removeRootParent = document.IsOwnDocument && !parents.Contains(_rootFolderId);
                bool parentsChanged = false;
                logger.Debug("Updating parents itemId=" + document.Id);
                destinationFile = this.UpdateParents(
                    _serviceFactory.Drive(userEmailAddress),
                    parents.ToList(),
                    removeRootParent ? new List<string> { _rootFolderId } : null,
                    destinationFile,
                    userEmailAddress,
                    ref parentsChanged);

                // A parent change can alter inherited access, so My Drive permissions are patched
                // again.
                if (parentsChanged && !_supportsTeamDrives)
                {
                    logger.Debug("Repatching permissions driveFileId=" + destinationFile.Id);
                    List<AclItem> aclItems = CopyDocumentAclListWithReplacement(document);
                    RePatchPermissions(assignedOwnerEmail, destinationFile, destinationService, permissions, aclItems);
                }

                bool patchRequired = false;
                bool disableWritersShare = false;
                File patchFile = new File { Id = destinationFile.Id };
                // Writer sharing is turned off only when the source forbids it and the destination
                // currently allows it.
                if (!document.WritersCanInvite && destinationFile.WritersCanShare == true)
                {
                    disableWritersShare = true;
                }

                if (document.IsStarred)
                {
                    patchRequired = true;
                    patchFile.Labels = new File.LabelsData { Starred = true };
                }

                // For an item owned by someone else, the star is patched as the importing user,
                // and a second patch as the owner carries the date and the sharing flag along with
                // any star already set. For own items everything goes in one patch as the
                // importing user.
                if (!isOwnDestination)
                {
                    if (patchRequired)
                    {
                        this.PatchDriveItem(patchFile, _serviceFactory.Drive(userEmailAddress), false);
                    }

                    if (_configuration.ImportGooglePreserveDocumentDate)
                    {
                        patchFile.ModifiedDate = document.LastModified;
                    }

                    if (disableWritersShare)
                    {
                        patchFile.WritersCanShare = false;
                    }

                    if (_configuration.ImportGooglePreserveDocumentDate || disableWritersShare)
                    {
                        this.PatchDriveItem(patchFile, destinationService, false);
                    }
                }
                else
                {
                    if (disableWritersShare)
                    {
                        patchRequired = true;
                        patchFile.WritersCanShare = false;
                    }

                    if (_configuration.ImportGooglePreserveDocumentDate)
                    {
                        patchRequired = true;
                        patchFile.ModifiedDate = document.LastModified;
                    }

                    if (patchRequired)
                    {
                        this.PatchDriveItem(patchFile, _serviceFactory.Drive(userEmailAddress), false);
                    }
                }

                // Comments are imported last, once the permitted users are known.
                this.ImportComments(document, destinationFile, new HashSet<string>(permissions.Keys));
                return destinationFile;
            }
            finally
            {
                // Temporary access is revoked even when the copy fails, except in same-domain
                // shared drives.
                if (accessGranted && !isSameDomainSharedDrive)
                {
                    this.RevokeTemporaryAccess(document, assignedOwnerEmail);
                }
            }
        }

        /// <summary>
        /// Builds the destination file metadata from the source document
        /// </summary>
        /// <param name="document">source document</param>
        /// <returns>destination file metadata</returns>
        private File BuildDestinationFileTemplate(InternalDocument document)
        {
            // The template carries the source metadata and migration properties.
            // CopyFileToDestination copies only the description, properties, labels, title,
            // original file name and writer sharing from it, and parents are set later by
            // UpdateParents.
            File.LabelsData labels = new File.LabelsData
            {
                Starred = document.IsStarred,
                Restricted = document.IsRestricted
            };

            return new File
            {
                Description = document.Description,
                ModifiedDate = document.LastModified,
                Title = document.Title,
                OriginalFilename = document.FileName,
                Labels = labels,
                WritersCanShare = document.WritersCanInvite,
                Parents = new List<ParentReference> { new ParentReference { Id = _rootFolderId } },
                Properties = this.GetMigrationProperties(document)
            };
        }

        /// <summary>
        /// Builds the migration tracking properties of a destination item
        /// </summary>
        /// <param name="document">source document</param>
        /// <returns>list of properties</returns>
        private List<Property> GetMigrationProperties(InternalDocument document)
        {
            // Every migrated item gets three private properties: the source location, which
            // LocateExistingDriveItem and the temporary-copy cleanup look for, the source hash,
            // and the application version.
            return new List<Property>
            {
                new Property { Key = GoogleConstants.ExternalIdKey, Value = document.OriginalLocation, Visibility = GoogleConstants.PrivateVisibility },
                new Property { Key = GoogleConstants.HashKey, Value = document.Hash, Visibility = GoogleConstants.PrivateVisibility },
                new Property { Key = GoogleConstants.AppVersionKey, Value = VersionHelper.GetAppVersionString(), Visibility = GoogleConstants.PrivateVisibility }
            };
        }

        /// <summary>
        /// Removes the temporary permission given to the target user on the source item
        /// </summary>
        /// <param name="document">document to change perms or owners</param>
        /// <param name="targetUserEmailAddress">Target user that gained access</param>
        private void RevokeTemporaryAccess(
            InternalDocument document,
            string targetUserEmailAddress)
        {
            try
            {
                string targetPermissionId;
                // Permission ids for each address are cached under a shared lock, so each address
                // is looked up once and then reused across items and threads.
                lock (_permissionIdMapSyncRoot)
                {
                    if (!_permissionIdMap.ContainsKey(targetUserEmailAddress))
                    {
                        PermissionId permissionId = _serviceFactory
                                                        .Drive(document.OwnerEmail, true)
                                                        .Permissions.GetIdForEmail(
                                                            targetUserEmailAddress)
                                                        .ExecuteWithRetry(_configuration);

                        _permissionIdMap.Add(targetUserEmailAddress, permissionId.Id);
                    }
                    targetPermissionId = _permissionIdMap[targetUserEmailAddress];
                }

                logger.Debug(
                    $"[{document.OriginalLocation}] About to delete permission user={targetUserEmailAddress}");

                // The grant is deleted as the source owner; a 404 means it is already gone, and
                // the call returns without error.
                PermissionsResource.DeleteRequest request = _serviceFactory
                    .Drive(document.OwnerEmail, true).Permissions.Delete(
                    document.OriginalLocation,
                    targetPermissionId);
                request.SupportsTeamDrives = document.IsTeamDriveItem;
                request.ExecuteWithRetry(
                    _configuration,
                    preventRetryDueToExceptionList: new List<HttpStatusCode>
                                                    {
                                                        HttpStatusCode.NotFound
                                                    },
                    defaultBehaviourInCaseOfExpectedException: ReturnBehaviour.Null,
                    logKey: document.OriginalLocation);
            }
            catch (Exception deletePermissionException)
            {
                // A failed revoke is only logged, and the date restore below still runs.
                logger.Warn(
                    "Failed to delete permission for user {0} itemId={1} message={2}",
                    targetUserEmailAddress,
                    document.Id,
                    deletePermissionException.Message);
            }

            // if google export has been preserved to equal values to actual export from source, no need to change last modification
            if (_configuration.ExportGooglePreserveDocumentDate)
            {
                this.PatchGoogleDriveDocumentLastModification(document);
            }
        }

        /// <summary>
        /// Patches a item setting the last modification date to be the same has the origin
        /// </summary>
        /// <param name="document">document to path</param>
        private void PatchGoogleDriveDocumentLastModification(InternalDocument document)
        {
            try
            {
                logger.Trace(
                    $"PatchGoogleDriveDocumentLastModification primaryKey={document.Id} date={document.LastModified}");

                // The patch targets the source item by its original id, acting as its owner, and
                // sets LastModified on it; a domain export turns on shared drive support for the
                // request.
                File destinationFile = new File
                                       {
                                           Id = document.OriginalLocation,
                                           ModifiedDate =
                                               document.LastModified
                                       };

                this.PatchDriveItem(
                    destinationFile,
                    _serviceFactory.Drive(document.OwnerEmail, true),
                    _user.ExportObjectType == UserType.Domain);
            }
            catch (Exception ex)
            {
                logger.Warn(
                    $"Error Changing LastModification Dates for id={document.Id} with message: {ex.Message}");
            }
        }

        /// <summary>
        /// Patches a file owner/permission as writer
        /// </summary>
        /// <param name="driveWriterServiceToUse">Drive service to patch permission</param>
        /// <param name="destinationFileId">exists drive service as writer if required</param>
        private void RevokeUnwantedDocumentPermissions(
            DriveService driveWriterServiceToUse,
            File destinationFileId)
        {
            // Removes every non-owner permission on the item whose user has no root permission or
            // whose role is greater than the root role, as ordered by DriveAclEnum.
            logger.Debug(
                $"About to delete permissions excluding owners mail=owners driveFileId={destinationFileId.Id}");

            PermissionsResource.ListRequest listRequest =
                driveWriterServiceToUse.Permissions.List(destinationFileId.Id);
            listRequest.SupportsTeamDrives = _supportsTeamDrives;
            PermissionList sourceFilePermissions = listRequest.ExecuteWithRetry(_configuration);

            List<PermissionsResource.DeleteRequest> deletePermissionItems =
                new List<PermissionsResource.DeleteRequest>();
            if (sourceFilePermissions != null && sourceFilePermissions.Items != null)
            {
                foreach (Permission item in sourceFilePermissions.Items)
                {
                    // don't want to delete owner permission as soon as they are the acl result of creating the fuile
                    if (DriveAclRoleEnum.OWNER.ToString().Equals(item.Role))
                    {
                        continue;
                    }

                    string permissionUserId = GoogleDrivePermissionsHelper.GetPermissionUserId(item);

                    if (!_sharedDriveRootPermissions.ContainsKey(permissionUserId) ||
                        Common.Enum<DriveAclEnum>.Parse(item.Role) >
                        _sharedDriveRootPermissions[permissionUserId])
                    {
                        PermissionsResource.DeleteRequest deletePermissionsRequest =
                            driveWriterServiceToUse.Permissions.Delete(destinationFileId.Id, item.Id);

                        deletePermissionsRequest.SupportsTeamDrives = _supportsTeamDrives;

                        deletePermissionItems.Add(deletePermissionsRequest);
                        logger.Debug(
                            $"Schduling Delete Permission for driveFileId={destinationFileId.Id} writerPermissionId={item.Id}");
                    }
                }

                // This check runs once after the scan, so any pending list is sent in one call,
                // either here or in the block below.
                if (deletePermissionItems.Count >= 100)
                {
                    this.SendBatchDeletePermissions(
                        deletePermissionItems,
                        driveWriterServiceToUse,
                        destinationFileId.Id);
                    deletePermissionItems.Clear();
                }
            }

            if (deletePermissionItems.Count > 0)
            {
                this.SendBatchDeletePermissions(
                    deletePermissionItems,
                    driveWriterServiceToUse,
                    destinationFileId.Id);
                deletePermissionItems.Clear();
            }
        }

        /// <summary>
        /// Applies the document permissions to a shared drive item or to the shared drive root
        /// </summary>
        /// <param name="document">Google Drive document instance</param>
        /// <param name="destinationFile">destination drive file</param>
        /// <param name="assignedOwnerUserEmailAddress">assigned owner email</param>
        /// <param name="adminUserEmailAddress">email of the user applying permissions</param>
        /// <param name="adminDriveServiceUsed">drive service of the user applying permissions</param>
        /// <param name="asRootDriveDestination">Flag indicating if permissions go to the drive root</param>
        /// <returns>Current permissions after the operation</returns>
        private Dictionary<String, GoogleDriveAcl> HandleSharedDrivePermissions(
            InternalDocument document,
            File destinationFile,
            string assignedOwnerUserEmailAddress,
            string adminUserEmailAddress,
            DriveService adminDriveServiceUsed,
            bool asRootDriveDestination)
        {
            logger.Debug(string.Format(
                "HandleSharedDrivePermissions driveFileOriginalId={0} asRootDriveDestination={1}",
                document.Id,
                asRootDriveDestination));

            // For the drive-root model the permission target is a File built from the root id, the
            // drive's name and the item's mime type.
            File permissionTarget = asRootDriveDestination
                ? new File
                {
                    Id = _rootFolderId,
                    Title = _user.GivenName,
                    MimeType = destinationFile.MimeType
                }
                : destinationFile;

            List<AclItem> aclItems = this.CopyDocumentAclListWithReplacement(document);

            // The last flag is true only when the target is the root in a shared drive import.
            return this.ApplyDrivePermissionsToFile(
                document,
                permissionTarget,
                assignedOwnerUserEmailAddress,
                adminUserEmailAddress,
                adminDriveServiceUsed,
                aclItems,
                _supportsTeamDrives && asRootDriveDestination);
        }

        /// <summary>
        /// Copies an existing file to a destination if allowed by file constraints
        /// </summary>
        /// <param name="document">work item file</param>
        /// <param name="destinationFileToCopy">exisitng drive file to copy from</param>
        /// <param name="destinatinoDriveService">desination user drive service</param>
        /// <returns>file ensuring valid owner</returns>
        private File CopyFileToDestination(
            InternalDocument document,
            File destinationFileToCopy,
            DriveService destinatinoDriveService)
        {
            // Copies the source into a temporary item with a random GUID title under 'root', then
            // updates it with the destination metadata. An attempt that fails outright waits 2.1
            // to 4 seconds and deletes leftovers before the next attempt, with up to
            // GMailRetryCount attempts.
            logger.Debug($"Copying to destination id={document.Id}");

            File sourceFile = null, sourceFileResult;
            string tempDriveTitle;

            try
            {
                for (int count = 0; count < _configuration.GMailRetryCount; count++)
                {
                    tempDriveTitle = Guid.NewGuid().ToString();

                    // create a temporary file at root driver dir.
                    // Will be coppied to a proper location after addressing permissiosn isseus
                    sourceFile = new File
                    {
                        Title = tempDriveTitle,
                        Parents = new List<ParentReference>
                                  {
                                      new ParentReference { Id = "root" }
                                  }
                    };

                    FilesResource.CopyRequest request = destinatinoDriveService.Files.Copy(sourceFile, document.OriginalLocation);
                    // Shared drive support is turned on when either the destination or the source
                    // is a shared drive.
                    request.SupportsTeamDrives = _supportsTeamDrives || document.IsTeamDriveItem;

                    // 500, 503 and 403 return null here instead of being retried, and the outer
                    // loop handles them.
                    sourceFileResult = request.ExecuteWithRetry(
                        _configuration,
                        preventRetryDueToExceptionList: new List<HttpStatusCode>
                                                                        {
                                                                            HttpStatusCode
                                                                                .InternalServerError,
                                                                            HttpStatusCode.ServiceUnavailable,
                                                                            HttpStatusCode.Forbidden
                                                                        },
                        defaultBehaviourInCaseOfExpectedException: ReturnBehaviour.Null,
                        logKey: document.Id);

                    if (sourceFileResult == null)
                    {
                        logger.Warn(
                            "Failed copy to temporary dir docId={0} tempDriveItemId={1} docTitle={2}",
                            document.Id,
                            tempDriveTitle,
                            document.Title);

                        // Joining the current thread with a timeout simply sleeps it:
                        // random.Next(1, 21) gives 1 to 20, so the wait is 2100 to 4000 ms.
                        Thread.CurrentThread.Join(2000 + random.Next(1, 21) * 100);

                        // The copy may exist even though the call failed, so untagged items with
                        // the GUID title are deleted. If none are found, items titled with the
                        // marker format around the document title are searched and deleted.
                        if (!this.doesTempFileExists(document, destinatinoDriveService, tempDriveTitle))
                        {
                            logger.Warn(
                                $"Failed to copy to destination, file may not exists or a GoogleApiException raised {tempDriveTitle} are you sure it exists");

                            string tempTitleWithMarkers =
                                string.Format("{{Migration Temp Title:{0}}}", document.Title);

                            if (!this.doesTempFileExists(
                                document,
                                destinatinoDriveService,
                                tempTitleWithMarkers))
                            {
                                logger.Warn(
                                    $"Did not found old temp file with title {tempTitleWithMarkers} still something went really wrong");
                            }
                        }
                    }
                    else
                    {
                        // Workaround to change title, desc. property without consider umasked properties having effect at temp item
                        logger.Debug(
                            $"Copied to temporary drive item docId={document.Id} tempDriveId={sourceFileResult.Id}");

                        // The metadata update repeats until the title matches and the
                        // ExternalIdKey property is present, up to five times. The fifth update is
                        // not checked, and reaching it throws.
                        int attempts = 0;
                        while (true)
                        {
                            sourceFileResult.Description = destinationFileToCopy.Description;
                            sourceFileResult.Properties = destinationFileToCopy.Properties;
                            sourceFileResult.Labels = destinationFileToCopy.Labels;
                            sourceFileResult.Title = destinationFileToCopy.Title;
                            sourceFileResult.OriginalFilename = destinationFileToCopy.OriginalFilename;
                            sourceFileResult.WritersCanShare = destinationFileToCopy.WritersCanShare;

                            FilesResource.UpdateRequest updateRequest = destinatinoDriveService.Files.Update(
                                sourceFileResult,
                                sourceFileResult.Id);

                            // The ETag is ignored, so the update does not depend on the item's
                            // current version.
                            updateRequest.ETagAction = global::Google.Apis.ETagAction.Ignore;
                            updateRequest.SupportsTeamDrives = _supportsTeamDrives;
                            sourceFileResult = updateRequest.ExecuteWithRetry(_configuration, logKey: sourceFileResult.Id);
                            if (++attempts >= 5)
                            {
                                break;
                            }

                            if (destinationFileToCopy.Title == sourceFileResult.Title)
                            {
                                // check if mask has worked, if so, we done
                                Property maskingProperty = sourceFileResult.Properties.FirstOrDefault(_ => _.Key == GoogleConstants.ExternalIdKey);
                                if (maskingProperty != null)
                                {
                                    break;
                                }
                            }
                        }

                        if (attempts == 5)
                        {
                            throw new Exception("Temp file mask of title and property failed");
                        }

                        return sourceFileResult;
                    }
                }

                // This throw is reached only when every attempt returned null.
                throw new Exception($"Reaxhed max attmpts for coping to {_configuration.GMailRetryCount}");
            }
            catch (Exception ex)
            {
                logger.Warn($"Failed to copy to destination docId={document.Id} because {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Deletes the temporary copies with the given title that were left without migration mark
        /// </summary>
        /// <param name="document">source document</param>
        /// <param name="driveService">drive service to use</param>
        /// <param name="title">temporary title</param>
        /// <returns>True if a temporary item was found and deleted</returns>
        private bool doesTempFileExists(
            InternalDocument document,
            DriveService driveService,
            string title)
        {
            // Every item with the given title that lacks the ExternalIdKey property is deleted, so
            // a finished copy, which carries the property, is never touched. The method returns
            // true if anything was deleted.
            bool deleted = false;
            FilesResource.ListRequest listRequest = driveService.Files.List();
            listRequest.SupportsTeamDrives = _supportsTeamDrives;
            listRequest.IncludeTeamDriveItems = _supportsTeamDrives;
            listRequest.Corpora = _supportsTeamDrives ? GoogleConstants.TeamDriveCorpora : GoogleConstants.DefaultCorpora;
            // In shared drive imports the search is limited to the drive being imported.
            listRequest.TeamDriveId = _supportsTeamDrives ? _rootFolderId : null;
            // Backslashes and single quotes are escaped for the query, so a title written as it's
            // becomes it\'s.
            listRequest.Q = string.Format(
                GoogleConstants.TitleQueryTemplate,
                title.Replace("\\", "\\\\").Replace("'", "\\'"));
            listRequest.Fields = GoogleConstants.TempFileFields;

            FileList files = listRequest.ExecuteWithRetry(_configuration);
            if (files != null && files.Items != null && files.Items.Count > 0)
            {
                logger.Debug(string.Format("Found {0} temporary items for itemId={1}", files.Items.Count, document.Id));
                foreach (File tempFile in files.Items.Where(
                    _ => _.Properties == null ||
                         _.Properties.FirstOrDefault(property => property.Key.Equals(GoogleConstants.ExternalIdKey)) == null))
                {
                    logger.Debug("Deleting temporary item for itemId=" + document.Id + " tempDriveId=" + tempFile.Id);
                    FilesResource.DeleteRequest deleteRequest = driveService.Files.Delete(tempFile.Id);
                    deleteRequest.SupportsTeamDrives = _supportsTeamDrives;
                    deleteRequest.ExecuteWithRetry(
                        _configuration,
                        preventRetryDueToExceptionList: new List<HttpStatusCode>
                                                        {
                                                            HttpStatusCode.NotFound
                                                        },
                        defaultBehaviourInCaseOfExpectedException: ReturnBehaviour.Null,
                        logKey: tempFile.Id);
                    deleted = true;
                }
            }

            return deleted;
        }

        /// <summary>
        /// Gets the owner email of a drive item
        /// </summary>
        /// <param name="driveFile">drive item</param>
        /// <param name="userEmailAddress">impersonated email address</param>
        /// <param name="permissions">permissions read when the owner had to be looked up</param>
        /// <returns>owner email address</returns>
        private string GetOwnerEmail(File driveFile, string userEmailAddress, out PermissionList permissions)
        {
            permissions = null;
            List<string> aclUsers = new List<string>();
            // The owner is read from the item; only when it is empty is the ACL read, which also
            // fills permissions. Otherwise permissions stays null.
            string ownerEmail = GetItemOwnerEmail(driveFile);
            if (string.IsNullOrEmpty(ownerEmail))
            {
                logger.Debug("Owner not found for driveFileId=" + driveFile.Id + ", reading acls as " + userEmailAddress);
                _aclReader.ReadAcl(
                    _serviceFactory.Drive(userEmailAddress),
                    driveFile.Id,
                    ref ownerEmail,
                    ref aclUsers,
                    out permissions,
                    _supportsTeamDrives);
            }

            return ownerEmail;
        }

        /// <summary>
        /// Moves or copies the source item into the shared drive
        /// </summary>
        /// <param name="document">source document</param>
        /// <param name="destinationFileTemplate">destination file metadata</param>
        /// <param name="driveService">destination drive service</param>
        /// <param name="parents">destination parents</param>
        /// <param name="userEmailAddress">impersonated email address</param>
        /// <param name="isSameDomain">Flag indicating source and destination domains are the same</param>
        /// <param name="copySharedDriveItem">Flag indicating the item must be copied</param>
        /// <param name="copied">returns if the item has been copied</param>
        /// <returns>destination drive file</returns>
        private File CopyToSharedDrive(
            InternalDocument document,
            File destinationFileTemplate,
            DriveService driveService,
            IEnumerable<string> parents,
            string userEmailAddress,
            bool isSameDomain,
            bool copySharedDriveItem,
            out bool copied)
        {
            // For a same-domain move, unknown permissions are deleted from the source and the
            // source item itself is moved. Otherwise a copy is made, as the source owner in the
            // same domain or through the destination service across domains, and the copy is
            // moved.
            copied = false;
            logger.Debug(
                "CopyToSharedDrive itemId={0} sameDomain={1} operation={2}",
                document.Id,
                isSameDomain,
                _configuration.TeamDriveDomainMigrationOperation);

            if (isSameDomain && !copySharedDriveItem)
            {
                if (document.UnknownPermissionIds != null && document.UnknownPermissionIds.Count > 0)
                {
                    logger.Debug(
                        "Removing {0} unknown permissions from {1}",
                        document.UnknownPermissionIds.Count,
                        document.OriginalLocation);
                    List<PermissionsResource.DeleteRequest> deleteRequests = new List<PermissionsResource.DeleteRequest>();
                    foreach (string permissionId in document.UnknownPermissionIds)
                    {
                        PermissionsResource.DeleteRequest deleteRequest = driveService.Permissions.Delete(document.OriginalLocation, permissionId);
                        deleteRequest.SupportsTeamDrives = _supportsTeamDrives;
                        deleteRequests.Add(deleteRequest);
                    }

                    SendBatchDeletePermissions(deleteRequests, driveService, document.OriginalLocation);
                }

                return this.MoveToParent(document.OriginalLocation, driveService, parents);
            }

            DriveService copyService = isSameDomain ? _serviceFactory.Drive(document.OwnerEmail) : driveService;
            File copiedFile = this.CopyFileToDestination(document, destinationFileTemplate, copyService);
            // In the same domain the copy is made by the source owner, so an importing user who is
            // someone else gets the owner role on the copy.
            if (isSameDomain && document.OwnerEmail != userEmailAddress)
            {
                logger.Debug("Granting owner access to " + userEmailAddress);
                PermissionsResource.InsertRequest insertRequest = copyService.Permissions.Insert(
                    new Permission
                    {
                        Value = userEmailAddress,
                        Role = DriveAclRoleEnum.OWNER.ToString(),
                        Type = DriveAclScopeTypeEnum.USER.ToString()
                    },
                    copiedFile.Id);
                insertRequest.SendNotificationEmails = false;
                insertRequest.ExecuteWithRetry(_configuration, logKey: copiedFile.Id);
            }

            copied = true;
            return this.MoveToParent(copiedFile.Id, driveService, parents);
        }

        /// <summary>
        /// Moves an item to the first of the given parents
        /// </summary>
        /// <param name="driveFileId">drive item id</param>
        /// <param name="driveService">drive service to use</param>
        /// <param name="parents">destination parents</param>
        /// <returns>patched drive item or null if there are no parents</returns>
        private File MoveToParent(string driveFileId, DriveService driveService, IEnumerable<string> parents)
        {
            // Only the first parent is used, because the loop returns on its first pass; the patch
            // sends a parent list with that one parent. With no parents the method returns null.
            foreach (string parentId in parents)
            {
                logger.Debug("[" + driveFileId + "] moving to parent " + parentId);
                FilesResource.PatchRequest patchRequest = driveService.Files.Patch(
                    new File
                    {
                        Parents = new List<ParentReference> { new ParentReference { Id = parentId } }
                    },
                    driveFileId);
                patchRequest.SupportsTeamDrives = _supportsTeamDrives;
                return patchRequest.ExecuteWithRetry(_configuration);
            }

            return null;
        }

        /// <summary>
        /// Creates or updates a destination folder
        /// </summary>
        /// <param name="document">source folder</param>
        /// <param name="parents">destination parents</param>
        /// <param name="userEmailAddress">impersonated email address</param>
        /// <param name="ownerEmailAddress">returns the folder owner</param>
        /// <returns>destination folder</returns>
        private File CreateGoogleDriveFolder(
            InternalDocument document,
            List<string> parents,
            string userEmailAddress,
            out string ownerEmailAddress)
        {
            // Finds a folder tagged with the source location and patches it, or inserts a new one
            // and applies permissions, parents and metadata. The mapping is saved in both cases.
            logger.Debug("CreateGoogleDriveFolder title=" + document.Title + " id=" + document.Id + ".");
            File folder;
            File.LabelsData labels = new File.LabelsData();
            // The star is set at insert only for own folders; the later patch sets it for any
            // starred folder.
            if (document.IsOwnDocument)
            {
                labels.Starred = document.IsStarred;
            }

            // Folders use GetAllowFallbackToDestinationAdminUser, which also accepts
            // GoogleMigrateItemsFromListedUsers, while documents use the narrower rule.
            string assignedOwnerEmail = SetOwnerFromDomainReplacement(document, userEmailAddress, GetAllowFallbackToDestinationAdminUser());
            DriveService driveService;
            // When the importing user will own the folder, the assigned owner is reset to that
            // user, so the permission calls below use a single address.
            if (document.IsOwnDocument || !_allUsers.ContainsKey(assignedOwnerEmail) || assignedOwnerEmail.Equals(userEmailAddress))
            {
                driveService = _serviceFactory.Drive(userEmailAddress);
                ownerEmailAddress = userEmailAddress;
                assignedOwnerEmail = userEmailAddress;
                document.IsOwnDocument = true;
                logger.Debug(string.Format(
                    "Folder owner {0} isOwnDocument={1} isDomainUser={2} isSameUser={3}",
                    userEmailAddress,
                    document.IsOwnDocument,
                    _allUsers.ContainsKey(assignedOwnerEmail),
                    assignedOwnerEmail.Equals(userEmailAddress)));
            }
            else
            {
                driveService = _serviceFactory.Drive(assignedOwnerEmail);
                ownerEmailAddress = assignedOwnerEmail;
                logger.Debug("Folder owner " + assignedOwnerEmail + " from domain replacement");
            }

            logger.Debug("Looking up existing folder " + document.OriginalLocation + " id=" + document.Id);
            File existingFolder = LocateExistingDriveItem(
                document.OriginalLocation,
                driveService,
                GoogleConstants.ExternalIdKey,
                _rootFolderId,
                true,
                true,
                null);
            if (existingFolder != null)
            {
                folder = existingFolder;
                // A found folder is patched as the assigned owner, which syncs its permissions and
                // parents.
                this.PatchGoogleDriveDocument(document, new HashSet<string>(parents), existingFolder, assignedOwnerEmail);
            }
            else
            {
                logger.Debug("Inserting folder itemId=" + document.Id);
                // BuildFolderFile sets a parent only in shared drives; My Drive folders start in
                // the user's root and are moved by UpdateParents.
                FilesResource.InsertRequest insertRequest = driveService.Files.Insert(this.BuildFolderFile(document, parents, labels));
                insertRequest.SupportsTeamDrives = _supportsTeamDrives;
                folder = insertRequest.ExecuteWithRetry(_configuration);

                Dictionary<string, GoogleDriveAcl> permissions;
                // Permissions are applied to every My Drive folder, and to shared drive folders
                // unless the folder model is None; SharedDriveRoot sends them to the drive root.
                if (!_supportsTeamDrives || _configuration.TeamDriveFolderPermissions != GoogleSharedDriveFolderPermissionsModel.None)
                {
                    logger.Debug("Applying folder permissions itemId=" + document.Id);
                    bool asRootDriveDestination = _supportsTeamDrives &&
                        _configuration.TeamDriveFolderPermissions == GoogleSharedDriveFolderPermissionsModel.SharedDriveRoot;
                    File permissionTarget = asRootDriveDestination
                        ? new File
                        {
                            Id = _rootFolderId,
                            Title = _user.GivenName,
                            MimeType = folder.MimeType
                        }
                        : folder;
                    List<AclItem> aclItems = CopyDocumentAclListWithReplacement(document);
                    permissions = ApplyDrivePermissionsToFile(
                        document,
                        permissionTarget,
                        assignedOwnerEmail,
                        ownerEmailAddress,
                        driveService,
                        aclItems,
                        asRootDriveDestination);
                }
                else
                {
                    permissions = new Dictionary<string, GoogleDriveAcl>();
                }

                // The root is removed as a parent for own folders whose wanted parents do not
                // include it.
                bool removeRootParent = document.IsOwnDocument && !parents.Contains(_rootFolderId);
                logger.Debug("Updating folder parents itemId=" + document.Id);
                bool parentsChanged = false;
                folder = this.UpdateParents(
                    _serviceFactory.Drive(userEmailAddress),
                    parents,
                    removeRootParent ? new List<string> { _rootFolderId } : null,
                    folder,
                    userEmailAddress,
                    ref parentsChanged);

                if (parentsChanged && !_supportsTeamDrives)
                {
                    logger.Debug("Repatching permissions driveFileId=" + folder.Id);
                    List<AclItem> aclItems = CopyDocumentAclListWithReplacement(document);
                    RePatchPermissions(assignedOwnerEmail, folder, driveService, permissions, aclItems);
                }

                bool patchRequired = false;
                File patchFile = new File { Id = folder.Id };
                if (document.IsStarred)
                {
                    patchFile.Labels = new File.LabelsData { Starred = true };
                    patchRequired = true;
                }

                // The title and description are patched only when they differ from the source.
                if (folder.Title != document.Title)
                {
                    patchFile.Title = document.Title;
                    patchRequired = true;
                }

                if (folder.Description != document.Description)
                {
                    patchFile.Description = document.Description;
                    patchRequired = true;
                }

                if (_configuration.ImportGooglePreserveDocumentDate)
                {
                    patchRequired = true;
                    patchFile.ModifiedDate = document.LastModified;
                }

                if (patchRequired)
                {
                    this.PatchDriveItem(patchFile, _serviceFactory.Drive(userEmailAddress), false);
                }
            }

            SaveDriveFileMapping(document, folder.Id);
            return folder;
        }

        /// <summary>
        /// Builds the metadata of a new folder
        /// </summary>
        /// <param name="document">source folder</param>
        /// <param name="parents">destination parents</param>
        /// <param name="labels">folder labels</param>
        /// <returns>folder metadata</returns>
        private File BuildFolderFile(InternalDocument document, List<string> parents, File.LabelsData labels)
        {
            // Only the first parent is used, and only in shared drive imports; otherwise Parents
            // is null. For example, parents ['F1', 'F2'] in a shared drive give F1.
            List<ParentReference> parentReferences = null;
            if (parents.Count > 0)
            {
                parentReferences = new List<ParentReference> { new ParentReference { Id = parents[0] } };
            }

            return new File
            {
                Title = document.Title,
                MimeType = GoogleConstants.FolderMimeType,
                Description = document.Description,
                Labels = labels,
                Properties = this.GetMigrationProperties(document),
                Parents = _supportsTeamDrives ? parentReferences : null
            };
        }

        /// <summary>
        /// Gets the destination parents of a document
        /// </summary>
        /// <param name="document">source document</param>
        /// <returns>destination parent ids</returns>
        private HashSet<string> AssignParentFolders(InternalDocument document)
        {
            // The layout decides the parents. OneDirectoryPerDoc uses the root only.
            // CategorizeDirectories uses the collection folder, when it can be obtained, plus the
            // root. SingleDirectory uses the collection folder plus the mapped source parents, and
            // any other layout uses only the mapped source parents.
            HashSet<string> parents = new HashSet<string>();
            switch (_configuration.DocumentsCollectionType)
            {
                case DocumentCollectionType.OneDirectoryPerDoc:
                    parents.Add(_rootFolderId);
                    return parents;
                case DocumentCollectionType.CategorizeDirectories:
                    if (this.GetDocumentsCollectionFolderId() != null)
                    {
                        parents.Add(this.sharedRootId);
                    }

                    parents.Add(_rootFolderId);
                    return parents;
                case DocumentCollectionType.SingleDirectory:
                    if (this.GetDocumentsCollectionFolderId() != null)
                    {
                        parents.Add(this.sharedRootId);
                    }

                    break;
            }

            // 'root' maps to _rootFolderId, and other parents come from the saved mappings.
            // Unmapped parents are skipped with a warning, so the result can be empty.
            foreach (string parentFolderId in document.ParentFolders)
            {
                if (parentFolderId.Equals("root"))
                {
                    parents.Add(_rootFolderId);
                }
                else
                {
                    InternalDriveFileMapping parentMapping = new InternalDriveFileMapping(_configuration)
                    {
                        Id = parentFolderId
                    };

                    if (parentMapping.Load(parentFolderId))
                    {
                        parents.Add(parentMapping.DestinationId);
                    }
                    else
                    {
                        logger.Warn("Parent " + parentFolderId + " not mapped for itemId=" + document.Id);
                    }
                }
            }

            return parents;
        }

        /// <summary>
        /// Gets or creates the documents collection folder
        /// </summary>
        /// <returns>collection folder id or null if failed</returns>
        private string GetDocumentsCollectionFolderId()
        {
            // The static lock serializes the lookup across instances, while the cached id lives in
            // this instance's sharedRootId.
            lock (sharedLock)
            {
                if (this.sharedRootId != null)
                {
                    return this.sharedRootId;
                }

                try
                {
                    DriveService driveService = _serviceFactory.Drive(_userEmail);
                    FilesResource.ListRequest listRequest = driveService.Files.List();
                    // Only one listing of folders, capped at ImportGoogleDriveMaxItems, is
                    // searched. A folder whose title exactly matches the collection name, with
                    // case counting, is reused; otherwise a new folder is created.
                    listRequest.MaxResults = _configuration.ImportGoogleDriveMaxItems;
                    listRequest.Q = string.Format(GoogleConstants.MimeTypeQueryTemplate, GoogleConstants.FolderMimeType);
                    foreach (File folder in listRequest.ExecuteWithRetry(_configuration).Items)
                    {
                        if (folder.Title.Equals(_configuration.DocumentsCollectionName))
                        {
                            this.sharedRootId = folder.Id;
                            return this.sharedRootId;
                        }
                    }

                    FilesResource.InsertRequest insertRequest = driveService.Files.Insert(
                        new File
                        {
                            Title = _configuration.DocumentsCollectionName,
                            MimeType = GoogleConstants.FolderMimeType
                        });
                    this.sharedRootId = insertRequest.ExecuteWithRetry(_configuration).Id;
                    return this.sharedRootId;
                }
                catch (Exception ex)
                {
                    // Failure returns null and caches nothing, so the next call tries again and
                    // AssignParentFolders leaves the collection folder out this time.
                    logger.Warn("Failed to get collection folder " + _configuration.DocumentsCollectionName + " because " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Imports a Google Drive folder
        /// </summary>
        /// <param name="document">source folder</param>
        /// <param name="connection">import DB connection</param>
        /// <param name="workItemMap">work item map</param>
        /// <param name="userEmailAddress">impersonated email address</param>
        /// <returns>destination folder id</returns>
        internal string ProcessGoogleDriveFolder(
            InternalDocument document,
            IDbAccess connection,
            Dictionary<string, InternalDocument> workItemMap,
            string userEmailAddress)
        {
            // Returns the destination id and creates each folder at most once per run; the check
            // is repeated inside the lock for threads that waited on it.
            if (this.alreadyImportedDocumentMappingDictionary.ContainsKey(document.Id))
            {
                return this.alreadyImportedDocumentMappingDictionary[document.Id];
            }

            // In shared drives every folder counts as the importer's own.
            if (_supportsTeamDrives)
            {
                document.IsOwnDocument = true;
            }

            using (lockManager.AquireLock(document, userEmailAddress, _configuration.MigrationPlatform))
            {
                if (this.alreadyImportedDocumentMappingDictionary.ContainsKey(document.Id))
                {
                    return this.alreadyImportedDocumentMappingDictionary[document.Id];
                }

                // Parents found in workItemMap are processed recursively under their own locks, so
                // ancestors are created before this folder, top down.
                List<string> parents = this.GetDestinationParents(document, connection, workItemMap, userEmailAddress);
                logger.Debug("Found {0} parents for folder title={1} id={2}", parents.Count, document.Title, document.Id);
                int statusCode = (int)HttpStatusCode.OK;
                // The user check runs after the parents are resolved, so parent folders use the
                // thread's original address.
                userEmailAddress = CheckUserIsValidOrFallbackToAdminUser(
                    document,
                    userEmailAddress,
                    GetAllowFallbackToDestinationAdminUser());

                InternalDriveFileMapping mapping = new InternalDriveFileMapping(_configuration)
                {
                    Id = document.OriginalLocation
                };

                File folder;
                string ownerEmail;
                // Unlike documents, folders do not check ForceRemigration; a cached mapping is
                // used whenever mappings are enabled and one exists.
                if (!_configuration.UseCachedItemMappings || !mapping.Load(document.OriginalLocation))
                {
                    logger.Debug("Creating folder title=" + document.Title + " id=" + document.Id + ".");
                    folder = this.CreateGoogleDriveFolder(document, parents, userEmailAddress, out ownerEmail);
                }
                else
                {
                    logger.Debug(
                        "Using mapped dest folder doc={0} itemId={1} internalDriveId={2}",
                        document.Title,
                        document.Id,
                        mapping.DestinationId);
                    // The mapped folder is reused only if the user can see it and, in shared
                    // drives, it belongs to this drive.
                    folder = this.GetMappedDriveItemFromUserIfExists(document, userEmailAddress, mapping.DestinationId);
                    if (folder == null)
                    {
                        logger.Debug("Mapped folder not found title=" + document.Title + " id=" + document.Id + ".");
                        folder = this.CreateGoogleDriveFolder(document, parents, userEmailAddress, out ownerEmail);
                    }
                    else
                    {
                        statusCode = (int)HttpStatusCode.Created;
                        ownerEmail = this.PatchGoogleDriveDocument(document, new HashSet<string>(parents), folder, userEmailAddress);
                    }
                }

                // The id map lets other threads and child folders reuse this folder, and the owner
                // map lets GetParentOwnerDriveService add children as the folder's owner.
                this.alreadyImportedDocumentMappingDictionary[document.Id] = folder.Id;
                this.exisingParentFolderMapping[folder.Id] = ownerEmail;

                ItemResultsHelper.TrackDocumentsIds(
                    _configuration,
                    _userId,
                    folder.Title,
                    document.OriginalUriLocation,
                    string.Format(GoogleConstants.DriveFileUrlTemplate, folder.Id),
                    ownerEmail,
                    folder.MimeType,
                    folder.Id,
                    document.OriginalLocation);

                // Folders are reported with a size of 0.
                ItemResultsHelper.ProcessResults(
                    _configuration,
                    connection,
                    _statistics,
                    new[]
                    {
                        new BatchResult(document.Id, statusCode, StatusMessages.Created)
                    },
                    MessageType.DocumentCreated,
                    new IImportMessage[] { new ImportMessageBase(document.Id, 0L) },
                    _userId,
                    false,
                    false);

                return folder.Id;
            }
        }

        /// <summary>
        /// Retrieves the item from the destination user provided the current eport object exists there
        /// </summary>
        /// <param name="document">document to check</param>
        /// <param name="userEmailAddress">impersonated email address</param>
        /// <param name="destinationFileId">desination drive assigned id</param>
        /// <returns>Drive item or null if not found</returns>
        private File GetMappedDriveItemFromUserIfExists(
            InternalDocument document,
            string userEmailAddress,
            string destinationFileId)
        {
            FilesResource.GetRequest getEmailRequest = _serviceFactory.Drive(userEmailAddress)
                .Files.Get(destinationFileId);

            getEmailRequest.SupportsTeamDrives = _supportsTeamDrives;
            getEmailRequest.Fields = GoogleConstants.DriveFileFields;
            File driveItemFromUser =
                getEmailRequest.ExecuteWithRetry(
                    _configuration,
                    preventRetryDueToExceptionList: new List<HttpStatusCode>
                                                    {
                                                        HttpStatusCode.NotFound
                                                    },
                    defaultBehaviourInCaseOfExpectedException:
                    ReturnBehaviour.Null,
                    logKey: destinationFileId);

            // An item from another shared drive is ignored, so the caller creates a new folder.
            if (_supportsTeamDrives && driveItemFromUser != null && _rootFolderId != driveItemFromUser.TeamDriveId)
            {
                logger.Debug("Zombie SharedDrive item found for " + document.Id + ". Not reusing mapping");
                driveItemFromUser = null;
            }

            return driveItemFromUser;
        }

        /// <summary>
        /// Check if item is drom driver admin and no ownership should be assigned
        /// Sets email user to adjust ownership
        /// </summary>
        /// <param name="document">document doc</param>
        /// <param name="userEmailAddress">emial dress</param>
        /// <param name="allowFallbackToDestinationAdminUser">Flag indicating if the owner should fallback to default drive admin.</param>
        /// <returns>ownerEmailAddress</returns>
        private string CheckUserIsValidOrFallbackToAdminUser(
            InternalDocument document,
            string userEmailAddress,
            bool allowFallbackToDestinationAdminUser)
        {
            // Only My Drive imports of the user's own, non-shared-drive items change the address,
            // and the result must be a known domain user or the item fails. In every other case
            // the address is returned unchanged.
            if (!_supportsTeamDrives && !document.IsTeamDriveItem && document.IsOwnDocument)
            {
                userEmailAddress = this.SetOwnerFromDomainReplacement(
                    document,
                    userEmailAddress,
                    allowFallbackToDestinationAdminUser);

                if (!_allUsers.ContainsKey(userEmailAddress))
                {
                    throw new GoogleImporterException(
                        $"Destination user for inexistent is in the list of users.destination={userEmailAddress}");
                }
            }

            return userEmailAddress;
        }

        /// <summary>
        /// Applies the document permissions to an existing destination file
        /// </summary>
        /// <param name="document">source document</param>
        /// <param name="ownerEmailAddress">destination owner email</param>
        /// <param name="destinationFile">destination drive file</param>
        private void ApplyPermissionsToExistingFile(
            InternalDocument document,
            string ownerEmailAddress,
            File destinationFile)
        {
            // Syncs the destination ACL to the source. Public permissions the destination cannot
            // hold are downgraded first. Then each existing non-owner permission is deleted,
            // patched or kept, and the source entries left over are inserted.
            List<AclItem> aclItems = CopyDocumentAclListWithReplacement(document);
            GoogleDrivePermissionsHelper.DowngradePublicPermissionsIfNotAllowedAtDestination(ownerEmailAddress, aclItems, _userDriveChecker);

            PermissionsResource.ListRequest listRequest = _serviceFactory.Drive(ownerEmailAddress).Permissions.List(destinationFile.Id);
            listRequest.SupportsTeamDrives = _supportsTeamDrives;

            // The permissions are listed as the destination owner.
            foreach (Permission item in listRequest.ExecuteWithRetry(_configuration).Items)
            {
                if (GoogleDrivePermissionsHelper.IsOwnerPermission(item))
                {
                    logger.Debug("Skipping owner " + item.EmailAddress + " " + item.Role + " " + item.Id + ".");
                    continue;
                }

                // Users and groups match by address, domain shares by domain and link flag, and
                // anyone shares by type and link flag; other types never match and are deleted.
                AclItem permission = GetPermissionForSharedMailAndWithLink(aclItems, item);
                if (permission == null)
                {
                    logger.Debug(
                        "Deleting permission driveFileId={0} email={1} id={2} as not in the source",
                        destinationFile.Id,
                        item.EmailAddress,
                        item.Id);
                    PermissionsResource.DeleteRequest removePermissionRequest =
                        _serviceFactory.Drive(ownerEmailAddress).Permissions.Delete(destinationFile.Id, item.Id);
                    removePermissionRequest.SupportsTeamDrives = _supportsTeamDrives;
                    try
                    {
                        removePermissionRequest.ExecuteWithRetry(
                            _configuration,
                            preventRetryDueToExceptionList: new List<HttpStatusCode>
                                                            {
                                                                HttpStatusCode.NotFound
                                                            },
                            defaultBehaviourInCaseOfExpectedException: ReturnBehaviour.Null);
                    }
                    catch (Exception ex)
                    {
                        logger.Warn("Permisison delete for " + item.Id + " failed because " + ex.Message);
                    }

                    continue;
                }

                // A matched entry leaves aclItems, so only unmatched entries are inserted below. A
                // different role is patched, except when the source role is owner.
                aclItems.Remove(permission);
                if (!permission.Role.Equals(item.Role))
                {
                    if (GoogleDrivePermissionsHelper.IsOwnerPermission(permission))
                    {
                        logger.Debug("Skipping owner transfer with role " + permission.Role + ".");
                    }
                    else
                    {
                        logger.Trace(
                            "Patching permission for destinationFileId={0} mail={1} role={2} scope={3} withLink={4}",
                            destinationFile.Id,
                            permission.User,
                            permission.Role,
                            permission.Scope,
                            permission.WithLink);
                        PatchDriveItemPermission(
                            GetPermission(permission.User, permission.Scope, permission.Role, permission.WithLink),
                            destinationFile.Id,
                            item.Id,
                            _serviceFactory.Drive(ownerEmailAddress),
                            false);
                    }
                }
            }

            // create all reminder drive permissions
            foreach (AclItem enforcedPermission in aclItems)
            {
                try
                {
                    // Owner and organizer entries are never inserted here, and IsAllowedPermission
                    // can exclude others.
                    if (!DriveAclRoleEnum.OWNER.ToString().Equals(enforcedPermission.Role) &&
                        !DriveAclRoleEnum.ORGANIZER.ToString().Equals(enforcedPermission.Role) &&
                        IsAllowedPermission(document, enforcedPermission, ownerEmailAddress, false))
                    {
                        logger.Debug(
                            "Creating missing permission for {0} email {1} with role {2}",
                            destinationFile.Id,
                            enforcedPermission.User,
                            enforcedPermission.Role);
                        PermissionsResource.InsertRequest permissionInsertRequest =
                            _serviceFactory.Drive(ownerEmailAddress).Permissions.Insert(
                                GetPermission(
                                    enforcedPermission.User,
                                    enforcedPermission.Scope,
                                    enforcedPermission.Role,
                                    enforcedPermission.WithLink,
                                    enforcedPermission.ExpiryDate),
                                destinationFile.Id);
                        permissionInsertRequest.SupportsTeamDrives = _supportsTeamDrives;
                        permissionInsertRequest.SendNotificationEmails = false;
                        permissionInsertRequest.ExecuteWithRetry(_configuration);
                    }
                }
                catch (Exception ex)
                {
                    // A failed insert is logged, and the next entry is tried.
                    logger.Warn(
                        "Failed inserting permission for {0} w/ role {1} destinationFileId={2} errorMessage={3}",
                        enforcedPermission.User,
                        enforcedPermission.Role,
                        destinationFile.Id,
                        ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets the permission comparing email and type and with link if link share
        /// </summary>
        /// <param name="aclItems">List dof acl items to check</param>
        /// <param name="permission">Permissiont check</param>
        /// <returns>if found returns tge ACL Item else null</returns>
        private static AclItem GetPermissionForSharedMailAndWithLink(
            List<AclItem> aclItems,
            Permission permission)
        {
            AclItem result = null;
            if (DriveAclScopeTypeEnum.USER.ToString().Equals(permission.Type) || DriveAclScopeTypeEnum.GROUP.ToString().Equals(permission.Type))
            {
                result = aclItems.FirstOrDefault(
                    _ => _.User.Equals(permission.EmailAddress, StringComparison.OrdinalIgnoreCase));
            }
            else if (DriveAclScopeTypeEnum.DOMAIN.ToString().Equals(permission.Type))
            {
                result = aclItems.FirstOrDefault(
                    _ => _.User.Equals(permission.Domain, StringComparison.OrdinalIgnoreCase) &&
                         _.WithLink == permission.WithLink);
            }
            else if (DriveAclScopeTypeEnum.DEFAULT.ToString().Equals(permission.Type))
            {
                // For anyone shares, the source entry's User must equal the permission's Type
                // text, compared without case.
                result = aclItems.FirstOrDefault(
                    _ => _.User.Equals(permission.Type, StringComparison.OrdinalIgnoreCase) &&
                         _.WithLink == permission.WithLink);
            }

            return result;
        }

        /// <summary>
        /// Patches a drive item
        /// </summary>
        /// <param name="driveFile">item metadata to patch</param>
        /// <param name="driveService">drive service to use</param>
        /// <param name="supportsTeamDrives">Flag indicating if the item is in a shared drive</param>
        private void PatchDriveItem(File driveFile, DriveService driveService, bool supportsTeamDrives)
        {
            try
            {
                logger.Debug("Patching driveFileId=" + driveFile.Id);
                FilesResource.PatchRequest patchRequest = driveService.Files.Patch(driveFile, driveFile.Id);
                // SetModifiedDate makes Drive use ModifiedDate from the body instead of the
                // current time.
                patchRequest.SetModifiedDate = true;
                patchRequest.SupportsTeamDrives = supportsTeamDrives || _supportsTeamDrives;
                patchRequest.ETagAction = global::Google.Apis.ETagAction.Ignore;
                // A 412 is not retried and is thrown to the catch below; every failure is only
                // logged, so a failed patch never fails the item.
                patchRequest.ExecuteWithRetry(
                    _configuration,
                    preventRetryDueToExceptionList: new List<HttpStatusCode>
                                                    {
                                                        HttpStatusCode.PreconditionFailed
                                                    },
                    defaultBehaviourInCaseOfExpectedException: ReturnBehaviour.Throw,
                    logKey: driveFile.Id);
            }
            catch (Exception ex)
            {
                logger.Warn("Failed to patch driveFileId=" + driveFile.Id + " because " + ex.Message);
            }
        }

        /// <summary>
        /// Adds and removes parents of a drive item
        /// </summary>
        /// <param name="driveService">drive service used to reload the item</param>
        /// <param name="parentsToAdd">parents to add</param>
        /// <param name="parentsToRemove">parents to remove</param>
        /// <param name="driveFile">drive item</param>
        /// <param name="userEmailAddress">impersonated email address</param>
        /// <param name="parentsChanged">set when the parents have been changed</param>
        /// <returns>updated drive item</returns>
        private File UpdateParents(
            DriveService driveService,
            List<string> parentsToAdd,
            List<string> parentsToRemove,
            File driveFile,
            string userEmailAddress,
            ref bool parentsChanged)
        {
            // Adds and removes parents one at a time, trying the parent owner's service first and
            // the user's service second, and reloads the item if anything changed.
            string objectType = GetObjectTypeFromFile(driveFile);
            try
            {
                logger.Debug(
                    "Updating parents of {0} id={1} add={2} remove={3}",
                    objectType,
                    driveFile.Id,
                    StringUtil.GetListString(parentsToAdd),
                    StringUtil.GetListString(parentsToRemove));
                bool changed = false;
                if (parentsToAdd != null && parentsToAdd.Count > 0)
                {
                    foreach (string parentId in parentsToAdd)
                    {
                        // A parent is skipped as already present only when the user owns the item;
                        // otherwise the add is always attempted.
                        if (driveFile.Owners != null && driveFile.Owners.Count > 0 &&
                            userEmailAddress.Equals(driveFile.Owners[0].EmailAddress, StringComparison.OrdinalIgnoreCase) &&
                            driveFile.Parents.FirstOrDefault(_ => this.GetCorrectParentFromParentReference(_) == parentId) != null)
                        {
                            logger.Debug("{0} id={1} already in parent {2}", objectType, driveFile.Id, parentId);
                            continue;
                        }

                        // In shared drives the item is moved by patching its parent list to that
                        // single parent; a failure is logged, and the next parent is tried.
                        if (_supportsTeamDrives)
                        {
                            try
                            {
                                FilesResource.PatchRequest patchRequest = _serviceFactory.Drive(userEmailAddress).Files.Patch(
                                    new File
                                    {
                                        Parents = new[] { new ParentReference { Id = parentId } }
                                    },
                                    driveFile.Id);
                                patchRequest.SupportsTeamDrives = _supportsTeamDrives;
                                patchRequest.ExecuteWithRetry(_configuration, logKey: driveFile.Id);
                                changed = true;
                            }
                            catch
                            {
                                logger.Warn("Failed to move title={0} id={1} to parent {2}", driveFile.Title, driveFile.Id, parentId);
                            }

                            continue;
                        }

                        // In My Drive the parent owner's service is tried first, then the user's
                        // own service.
                        changed = this.AddParent(
                            this.GetParentOwnerDriveService(parentId, userEmailAddress, out string parentOwnerEmail),
                            driveFile,
                            parentId,
                            parentOwnerEmail);
                        if (!changed)
                        {
                            changed = this.AddParent(_serviceFactory.Drive(userEmailAddress), driveFile, parentId, userEmailAddress);
                        }
                    }
                }

                // Parents are removed only outside shared drives.
                if (!_supportsTeamDrives && parentsToRemove != null && parentsToRemove.Count > 0)
                {
                    foreach (string parentId in parentsToRemove)
                    {
                        changed = this.RemoveParent(
                            this.GetParentOwnerDriveService(parentId, userEmailAddress, out string parentOwnerEmail),
                            driveFile,
                            parentId,
                            parentOwnerEmail);
                        if (!changed)
                        {
                            changed = this.RemoveParent(_serviceFactory.Drive(userEmailAddress), driveFile, parentId, parentOwnerEmail);
                        }
                    }
                }

                // After a change the item is fetched again through driveService, so callers see
                // the new parents.
                if (changed)
                {
                    parentsChanged = true;
                    FilesResource.GetRequest getRequest = driveService.Files.Get(driveFile.Id);
                    getRequest.SupportsTeamDrives = _supportsTeamDrives;
                    return getRequest.ExecuteWithRetry(_configuration, logKey: driveFile.Id);
                }

                return driveFile;
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                // A 404 adds a hint to the log message, and the exception is rethrown to the
                // caller.
                if (ex is GoogleApiException && ((GoogleApiException)ex).HttpStatusCode == HttpStatusCode.NotFound)
                {
                    message += " (parent not found)";
                }

                logger.Warn(
                    "Failed to update parents of {0} id={1} add={2} remove={3} message={4}",
                    objectType,
                    driveFile.Id,
                    StringUtil.GetListString(parentsToAdd),
                    StringUtil.GetListString(parentsToRemove),
                    message);
                throw;
            }
        }

        /// <summary>
        /// Removes a parent from a drive item
        /// </summary>
        /// <param name="driveService">drive service to use</param>
        /// <param name="driveFile">drive item</param>
        /// <param name="parentId">parent to remove</param>
        /// <param name="ownerEmailAddress">parent owner email</param>
        /// <returns>True if removed</returns>
        private bool RemoveParent(DriveService driveService, File driveFile, string parentId, string ownerEmailAddress)
        {
            try
            {
                logger.Debug("Removing parent " + parentId + " from title=" + driveFile.Title + " id=" + driveFile.Id + " as " + ownerEmailAddress);
                ParentsResource.DeleteRequest deleteRequest = driveService.Parents.Delete(driveFile.Id, parentId);
                deleteRequest.SupportsTeamDrives = _supportsTeamDrives;
                deleteRequest.ExecuteWithRetry(_configuration, logKey: driveFile.Id);
                return true;
            }
            catch (Exception ex)
            {
                logger.Warn("Failed to remove parent of title=" + driveFile.Title + " id=" + driveFile.Id + " parent=" + parentId + " because " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds a parent to a drive item
        /// </summary>
        /// <param name="driveService">drive service to use</param>
        /// <param name="driveFile">drive item</param>
        /// <param name="parentId">parent to add</param>
        /// <param name="ownerEmailAddress">parent owner email</param>
        /// <returns>True if added</returns>
        private bool AddParent(DriveService driveService, File driveFile, string parentId, string ownerEmailAddress)
        {
            try
            {
                logger.Debug("Adding parent " + parentId + " to title=" + driveFile.Title + " id=" + driveFile.Id + " as " + ownerEmailAddress);
                ParentsResource.InsertRequest insertRequest = driveService.Parents.Insert(new ParentReference { Id = parentId }, driveFile.Id);
                insertRequest.SupportsTeamDrives = _supportsTeamDrives;
                insertRequest.ExecuteWithRetry(_configuration, logKey: driveFile.Id);
                return true;
            }
            catch (Exception ex)
            {
                logger.Warn("Failed to add parent to title=" + driveFile.Title + " id=" + driveFile.Id + " parent=" + parentId + " because " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Gets the drive service of the parent folder owner
        /// </summary>
        /// <param name="parentId">parent folder id</param>
        /// <param name="userEmailAddress">default email address</param>
        /// <param name="ownerEmailAddress">returns the email used</param>
        /// <returns>drive service</returns>
        private DriveService GetParentOwnerDriveService(string parentId, string userEmailAddress, out string ownerEmailAddress)
        {
            // Owners are known only for folders processed in this run; for any other parent, the
            // given address is used.
            if (this.exisingParentFolderMapping.ContainsKey(parentId))
            {
                logger.Debug("Parent " + parentId + " owned by " + this.exisingParentFolderMapping[parentId]);
                ownerEmailAddress = this.exisingParentFolderMapping[parentId];
            }
            else
            {
                logger.Debug("Parent " + parentId + " owner unknown, using " + userEmailAddress);
                ownerEmailAddress = userEmailAddress;
            }

            return _serviceFactory.Drive(ownerEmailAddress);
        }

        /// <summary>
        /// Parses the list of document parents to get a list of current destination parents
        /// </summary>
        /// <param name="document">google document to import</param>
        /// <param name="connection">import DB conneciton</param>
        /// <param name="workitemMap">workitem map</param>
        /// <param name="authUserId">impersonation id</param>
        /// <returns>List of parent folders</returns>
        private List<string> GetDestinationParents(
            InternalDocument document,
            IDbAccess connection,
            Dictionary<string, InternalDocument> workitemMap,
            string authUserId)
        {
            logger.Debug($"GetDestinationParents title={document.Title} itemId={document.Id}");

            List<string> files = new List<string>();

            // Each source parent is resolved in order: 'root' or null becomes _rootFolderId, a
            // parent in the batch map is processed first, then the saved mapping is tried, then a
            // destination folder tagged with the parent's source id. Parents that cannot be
            // resolved are left out.
            foreach (string parentFolderId in document.ParentFolders)
            {
                if (parentFolderId == null || parentFolderId.Equals("root"))
                {
                    files.Add(_rootFolderId);
                }
                else if (workitemMap.ContainsKey(parentFolderId))
                {
                    InternalDocument temporalLookupParent = workitemMap[parentFolderId];
                    // The recursion takes the parent's lock while the caller still holds its own
                    // lock.
                    string driveFolderId = this.ProcessGoogleDriveFolder(temporalLookupParent, connection, workitemMap, authUserId);
                    if (driveFolderId != null)
                    {
                        files.Add(driveFolderId);
                    }
                }
                else
                {
                    logger.Debug(parentFolderId + " not in batch map");
                    InternalDriveFileMapping lookUpMappedParent = new InternalDriveFileMapping(_configuration)
                    {
                        Id = parentFolderId
                    };

                    if (lookUpMappedParent.Load(parentFolderId))
                    {
                        files.Add(lookUpMappedParent.DestinationId);
                    }
                    else
                    {
                        logger.Debug(parentFolderId + " not found on mapping file");

                        // will lookup destinaiton for the directory with smae name and & attach to that
                        DriveService driveService = _serviceFactory.Drive(authUserId);

                        // lookup for the item into destination drive user, if is not found just ignore
                        File existingDriveFolder = this.LocateExistingDriveItem(
                            parentFolderId,
                            driveService,
                            GoogleConstants.ExternalIdKey,
                            _rootFolderId,
                            true,
                            true,
                            null);

                        if (existingDriveFolder != null)
                        {
                            files.Add(existingDriveFolder.Id);
                        }
                        else
                        {
                            logger.Debug(
                                "Could not locate destiantion dir. for parent id=" + parentFolderId);
                        }
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Check if the document already exists and if the impersonation permissinons should be removed at the end
        /// </summary>
        /// <param name="document">Document to be processed</param>
        /// <param name="driveService">drive service in evalutation</param>
        /// <param name="assignedUserEmail">The assigned owner email address</param>
        /// <param name="asDocumentWriter">Flag indicating if writer access is required</param>
        /// <param name="sourceFilepermissionResult">Return for know if the access should be granted and removed</param>
        /// <returns>True if access shoul be removed at end</returns>
        private bool GetNeedsPermissionRevocationResult(
            InternalDocument document,
            DriveService driveService,
            string assignedUserEmail,
            bool asDocumentWriter,
            out bool sourceFilepermissionResult)
        {
            // Reads the source ACL and looks for the assigned user, ignoring case. With
            // asDocumentWriter: no entry gives false and false (insert), a lower role gives false
            // and true (upgrade), and writer or owner gives true and false. Without it, any entry
            // returns true.
            string assignedOwnerId = assignedUserEmail;
            sourceFilepermissionResult = false;
            string idReference = null;

            // By the way, we need file get anyway (owners are not included in the acl list operation).
            AclItem result = _aclReader.ReadAcl(
                driveService,
                document.OriginalLocation,
                ref idReference,
                _supportsTeamDrives).FirstOrDefault(_ => assignedOwnerId.Equals(_.User, StringComparison.OrdinalIgnoreCase));

            if (result == null)
            {
                return false;
            }

            if (asDocumentWriter)
            {
                sourceFilepermissionResult = !DriveAclRoleEnum.OWNER.ToString().Equals(result.Role) &&
                                             !DriveAclRoleEnum.WRITER.ToString().Equals(result.Role);

                return !sourceFilepermissionResult;
            }

            return true;
        }

        /// <summary>
        /// Determines if we have to fallback to destination admin user provided that user can't be migrated to the drive.
        /// </summary>
        /// <returns>True when falback to destination admin user should be allwoed</returns>
        private bool GetAllowFallbackToDestinationAdminUser()
        {
            // Folders use this wider rule, while documents use GetAllowFallbackToDomainUser.
            return _configuration.ImportGoogleAllowAlternateUser ||
                _configuration.GoogleMigrateItemsFromListedUsers;
        }

        /// <summary>
        /// Allow other user to be an owner when required
        /// </summary>
        /// <returns>True if domain user is allowed</returns>
        private bool GetAllowFallbackToDomainUser()
        {
            return _configuration.ImportGoogleAllowAlternateUser;
        }

        /// <summary>
        /// Returns the fixed up parent ids
        /// </summary>
        /// <param name="parentReference">item to fix</param>
        /// <returns>fixed up parent</returns>
        private string GetCorrectParentFromParentReference(
            ParentReference parentReference)
        {
            // Root parents are marked by IsRoot rather than by a known id, so they map to
            // _rootFolderId, and a null IsRoot counts as false. The parent comparisons in
            // PatchGoogleDriveDocument and UpdateParents depend on this.
            return parentReference.IsRoot ?? false ? _rootFolderId : parentReference.Id;
        }
    }
}
