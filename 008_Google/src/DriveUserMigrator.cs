/*
 * Migrates the stored document records of one user, or of one shared drive when run with the admin
 * account, into Google Drive through the Drive v2 API. Initialize must run first: it builds the
 * import-source Drive service, the lock provider and the uploader, and for a shared drive run it
 * also sets up the drive and its organizers. ProcessDocuments then loads the records and starts
 * one thread per document under a thread-count cap. It sends Drive items to ImportFolder or
 * ImportFileDocument and items from other sources to ImportStreamDocument. The threads share
 * _createdDocuments and _destinationToRealOwnerMap, and each takes a per-document lock so every
 * item is created once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using NLog;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Google;

using Google.Apis.Requests;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Newtonsoft.Json;
using GoogleFile = Google.Apis.Drive.v2.Data.File;
using Permission = Google.Apis.Drive.v2.Data.Permission;

internal sealed class DriveUserMigrator : DocumentMigrationBase
{
    private static readonly Logger _logger = LogManager.GetLogger(StringResolver.GetString(1459971698));
    /// <summary>
    /// Shared by every instance. It supplies the random 100 to 2000 ms part of the pause between
    /// failed copy attempts in CopyFileWithRetries, which spreads out the retries of threads that
    /// failed at the same moment.
    /// </summary>
    private static readonly Random FastRandom = new Random();
    /// <summary>
    /// Static, so ResolveDocumentCollectionId serializes the lookup and creation of the collection
    /// folder across every instance, not just across this instance's threads. Without it, two
    /// threads could each find no folder and each create one.
    /// </summary>
    private static readonly object NewCollectionLocker = new object();

    /// <summary>
    /// Built at the end of Initialize with the final collection id and member roles.
    /// ImportStreamDocument and UploadFromStream use it, so it is still null if ProcessDocuments
    /// runs before Initialize.
    /// </summary>
    private DriveDocumentUploader _documentUploader;
    /// <summary>
    /// Set by the first Initialize call and never cleared in this class. Later calls therefore
    /// return at once and keep the first call's statistics, services and lock provider.
    /// </summary>
    private bool _isMigrating;
    /// <summary>
    /// Cached id of the folder named DocumentsCollectionName, filled by
    /// ResolveDocumentCollectionId. It stays null until that folder is found or created.
    /// FetchParentFolderIds adds it as a parent for the SingleDestinationFolder and
    /// TeamDriveWithFolders collection types.
    /// </summary>
    private string _documentsCollectionFolderId;
    /// <summary>
    /// Created in Initialize. Every folder and file import holds its lock around the
    /// create-or-reuse step, and Initialize also holds it while it looks up or creates the shared
    /// drive.
    /// </summary>
    private DriveLockProvider _lockProvider;
    /// <summary>
    /// Filled by InitializeTeamDriveOrganizers with the email of every organizer known on the
    /// shared drive. ProcessDocuments rotates it to pick each document's destination account and
    /// multiplies the file-pass thread cap by its count. Only the dispatching loop touches it,
    /// never the worker threads.
    /// </summary>
    private readonly Queue<string> _teamDriveIdQueue = new Queue<string>();
    /// <summary>
    /// Starts empty and case-sensitive. InitializeTeamDriveOrganizers replaces it with a
    /// case-insensitive set of the configured default organizers plus the admin account, then drops
    /// anyone who is already an organizer or a migrated member. Whatever remains is what
    /// RemoveTeamDriveOrganizers deletes from the drive.
    /// </summary>
    private HashSet<string> _organizersEmail = new HashSet<string>();
    /// <summary>
    /// Maps a source document Id to the Id of its destination file or folder. Worker threads read
    /// it before taking the document lock and again inside it. An item reached twice, such as a
    /// folder imported as a parent and again as its own record, is therefore created once.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _createdDocuments = new ConcurrentDictionary<string, string>();
    /// <summary>
    /// Maps a destination folder Id to the account that owns it, and is written by ImportFolder.
    /// GetParentOwnerService reads it, so a parent is added to or removed from a file with the
    /// folder owner's Drive service first.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _destinationToRealOwnerMap = new ConcurrentDictionary<string, string>();
    /// <summary>
    /// Folder records from the last folder pass, keyed by source OriginalLocation.
    /// ResolveParentFolderIds looks parents up here so it can import them on demand. Before any
    /// folder pass it is an empty dictionary.
    /// </summary>
    private Dictionary<string, InternalDocument> _internalDocument = new Dictionary<string, InternalDocument>();

    /// <summary>
    /// Stores the services and picks _importSourceEmail, the destination account that imports run
    /// under. A shared drive run uses the admin account. An Account-type user is looked up through
    /// googleAdminService: a returned value that is not a valid email gets a resolved separator and
    /// GMailDomain appended, and no value at all throws BatchException. Any other object type
    /// builds its address from ImportName in the same way, without a lookup.
    /// </summary>
    public DriveUserMigrator(
        Configuration configuration,
        UserConfiguration userConfig,
        GoogleAdminService googleAdminService,
        GoogleDriveAclReader driveAclReader,
        bool isTeamDriveMigration = false) : base(configuration)
    {
        _user = userConfig;
        _driveAclReader = driveAclReader;
        _googleAdminService = googleAdminService;
        // Shared by IsValidMember, which rejects accounts without Drive enabled, and by the
        // public-permission downgrade in SynchronizePermissions.
        _userDriveChecker = new GoogleUserDriveChecker(configuration, false);

        _userId = userConfig.ImportName;
        // True means the run targets a shared drive. Throughout the class this flag switches the
        // team-drive request flags, the organizer setup and the shared-drive placement paths.
        _isServiceAccountRun = isTeamDriveMigration;
        _serviceFactory = new GoogleServiceFactory(_configuration);

        // Shared drive runs stop here, so no user lookup is made and the admin account acts as the
        // import source.
        if (isTeamDriveMigration)
        {
            _importSourceEmail = _configuration.GMailAdminName;
            return;
        }

        if (userConfig.ObjectType.Equals(UserType.Account))
        {
            // A null result means the user was not found; it throws below.
            var emailInSourceDomain = googleAdminService.GetUserEmail(userConfig.ImportName);
            if (emailInSourceDomain != null)
            {
                // The lookup may return a bare name rather than an address, and only in that case
                // is the domain joined on.
                if (!StringUtil.IsValidEmail(emailInSourceDomain))
                {
                    _importSourceEmail = emailInSourceDomain + StringResolver.GetString(1460004530) + _configuration.GMailDomain;
                }
                else
                {
                    _importSourceEmail = emailInSourceDomain;
                }

                _logger.Debug(StringResolver.GetString(1459971717) + _importSourceEmail);

                return;
            }

            // Reached only when the lookup returned null, so an Account user missing from the
            // source directory aborts construction.
            throw new BatchException(string.Format(StringResolver.GetString(1459971660), userConfig.ImportName));
        }

        _importSourceEmail = userConfig.ImportName + StringResolver.GetString(1460004530) + _configuration.GMailDomain;
    }

    /// <summary>
    /// Prepares the instance for ProcessDocuments and must run before it. The order matters. The
    /// import source Drive service is needed by the shared-drive organizer setup, and the lock
    /// provider guards drive creation. The uploader is built last because its constructor takes the
    /// final _documentsCollectionId and _teamDriveMemberRoles.
    /// </summary>
    public void Initialize(UserStatistics counters)
    {
        // Repeated calls return without touching MigrationStatistics, so statistics passed to a
        // second call are ignored.
        if (_isMigrating)
        {
            return;
        }

        _isMigrating = true;

        MigrationStatistics = counters;

        CreateContactsFolder();

        _driveServiceImportSource = _serviceFactory.Drive(_importSourceEmail, false);

        _serviceFactory.Drive(_configuration.GMailAdminName, false);

        // One lock provider, built with this user's id and the service-account flag, serves every
        // worker thread.
        _lockProvider = new DriveLockProvider(_configuration, _serviceFactory, GetDriveLockStore(), _userId,
            _isServiceAccountRun, _userDriveChecker);

        // The drive is looked up or created only in a shared drive run whose collection id still
        // equals the resolved marker that ResolveParentFolderIds maps to the collection root. Any
        // other value is taken as an already known drive id.
        if (_isServiceAccountRun && StringResolver.GetString(1460005081).Equals(_documentsCollectionId))
        {
            // This record exists only to carry the drive name as OriginalLocation, so drive
            // creation for that name goes through the same locking as item imports.
            var teamDriveDocument = new InternalDocument(_configuration, _user.ImportName);
            teamDriveDocument.OriginalLocation = _user.ImportName;

            using (_lockProvider.AquireLock(teamDriveDocument, _configuration.GMailAdminName, _configuration.MigrationPlatform, null))
            {
                // Replaces the marker with the real drive Id. The organizer setup below lists and
                // inserts permissions on that Id, so it must come after this line.
                _documentsCollectionId = GetOrCreateTeamDrive(_user.ImportName).Id;
                InitializeTeamDriveOrganizers();
            }
        }

        // The uploader receives the collection id and member-role map as they stand at this point,
        // after any drive creation and organizer setup.
        _documentUploader = new DriveDocumentUploader(_configuration, _user, _googleAdminService, _importSourceEmail,
            _isServiceAccountRun, _documentsCollectionId, _teamDriveMemberRoles);
    }

    /// <summary>
    /// Chooses the cap passed to ThreadCountMonitor.Wait before each document thread starts. In the
    /// file pass it is DocumentsThreadCount, scaled for shared drives by the number of rotation
    /// accounts (at least 1): 4 threads and 3 organizers give 12. In the folder pass it is 1 on the
    /// GoogleDrive export platform, 1 when this folder is deeper than the previous one, and
    /// DocumentsThreadCount otherwise. With depths 1, 1, 2 and 4 threads, the caps are 4, 4, 1.
    /// </summary>
    private int GetMaxThreadCount(int previousDepth, int currentDepth, bool isFolderPass)
    {
        if (!isFolderPass)
        {
            if (!_isServiceAccountRun)
            {
                return _configuration.DocumentsThreadCount;
            }

            return _configuration.DocumentsThreadCount * Math.Max(1, _teamDriveIdQueue.Count);
        }

        if (_configuration.MigrationPlatform == MigrationPlatformExport.GoogleDrive)
        {
            return 1;
        }

        if (currentDepth > previousDepth)
        {
            return 1;
        }

        return _configuration.DocumentsThreadCount;
    }

    /// <summary>
    /// Counts the non-empty '/'-separated segments of the first FolderNames entry: "A/B/C" gives 3
    /// and "/A//B/" gives 2. A missing list, an empty list or an empty first entry counts as depth
    /// 0, so such documents sort first in the folder pass.
    /// </summary>
    private static int GetFolderDepth(InternalDocument document)
    {
        if (document.FolderNames == null || document.FolderNames.Count == 0 || string.IsNullOrEmpty(document.FolderNames[0]))
        {
            return 0;
        }

        return document.FolderNames[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length;
    }

    /// <summary>
    /// Imports a batch of documents for this user, one new thread per document. When documentIds is
    /// null, it loads every stored entry for this user and pass. Records are de-duplicated by
    /// OriginalLocation and folders are ordered from shallow to deep. The loop stops starting
    /// threads once any thread stores a failure, and it waits for all started threads before
    /// rethrowing that failure. Errors go to threadExceptionCallback when one is given and are
    /// rethrown otherwise.
    /// </summary>
    internal void ProcessDocuments(
        List<string> documentIds,
        ThreadExceptionCallback threadExceptionCallback,
        DisposableStreamGetter streamGetter,
        bool isFolderPass,
        GetRefreshedSourceFileHash hashRefresher)
    {
        try
        {
            if (isFolderPass)
            {
                // Shared drive collection types skip the folder pass entirely.
                // FetchParentFolderIds then places every file directly under the drive, or under
                // the drive and the collection folder.
                if (_configuration.DocumentsCollectionType.Equals(DocumentCollectionType.TeamDriveWithFolders) ||
                    _configuration.DocumentsCollectionType.Equals(DocumentCollectionType.TeamDrive))
                {
                    return;
                }
            }

            var documents = new Dictionary<string, InternalDocument>();
            // One data access object is shared by every worker thread started below.
            IDbAccess dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalDocument), _userId, true, false);

            if (documentIds == null)
            {
                // The filter keys are resolved strings. The values select this user's entries, and
                // only folders or only files according to isFolderPass.
                var filter = new Dictionary<string, object>
                {
                    { StringResolver.GetString(1460000023), _userId },
                    { StringResolver.GetString(1459971604), isFolderPass }
                };

                // Only the entry Ids are kept here; each record is loaded in full in the loop
                // below.
                documentIds = dbAccess.GetEntries(filter, false).Select(entry => entry.Id).ToList();
            }

            _logger.Debug(string.Format(StringResolver.GetString(1459971589), documentIds.Count));

            foreach (string documentId in documentIds)
            {
                var document = new InternalDocument(_configuration, _userId);
                document.Load(documentId);
                // AclList is sorted once here, before any worker thread reads the record.
                document.AclList.Sort();

                // Only the first record per OriginalLocation is kept. Later duplicates are logged
                // and never imported, so they get no result.
                if (!documents.ContainsKey(document.OriginalLocation))
                {
                    documents.Add(document.OriginalLocation, document);
                }
                else
                {
                    _logger.Warn(StringResolver.GetString(1459971551) + document.OriginalLocation);
                }
            }

            if (isFolderPass)
            {
                // Published before any folder thread starts, so ResolveParentFolderIds can find
                // parents. A file pass keeps whatever the previous folder pass stored.
                _internalDocument = documents;
            }

            // Worker threads write this through the closure. Once any thread stores an exception,
            // the loop below starts no more threads, and the last stored exception is rethrown
            // after all running threads end.
            Exception failure = null;
            ThreadCountMonitor totalDocumentsThreadCount = new ThreadCountMonitor();
            // -1 marks that no document has been dispatched yet, so the first document compares
            // its depth with itself.
            int previousDepth = -1;

            // OrderBy is stable, so folders at the same depth keep their load order.
            List<InternalDocument> orderedDocuments = isFolderPass
                ? documents.Values.OrderBy(d => GetFolderDepth(d)).ToList()
                : documents.Values.ToList();

            foreach (var document in orderedDocuments)
            {
                // Checked before each thread start. The exception is handled by the outer catch
                // like any other failure.
                if (Controller.Stop)
                {
                    throw new BatchException(StringResolver.GetString(1459999795));
                }

                if (failure != null)
                {
                    break;
                }

                MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, document.Id);

                _logger.Debug(StringResolver.GetString(1459971566), totalDocumentsThreadCount.Count,
                    _configuration.DocumentsThreadCount);

                int currentDepth = GetFolderDepth(document);
                if (previousDepth == -1)
                {
                    previousDepth = currentDepth;
                }

                // Wait blocks until the monitor allows another thread under this cap. The slot is
                // taken here on the dispatching thread and released in the worker's finally block.
                totalDocumentsThreadCount.Wait(GetMaxThreadCount(previousDepth, currentDepth, isFolderPass));

                int currentThreadCount = totalDocumentsThreadCount.Increment();
                _logger.Debug(string.Format(StringResolver.GetString(1459971495), currentThreadCount));

                previousDepth = currentDepth;

                // Non-shared-drive runs always import as the user's own account. Shared drive runs
                // rotate through the organizer queue: with [a, b, c], the first document gets a
                // and the queue becomes [b, c, a], so the second document gets b.
                string destinationAccount = _importSourceEmail;
                if (_isServiceAccountRun && _teamDriveIdQueue.Count > 0)
                {
                    destinationAccount = _teamDriveIdQueue.Dequeue();
                    _teamDriveIdQueue.Enqueue(destinationAccount);
                }

                // Each document gets a dedicated thread. The lambda captures document,
                // destinationAccount and currentThreadCount from this iteration, and dbAccess and
                // failure from the method.
                new Thread(() =>
                {
                    // Every log line from this thread carries the document's OriginalLocation
                    // under a resolved diagnostics key.
                    using (MappedDiagnosticsContext.SetScoped(StringResolver.GetString(1459972787), document.OriginalLocation))
                    {
                        try
                        {
                            switch (document.StreamType)
                            {
                                // Items that already live in Google Drive are copied or created
                                // through the Drive API rather than streamed.
                                case DocumentLocationType.GoogleDrive:
                                    _logger.Debug(StringResolver.GetString(1459972774),
                                        new object[] { document.Title, document.Id, document.IsFolder, destinationAccount });

                                    if (document.IsFolder)
                                    {
                                        ImportFolder(document, dbAccess, _internalDocument, destinationAccount);
                                    }
                                    else
                                    {
                                        ImportFileDocument(document, dbAccess, _internalDocument, destinationAccount);
                                    }

                                    break;

                                // Content from these sources is streamed through streamGetter, so
                                // a missing getter is a failure for each such document.
                                case DocumentLocationType.Url:
                                case DocumentLocationType.FileSystem:
                                case DocumentLocationType.Box:
                                case DocumentLocationType.Dropbox:
                                case DocumentLocationType.OneDrive:
                                    if (streamGetter == null)
                                    {
                                        throw new BatchException(StringResolver.GetString(1459972630));
                                    }

                                    _logger.Debug(string.Concat(StringResolver.GetString(1459972556), document.Title,
                                        StringResolver.GetString(1460002292), document.Id, StringResolver.GetString(1460002287)));

                                    ImportStreamDocument(document, dbAccess, streamGetter, destinationAccount, hashRefresher);
                                    break;

                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn(ex, StringResolver.GetString(1459972584),
                                new object[] { document.Title, document.Id, ex.Message });
                            failure = ex;
                        }
                        finally
                        {
                            // Runs on success and on failure, so the thread slot is always
                            // returned. Without it, WaitForCompletion and later Wait calls could
                            // block.
                            MemoryUtils.FlushMemory(true, _logger);
                            currentThreadCount = totalDocumentsThreadCount.Decrement();
                            _logger.Debug(string.Format(StringResolver.GetString(1459972442), currentThreadCount));
                        }
                    }
                }).Start();
            }

            _logger.Debug(string.Format(StringResolver.GetString(1459971359), totalDocumentsThreadCount.Count));

            // Blocks until every started thread has decremented the monitor.
            totalDocumentsThreadCount.WaitForCompletion();

            if (failure != null)
            {
                throw failure;
            }
        }
        catch (Exception ex)
        {
            // Failures from loading, dispatch or a worker are logged here. A GDataRequestException
            // also has its raw response logged.
            var requestException = ex as Google.GData.Client.GDataRequestException;
            if (requestException != null)
            {
                _logger.Error(ex, StringResolver.GetString(1459995529) + ex.Message);
                _logger.Error(StringResolver.GetString(1459971284), requestException.ResponseString);
            }
            else
            {
                _logger.Error(ex, StringResolver.GetString(1459995529) + ex.Message);
            }

            // With a callback, the wrapped exception is reported and the method returns normally.
            // Without one, the original exception is rethrown with its stack.
            if (threadExceptionCallback != null)
            {
                threadExceptionCallback(new DocumentsMigrationException(
                    string.Format(StringResolver.GetString(1459995474), ex.Message), ex));
            }
            else
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Deletes from the shared drive the default organizers this run added that were not already
    /// organizers or migrated members, as left in _organizersEmail. Permissions are listed as the
    /// admin account. If the admin is not an organizer, the first organizer's account is used
    /// instead, and that organizer, if it is a default one, is removed last so the credentials in
    /// use stay valid while the others go. Every error is logged and none is thrown.
    /// </summary>
    public void RemoveTeamDriveOrganizers()
    {
        if (!_configuration.RemoveTeamDriveDefaultOrganizers)
        {
            _logger.Trace(StringResolver.GetString(1459971314));
            return;
        }

        try
        {
            // Empty when nothing is left to remove, and also when InitializeTeamDriveOrganizers
            // never ran, since the field starts empty.
            if (!_organizersEmail.Any())
            {
                _logger.Trace(StringResolver.GetString(1459971263));
                return;
            }

            _logger.Trace(StringResolver.GetString(1459971157) +
                          string.Join(StringResolver.GetString(1460005524), _organizersEmail) +
                          StringResolver.GetString(1459971184) + _documentsCollectionId);

            DriveService driveServiceMigrationAdmin = _serviceFactory.Drive(_configuration.GMailAdminName, false);

            PermissionsResource.ListRequest listRequest =
                driveServiceMigrationAdmin.Permissions.List(_documentsCollectionId);

            // Domain admin access lets the admin account list the drive's permissions without
            // being a member.
            listRequest.UseDomainAdminAccess = true;
            listRequest.SupportsTeamDrives = _isServiceAccountRun;

            PermissionList perms = GoogleExtensions.ExecuteWithRetry<PermissionList>(listRequest, _configuration,
                null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);

            if (perms != null && perms.Items != null)
            {
                // Selects permissions whose role matches the resolved role constant that this
                // class pairs with DriveAclEnum.Organizer. The query is lazy and is re-evaluated
                // on each use below.
                IEnumerable<Permission> organizers = perms.Items.Where(perm =>
                    StringResolver.GetString(1459983829).Equals(perm.Role));

                Permission organizerAttemptWithAdminCreds = null;

                if (!organizers.Any(organizer =>
                        string.Equals(organizer.EmailAddress, _configuration.GMailAdminName)))
                {
                    organizerAttemptWithAdminCreds = organizers.FirstOrDefault();
                    if (organizerAttemptWithAdminCreds != null)
                    {
                        driveServiceMigrationAdmin =
                            _serviceFactory.Drive(organizerAttemptWithAdminCreds.EmailAddress, false);
                    }
                }

                foreach (Permission organizer in organizers)
                {
                    string organizerEmail = organizer.EmailAddress;

                    // The organizer whose credentials are in use is skipped here and handled after
                    // the loop.
                    if (organizerAttemptWithAdminCreds == null ||
                        !string.Equals(organizerAttemptWithAdminCreds.EmailAddress, organizerEmail))
                    {
                        if (!string.IsNullOrEmpty(organizerEmail) && _organizersEmail.Contains(organizerEmail))
                        {
                            _logger.Trace(StringResolver.GetString(1459971090) + organizerEmail + StringResolver.GetString(1459995094));
                            DeleteOrganizersFromTeamDrive(driveServiceMigrationAdmin, organizer);
                            _logger.Trace(StringResolver.GetString(1459971119) + organizerEmail + StringResolver.GetString(1459995094));
                        }
                    }
                }

                if (organizerAttemptWithAdminCreds != null &&
                    !string.IsNullOrEmpty(organizerAttemptWithAdminCreds.EmailAddress) &&
                    _organizersEmail.Contains(organizerAttemptWithAdminCreds.EmailAddress))
                {
                    _logger.Trace(StringResolver.GetString(1459971017) + organizerAttemptWithAdminCreds.EmailAddress +
                                  StringResolver.GetString(1459995094));
                    DeleteOrganizersFromTeamDrive(driveServiceMigrationAdmin, organizerAttemptWithAdminCreds);
                    _logger.Trace(StringResolver.GetString(1459971041) + organizerAttemptWithAdminCreds.EmailAddress +
                                  StringResolver.GetString(1459995094));
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, StringResolver.GetString(1459971006));
        }
    }

    /// <summary>
    /// Deletes one permission from the shared drive with the given service. email starts empty so
    /// the catch can still log when reading the permission failed. Failures are only trace-logged,
    /// so one failed removal does not stop the rest.
    /// </summary>
    private void DeleteOrganizersFromTeamDrive(DriveService driveService, Permission permission)
    {
        string email = string.Empty;
        try
        {
            email = permission.EmailAddress;
            PermissionsResource.DeleteRequest deleteRequest =
                driveService.Permissions.Delete(_documentsCollectionId, permission.Id);

            deleteRequest.SupportsTeamDrives = _isServiceAccountRun;

            GoogleExtensions.ExecuteWithRetry<string>(deleteRequest, _configuration, null, ReturnBehaviour.Default,
                null, -1, null, ScopeMessageType.Unknown);
        }
        catch (Exception ex)
        {
            _logger.Trace(ex, StringResolver.GetString(1459970884) + email + StringResolver.GetString(1459995094));
        }
    }

    /// <summary>
    /// Copies the saved member list of the source shared drive onto the destination drive. Each
    /// address is mapped to the destination domain, struck from _organizersEmail so
    /// RemoveTeamDriveOrganizers will not delete a real member, then inserted if IsValidMember
    /// accepts it. Organizer-role members already in addedOrganizers are skipped. New organizers
    /// are recorded as Organizer and added to addedOrganizers, the caller's set, which later feeds
    /// the rotation queue. Every insert attempt is tracked as a member result.
    /// </summary>
    private void AddTeamDriveMembers(HashSet<string> addedOrganizers)
    {
        if (!_configuration.MigrateTeamDriveMembers)
        {
            _logger.Trace(StringResolver.GetString(1459970912));
            return;
        }

        var teamDriveMembers = new InternalTeamDriveMembers(_configuration, _user.ImportName);
        // Members are stored under ExportName and ImportName joined by a resolved separator.
        teamDriveMembers.Load(_user.ExportName + StringResolver.GetString(1460003422) + _user.ImportName);

        // With no saved list there is nothing to add, and the default organizers stay in
        // _organizersEmail.
        if (teamDriveMembers.Members == null)
        {
            _logger.Trace(StringResolver.GetString(1459970860));
            return;
        }

        if (_organizersEmail != null)
        {
            _logger.Trace(StringResolver.GetString(1459970815) +
                          string.Join(StringResolver.GetString(1460005524), _organizersEmail));
        }
        else
        {
            _logger.Trace(StringResolver.GetString(1459970741));
        }

        _logger.Trace(StringResolver.GetString(1459970665));

        foreach (var member in teamDriveMembers.Members)
        {
            string memberEmail = member.User;

            _logger.Trace(StringResolver.GetString(1459970578) + member.User + StringResolver.GetString(1459970617));
            // ReplaceDomainAddreses rewrites memberEmail in place, while member.User keeps the
            // source address for the log line.
            DomainReplacer.ReplaceDomainAddreses(ref memberEmail, DomainReplacementType.Email, _configuration, null);
            _logger.Trace(StringResolver.GetString(1459970578) + member.User + StringResolver.GetString(1459970523) +
                          memberEmail + StringResolver.GetString(1459970511));

            // Remove returns true only when the mapped address was a default organizer. The set
            // ignores case once InitializeTeamDriveOrganizers has run.
            if (_organizersEmail != null && _organizersEmail.Remove(memberEmail))
            {
                _logger.Trace(StringResolver.GetString(1459970542) + memberEmail + StringResolver.GetString(1459970462));
            }

            // Validity is checked on the mapped address, which is also the one inserted.
            if (IsValidMember(memberEmail, member.Scope))
            {
                if (string.Equals(member.Role, StringResolver.GetString(1459983829)))
                {
                    if (addedOrganizers.Any(email => string.Equals(email, memberEmail)))
                    {
                        _logger.Trace(memberEmail + StringResolver.GetString(1459970493));
                    }
                    else
                    {
                        _logger.Trace(StringResolver.GetString(1459970387) + memberEmail + StringResolver.GetString(1459995094));
                        // The role is recorded only when the insert succeeded. A failed insert
                        // leaves the member out of the roles map and out of the rotation queue.
                        if (AddTeamDriveMember(memberEmail, member.Role, member.Scope, true))
                        {
                            _teamDriveMemberRoles[memberEmail] = DriveAclEnum.Organizer;
                            addedOrganizers.Add(memberEmail);
                        }
                    }
                }
                else
                {
                    _logger.Trace(StringResolver.GetString(1459970409) + memberEmail + StringResolver.GetString(1459995094));
                    // Non-organizer roles are inserted without touching _teamDriveMemberRoles.
                    AddTeamDriveMember(memberEmail, member.Role, member.Scope, true);
                }
            }
        }

        if (_organizersEmail != null)
        {
            _logger.Trace(StringResolver.GetString(1459970314) +
                          string.Join(StringResolver.GetString(1460005524), _organizersEmail));
        }
    }

    /// <summary>
    /// Sets up the destination shared drive's organizers and the rotation queue. It builds
    /// _organizersEmail from the valid configured defaults plus the admin, then lists the drive's
    /// current permissions. Each valid existing organizer is recorded and dropped from
    /// _organizersEmail. The saved members are added next, then any default organizer still missing
    /// is inserted. Every organizer present at the end, whether existing or added, is queued for
    /// ProcessDocuments to import as.
    /// </summary>
    private void InitializeTeamDriveOrganizers()
    {
        _logger.Info(StringResolver.GetString(1459970250) + _user.GivenName + StringResolver.GetString(1460002292) +
                     _documentsCollectionId + StringResolver.GetString(1460002287));

        // Invalid addresses are removed from the configuration list itself, so the change is
        // visible to anything else that reads that configuration.
        _configuration.TeamDriveDefaultOrganizers.RemoveAll(item => !StringUtil.IsValidEmail(item));

        // Case-insensitive, so later Remove and Contains calls ignore letter case.
        _organizersEmail = new HashSet<string>(_configuration.TeamDriveDefaultOrganizers, StringComparer.OrdinalIgnoreCase)
        {
            _configuration.GMailAdminName
        };

        _logger.Trace(StringResolver.GetString(1459970190) +
                      string.Join(StringResolver.GetString(1460005524), _organizersEmail));

        // In shared drive runs _driveServiceImportSource acts as the admin account, as set by the
        // constructor.
        PermissionsResource.ListRequest listRequest = _driveServiceImportSource.Permissions.List(_documentsCollectionId);
        listRequest.UseDomainAdminAccess = true;
        listRequest.SupportsTeamDrives = _isServiceAccountRun;

        PermissionList perms = GoogleExtensions.ExecuteWithRetry<PermissionList>(listRequest, _configuration,
            null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);

        var existingOrganizers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (perms != null && perms.Items != null)
        {
            foreach (Permission permission in perms.Items)
            {
                _logger.Debug(StringResolver.GetString(1459970171), _user.GivenName, _documentsCollectionId,
                    JsonConvert.SerializeObject(permission));

                // As used here, the first text is the permission's user, the second its role and
                // the third its scope.
                ValueHolder2 aclValues = GoogleDrivePermissionsHelper.ToAclValues(permission, -1);

                if (aclValues.GetSecondText().Equals(StringResolver.GetString(1459983829)) &&
                    IsValidMember(aclValues.GetFirstText(), aclValues.GetThirdText()))
                {
                    _teamDriveMemberRoles[aclValues.GetFirstText()] =
                        Enum<DriveAclEnum>.Parse(aclValues.GetSecondText(), true);
                    existingOrganizers.Add(aclValues.GetFirstText());
                    _logger.Trace(StringResolver.GetString(1459970088) + aclValues.GetFirstText() +
                                  StringResolver.GetString(1459970014));
                    // An existing organizer is never treated as added by this run, so
                    // RemoveTeamDriveOrganizers leaves it in place.
                    _organizersEmail.Remove(aclValues.GetFirstText());
                }
            }
        }

        // Members are added before the missing defaults. A default organizer who is also a member
        // is struck from _organizersEmail first and keeps the role from the saved member list.
        AddTeamDriveMembers(existingOrganizers);

        foreach (string organizer in _organizersEmail)
        {
            if (!existingOrganizers.Contains(organizer, StringComparer.OrdinalIgnoreCase))
            {
                // Addresses in _destinationGroups get the resolved group scope and all others the
                // resolved user scope. IsValidMember then checks each against the matching
                // directory list.
                string scope = _destinationGroups.Contains(organizer)
                    ? StringResolver.GetString(1459983710)
                    : StringResolver.GetString(1460007483);

                if (IsValidMember(organizer, scope))
                {
                    _logger.Debug(StringResolver.GetString(1459969986), _user.GivenName, _documentsCollectionId, organizer);

                    // trackResult is false, so default organizers produce no member result record.
                    if (AddTeamDriveMember(organizer, StringResolver.GetString(1459983829), scope, false))
                    {
                        _teamDriveMemberRoles[organizer] = DriveAclEnum.Organizer;
                        existingOrganizers.Add(organizer);
                    }
                }
            }
        }

        _logger.Trace(StringResolver.GetString(1459969967) +
                      string.Join(StringResolver.GetString(1460005524), _organizersEmail));

        _logger.Debug(StringResolver.GetString(1459969890), _user.GivenName, _documentsCollectionId,
            StringUtil.GetListString(existingOrganizers.ToList()));

        // Each organizer becomes a destination account in ProcessDocuments' round robin.
        foreach (string organizer in existingOrganizers)
        {
            _teamDriveIdQueue.Enqueue(organizer);
        }
    }

    /// <summary>
    /// Records one member insertion outcome as a BatchResult with MessageType.TeamDriveMembers. The
    /// result Id joins a resolved prefix, _userId, a resolved separator and the name part returned
    /// by StringUtil.GetEmailNamePart. Two members whose addresses share a name part therefore map
    /// to the same Id.
    /// </summary>
    private void TrackMemberResult(string email, string role, int code, string reason, string detail)
    {
        string namePart = StringUtil.GetEmailNamePart(email);
        string resultId = StringResolver.GetString(1459969759) + _userId + StringResolver.GetString(1460003422) + namePart;

        var result = new BatchResult
        {
            Id = resultId,
            Code = code,
            Reason = reason,
            ExtraDetail = detail
        };

        IDbAccess dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalDocument), _userId, true, false);

        ItemResultsHelper.ProcessResults(_configuration, dbAccess, MigrationStatistics, new[] { result },
            MessageType.TeamDriveMembers, _userId);
    }

    /// <summary>
    /// Inserts a permission on the shared drive as the import source account, with notification
    /// emails off and domain admin access. Returns true only when the insert call completed. When
    /// trackResult is set, the outcome is stored: code 200 with a resolved success detail, or code
    /// 500 with the exception message.
    /// </summary>
    private bool AddTeamDriveMember(string email, string role, string scope, bool trackResult)
    {
        bool added;
        string detail;

        try
        {
            Permission permission = CreatePermission(email, scope, role, null, null);

            PermissionsResource.InsertRequest insertRequest =
                _driveServiceImportSource.Permissions.Insert(permission, _documentsCollectionId);

            insertRequest.UseDomainAdminAccess = true;
            insertRequest.SendNotificationEmails = false;
            insertRequest.SupportsTeamDrives = _isServiceAccountRun;

            GoogleExtensions.ExecuteWithRetry<Permission>(insertRequest, _configuration, null, ReturnBehaviour.Default,
                null, -1, null, ScopeMessageType.Unknown);

            detail = StringResolver.GetString(1459969732);
            added = true;
        }
        catch (Exception ex)
        {
            added = false;
            _logger.Error(ex, StringResolver.GetString(1459969764) + email + StringResolver.GetString(1459969714) +
                              role + StringResolver.GetString(1459995094));
            detail = ex.Message;
        }

        if (trackResult)
        {
            int code = added ? 200 : 500;
            string reason = added ? StringResolver.GetString(1459999650) : StringResolver.GetString(1459969630);
            TrackMemberResult(email, role, code, reason, detail);
        }

        return added;
    }

    /// <summary>
    /// Imports a document whose content comes from a non-Drive source. Folders and zero-byte files
    /// are created through the uploader with no stream. Other files are streamed. If streaming
    /// fails with a hashed-stream error and a hashRefresher was given, the hash and size are
    /// refreshed from the source and the upload is tried once more. Any final failure is logged and
    /// recorded as a 500 result instead of being thrown, so ProcessDocuments keeps dispatching.
    /// </summary>
    private void ImportStreamDocument(
        InternalDocument document,
        IDbAccess dbAccess,
        DisposableStreamGetter streamGetter,
        string destinationAccount,
        GetRefreshedSourceFileHash hashRefresher)
    {
        try
        {
            if (document.IsFolder || (document.FileSize == 0L && !document.IsFolder))
            {
                _documentUploader.UploadDocument(document, null, MigrationStatistics, null, null, destinationAccount,
                    true, false, false);
            }
            else
            {
                try
                {
                    UploadFromStream(document, destinationAccount, streamGetter);
                }
                catch (Exception ex)
                {
                    // Other errors, or a missing refresher, skip the retry and go straight to the
                    // outer catch.
                    if (hashRefresher == null || !WebRequestHelper.IsHashedStreamException(ex))
                    {
                        throw;
                    }

                    try
                    {
                        _logger.Debug(StringResolver.GetString(1459969618) + document.Id);

                        // The refreshed hash and size are written onto the record before the
                        // retry, so the second stream uses the new length.
                        FileHashRefresh refreshedHash = hashRefresher(document.OriginalLocation);
                        document.SourceContentHash = refreshedHash.Hash;
                        document.FileSize = refreshedHash.FileSize;

                        _logger.Debug(string.Format(StringResolver.GetString(1459969650), document.Id,
                            refreshedHash.Hash, refreshedHash.FileSize));

                        UploadFromStream(document, destinationAccount, streamGetter);
                    }
                    catch (Exception retryException)
                    {
                        _logger.Warn(retryException, StringResolver.GetString(1459969584) + document.Title +
                                                     StringResolver.GetString(1460002292) + document.Id +
                                                     StringResolver.GetString(1459969472) + retryException.Message);
                        throw;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Warn(StringResolver.GetString(1459969530), document.Title, document.Id, ex.Message);

            ItemResultsHelper.ProcessResults(_configuration, dbAccess, MigrationStatistics,
                new[] { new BatchResult(document.Id, 500, ex.Message, null, null) },
                MessageType.Documents, _userId);
        }
    }

    /// <summary>
    /// Opens one source stream for bytes 0 to FileSize and passes it to the uploader. Both the
    /// source and the stream are disposed when the upload returns. For Url sources the length
    /// argument is 0 and no stream delegate is passed; other sources also hand sourceStream.Stream
    /// to the uploader.
    /// </summary>
    private void UploadFromStream(InternalDocument document, string destinationAccount, DisposableStreamGetter streamGetter)
    {
        using (IDisposableSourceStream sourceStream = streamGetter())
        {
            using (System.IO.Stream stream = sourceStream.Stream(document, 0L,
                       document.StreamType == DocumentLocationType.Url ? 0L : document.FileSize))
            {
                _documentUploader.UploadDocument(document, stream, MigrationStatistics, null,
                    document.StreamType != DocumentLocationType.Url ? sourceStream.Stream : null,
                    destinationAccount, true, false, false);
            }
        }
    }

    /// <summary>
    /// Copies one Drive file to the destination or reuses an earlier copy. The destination account
    /// is resolved first. The created-documents map is checked outside the document lock and again
    /// inside it, so two threads do not both copy. The method refreshes the source hash and date,
    /// works out the destination parents, then either copies fresh or updates a mapped copy (result
    /// code 201). It stores the mapping, the tracked ids and a result carrying the hash. Any
    /// exception becomes a 500 result rather than a throw.
    /// </summary>
    internal void ImportFileDocument(
        InternalDocument document,
        IDbAccess dbAccess,
        Dictionary<string, InternalDocument> documents,
        string destinationAccount)
    {
        try
        {
            // Only own documents in non-shared-drive runs are re-pointed here. An unknown
            // destination user throws and ends as a 500 result.
            destinationAccount = ResolveImportUser(document, destinationAccount, AllowAlternateUser());

            if (_createdDocuments.ContainsKey(document.Id))
            {
                _logger.Debug(StringResolver.GetString(1459969418) + document.Title + StringResolver.GetString(1460002292) +
                              document.Id + StringResolver.GetString(1460002287));
                return;
            }

            using (_lockProvider.AquireLock(document, destinationAccount, _configuration.MigrationPlatform, null))
            {
                // Second check after taking the lock, because another thread may have finished
                // this document while this one waited.
                if (_createdDocuments.ContainsKey(document.Id))
                {
                    _logger.Debug(StringResolver.GetString(1459969418) + document.Title + StringResolver.GetString(1460002292) +
                                  document.Id + StringResolver.GetString(1460002287));
                    return;
                }

                int resultCode = 200;

                // Runs before the copy so document.Hash and LastModified reflect the source as it
                // is now. A missing source throws FileNotFoundException.
                RefreshSourceFileInfo(document);

                _logger.Debug(StringResolver.GetString(1459969370) + document.Title + StringResolver.GetString(1460002292) +
                              document.Id + StringResolver.GetString(1460002287));

                HashSet<string> parentIds = FetchParentFolderIds(document);

                var mapping = new InternalDriveFileMapping(_configuration)
                {
                    Id = document.OriginalLocation
                };

                GoogleFile file;
                DateTime copyStarted;

                // A fresh copy is made when cached mappings are off, when remigration is forced,
                // or when no saved mapping exists for the source location.
                if (!_configuration.UseCachedItemMappings || document.ForceRemigration ||
                    !mapping.Load(document.OriginalLocation))
                {
                    file = CopyFileToDestination(document, parentIds, out copyStarted, destinationAccount);
                    // A null copy ends the import with no mapping and no result.
                    if (file == null)
                    {
                        return;
                    }
                }
                else
                {
                    _logger.Debug(StringResolver.GetString(1459969397), document.Title, document.Id, mapping.DestinationId);

                    FilesResource.GetRequest getRequest =
                        _serviceFactory.Drive(destinationAccount, false).Files.Get(mapping.DestinationId);
                    getRequest.SupportsTeamDrives = _isServiceAccountRun;
                    getRequest.Fields = StringResolver.GetString(1459969320);

                    // A 404 returns null instead of throwing, so a deleted mapped copy leads to a
                    // new copy.
                    GoogleFile existingFile = GoogleExtensions.ExecuteWithRetry<GoogleFile>(getRequest, _configuration,
                        new List<HttpStatusCode> { HttpStatusCode.NotFound },
                        ReturnBehaviour.Null, mapping.DestinationId, -1, null, ScopeMessageType.Unknown);

                    // In shared drive runs, a mapped file that lives in a different drive is not
                    // reused.
                    if (existingFile != null && _isServiceAccountRun && _documentsCollectionId != existingFile.TeamDriveId)
                    {
                        existingFile = null;
                    }

                    if (IsOutdatedCopy(document, existingFile, _serviceFactory.Drive(destinationAccount, false)))
                    {
                        existingFile = null;
                    }

                    if (existingFile == null)
                    {
                        _logger.Debug(StringResolver.GetString(1459969119) + document.Title + StringResolver.GetString(1460002292) +
                                      document.Id + StringResolver.GetString(1460002287));

                        file = CopyFileToDestination(document, parentIds, out copyStarted, destinationAccount);
                        if (file == null)
                        {
                            return;
                        }
                    }
                    else
                    {
                        file = existingFile;
                        resultCode = 201;
                        // A reused file has its metadata, permissions, parents, star and date
                        // brought in line instead of being copied again.
                        UpdateExistingFile(document, parentIds, existingFile, destinationAccount);
                    }
                }

                // Recorded only after the copy or update succeeded, so later duplicates return at
                // the checks above.
                _createdDocuments[document.Id] = file.Id;
                SaveItemMapping(document, file.Id);

                // Files in a shared drive may report no owners, in which case the tracked owner is
                // empty.
                string firstOwner = file.Owners != null && file.Owners.Count > 0
                    ? file.Owners[0].EmailAddress
                    : string.Empty;

                ItemResultsHelper.TrackDocumentsIds(_configuration, _userId, file.Title, document.OriginalUriLocation,
                    string.Format(StringResolver.GetString(1459974374), file.Id), firstOwner, file.MimeType, file.Id,
                    document.OriginalLocation);

                ItemResultsHelper.ProcessResults(_configuration, dbAccess, MigrationStatistics,
                    new[]
                    {
                        new BatchResult(document.Id, resultCode, StringResolver.GetString(1459999650), null, null)
                        {
                            Hash = document.Hash
                        }
                    },
                    MessageType.Documents,
                    new IImportMessage[] { new ImportMessageBase(document.Id, document.FileSize) },
                    _userId, false, false);
            }
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, StringResolver.GetString(1459969530), new object[] { document.Title, document.Id, ex.Message });

            ItemResultsHelper.ProcessResults(_configuration, dbAccess, MigrationStatistics,
                new[] { new BatchResult(document.Id, 500, ex.Message, null, null) },
                MessageType.Documents, _userId);
        }
    }

    /// <summary>
    /// Reads the source file with the source owner's service, fingerprints it into document.Hash,
    /// and copies its modified date into LastModified. When Drive returns no date, it falls back to
    /// DateTimeUtility.EpochTime. A 404 yields null, which is turned into FileNotFoundException.
    /// </summary>
    private void RefreshSourceFileInfo(InternalDocument document)
    {
        FilesResource.GetRequest getRequest =
            _serviceFactory.Drive(document.OwnerEmail, true).Files.Get(document.OriginalLocation);
        getRequest.SupportsTeamDrives = document.IsTeamDriveItem;

        GoogleFile sourceFile = GoogleExtensions.ExecuteWithRetry<GoogleFile>(getRequest, _configuration,
            new List<HttpStatusCode> { HttpStatusCode.NotFound },
            ReturnBehaviour.Null, document.OriginalLocation, -1, null, ScopeMessageType.Unknown);

        if (sourceFile == null)
        {
            _logger.Warn(StringResolver.GetString(1459971989) + document.OriginalLocation + StringResolver.GetString(1459969124));
            throw new System.IO.FileNotFoundException(StringResolver.GetString(1459971989) + document.OriginalLocation +
                                                      StringResolver.GetString(1459969124));
        }

        _logger.Debug(StringResolver.GetString(1459969076) + document.OriginalLocation + StringResolver.GetString(1459968984));

        document.Hash = FileHashExtensions.ComputeFingerprint(sourceFile);
        document.LastModified = sourceFile.ModifiedDate ?? DateTimeUtility.EpochTime;
    }

    /// <summary>
    /// Recreates the source document's comments on the destination file. Comments with no author
    /// are dropped; the rest are grouped by author address and each group is sorted by CreatedDate.
    /// An author who is neither the file's first owner nor in permittedUsers counts as foreign: the
    /// text gets an author prefix and the comment is posted as the import source account. Inserts
    /// are batched per posting account, with replies added afterwards. Failures are logged, never
    /// thrown.
    /// </summary>
    private void CopyComments(InternalDocument document, GoogleFile file, HashSet<string> permittedUsers)
    {
        try
        {
            if (document.Comments == null || document.Comments.Count == 0)
            {
                return;
            }

            // Anchors are copied only for the MIME type named by this resolved string. Other types
            // get their comments without anchors.
            bool isAnchoredType = StringResolver.GetString(1460004345).Equals(document.MimeType);

            var requestsByAuthor = new Dictionary<string, List<CommentsResource.InsertRequest>>();

            var commentGroups = document.Comments
                .Where(comment => comment.Author != null)
                .GroupBy(comment => comment.Author.EmailAddress)
                .Select(group => new Pair<string, IOrderedEnumerable<DocumentComment>>(group.Key,
                    group.ToList().OrderBy(comment => comment.CreatedDate)));

            foreach (var group in commentGroups)
            {
                string authorEmail = group.GetFirst();
                // The mapped address decides who posts and whether the author is foreign; the
                // unmapped address is only logged.
                DomainReplacer.ReplaceDomainAddreses(ref authorEmail, DomainReplacementType.Email, _configuration, null);

                _logger.Trace(string.Concat(StringResolver.GetString(1459969006), group.GetFirst(),
                    StringResolver.GetString(1459968915), authorEmail, StringResolver.GetString(1459968901)));

                foreach (DocumentComment comment in group.GetSecond())
                {
                    try
                    {
                        if (comment != null)
                        {
                            string commentAuthor = authorEmail;
                            bool isForeignAuthor = IsForeignAuthor(file, commentAuthor, permittedUsers);
                            string content = comment.Content;

                            if (isForeignAuthor)
                            {
                                // FormatForeignAuthorContent throws on empty content, so an empty
                                // comment from a foreign author is caught below and skipped.
                                content = FormatForeignAuthorContent(comment.Author, content);
                                commentAuthor = _importSourceEmail;
                            }

                            // CommentId carries the source comment id. ExecuteCommentBatch uses it
                            // to map source ids to new ids for the replies.
                            var newComment = new Comment
                            {
                                Content = ReplaceMentionedEmails(content, document.Id),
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

                            if (isAnchoredType)
                            {
                                newComment.Anchor = comment.Anchor;
                            }

                            // Requests are grouped by posting account because each batch runs
                            // under one account's service.
                            if (requestsByAuthor.ContainsKey(commentAuthor))
                            {
                                List<CommentsResource.InsertRequest> requests = requestsByAuthor[commentAuthor];
                                requests.Add(_serviceFactory.Drive(commentAuthor, false).Comments.Insert(newComment, file.Id));
                                requestsByAuthor[commentAuthor] = requests;
                            }
                            else
                            {
                                requestsByAuthor.Add(commentAuthor, new List<CommentsResource.InsertRequest>
                                {
                                    _serviceFactory.Drive(commentAuthor, false).Comments.Insert(newComment, file.Id)
                                });
                            }
                        }
                        else
                        {
                            _logger.Debug(string.Concat(StringResolver.GetString(1459968941), file.Id));
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, string.Concat(StringResolver.GetString(1459968835), file.Id,
                            StringResolver.GetString(1459972197), comment.CommentId,
                            StringResolver.GetString(1460002785), ex.Message));
                    }
                }
            }

            foreach (var entry in requestsByAuthor)
            {
                InsertCommentsAndReplies(document, file, permittedUsers, entry.Value, _serviceFactory.Drive(entry.Key, false));
            }
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, string.Concat(StringResolver.GetString(1459968785), document.Title,
                StringResolver.GetString(1460002292), document.Id, StringResolver.GetString(1459969472), ex.Message));
        }
    }

    /// <summary>
    /// Finds the distinct email-like matches in the content. Each match that begins with a resolved
    /// mention prefix has its leading '+' characters trimmed and the remaining address mapped to
    /// the destination domain. Every occurrence of the match is then replaced by the prefix
    /// followed by the mapped address. Matches without the prefix are left as they are.
    /// </summary>
    private string ReplaceMentionedEmails(string content, string documentId)
    {
        List<string> mentions = Regex.Matches(content, StringUtil.BaseEmailPattern, RegexOptions.IgnoreCase)
            .Cast<Match>()
            .GroupBy(match => match.Value)
            .Select(group => group.Key)
            .ToList();

        foreach (string mention in mentions)
        {
            if (mention.StartsWith(StringResolver.GetString(1459968812)))
            {
                string sourceEmail = mention.TrimStart('+');
                string destinationEmail = sourceEmail;

                _logger.Debug(StringResolver.GetString(1459968804) + sourceEmail + StringResolver.GetString(1459968915) +
                              destinationEmail + StringResolver.GetString(1459968759) + documentId);

                DomainReplacer.ReplaceDomainAddreses(ref destinationEmail, DomainReplacementType.Email, _configuration, null);

                content = content.Replace(mention, StringResolver.GetString(1459968812) + destinationEmail);
            }
        }

        return content;
    }

    /// <summary>
    /// Runs the batch of comment inserts, then for each inserted comment posts the replies of the
    /// matching source comment. Comments are handled in parallel, and the replies of one comment in
    /// order. A reply from a foreign author gets the author prefix and is posted as the import
    /// source account; other replies are posted as their mapped author. Source comments whose
    /// insert got no new id have no entry in the map, so their replies are not posted.
    /// </summary>
    private void InsertCommentsAndReplies(
        InternalDocument document,
        GoogleFile file,
        HashSet<string> permittedUsers,
        List<CommentsResource.InsertRequest> requests,
        DriveService driveService)
    {
        // Parallel.ForEach returns only after every comment's replies have been handled.
        Parallel.ForEach(ExecuteCommentBatch(requests, driveService, file.Id), commentIds =>
        {
            _logger.Debug(string.Concat(StringResolver.GetString(1459972382), commentIds.Key,
                StringResolver.GetString(1459972384), commentIds.Value));

            string newCommentId = commentIds.Value;

            foreach (DocumentComment comment in document.Comments.Where(c => c.CommentId == commentIds.Key))
            {
                if (comment.Replies != null && comment.Replies.Count > 0)
                {
                    foreach (DocumentCommentReply reply in comment.Replies)
                    {
                        try
                        {
                            if (reply != null && reply.Author != null)
                            {
                                string replyAuthor = reply.Author.EmailAddress;
                                DomainReplacer.ReplaceDomainAddreses(ref replyAuthor, DomainReplacementType.Email,
                                    _configuration, null);

                                bool isForeignAuthor = IsForeignAuthor(file, replyAuthor, permittedUsers);
                                string content = reply.Content;
                                DriveService replyService;

                                if (isForeignAuthor)
                                {
                                    content = FormatForeignAuthorContent(reply.Author, content);
                                    replyService = _serviceFactory.Drive(_importSourceEmail, false);
                                }
                                else
                                {
                                    replyService = _serviceFactory.Drive(replyAuthor, false);
                                }

                                var newReply = new CommentReply
                                {
                                    CreatedDate = reply.CreatedDate,
                                    Content = ReplaceMentionedEmails(content, document.Id),
                                    ModifiedDate = reply.ModifiedDate,
                                    Verb = reply.Verb
                                };

                                // Replies are sent one at a time with the standard retry, not
                                // batched. A failed reply is logged and the remaining replies
                                // continue.
                                CommentReply insertedReply = GoogleExtensions.ExecuteWithRetry<CommentReply>(
                                    replyService.Replies.Insert(newReply, file.Id, newCommentId), _configuration,
                                    null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);

                                _logger.Debug(string.Concat(StringResolver.GetString(1459972290), file.Id,
                                    StringResolver.GetString(1459972245), insertedReply.ReplyId));
                            }
                            else
                            {
                                _logger.Debug(string.Concat(StringResolver.GetString(1459972284), file.Id,
                                    StringResolver.GetString(1460004856)));
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn(ex, string.Concat(StringResolver.GetString(1459972185), file.Id,
                                StringResolver.GetString(1459972197), reply.ReplyId,
                                StringResolver.GetString(1460002785), ex.Message));
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// Prefixes the content with the original author, so text posted under another account still
    /// names the person who wrote it. The name is the author's email, else the display name, else a
    /// resolved placeholder. The content is cut so the result stays within 2042 characters: a
    /// 30-character prefix leaves room for 2012 characters of content.
    /// </summary>
    private string FormatForeignAuthorContent(DocumentCommentUser author, string content)
    {
        if (author == null)
        {
            throw new ArgumentNullException(StringResolver.GetString(1459968669));
        }

        if (string.IsNullOrEmpty(content))
        {
            throw new ArgumentException(StringResolver.GetString(1459968662), StringResolver.GetString(1459968700));
        }

        string authorName = string.IsNullOrEmpty(author.EmailAddress) ? author.DisplayName : author.EmailAddress;
        if (authorName == null)
        {
            authorName = StringResolver.GetString(1459968689);
        }

        string prefix = StringResolver.GetString(1459968674) + authorName + StringResolver.GetString(1459972793);
        return prefix + StringUtil.Truncate(content, 2042 - prefix.Length);
    }

    /// <summary>
    /// Sends all comment inserts for one account as one batch request and returns a map from source
    /// comment id to new comment id. A request whose batch response is not 200 OK is sent again on
    /// its own with retries, and its new id is mapped if that succeeds; the batch error reasons are
    /// logged. If that single resend fails, it is logged and the comment is left out of the map.
    /// The batch itself runs through _loggerRetryHandler.
    /// </summary>
    private Dictionary<string, string> ExecuteCommentBatch(
        List<CommentsResource.InsertRequest> requests,
        DriveService driveService,
        string fileId)
    {
        var batch = new BatchRequest(driveService, StringResolver.GetString(1459979697));
        var commentIdMap = new Dictionary<string, string>();

        foreach (var request in requests)
        {
            // A per-iteration copy that the callback uses to read the source CommentId of its own
            // request.
            var currentRequest = request;

            batch.Queue<Comment>(currentRequest, (comment, error, index, message) =>
            {
                if (message.StatusCode.Equals(HttpStatusCode.OK))
                {
                    commentIdMap.Add(currentRequest.Body.CommentId, comment.CommentId);
                    return;
                }

                try
                {
                    if (requests[index] != null && requests[index].Body != null)
                    {
                        Comment retriedComment = GoogleExtensions.ExecuteWithRetry<Comment>(requests[index], _configuration,
                            null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);
                        commentIdMap.Add(requests[index].Body.CommentId, retriedComment.CommentId);
                    }

                    if (error != null)
                    {
                        if (error.Errors?.Count > 0)
                        {
                            _logger.Warn(StringResolver.GetString(1459972115) + string.Join(StringResolver.GetString(1459972062),
                                error.Errors.Select(singleError =>
                                    singleError.Reason + StringResolver.GetString(1459972793) + singleError.Message)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, StringResolver.GetString(1459972048) + fileId + StringResolver.GetString(1459990364) +
                                     requests[index].Body.CommentId + StringResolver.GetString(1459972080) + ex.Message);
                }
            });
        }

        _loggerRetryHandler.Execute(() => ExecuteBatchRequestNonThreaded(batch), StringResolver.GetString(1459968590));

        return commentIdMap;
    }

    /// <summary>
    /// Runs the batch synchronously by blocking on ExecuteAsync, whose Wait wraps failures in an
    /// AggregateException. When the inner exception is a GoogleApiException, it is passed to
    /// GoogleApiErrorHandler.ShouldRetry and the caught exception is rethrown unchanged. Any other
    /// failure is rethrown as a NonRetryableException.
    /// </summary>
    private void ExecuteBatchRequestNonThreaded(BatchRequest batchRequest)
    {
        try
        {
            batchRequest.ExecuteAsync().Wait();
        }
        catch (Exception ex)
        {
            if (ex.InnerException != null && ex.InnerException is Google.GoogleApiException)
            {
                GoogleApiErrorHandler.ShouldRetry(ex.InnerException, null, ReturnBehaviour.Default);
                throw;
            }

            throw new NonRetryableException(StringResolver.GetString(1459968620), ex);
        }
    }

    /// <summary>
    /// An author is not foreign when they match the file's first owner, ignoring case; otherwise
    /// they are foreign unless permittedUsers holds their address. With owner a@x and permitted set
    /// {b@x}, a@x and B@X are not foreign and c@x is. For a file with no owners, as in a shared
    /// drive, the result depends on permittedUsers alone.
    /// </summary>
    private bool IsForeignAuthor(GoogleFile file, string authorEmail, HashSet<string> permittedUsers)
    {
        if (file == null)
        {
            throw new ArgumentNullException(StringResolver.GetString(1459968569));
        }

        if (permittedUsers == null)
        {
            throw new ArgumentNullException(StringResolver.GetString(1459968562));
        }

        bool isForeign = false;
        string ownerEmail = string.Empty;

        if (file.Owners != null && file.Owners.Count > 0)
        {
            ownerEmail = file.Owners.First().EmailAddress;
        }

        if (!string.IsNullOrEmpty(ownerEmail) && ownerEmail.Equals(authorEmail, StringComparison.OrdinalIgnoreCase))
        {
            isForeign = false;
        }
        else if (!permittedUsers.Any(user =>
                     !string.IsNullOrEmpty(user) && user.Equals(authorEmail, StringComparison.OrdinalIgnoreCase)))
        {
            isForeign = true;
        }

        return isForeign;
    }

    /// <summary>
    /// Brings an already migrated destination item up to date instead of recreating it, and returns
    /// its owner email. It refreshes the migration properties and, for non-shared-drive runs, syncs
    /// permissions with the source ACL. It moves the item to the wanted parents and syncs
    /// permissions again if the parents changed. Last, it patches the star label (non-shared-drive
    /// runs only) and the modified date, when preservation is on and the date differs.
    /// </summary>
    private string UpdateExistingFile(InternalDocument document, HashSet<string> parentIds, GoogleFile file,
        string destinationAccount)
    {
        _logger.Debug(StringResolver.GetString(1459968551) + document.Title + StringResolver.GetString(1460002292) +
                      document.Id + StringResolver.GetString(1460002287));

        UpdateMigratedFileProperties(document.OriginalLocation, _serviceFactory.Drive(destinationAccount, false), file);

        PermissionList permissions;
        string ownerEmail = ResolveFileOwner(file, destinationAccount, out permissions);

        _logger.Trace(StringResolver.GetString(1459968506) + ownerEmail + StringResolver.GetString(1459968482) +
                      document.Title + StringResolver.GetString(1460002292) + document.Id + StringResolver.GetString(1460002287));

        if (!_isServiceAccountRun)
        {
            SynchronizePermissions(document, ownerEmail, file);
        }

        // Root parents are compared as _documentsCollectionId. For current parents [root, F1] and
        // wanted {C, F2}, where C is the collection id, F1 is removed and F2 is added.
        List<string> parentsToRemove = file.Parents.Select(parent => ResolveParentId(parent)).Except(parentIds).ToList();
        List<string> parentsToAdd = parentIds.Except(file.Parents.Select(parent => ResolveParentReferenceId(parent))).ToList();

        bool parentsChanged = false;
        if (parentsToRemove.Count > 0 || parentsToAdd.Count > 0)
        {
            file = UpdateParents(_serviceFactory.Drive(destinationAccount, false), parentsToAdd, parentsToRemove, file,
                destinationAccount, ref parentsChanged);
        }

        if (!_isServiceAccountRun & parentsChanged)
        {
            SynchronizePermissions(document, ownerEmail, file);
        }

        bool updateFilePatched = false;
        var patchFile = new GoogleFile
        {
            Id = file.Id
        };

        if (document.IsStarred && !_isServiceAccountRun)
        {
            updateFilePatched = true;
            patchFile.Labels = new GoogleFile.LabelsData
            {
                Starred = true
            };
        }

        // Patched only when the destination date is missing or differs, so a rerun makes no
        // needless write.
        if (_configuration.ImportGooglePreserveDocumentDate &&
            (!file.ModifiedDate.HasValue || file.ModifiedDate.Value != document.LastModified))
        {
            updateFilePatched = true;
            patchFile.ModifiedDate = document.LastModified;
        }

        if (updateFilePatched)
        {
            UpdateDocumentProperty(patchFile, _serviceFactory.Drive(destinationAccount, false), false);
        }

        return ownerEmail;
    }

    /// <summary>
    /// Creates the destination copy of a Drive file. Unless this is an in-domain copy for a shared
    /// drive run, a pool thread grants the resolved owner account access to the source. Meanwhile
    /// this thread builds the template and looks for an earlier copy tagged with the source
    /// location. Once the pool thread signals, the file is copied or reused, permissions and
    /// parents are applied, star, sharing and date are patched, and comments are copied. Non-domain
    /// temporary access is removed in the finally block, even after a failure.
    /// </summary>
    private GoogleFile CopyFileToDestination(InternalDocument document, HashSet<string> parentIds,
        out DateTime copyStarted, string destinationAccount)
    {
        _logger.Debug(document.ForceRemigration
            ? StringResolver.GetString(1459968351) + document.Title + StringResolver.GetString(1460002292) + document.Id +
              StringResolver.GetString(1460002287)
            : StringResolver.GetString(1459968391) + document.Title + StringResolver.GetString(1460002292) + document.Id +
              StringResolver.GetString(1460002287));

        bool temporaryAccessGranted = false;
        // isDomainRole means a shared drive run where the export and import domains are the same.
        // In that case the account gets the role granted below for domain runs and keeps it
        // afterwards.
        bool isDomainRole = _isServiceAccountRun && _configuration.GMailDomain == _configuration.GoogleExportDomain;
        // copyWithinDomain additionally requires the Copy operation. In that case no access grant
        // is attempted and the event is set at once.
        bool copyWithinDomain = isDomainRole &&
                                _configuration.TeamDriveDomainMigrationOperation ==
                                GoogleSharedDriveDomainMigrationOperation.Copy;

        _logger.Debug(StringResolver.GetString(1459968364), document.Id, isDomainRole, copyWithinDomain);

        string accountEmail = ResolveDestinationOwner(document, destinationAccount, AllowAlternateUser());
        bool isOwnDestination = true;
        // Signalled when the source access step is finished, and WaitOne below makes the copy wait
        // for it. The worker also sets it in its finally block, so a failed grant still releases
        // the wait.
        var accessReady = new AutoResetEvent(false);

        try
        {
            Exception taskException = null;

            if (!copyWithinDomain)
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    using (MappedDiagnosticsContext.SetScoped(StringResolver.GetString(1459972787), document.OriginalLocation))
                    {
                        try
                        {
                            DriveService sourceService = _serviceFactory.Drive(document.OwnerEmail, true);
                            bool needsUpgrade;

                            // requireWriter is isDomainRole, so in domain runs an existing weaker
                            // entry is upgraded instead of a second permission being inserted.
                            if (!HasSourceAccess(document, sourceService, accountEmail, isDomainRole, out needsUpgrade))
                            {
                                // Set before the grant, so the finally block still cleans up when
                                // the grant throws partway.
                                temporaryAccessGranted = true;

                                if (needsUpgrade)
                                {
                                    _logger.Debug(string.Concat(StringResolver.GetString(1459971989), document.Id,
                                        StringResolver.GetString(1459971976), accountEmail));
                                    UpgradePermission(document.OriginalLocation, document.OwnerEmail, accountEmail,
                                        isDomainRole, false);
                                }
                                else
                                {
                                    _logger.Debug(string.Concat(StringResolver.GetString(1459971989), document.Id,
                                        StringResolver.GetString(1459971957), accountEmail));

                                    // Inserted with notifications off. The role is one resolved
                                    // string for domain runs and another otherwise, always with
                                    // the resolved user type.
                                    PermissionsResource.InsertRequest insertRequest = sourceService.Permissions.Insert(
                                        new Permission
                                        {
                                            Value = accountEmail,
                                            Role = isDomainRole
                                                ? StringResolver.GetString(1459993738)
                                                : StringResolver.GetString(1459986026),
                                            Type = StringResolver.GetString(1460007483)
                                        }, document.OriginalLocation);

                                    insertRequest.SendNotificationEmails = false;
                                    insertRequest.SupportsTeamDrives = document.IsTeamDriveItem;

                                    GoogleExtensions.ExecuteWithRetry<Permission>(insertRequest, _configuration, null,
                                        ReturnBehaviour.Default, document.OriginalLocation, -1, null, ScopeMessageType.Unknown);
                                }

                                _logger.Debug(string.Concat(StringResolver.GetString(1459971899), accountEmail,
                                    StringResolver.GetString(1459971786), document.OriginalLocation));
                            }
                            else
                            {
                                _logger.Debug(string.Concat(StringResolver.GetString(1459971989), document.Id,
                                    StringResolver.GetString(1459971828), accountEmail));
                                accessReady.Set();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Kept for the main thread, which rethrows it after WaitOne.
                            taskException = ex;
                        }
                        finally
                        {
                            accessReady.Set();
                        }
                    }
                });
            }
            else
            {
                accessReady.Set();
            }

            // copyStarted is an out parameter and must be set before a normal return.
            copyStarted = DateTime.Now;

            GoogleFile file = CreateFileTemplate(document);
            string ownerAccount;

            // The copy is created as destinationAccount when the document is the user's own, when
            // the resolved owner is not a destination user, or when the two accounts are the same;
            // the document is then marked as own. Otherwise it is created as the resolved owner,
            // and isOwnDestination becomes false.
            if (document.IsOwnDocument || !_destinationUsers.ContainsKey(accountEmail) ||
                accountEmail.Equals(destinationAccount))
            {
                _logger.Debug(StringResolver.GetString(1459968311) + destinationAccount);
                ownerAccount = destinationAccount;
                document.IsOwnDocument = true;
            }
            else
            {
                _logger.Debug(StringResolver.GetString(1459968311) + accountEmail);
                ownerAccount = accountEmail;
                isOwnDestination = false;
            }

            DriveService ownerService = _serviceFactory.Drive(ownerAccount, false);

            _logger.Debug(StringResolver.GetString(1459968218) + document.OriginalLocation +
                          StringResolver.GetString(1459979187) + document.Id);

            // Looks for a copy from an earlier run by the private property that CreateFileTemplate
            // writes with the source OriginalLocation. This runs while the grant may still be in
            // progress.
            GoogleFile existingCopy = FindFileByProperty(document.OriginalLocation, ownerService,
                StringResolver.GetString(1459987580), _documentsCollectionId, true, true, null);

            // No source copy may start before the access grant is in place.
            accessReady.WaitOne();

            if (taskException != null)
            {
                _logger.Warn(StringResolver.GetString(1459971989) + document.Id + StringResolver.GetString(1459968244) +
                             taskException.Message);
                throw taskException;
            }

            if (IsOutdatedCopy(document, existingCopy, ownerService))
            {
                existingCopy = null;
            }

            var appliedPermissions = new Dictionary<string, ValueHolder2>();

            if (!_isServiceAccountRun)
            {
                // Non-shared-drive runs copy into the owner's drive and apply the source ACL. The
                // returned map of applied permissions later decides which comment authors are
                // foreign.
                file = existingCopy ?? CopyFileWithRetries(document, file, ownerService);

                _logger.Debug(StringResolver.GetString(1459968155) + document.Id);

                List<AclItem> aclList = GetDocumentAclList(document);
                appliedPermissions = ApplyPermissions(document, file, accountEmail, ownerAccount, ownerService, aclList, false);
            }
            else
            {
                // copied is false both for a reused copy and for a source file moved into the
                // drive. A new copy gets permissions according to TeamDriveFilePermissions: on the
                // file, or on the drive with LinkSharingCompatible. DoNotCopyPermissions strips
                // extra permissions instead. An uncopied file under LinkSharingCompatible gets
                // drive-level permissions and a strip; under the remaining model it keeps what it
                // has.
                bool copied = false;
                file = existingCopy ?? PlaceFileInSharedDrive(document, file, ownerService, parentIds, destinationAccount,
                    isDomainRole, copyWithinDomain, out copied);

                if (copied && _configuration.TeamDriveFilePermissions !=
                    GoogleSharedDriveFilePermissionsModel.DoNotCopyPermissions)
                {
                    appliedPermissions = ApplySharedDrivePermissions(document, file, accountEmail, ownerAccount,
                        ownerService,
                        _configuration.TeamDriveFilePermissions == GoogleSharedDriveFilePermissionsModel.LinkSharingCompatible);
                }
                else if (_configuration.TeamDriveFilePermissions ==
                         GoogleSharedDriveFilePermissionsModel.DoNotCopyPermissions)
                {
                    RemoveExtraPermissions(ownerService, file);
                }
                else if (_configuration.TeamDriveFilePermissions ==
                         GoogleSharedDriveFilePermissionsModel.LinkSharingCompatible)
                {
                    appliedPermissions = ApplySharedDrivePermissions(document, file, accountEmail, ownerAccount,
                        ownerService, true);
                    RemoveExtraPermissions(ownerService, file);
                }
            }

            // The template put the copy in _documentsCollectionId. For own documents it is taken
            // out again unless that id is one of the wanted parents.
            bool removeFromCollection = document.IsOwnDocument && !parentIds.Contains(_documentsCollectionId);
            bool parentsChanged = false;

            _logger.Debug(StringResolver.GetString(1459968183) + document.Id);

            file = UpdateParents(_serviceFactory.Drive(destinationAccount, false), parentIds.ToList(),
                removeFromCollection ? new List<string> { _documentsCollectionId } : null,
                file, destinationAccount, ref parentsChanged);

            // After a parent change, non-shared-drive runs reapply the source ACL, starting from
            // the permissions applied above.
            if (parentsChanged && !_isServiceAccountRun)
            {
                _logger.Debug(StringResolver.GetString(1459968084) + file.Id);
                List<AclItem> aclList = GetDocumentAclList(document);
                ReapplyPermissions(accountEmail, file, ownerService, appliedPermissions, aclList);
            }

            bool updateFilePatched = false;
            bool disableWritersCanShare = false;

            var patchFile = new GoogleFile
            {
                Id = file.Id
            };

            // Sharing by writers is switched off only when the source disallows it and the copy
            // currently allows it.
            if (!document.WritersCanInvite && file.WritersCanShare.HasValue && file.WritersCanShare.Value)
            {
                disableWritersCanShare = true;
            }

            if (document.IsStarred)
            {
                updateFilePatched = true;
                patchFile.Labels = new GoogleFile.LabelsData
                {
                    Starred = true
                };
            }

            // When the copy belongs to another account, the star is patched as destinationAccount,
            // then date and writer sharing are patched as the owner. The same patchFile object is
            // reused, so a star set for the first patch is sent again in the second.
            if (!isOwnDestination)
            {
                if (updateFilePatched)
                {
                    UpdateDocumentProperty(patchFile, _serviceFactory.Drive(destinationAccount, false), false);
                }

                if (_configuration.ImportGooglePreserveDocumentDate)
                {
                    patchFile.ModifiedDate = document.LastModified;
                }

                if (disableWritersCanShare)
                {
                    patchFile.WritersCanShare = false;
                }

                if (_configuration.ImportGooglePreserveDocumentDate | disableWritersCanShare)
                {
                    UpdateDocumentProperty(patchFile, ownerService, false);
                }
            }
            else
            {
                // An own copy gets star, writer sharing and date in a single patch as
                // destinationAccount.
                if (disableWritersCanShare)
                {
                    updateFilePatched = true;
                    patchFile.WritersCanShare = false;
                }

                if (_configuration.ImportGooglePreserveDocumentDate)
                {
                    updateFilePatched = true;
                    patchFile.ModifiedDate = document.LastModified;
                }

                if (updateFilePatched)
                {
                    UpdateDocumentProperty(patchFile, _serviceFactory.Drive(destinationAccount, false), false);
                }
            }

            // Comment authors who received a permission above count as permitted. When no
            // permissions were applied, every author other than the owner is foreign.
            CopyComments(document, file, new HashSet<string>(appliedPermissions.Keys));

            return file;
        }
        finally
        {
            // Domain-role grants are left on the source; only non-domain temporary access is
            // revoked.
            if (temporaryAccessGranted && !isDomainRole)
            {
                RemoveTemporaryAccess(document, accountEmail);
            }
        }
    }

    /// <summary>
    /// Builds the metadata for a new copy: title, description, filename, date, star and restricted
    /// labels, writer sharing, and the collection as parent. It also sets three private properties
    /// with resolved keys, holding the source OriginalLocation, the document hash and the app
    /// version. FindFileByProperty, CopyFileWithRetries and DeleteIncompleteCopies look for the
    /// location property to recognise a finished copy.
    /// </summary>
    private GoogleFile CreateFileTemplate(InternalDocument document)
    {
        var labels = new GoogleFile.LabelsData();
        labels.Starred = document.IsStarred;
        labels.Restricted = document.IsRestricted;

        return new GoogleFile
        {
            Description = document.Description,
            ModifiedDate = document.LastModified,
            Title = document.Title,
            OriginalFilename = document.FileName,
            Labels = labels,
            WritersCanShare = document.WritersCanInvite,
            Parents = new List<ParentReference>
            {
                new ParentReference
                {
                    Id = _documentsCollectionId
                }
            },
            Properties = new List<Property>
            {
                new Property
                {
                    Key = StringResolver.GetString(1459987580),
                    Value = document.OriginalLocation,
                    Visibility = StringResolver.GetString(1459978589)
                },
                new Property
                {
                    Key = StringResolver.GetString(1459983497),
                    Value = document.Hash,
                    Visibility = StringResolver.GetString(1459978589)
                },
                new Property
                {
                    Key = StringResolver.GetString(1459974470),
                    Value = VersionHelper.GetAppVersionString(),
                    Visibility = StringResolver.GetString(1459978589)
                }
            }
        };
    }

    /// <summary>
    /// Revokes the access granted to accountEmail on the source file. The permission id for the
    /// address is fetched once and cached in _permissionIdCache under _permissionIdCacheLock. The
    /// delete is then sent as the source owner, with a 404 tolerated, and errors are only logged.
    /// When ExportGooglePreserveDocumentDate is set, the source's modified date is written back
    /// afterwards, even if the revoke failed.
    /// </summary>
    private void RemoveTemporaryAccess(InternalDocument document, string accountEmail)
    {
        try
        {
            lock (_permissionIdCacheLock)
            {
                if (!_permissionIdCache.ContainsKey(accountEmail))
                {
                    PermissionId permissionId = GoogleExtensions.ExecuteWithRetry<PermissionId>(
                        _serviceFactory.Drive(document.OwnerEmail, true).Permissions.GetIdForEmail(accountEmail),
                        _configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);

                    _permissionIdCache.Add(accountEmail, permissionId.Id);
                }
            }

            _logger.Debug(StringResolver.GetString(1459971989) + document.OriginalLocation +
                          StringResolver.GetString(1459968116) + accountEmail);

            PermissionsResource.DeleteRequest deleteRequest = _serviceFactory.Drive(document.OwnerEmail, true)
                .Permissions.Delete(document.OriginalLocation, _permissionIdCache[accountEmail]);
            deleteRequest.SupportsTeamDrives = document.IsTeamDriveItem;

            GoogleExtensions.ExecuteWithRetry<string>(deleteRequest, _configuration,
                new List<HttpStatusCode> { HttpStatusCode.NotFound },
                ReturnBehaviour.Null, document.OriginalLocation, -1, null, ScopeMessageType.Unknown);
        }
        catch (Exception ex)
        {
            _logger.Warn(StringResolver.GetString(1459968006), accountEmail, document.Id, ex.Message);
        }

        if (_configuration.ExportGooglePreserveDocumentDate)
        {
            RestoreSourceModifiedDate(document);
        }
    }

    /// <summary>
    /// Patches the source file's modified date back to document.LastModified, which
    /// RefreshSourceFileInfo read before the copy. The team-drive flag is set when the export
    /// object is a TeamDrive. Failures are logged and ignored.
    /// </summary>
    private void RestoreSourceModifiedDate(InternalDocument document)
    {
        try
        {
            _logger.Trace(string.Format(StringResolver.GetString(1459967996), document.Id, document.LastModified));

            var patchFile = new GoogleFile
            {
                Id = document.OriginalLocation,
                ModifiedDate = document.LastModified
            };

            UpdateDocumentProperty(patchFile, _serviceFactory.Drive(document.OwnerEmail, true),
                _user.ExportObjectType == UserType.TeamDrive);
        }
        catch (Exception ex)
        {
            _logger.Warn(StringResolver.GetString(1459967882) + document.Id + StringResolver.GetString(1460004856) + ex.Message);
        }
    }

    /// <summary>
    /// Strips permissions from a shared drive file that go beyond drive membership. Entries with
    /// the resolved role paired with Organizer are kept. Any other entry is deleted when its user
    /// has no role in _teamDriveMemberRoles, or when its role parses to a larger DriveAclEnum value
    /// than the member's recorded role. Deletes are sent through ExecuteDeleteRequests.
    /// </summary>
    private void RemoveExtraPermissions(DriveService driveService, GoogleFile updateFile)
    {
        _logger.Debug(string.Concat(StringResolver.GetString(1459971989), updateFile.Id, StringResolver.GetString(1459967832)));

        PermissionsResource.ListRequest listPermissionsRequest = driveService.Permissions.List(updateFile.Id);
        listPermissionsRequest.SupportsTeamDrives = _isServiceAccountRun;

        PermissionList permissions = GoogleExtensions.ExecuteWithRetry<PermissionList>(listPermissionsRequest,
            _configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);

        var deleteRequests = new List<PermissionsResource.DeleteRequest>();

        if (permissions != null && permissions.Items != null)
        {
            foreach (var permission in permissions.Items)
            {
                if (StringResolver.GetString(1459983829).Equals(permission.Role))
                {
                    continue;
                }

                string permissionUser = GoogleDrivePermissionsHelper.GetPermissionUser(permission);

                if (!_teamDriveMemberRoles.ContainsKey(permissionUser) ||
                    Enum<DriveAclEnum>.Parse(permission.Role, true) > _teamDriveMemberRoles[permissionUser])
                {
                    var deleteRequest = driveService.Permissions.Delete(updateFile.Id, permission.Id);
                    deleteRequest.SupportsTeamDrives = _isServiceAccountRun;
                    deleteRequests.Add(deleteRequest);

                    _logger.Debug(string.Concat(StringResolver.GetString(1459971989), updateFile.Id,
                        StringResolver.GetString(1459967858), permission.Id));
                }
            }

            if (deleteRequests.Count >= 100)
            {
                ExecuteDeleteRequests(deleteRequests, driveService, updateFile.Id);
                deleteRequests.Clear();
            }
        }

        if (deleteRequests.Count > 0)
        {
            ExecuteDeleteRequests(deleteRequests, driveService, updateFile.Id);
            deleteRequests.Clear();
        }
    }

    /// <summary>
    /// Applies the source ACL either to the copied file or, when applyToSharedDrive is set, to a
    /// GoogleFile that carries the shared drive's Id, the user's GivenName as title and the file's
    /// MIME type. The last ApplyPermissions argument is true only for a service-account run that
    /// targets the drive.
    /// </summary>
    private Dictionary<string, ValueHolder2> ApplySharedDrivePermissions(
        InternalDocument document,
        GoogleFile file,
        string accountEmail,
        string ownerAccount,
        DriveService driveService,
        bool applyToSharedDrive)
    {
        _logger.Debug(string.Format(StringResolver.GetString(1459967802), document.Id, applyToSharedDrive));

        GoogleFile target;
        if (!applyToSharedDrive)
        {
            target = file;
        }
        else
        {
            target = new GoogleFile
            {
                Id = _documentsCollectionId,
                Title = _user.GivenName,
                MimeType = file.MimeType
            };
        }

        List<AclItem> aclList = GetDocumentAclList(document);
        return ApplyPermissions(document, target, accountEmail, ownerAccount, driveService, aclList,
            _isServiceAccountRun & applyToSharedDrive);
    }

    /// <summary>
    /// Copies the source file under a fresh GUID title, then writes the template metadata onto it.
    /// Each of up to GMailRetryCount attempts may fail with 500, 503 or 403, which yields null. The
    /// thread then waits 2100 to 4000 ms (2000 plus 100 times a value from 1 to 20) and deletes
    /// leftovers, first under the GUID title and, if none, under a title built from document.Title.
    /// If every attempt fails, or zero attempts are allowed, it throws. Errors are logged and
    /// rethrown.
    /// </summary>
    private GoogleFile CopyFileWithRetries(InternalDocument document, GoogleFile template, DriveService driveService)
    {
        _logger.Debug(StringResolver.GetString(1459967739) + document.Id);

        int attempt = 0;

        try
        {
            for (; attempt < _configuration.GMailRetryCount; attempt++)
            {
                string temporaryTitle = Guid.NewGuid().ToString();

                var copyTemplate = new GoogleFile
                {
                    Title = temporaryTitle,
                    Parents = new List<ParentReference>
                    {
                        new ParentReference
                        {
                            // The copy's parent is the resolved marker that ResolveParentFolderIds
                            // maps to the collection root. UpdateParents moves it to its real
                            // parents later.
                            Id = StringResolver.GetString(1460005081)
                        }
                    }
                };

                FilesResource.CopyRequest copyRequest = driveService.Files.Copy(copyTemplate, document.OriginalLocation);
                copyRequest.SupportsTeamDrives = _isServiceAccountRun || document.IsTeamDriveItem;

                GoogleFile copiedFile = GoogleExtensions.ExecuteWithRetry<GoogleFile>(copyRequest, _configuration,
                    new List<HttpStatusCode>
                    {
                        HttpStatusCode.InternalServerError,
                        HttpStatusCode.ServiceUnavailable,
                        HttpStatusCode.Forbidden
                    },
                    ReturnBehaviour.Null, document.Id, -1, null, ScopeMessageType.Unknown);

                if (copiedFile == null)
                {
                    _logger.Warn(StringResolver.GetString(1459967643), document.Id, temporaryTitle, document.Title);

                    Thread.CurrentThread.Join(2000 + FastRandom.Next(1, 21) * 100);

                    if (!DeleteIncompleteCopies(document, driveService, temporaryTitle))
                    {
                        _logger.Warn(StringResolver.GetString(1459967605) + temporaryTitle + StringResolver.GetString(1459967511));

                        string copyTitle = string.Format(StringResolver.GetString(1459967491), document.Title);
                        if (!DeleteIncompleteCopies(document, driveService, copyTitle))
                        {
                            _logger.Warn(StringResolver.GetString(1459967533) + copyTitle + StringResolver.GetString(1459967511));
                        }
                    }
                }
                else
                {
                    _logger.Debug(StringResolver.GetString(1459967438) + document.Id + StringResolver.GetString(1459967460) +
                                  copiedFile.Id);

                    int updateCount = 0;
                    // Repeats the update until the title matches the template and the location
                    // property is present, giving up after five updates. ETagAction.Ignore keeps a
                    // changed ETag from rejecting the update.
                    while (true)
                    {
                        copiedFile.Description = template.Description;
                        copiedFile.Properties = template.Properties;
                        copiedFile.Labels = template.Labels;
                        copiedFile.Title = template.Title;
                        copiedFile.OriginalFilename = template.OriginalFilename;
                        copiedFile.WritersCanShare = template.WritersCanShare;

                        FilesResource.UpdateRequest updateRequest = driveService.Files.Update(copiedFile, copiedFile.Id);
                        updateRequest.ETagAction = Google.Apis.ETagAction.Ignore;
                        updateRequest.SupportsTeamDrives = _isServiceAccountRun;

                        copiedFile = GoogleExtensions.ExecuteWithRetry<GoogleFile>(updateRequest, _configuration, null,
                            ReturnBehaviour.Default, copiedFile.Id, -1, null, ScopeMessageType.Unknown);

                        if (++updateCount >= 5)
                        {
                            break;
                        }

                        if (template.Title == copiedFile.Title &&
                            copiedFile.Properties.FirstOrDefault(property =>
                                property.Key == StringResolver.GetString(1459987580)) != null)
                        {
                            break;
                        }
                    }

                    if (updateCount == 5)
                    {
                        throw new Exception(StringResolver.GetString(1459967378));
                    }

                    return copiedFile;
                }
            }

            throw new Exception(StringResolver.GetString(1459967316));
        }
        catch (Exception ex)
        {
            _logger.Warn(StringResolver.GetString(1459967353) + document.Id + StringResolver.GetString(1460004016) + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Deletes files with the given title that lack the location property, that is, copies whose
    /// metadata was never written. Finished migrated files with the same title keep the property
    /// and stay. Shared drive runs search that drive only. Backslashes and single quotes are
    /// escaped for the Drive query, so year's plan becomes year\'s plan. Returns true when anything
    /// was deleted, and a 404 on delete is tolerated.
    /// </summary>
    private bool DeleteIncompleteCopies(InternalDocument document, DriveService driveService, string title)
    {
        bool deleted = false;

        FilesResource.ListRequest listRequest = driveService.Files.List();
        listRequest.SupportsTeamDrives = _isServiceAccountRun;
        listRequest.IncludeTeamDriveItems = _isServiceAccountRun;
        listRequest.Corpora = _isServiceAccountRun ? StringResolver.GetString(1459980676) : StringResolver.GetString(1459987087);
        listRequest.TeamDriveId = _isServiceAccountRun ? _documentsCollectionId : null;
        listRequest.Q = string.Format(StringResolver.GetString(1459967244),
            title.Replace("\\", "\\\\").Replace("'", "\\'"));
        listRequest.Fields = StringResolver.GetString(1459967288);

        FileList files = GoogleExtensions.ExecuteWithRetry<FileList>(listRequest, _configuration, null,
            ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);

        if (files != null && files.Items != null && files.Items.Count > 0)
        {
            _logger.Debug(string.Format(StringResolver.GetString(1459967180), files.Items.Count, document.Id));

            foreach (GoogleFile file in files.Items.Where(item =>
                         item.Properties == null ||
                         item.Properties.FirstOrDefault(property =>
                             property.Key.Equals(StringResolver.GetString(1459987580))) == null))
            {
                _logger.Debug(StringResolver.GetString(1459967206) + document.Id + StringResolver.GetString(1459967105) + file.Id);

                FilesResource.DeleteRequest deleteRequest = driveService.Files.Delete(file.Id);
                deleteRequest.SupportsTeamDrives = _isServiceAccountRun;

                GoogleExtensions.ExecuteWithRetry<string>(deleteRequest, _configuration,
                    new List<HttpStatusCode> { HttpStatusCode.NotFound },
                    ReturnBehaviour.Null, file.Id, -1, null, ScopeMessageType.Unknown);

                deleted = true;
            }
        }

        return deleted;
    }

    /// <summary>
    /// Uses the owner listed on the file. Only when none is given, as for shared drive items, are
    /// all permissions read through the ACL reader with accountEmail's service to find one.
    /// permissions stays null unless that read ran.
    /// </summary>
    private string ResolveFileOwner(GoogleFile file, string accountEmail, out PermissionList permissions)
    {
        permissions = null;
        var unknownPermissionIds = new List<string>();
        string ownerEmail = GetFileOwnerEmail(file);

        if (string.IsNullOrEmpty(ownerEmail))
        {
            _logger.Debug(StringResolver.GetString(1459967148) + file.Id + StringResolver.GetString(1459977573) + accountEmail);
            _driveAclReader.ResolveAllPermissions(_serviceFactory.Drive(accountEmail, false), file.Id, ref ownerEmail,
                ref unknownPermissionIds, out permissions, _isServiceAccountRun);
        }

        return ownerEmail;
    }

    /// <summary>
    /// Puts a source file into the shared drive. For a same-domain run without the Copy operation,
    /// the source is moved rather than copied: permissions of unknown origin are deleted from it
    /// first, and copied stays false. Otherwise the file is copied, using the source owner's
    /// service in a domain run. In a domain run, the destination account is also granted the
    /// resolved domain role on the copy when it is not the owner. Then copied becomes true and the
    /// copy is moved to the parents.
    /// </summary>
    private GoogleFile PlaceFileInSharedDrive(
        InternalDocument document,
        GoogleFile template,
        DriveService driveService,
        IEnumerable<string> parentIds,
        string destinationAccount,
        bool isDomainRole,
        bool copyWithinDomain,
        out bool copied)
    {
        copied = false;

        _logger.Debug(StringResolver.GetString(1459967053), document.Id, isDomainRole,
            _configuration.TeamDriveDomainMigrationOperation);

        if (isDomainRole && !copyWithinDomain)
        {
            if (document.UnknownPermissionIds != null && document.UnknownPermissionIds.Count > 0)
            {
                _logger.Debug(StringResolver.GetString(1459966992), document.UnknownPermissionIds.Count,
                    document.OriginalLocation);

                var deleteRequests = new List<PermissionsResource.DeleteRequest>();
                foreach (string permissionId in document.UnknownPermissionIds)
                {
                    PermissionsResource.DeleteRequest deleteRequest =
                        driveService.Permissions.Delete(document.OriginalLocation, permissionId);
                    deleteRequest.SupportsTeamDrives = _isServiceAccountRun;
                    deleteRequests.Add(deleteRequest);
                }

                ExecuteDeleteRequests(deleteRequests, driveService, document.OriginalLocation);
            }

            return MoveToParent(document.OriginalLocation, driveService, parentIds);
        }

        DriveService copyService = isDomainRole ? _serviceFactory.Drive(document.OwnerEmail, false) : driveService;
        GoogleFile copiedFile = CopyFileWithRetries(document, template, copyService);

        if (isDomainRole && document.OwnerEmail != destinationAccount)
        {
            _logger.Debug(StringResolver.GetString(1459966943) + destinationAccount);

            PermissionsResource.InsertRequest insertRequest = copyService.Permissions.Insert(new Permission
            {
                Value = destinationAccount,
                Role = StringResolver.GetString(1459993738),
                Type = StringResolver.GetString(1460007483)
            }, copiedFile.Id);
            insertRequest.SendNotificationEmails = false;

            GoogleExtensions.ExecuteWithRetry<Permission>(insertRequest, _configuration, null, ReturnBehaviour.Default,
                copiedFile.Id, -1, null, ScopeMessageType.Unknown);
        }

        copied = true;
        return MoveToParent(copiedFile.Id, driveService, parentIds);
    }

    /// <summary>
    /// Patches the file's Parents to the first id in parentIds and returns the updated file,
    /// because the loop returns after one patch. With no parent ids it returns null.
    /// </summary>
    private GoogleFile MoveToParent(string fileId, DriveService driveService, IEnumerable<string> parentIds)
    {
        foreach (string parentId in parentIds)
        {
            _logger.Debug(StringResolver.GetString(1459971989) + fileId + StringResolver.GetString(1459966950) + parentId);

            FilesResource.PatchRequest patchRequest = driveService.Files.Patch(new GoogleFile
            {
                Parents = new List<ParentReference>
                {
                    new ParentReference
                    {
                        Id = parentId
                    }
                }
            }, fileId);
            patchRequest.SupportsTeamDrives = _isServiceAccountRun;

            return GoogleExtensions.ExecuteWithRetry<GoogleFile>(patchRequest, _configuration, null,
                ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);
        }

        return null;
    }

    /// <summary>
    /// Creates or reuses the destination folder for a source folder record and saves the id
    /// mapping. The owner is the resolved account, unless the folder is the user's own, the account
    /// is not a destination user, or it equals destinationAccount. An earlier folder found by the
    /// location property is updated in place. A new folder is inserted, given the source ACL
    /// according to the folder permissions model, moved to its parents, and patched for star,
    /// title, description and date.
    /// </summary>
    private GoogleFile CreateFolder(InternalDocument document, List<string> parentIds, string destinationAccount,
        out string ownerAccount)
    {
        _logger.Debug(StringResolver.GetString(1459966853) + document.Title + StringResolver.GetString(1460002292) +
                      document.Id + StringResolver.GetString(1460002287));

        GoogleFile folder = null;

        var labels = new GoogleFile.LabelsData();
        // The template carries the star only for own folders. The later patch stars any starred
        // folder as destinationAccount.
        if (document.IsOwnDocument)
        {
            labels.Starred = document.IsStarred;
        }

        string accountEmail = ResolveDestinationOwner(document, destinationAccount, AllowAlternateOrListedUsers());
        DriveService ownerService;

        if (document.IsOwnDocument || !_destinationUsers.ContainsKey(accountEmail) ||
            accountEmail.Equals(destinationAccount))
        {
            ownerService = _serviceFactory.Drive(destinationAccount, false);
            ownerAccount = destinationAccount;
            // From here on the folder is treated as owned by destinationAccount.
            accountEmail = destinationAccount;
            document.IsOwnDocument = true;

            _logger.Debug(string.Format(StringResolver.GetString(1459966804), destinationAccount, document.IsOwnDocument,
                _destinationUsers.ContainsKey(accountEmail), accountEmail.Equals(destinationAccount)));
        }
        else
        {
            ownerService = _serviceFactory.Drive(accountEmail, false);
            ownerAccount = accountEmail;

            _logger.Debug(StringResolver.GetString(1459966774) + accountEmail + StringResolver.GetString(1459966757));
        }

        _logger.Debug(StringResolver.GetString(1459966675) + document.OriginalLocation +
                      StringResolver.GetString(1459979187) + document.Id);

        GoogleFile existingFolder = FindFileByProperty(document.OriginalLocation, ownerService,
            StringResolver.GetString(1459987580), _documentsCollectionId, true, true, null);

        if (existingFolder != null)
        {
            folder = existingFolder;
            UpdateExistingFile(document, new HashSet<string>(parentIds), existingFolder, accountEmail);
        }
        else
        {
            _logger.Debug(StringResolver.GetString(1459966703) + document.Id);

            FilesResource.InsertRequest insertRequest =
                ownerService.Files.Insert(CreateFolderTemplate(document, parentIds, labels));
            insertRequest.SupportsTeamDrives = _isServiceAccountRun;

            folder = GoogleExtensions.ExecuteWithRetry<GoogleFile>(insertRequest, _configuration, null,
                ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);

            Dictionary<string, ValueHolder2> appliedPermissions;

            // Non-shared-drive runs always apply permissions. Shared drive runs apply them unless
            // the model is DoNotCopyPermissions, and with TeamDriveOrganizer they go on the drive
            // instead of the folder.
            if (!_isServiceAccountRun ||
                _configuration.TeamDriveFolderPermissions != GoogleSharedDriveFolderPermissionsModel.DoNotCopyPermissions)
            {
                _logger.Debug(StringResolver.GetString(1459966641) + document.Id);

                GoogleFile target;
                if (!_isServiceAccountRun ||
                    _configuration.TeamDriveFolderPermissions != GoogleSharedDriveFolderPermissionsModel.TeamDriveOrganizer)
                {
                    target = folder;
                }
                else
                {
                    target = new GoogleFile
                    {
                        Id = _documentsCollectionId,
                        Title = _user.GivenName,
                        MimeType = folder.MimeType
                    };
                }

                List<AclItem> aclList = GetDocumentAclList(document);
                appliedPermissions = ApplyPermissions(document, target, accountEmail, ownerAccount, ownerService, aclList,
                    _isServiceAccountRun &&
                    _configuration.TeamDriveFolderPermissions == GoogleSharedDriveFolderPermissionsModel.TeamDriveOrganizer);
            }
            else
            {
                appliedPermissions = new Dictionary<string, ValueHolder2>();
            }

            bool removeFromCollection = document.IsOwnDocument && !parentIds.Contains(_documentsCollectionId);

            _logger.Debug(StringResolver.GetString(1459966543) + document.Id);

            bool parentsChanged = false;
            // parentIds serves as the add list. UpdateParents skips any parent the folder already
            // has.
            folder = UpdateParents(_serviceFactory.Drive(destinationAccount, false), parentIds,
                removeFromCollection ? new List<string> { _documentsCollectionId } : null,
                folder, destinationAccount, ref parentsChanged);

            if (parentsChanged && !_isServiceAccountRun)
            {
                _logger.Debug(StringResolver.GetString(1459968084) + folder.Id);
                List<AclItem> aclList = GetDocumentAclList(document);
                ReapplyPermissions(accountEmail, folder, ownerService, appliedPermissions, aclList);
            }

            bool updateFilePatched = false;
            var patchFile = new GoogleFile
            {
                Id = folder.Id
            };

            if (document.IsStarred)
            {
                patchFile.Labels = new GoogleFile.LabelsData
                {
                    Starred = true
                };
                updateFilePatched = true;
            }

            // Title and description are patched only when the created folder differs from the
            // record.
            if (folder.Title != document.Title)
            {
                patchFile.Title = document.Title;
                updateFilePatched = true;
            }

            if (folder.Description != document.Description)
            {
                patchFile.Description = document.Description;
                updateFilePatched = true;
            }

            if (_configuration.ImportGooglePreserveDocumentDate)
            {
                updateFilePatched = true;
                patchFile.ModifiedDate = document.LastModified;
            }

            if (updateFilePatched)
            {
                UpdateDocumentProperty(patchFile, _serviceFactory.Drive(destinationAccount, false), false);
            }
        }

        SaveItemMapping(document, folder.Id);
        return folder;
    }

    /// <summary>
    /// Builds the insert body for a new folder, with the resolved folder MIME type and the same
    /// three private properties that files get. Only the first parent id is used, and only in
    /// shared drive runs. Other runs send no parents, and UpdateParents attaches them after the
    /// insert.
    /// </summary>
    private GoogleFile CreateFolderTemplate(InternalDocument document, List<string> parentIds, GoogleFile.LabelsData labels)
    {
        List<ParentReference> parents = null;
        if (parentIds.Count > 0)
        {
            parents = new List<ParentReference>
            {
                new ParentReference
                {
                    Id = parentIds[0]
                }
            };
        }

        return new GoogleFile
        {
            Title = document.Title,
            MimeType = StringResolver.GetString(1459981491),
            Description = document.Description,
            Labels = labels,
            Properties = new List<Property>
            {
                new Property
                {
                    Key = StringResolver.GetString(1459987580),
                    Value = document.OriginalLocation,
                    Visibility = StringResolver.GetString(1459978589)
                },
                new Property
                {
                    Key = StringResolver.GetString(1459983497),
                    Value = document.Hash,
                    Visibility = StringResolver.GetString(1459978589)
                },
                new Property
                {
                    Key = StringResolver.GetString(1459974470),
                    Value = VersionHelper.GetAppVersionString(),
                    Visibility = StringResolver.GetString(1459978589)
                }
            },
            Parents = _isServiceAccountRun ? parents : null
        };
    }

    /// <summary>
    /// Works out destination parent ids for a file from the collection type. TeamDrive returns just
    /// the drive id. TeamDriveWithFolders returns the collection folder, when it resolves, plus the
    /// drive id. SingleDestinationFolder starts with the collection folder and then, like the other
    /// types, adds each source parent's saved mapping. The root marker maps to
    /// _documentsCollectionId. Parents with no mapping are warned about and left out, so the set
    /// can be empty.
    /// </summary>
    private HashSet<string> FetchParentFolderIds(InternalDocument document)
    {
        HashSet<string> parentIds = new HashSet<string>();

        switch (_configuration.DocumentsCollectionType)
        {
            case DocumentCollectionType.TeamDrive:
                {
                    parentIds.Add(_documentsCollectionId);
                    return parentIds;
                }

            case DocumentCollectionType.TeamDriveWithFolders:
                {
                    if (ResolveDocumentCollectionId() != null)
                    {
                        parentIds.Add(_documentsCollectionFolderId);
                    }

                    parentIds.Add(_documentsCollectionId);
                    return parentIds;
                }

            case DocumentCollectionType.SingleDestinationFolder:
                {
                    if (ResolveDocumentCollectionId() != null)
                    {
                        parentIds.Add(_documentsCollectionFolderId);
                    }

                    break;
                }
        }

        foreach (string folderName in document.ParentFolders)
        {
            if (folderName.Equals(StringResolver.GetString(1460005081)))
            {
                parentIds.Add(_documentsCollectionId);
                continue;
            }

            InternalDriveFileMapping folder =
                new InternalDriveFileMapping(_configuration)
                {
                    Id = folderName
                };

            if (folder.Load(folderName))
            {
                parentIds.Add(folder.DestinationId);
            }
            else
            {
                _logger.Warn(StringResolver.GetString(1459966574) + folderName + StringResolver.GetString(1459966511) +
                             document.Id);
            }
        }

        return parentIds;
    }

    /// <summary>
    /// Returns the id of the folder named DocumentsCollectionName in the import source account,
    /// creating it when no folder with that exact title is found. The result is cached per
    /// instance, and the static lock stops two threads from each creating the folder. Failures are
    /// logged and return null, which callers treat as no collection folder; the next call tries
    /// again.
    /// </summary>
    private string ResolveDocumentCollectionId()
    {
        lock (NewCollectionLocker)
        {
            if (_documentsCollectionFolderId != null)
            {
                return _documentsCollectionFolderId;
            }

            try
            {
                DriveService outerDriveService = _serviceFactory.Drive(_importSourceEmail, false);

                FilesResource.ListRequest listRequest = outerDriveService.Files.List();

                // MaxResults limits how many folders the lookup returns, and the title match below
                // checks only those.
                listRequest.MaxResults = _configuration.ImportGoogleDriveMaxItems;
                listRequest.Q = string.Format(StringResolver.GetString(1459966424), StringResolver.GetString(1459981491));

                FileList collectionExists = GoogleExtensions.ExecuteWithRetry<FileList>(listRequest, _configuration, null,
                    ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);

                foreach (GoogleFile file in collectionExists.Items)
                {
                    if (file.Title.Equals(_configuration.DocumentsCollectionName))
                    {
                        _documentsCollectionFolderId = file.Id;
                        return _documentsCollectionFolderId;
                    }
                }

                FilesResource.InsertRequest createDocumentRoot =
                    outerDriveService.Files.Insert(new GoogleFile
                    {
                        Title = _configuration.DocumentsCollectionName,
                        MimeType = StringResolver.GetString(1459981491)
                    });

                _documentsCollectionFolderId = GoogleExtensions.ExecuteWithRetry<GoogleFile>(createDocumentRoot,
                    _configuration, null, ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown).Id;

                return _documentsCollectionFolderId;
            }
            catch (Exception ex)
            {
                _logger.Warn(StringResolver.GetString(1459966363) + _configuration.DocumentsCollectionName +
                             StringResolver.GetString(1460004016) + ex.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// Creates or reuses the destination folder for a folder record and returns its id. Parents are
    /// resolved first, which recursively imports parent folders found in the folder map, so a
    /// folder is created only after its parents exist. The created-documents map is checked before
    /// and inside the lock. Shared drive runs always treat folders as own. Unlike the file path,
    /// errors are not caught here: ProcessDocuments records them as a failure and stops
    /// dispatching.
    /// </summary>
    internal string ImportFolder(
        InternalDocument document,
        IDbAccess dbAccess,
        Dictionary<string, InternalDocument> documents,
        string destinationAccount)
    {
        if (_createdDocuments.ContainsKey(document.Id))
        {
            return _createdDocuments[document.Id];
        }

        if (_isServiceAccountRun)
        {
            document.IsOwnDocument = true;
        }

        using (_lockProvider.AquireLock(document, destinationAccount, _configuration.MigrationPlatform, null))
        {
            if (_createdDocuments.ContainsKey(document.Id))
            {
                return _createdDocuments[document.Id];
            }

            // Parents are resolved with destinationAccount as given, because ResolveImportUser
            // runs only after this call.
            List<string> parentIds = ResolveParentFolderIds(document, dbAccess, documents, destinationAccount);

            _logger.Debug(StringResolver.GetString(1459966372), parentIds.Count, document.Title, document.Id);

            int resultCode = 200;

            destinationAccount = ResolveImportUser(document, destinationAccount, AllowAlternateOrListedUsers());

            var mapping = new InternalDriveFileMapping(_configuration)
            {
                Id = document.OriginalLocation
            };

            GoogleFile folder;
            string ownerAccount;

            if (!_configuration.UseCachedItemMappings || !mapping.Load(document.OriginalLocation))
            {
                _logger.Debug(StringResolver.GetString(1459966331) + document.Title + StringResolver.GetString(1460002292) +
                              document.Id + StringResolver.GetString(1460002287));

                folder = CreateFolder(document, parentIds, destinationAccount, out ownerAccount);
            }
            else
            {
                _logger.Debug(StringResolver.GetString(1459966216), document.Title, document.Id, mapping.DestinationId);

                folder = GetMappedFolder(document, destinationAccount, mapping.DestinationId);

                if (folder == null)
                {
                    _logger.Debug(StringResolver.GetString(1459966201) + document.Title + StringResolver.GetString(1460002292) +
                                  document.Id + StringResolver.GetString(1460002287));

                    folder = CreateFolder(document, parentIds, destinationAccount, out ownerAccount);
                }
                else
                {
                    resultCode = 201;
                    ownerAccount = UpdateExistingFile(document, new HashSet<string>(parentIds), folder, destinationAccount);
                }
            }

            _createdDocuments[document.Id] = folder.Id;
            // Lets UpdateParents add children to this folder using its owner's service.
            _destinationToRealOwnerMap[folder.Id] = ownerAccount;

            ItemResultsHelper.TrackDocumentsIds(_configuration, _userId, folder.Title, document.OriginalUriLocation,
                string.Format(StringResolver.GetString(1459974374), folder.Id), ownerAccount, folder.MimeType, folder.Id,
                document.OriginalLocation);

            ItemResultsHelper.ProcessResults(_configuration, dbAccess, MigrationStatistics,
                new[] { new BatchResult(document.Id, resultCode, StringResolver.GetString(1459999650), null, null) },
                MessageType.Documents,
                new IImportMessage[] { new ImportMessageBase(document.Id, 0L) },
                _userId, false, false);

            return folder.Id;
        }
    }

    /// <summary>
    /// Fetches a mapped destination folder. A 404 yields null. In shared drive runs a folder in a
    /// different drive is also treated as missing, so the caller creates a new one.
    /// </summary>
    private GoogleFile GetMappedFolder(InternalDocument document, string destinationAccount, string destinationId)
    {
        FilesResource.GetRequest getRequest = _serviceFactory.Drive(destinationAccount, false).Files.Get(destinationId);
        getRequest.SupportsTeamDrives = _isServiceAccountRun;
        getRequest.Fields = StringResolver.GetString(1459966080);

        GoogleFile folder = GoogleExtensions.ExecuteWithRetry<GoogleFile>(getRequest, _configuration,
            new List<HttpStatusCode> { HttpStatusCode.NotFound },
            ReturnBehaviour.Null, destinationId, -1, null, ScopeMessageType.Unknown);

        if (_isServiceAccountRun && folder != null && _documentsCollectionId != folder.TeamDriveId)
        {
            _logger.Debug(StringResolver.GetString(1459966007) + document.Id + StringResolver.GetString(1459965989));
            folder = null;
        }

        return folder;
    }

    /// <summary>
    /// Only non-shared-drive runs importing the user's own, non-team-drive item switch to the
    /// resolved owner, and they throw BatchException when that account is not a destination user.
    /// Every other case keeps destinationAccount.
    /// </summary>
    private string ResolveImportUser(InternalDocument document, string destinationAccount, bool allowAlternateUser)
    {
        if (!_isServiceAccountRun && !document.IsTeamDriveItem && document.IsOwnDocument)
        {
            destinationAccount = ResolveDestinationOwner(document, destinationAccount, allowAlternateUser);

            if (!_destinationUsers.ContainsKey(destinationAccount))
            {
                throw new BatchException(string.Format(StringResolver.GetString(1459965847), destinationAccount));
            }
        }

        return destinationAccount;
    }

    /// <summary>
    /// Makes the destination item's permissions match the source ACL. Public entries the
    /// destination cannot hold are downgraded first. Owner permissions are left alone. A
    /// destination permission with no matching ACL entry is deleted. A matching one is removed from
    /// the working list and updated when the role differs, unless the ACL entry is the owner's.
    /// Remaining entries are inserted with notifications off, except those with either of two
    /// resolved roles or refused by ShouldMigrateAcl. Failed deletes and inserts are logged and
    /// skipped.
    /// </summary>
    private void SynchronizePermissions(InternalDocument document, string ownerEmail, GoogleFile file)
    {
        List<AclItem> aclList = GetDocumentAclList(document);

        GoogleDrivePermissionsHelper.DowngradePublicPermissionsIfNotAllowedAtDestination(ownerEmail, aclList,
            _userDriveChecker);

        PermissionsResource.ListRequest listRequest = _serviceFactory.Drive(ownerEmail, false).Permissions.List(file.Id);
        listRequest.SupportsTeamDrives = _isServiceAccountRun;

        PermissionList permissions = GoogleExtensions.ExecuteWithRetry<PermissionList>(listRequest, _configuration, null,
            ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);

        foreach (Permission permission in permissions.Items)
        {
            if (GoogleDrivePermissionsHelper.IsOwnerPermission(permission))
            {
                _logger.Debug(string.Concat(StringResolver.GetString(1459965778), permission.EmailAddress,
                    StringResolver.GetString(1460006401), permission.Role, StringResolver.GetString(1460006401),
                    permission.Id, StringResolver.GetString(1460004856)));
                continue;
            }

            AclItem matchingAcl = FindMatchingAcl(aclList, permission);

            if (matchingAcl == null)
            {
                _logger.Debug(StringResolver.GetString(1459965737), file.Id, permission.EmailAddress, permission.Id);

                PermissionsResource.DeleteRequest deleteRequest =
                    _serviceFactory.Drive(ownerEmail, false).Permissions.Delete(file.Id, permission.Id);
                deleteRequest.SupportsTeamDrives = _isServiceAccountRun;

                try
                {
                    GoogleExtensions.ExecuteWithRetry<string>(deleteRequest, _configuration,
                        new List<HttpStatusCode> { HttpStatusCode.NotFound },
                        ReturnBehaviour.Null, null, -1, null, ScopeMessageType.Unknown);
                }
                catch (Exception ex)
                {
                    _logger.Warn(string.Concat(StringResolver.GetString(1459965594), permission.Id,
                        StringResolver.GetString(1460004016), ex.Message));
                }

                continue;
            }

            // Removing the match keeps the same ACL entry from being inserted again in the loop
            // below and from matching a second permission.
            aclList.Remove(matchingAcl);

            if (!matchingAcl.Role.Equals(permission.Role))
            {
                if (GoogleDrivePermissionsHelper.IsOwnerPermission(matchingAcl))
                {
                    _logger.Debug(string.Concat(StringResolver.GetString(1459965622), matchingAcl.Role,
                        StringResolver.GetString(1459965553)));
                }
                else
                {
                    _logger.Trace(StringResolver.GetString(1459965498),
                        new object[] { file.Id, matchingAcl.User, matchingAcl.Role, matchingAcl.Scope, matchingAcl.WithLink });

                    UpdatePermission(CreatePermission(matchingAcl.User, matchingAcl.Scope, matchingAcl.Role,
                            matchingAcl.WithLink, null),
                        file.Id, permission.Id, _serviceFactory.Drive(ownerEmail, false), false);
                }
            }
        }

        foreach (AclItem aclItem in aclList)
        {
            try
            {
                if (!StringResolver.GetString(1459993738).Equals(aclItem.Role) &&
                    !StringResolver.GetString(1459983829).Equals(aclItem.Role) &&
                    ShouldMigrateAcl(document, aclItem, ownerEmail, false))
                {
                    _logger.Debug(StringResolver.GetString(1459965332), file.Id, aclItem.User, aclItem.Role);

                    PermissionsResource.InsertRequest insertRequest = _serviceFactory.Drive(ownerEmail, false).Permissions
                        .Insert(CreatePermission(aclItem.User, aclItem.Scope, aclItem.Role, aclItem.WithLink,
                            aclItem.ExpiryDate), file.Id);
                    insertRequest.SupportsTeamDrives = _isServiceAccountRun;
                    insertRequest.SendNotificationEmails = false;

                    GoogleExtensions.ExecuteWithRetry<Permission>(insertRequest, _configuration, null,
                        ReturnBehaviour.Default, null, -1, null, ScopeMessageType.Unknown);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(StringResolver.GetString(1459965278),
                    new object[] { aclItem.User, aclItem.Role, file.Id, ex.Message });
            }
        }
    }

    /// <summary>
    /// Finds the first ACL entry that corresponds to a destination permission. For two resolved
    /// types, the entry's user must match the email, ignoring case. For a third type, it must match
    /// the domain, and WithLink must agree. For a fourth, the entry's user must equal the
    /// permission type string itself, again with WithLink agreeing. Any other type yields null,
    /// which makes SynchronizePermissions delete the permission.
    /// </summary>
    private static AclItem FindMatchingAcl(List<AclItem> aclList, Permission permission)
    {
        AclItem matchingAcl = null;

        if (StringResolver.GetString(1460007483).Equals(permission.Type) ||
            StringResolver.GetString(1459983710).Equals(permission.Type))
        {
            matchingAcl = aclList.FirstOrDefault(acl =>
                acl.User.Equals(permission.EmailAddress, StringComparison.OrdinalIgnoreCase));
        }
        else if (StringResolver.GetString(1459986045).Equals(permission.Type))
        {
            matchingAcl = aclList.FirstOrDefault(acl =>
                acl.User.Equals(permission.Domain, StringComparison.OrdinalIgnoreCase) &&
                acl.WithLink == permission.WithLink);
        }
        else if (StringResolver.GetString(1459983720).Equals(permission.Type))
        {
            matchingAcl = aclList.FirstOrDefault(acl =>
                acl.User.Equals(permission.Type, StringComparison.OrdinalIgnoreCase) &&
                acl.WithLink == permission.WithLink);
        }

        return matchingAcl;
    }

    /// <summary>
    /// Sends a patch with SetModifiedDate on and the ETag ignored, so a ModifiedDate in the patch
    /// is stored instead of the current time. A 412 response is in the handled list with
    /// ReturnBehaviour.Throw. Every error is logged and swallowed, so a failed patch never fails
    /// the import.
    /// </summary>
    private void UpdateDocumentProperty(GoogleFile patchFile, DriveService driveService, bool supportsTeamDrives)
    {
        try
        {
            _logger.Debug(StringResolver.GetString(1459974149) + patchFile.Id);

            FilesResource.PatchRequest patchRequest = driveService.Files.Patch(patchFile, patchFile.Id);
            patchRequest.SetModifiedDate = true;
            patchRequest.SupportsTeamDrives = supportsTeamDrives || _isServiceAccountRun;
            patchRequest.ETagAction = Google.Apis.ETagAction.Ignore;

            GoogleExtensions.ExecuteWithRetry<GoogleFile>(patchRequest, _configuration,
                new List<HttpStatusCode> { HttpStatusCode.PreconditionFailed },
                ReturnBehaviour.Throw, patchFile.Id, -1, null, ScopeMessageType.Unknown);
        }
        catch (Exception ex)
        {
            _logger.Warn(StringResolver.GetString(1459974180) + patchFile.Id + StringResolver.GetString(1460004016) + ex.Message);
        }
    }

    /// <summary>
    /// Adds and removes destination parents and returns the file as it stands afterwards. A parent
    /// that the destination account's file already has is skipped, with root counted as the
    /// collection id. Shared drive runs patch each new parent as destinationAccount, logging
    /// failures, and never remove parents. Other runs use each parent's owner from
    /// _destinationToRealOwnerMap, falling back to destinationAccount. After a successful change
    /// the file is fetched again and parentsChanged is set. Other errors are logged, with extra
    /// text for a 404, and rethrown.
    /// </summary>
    private GoogleFile UpdateParents(
        DriveService driveService,
        List<string> parentsToAdd,
        List<string> parentsToRemove,
        GoogleFile file,
        string destinationAccount,
        ref bool parentsChanged)
    {
        GoogleFile updatedFile;
        string fileDescription = GetFileLogName(file);

        try
        {
            _logger.Debug(StringResolver.GetString(1459965206), new object[]
            {
                fileDescription, file.Id, StringUtil.GetListString(parentsToAdd), StringUtil.GetListString(parentsToRemove)
            });

            bool changed = false;

            if (parentsToAdd != null && parentsToAdd.Count > 0)
            {
                foreach (string parentId in parentsToAdd)
                {
                    if (file.Owners != null && file.Owners.Count > 0 &&
                        destinationAccount.Equals(file.Owners[0].EmailAddress, StringComparison.OrdinalIgnoreCase) &&
                        file.Parents.FirstOrDefault(parent =>
                            (parent.IsRoot.HasValue && parent.IsRoot.Value ? _documentsCollectionId : parent.Id) == parentId) != null)
                    {
                        _logger.Debug(StringResolver.GetString(1459965146), fileDescription, file.Id, parentId);
                        continue;
                    }

                    if (_isServiceAccountRun)
                    {
                        try
                        {
                            FilesResource files = _serviceFactory.Drive(destinationAccount, false).Files;

                            var parentPatch = new GoogleFile
                            {
                                Parents = new[] { new ParentReference { Id = parentId } }
                            };

                            FilesResource.PatchRequest patchRequest = files.Patch(parentPatch, file.Id);
                            patchRequest.SupportsTeamDrives = _isServiceAccountRun;

                            GoogleExtensions.ExecuteWithRetry<GoogleFile>(patchRequest, _configuration, null,
                                ReturnBehaviour.Default, file.Id, -1, null, ScopeMessageType.Unknown);

                            changed = true;
                        }
                        catch
                        {
                            _logger.Warn(StringResolver.GetString(1459965078), file.Title, file.Id, parentId);
                        }

                        continue;
                    }

                    string parentOwner;
                    changed = AddParent(GetParentOwnerService(parentId, destinationAccount, out parentOwner), file,
                        parentId, parentOwner);

                    if (!changed)
                    {
                        changed = AddParent(_serviceFactory.Drive(destinationAccount, false), file, parentId,
                            destinationAccount);
                    }
                }
            }

            if (!_isServiceAccountRun && parentsToRemove != null && parentsToRemove.Count > 0)
            {
                foreach (string parentId in parentsToRemove)
                {
                    string parentOwner;
                    changed = RemoveParent(GetParentOwnerService(parentId, destinationAccount, out parentOwner), file,
                        parentId, parentOwner);

                    if (!changed)
                    {
                        changed = RemoveParent(_serviceFactory.Drive(destinationAccount, false), file, parentId,
                            parentOwner);
                    }
                }
            }

            if (changed)
            {
                parentsChanged = true;

                FilesResource.GetRequest getRequest = driveService.Files.Get(file.Id);
                getRequest.SupportsTeamDrives = _isServiceAccountRun;

                updatedFile = GoogleExtensions.ExecuteWithRetry<GoogleFile>(getRequest, _configuration, null,
                    ReturnBehaviour.Default, file.Id, -1, null, ScopeMessageType.Unknown);
            }
            else
            {
                updatedFile = file;
            }
        }
        catch (Exception ex)
        {
            string message = ex.Message;
            var apiException = ex as Google.GoogleApiException;
            if (apiException != null && apiException.HttpStatusCode == HttpStatusCode.NotFound)
            {
                message += StringResolver.GetString(1459965020);
            }

            _logger.Warn(StringResolver.GetString(1459964901), new object[]
            {
                fileDescription, file.Id, StringUtil.GetListString(parentsToAdd), StringUtil.GetListString(parentsToRemove),
                message
            });

            throw;
        }

        return updatedFile;
    }

    /// <summary>
    /// Removes one parent as the given account and reports whether that worked. Failures are logged
    /// and return false, so UpdateParents can retry with another account.
    /// </summary>
    private bool RemoveParent(DriveService driveService, GoogleFile file, string parentId, string account)
    {
        try
        {
            _logger.Debug(StringResolver.GetString(1459964764) + parentId + StringResolver.GetString(1459964792) +
                          file.Title + StringResolver.GetString(1460002292) + file.Id +
                          StringResolver.GetString(1459964773) + account);

            ParentsResource.DeleteRequest deleteRequest = driveService.Parents.Delete(file.Id, parentId);
            deleteRequest.SupportsTeamDrives = _isServiceAccountRun;

            GoogleExtensions.ExecuteWithRetry<string>(deleteRequest, _configuration, null, ReturnBehaviour.Default,
                file.Id, -1, null, ScopeMessageType.Unknown);

            return true;
        }
        catch (Exception ex)
        {
            _logger.Warn(StringResolver.GetString(1459964694) + file.Title + StringResolver.GetString(1460002292) + file.Id +
                         StringResolver.GetString(1459964717) + parentId + StringResolver.GetString(1460004016) + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Adds one parent as the given account and reports whether that worked. Failures are logged
    /// and return false, so UpdateParents can retry as destinationAccount.
    /// </summary>
    private bool AddParent(DriveService driveService, GoogleFile file, string parentId, string account)
    {
        try
        {
            _logger.Debug(StringResolver.GetString(1459964639) + parentId + StringResolver.GetString(1459964670) +
                          file.Title + StringResolver.GetString(1460002292) + file.Id +
                          StringResolver.GetString(1459964773) + account);

            ParentsResource.InsertRequest insertRequest = driveService.Parents.Insert(new ParentReference
            {
                Id = parentId
            }, file.Id);
            insertRequest.SupportsTeamDrives = _isServiceAccountRun;

            GoogleExtensions.ExecuteWithRetry<ParentReference>(insertRequest, _configuration, null,
                ReturnBehaviour.Default, file.Id, -1, null, ScopeMessageType.Unknown);

            return true;
        }
        catch (Exception ex)
        {
            _logger.Warn(StringResolver.GetString(1459964649) + file.Title + StringResolver.GetString(1460002292) + file.Id +
                         StringResolver.GetString(1459964717) + parentId + StringResolver.GetString(1460004016) + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Picks the account that owns the parent folder when ImportFolder recorded one in this run,
    /// else defaultAccount, and returns a Drive service for that account.
    /// </summary>
    private DriveService GetParentOwnerService(string parentId, string defaultAccount, out string ownerAccount)
    {
        if (_destinationToRealOwnerMap.ContainsKey(parentId))
        {
            _logger.Debug(StringResolver.GetString(1459964553) + parentId + StringResolver.GetString(1459964586) +
                          _destinationToRealOwnerMap[parentId]);
            ownerAccount = _destinationToRealOwnerMap[parentId];
        }
        else
        {
            _logger.Debug(StringResolver.GetString(1459964553) + parentId + StringResolver.GetString(1459964507) +
                          defaultAccount);
            ownerAccount = defaultAccount;
        }

        return _serviceFactory.Drive(ownerAccount, false);
    }

    /// <summary>
    /// Turns a record's source parent names into destination folder ids. A null name or the root
    /// marker maps to the collection id. A parent in the folder map is imported first through
    /// ImportFolder. Otherwise a saved mapping is used, and failing that, a search by the location
    /// property as destinationAccount. Parents found nowhere are left out, so the list can be
    /// empty.
    /// </summary>
    private List<string> ResolveParentFolderIds(
        InternalDocument document,
        IDbAccess dbAccess,
        Dictionary<string, InternalDocument> documents,
        string destinationAccount)
    {
        _logger.Debug(StringResolver.GetString(1459964542) + document.Title + StringResolver.GetString(1460002292) +
                      document.Id + StringResolver.GetString(1460002287));

        List<string> parentIds = new List<string>();

        foreach (string folderName in document.ParentFolders)
        {
            if (folderName == null || folderName.Equals(StringResolver.GetString(1460005081)))
            {
                parentIds.Add(_documentsCollectionId);
            }
            else if (documents.ContainsKey(folderName))
            {
                InternalDocument folderDoc = documents[folderName];
                string folderId = ImportFolder(folderDoc, dbAccess, documents, destinationAccount);

                if (folderId != null)
                {
                    parentIds.Add(folderId);
                }
            }
            else
            {
                _logger.Debug(folderName + StringResolver.GetString(1459964429));

                var folderMapping = new InternalDriveFileMapping(_configuration)
                {
                    Id = folderName
                };

                if (folderMapping.Load(folderName))
                {
                    parentIds.Add(folderMapping.DestinationId);
                }
                else
                {
                    _logger.Debug(folderName + StringResolver.GetString(1459964359));

                    DriveService driveService = _serviceFactory.Drive(destinationAccount, false);
                    GoogleFile file = FindFileByProperty(folderName, driveService, StringResolver.GetString(1459987580),
                        _documentsCollectionId, true, true, null);

                    if (file != null)
                    {
                        parentIds.Add(file.Id);
                    }
                    else
                    {
                        _logger.Debug(StringResolver.GetString(1459964347) + folderName);
                    }
                }
            }
        }

        return parentIds;
    }

    /// <summary>
    /// Checks whether accountEmail already has an entry on the source file, ignoring case. With no
    /// entry it returns false and needsUpgrade stays false, so the caller inserts a new permission.
    /// With requireWriter set, an entry whose role matches neither the domain-run role nor the role
    /// paired with Organizer sets needsUpgrade and returns false, so the caller upgrades it.
    /// Otherwise it returns true and nothing is granted.
    /// </summary>
    private bool HasSourceAccess(InternalDocument document, DriveService driveService, string accountEmail,
        bool requireWriter, out bool needsUpgrade)
    {
        needsUpgrade = false;
        string ownerEmail = null;

        AclItem accountAcl = _driveAclReader
            .ResolveAllPermissions(driveService, document.OriginalLocation, ref ownerEmail, _isServiceAccountRun)
            .FirstOrDefault(acl => accountEmail.Equals(acl.User, StringComparison.OrdinalIgnoreCase));

        if (accountAcl == null)
        {
            return false;
        }

        if (requireWriter)
        {
            needsUpgrade = !StringResolver.GetString(1459993738).Equals(accountAcl.Role) &&
                           !StringResolver.GetString(1459983829).Equals(accountAcl.Role);
            return !needsUpgrade;
        }

        return true;
    }

    /// <summary>
    /// Accepts an address only when it is non-empty and a valid email. With the resolved group
    /// scope it must be a destination group; any other scope needs a destination user with Drive
    /// enabled. Rejections are logged at debug level and return false, so the member or organizer
    /// is skipped without error.
    /// </summary>
    private bool IsValidMember(string email, string scope)
    {
        if (string.IsNullOrEmpty(email))
        {
            return false;
        }

        if (!StringUtil.IsValidEmail(email))
        {
            _logger.Debug(StringResolver.GetString(1459964246) + email + StringResolver.GetString(1459964282));
            return false;
        }

        if (scope.Equals(StringResolver.GetString(1459983710)))
        {
            if (!_destinationGroups.Contains(email))
            {
                _logger.Debug(StringResolver.GetString(1459964246) + email + StringResolver.GetString(1459964178));
                return false;
            }
        }
        else if (!_destinationUsers.ContainsKey(email) || !_userDriveChecker.ValidateUserHasDriveEnabled(email))
        {
            _logger.Debug(StringResolver.GetString(1459964113) + email + StringResolver.GetString(1459964146));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Folders accept either the alternate-user option or the listed-users option when resolving an
    /// owner; files use only the alternate-user option.
    /// </summary>
    private bool AllowAlternateOrListedUsers()
    {
        return _configuration.ImportGoogleAllowAlternateUser || _configuration.GoogleMigrateItemsFromListedUsers;
    }

    private bool AllowAlternateUser()
    {
        return _configuration.ImportGoogleAllowAlternateUser;
    }

    /// <summary>
    /// Maps a root parent to _documentsCollectionId, so UpdateExistingFile can compare current
    /// parents with the wanted ids.
    /// </summary>
    private string ResolveParentId(ParentReference parent)
    {
        if (!parent.IsRoot.HasValue || !parent.IsRoot.Value)
        {
            return parent.Id;
        }

        return _documentsCollectionId;
    }

    /// <summary>
    /// Same mapping, used on the add side of the parent comparison in UpdateExistingFile.
    /// </summary>
    private string ResolveParentReferenceId(ParentReference parent)
    {
        if (!parent.IsRoot.HasValue || !parent.IsRoot.Value)
        {
            return parent.Id;
        }

        return _documentsCollectionId;
    }
}
