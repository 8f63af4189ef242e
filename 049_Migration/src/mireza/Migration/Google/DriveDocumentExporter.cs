/*
 * Exports Google Drive folders and files for one migrating user or shared drive into
 * InternalDocument records carrying ACLs, comments, parent folders and ownership, and saves an
 * ItemResultExport for each item. ExportDocuments runs PrepareExport, walks the folder lists in
 * FilesByTitle with ProcessFolderList, lists files per owner or per parent with
 * ListAndExportFiles, and sends every candidate item into MigrateDocument. MigrateDocument filters
 * the item, deduplicates it through the SQLite-backed _processedDocuments set and the migration
 * history, builds and saves the document, resolves shortcut targets recursively, then notifies the
 * import monitor. DriveClient and _driveContentProvider are rebuilt by
 * InitializeGoogleDriveService whenever AdminEmail changes, and _driveRootId is only set by
 * PrepareExport, so PrepareExport must run before any listing. RetryFailedItems sends individual
 * failed ids through the same path.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Common.Exceptions;
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.MaaS;
using mireza.Migration.Google.Exceptions;
using mireza.Migration.Google.OrphanedDocuments;
using Google;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using DriveFile = Google.Apis.Drive.v2.Data.File;
using DriveUser = Google.Apis.Drive.v2.Data.User;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Derives from DriveMigrationBase, which supplies the members used here but not declared here,
    /// such as DriveClient, AdminEmail, FilesByTitle, ProcessedFileIds, FilePathById, UserDomains
    /// and the cached users and groups.
    /// </summary>
    internal sealed class DriveDocumentExporter : DriveMigrationBase
    {
        /// <summary>
        /// One logger under the "GoogleExporter" name, shared by every instance of the exporter.
        /// </summary>
        private static Logger _logger = LogManager.GetLogger("GoogleExporter");

        /// <summary>
        /// Field list for single-file reads by id (parent walks, shortcut targets, retries and
        /// checksum reads); owners and parents are needed because IsFileOwnedByMigratingUser and
        /// the parent walks read them, and driveId is compared when resolving shortcuts.
        /// </summary>
        private const string FileDetailFields = "id,title,mimeType,md5Checksum,fileSize,owners,parents,shared,capabilities,trashed,teamDriveId,driveId";

        /// <summary>
        /// Track previously processed documents. Otherwise we won't be able to migrate documents that have same reference in multiple places.
        /// </summary>
        private readonly SqliteBackedDictionary<object> _processedDocuments;

        /// <summary>
        /// Reference to object tracking the whole import.
        /// </summary>
        private readonly IImportMonitor _importMonitor;

        /// <summary>
        /// Manages navigation to file content.
        /// </summary>
        private DriveFileExporter _driveContentProvider;

        /// <summary>
        /// The drive root id.
        /// </summary>
        private string _driveRootId;

        /// <summary>
        /// Starts true only when the user configuration has a DocumentsPath, and ExportDocuments
        /// also forces it true for shared drives; when true, file listing is by parent folder
        /// instead of by owner, and orphan folder handling is skipped.
        /// </summary>
        private bool _preserveUserFolderStructure;

        /// <summary>
        /// True only when the exported object is a team drive and the import platform is a Google
        /// one; ProcessAllChildDocuments then lists the contents of folders the migrating account
        /// does not own.
        /// </summary>
        private readonly bool _isGoogleDriveToGoogleDrive;

        /// <summary>
        /// Keeps the constructor argument as passed, because _preserveUserFolderStructure can be
        /// switched on later by DocumentsPath or by shared drive mode; only this requested value
        /// gates exporting the documents path folder itself.
        /// </summary>
        private readonly bool _preserveUserFolderStructureRequested;

        /// <summary>
        /// Built only when an import monitor exists and ProcessOrphanedDocuments is set; otherwise
        /// it stays null and the null-conditional call in MigrateDocument does nothing.
        /// </summary>
        private IOrphanedDocumentProcessor _orphanedDocumentProcessor;

        /// <summary>
        /// True only in MaaS mode for shared drive exports; MigrateDocument then reads ACLs for
        /// folders too, keeps folder ACLs, and marks items as owned in-domain by the configured
        /// organizer.
        /// </summary>
        private readonly bool _isMaaSMigration;

        /// <summary>
        /// Creates the FailedItemRetry record attached to a file's result so a later run can retry
        /// it; folders never get one.
        /// </summary>
        private readonly IFailedItemManager _failedItemManager;

        /// <summary>
        /// Makes Dispose idempotent so the processed-documents store is disposed at most once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Drive ids of folders excluded by deprovisioning rules, added in
        /// IsExcludedDeprovisionFolder; ListAndExportFiles skips any listed item whose immediate
        /// parent is one of these ids.
        /// </summary>
        private readonly List<string> _excludedIds = new List<string>();

        /// <summary>
        /// Order matters here: AdminEmail, _userId, _importMonitor and the flags must all be set
        /// before InitializeGoogleDriveService at the end, because it builds the Drive client for
        /// AdminEmail and wires the monitor callbacks.
        /// </summary>
        internal DriveDocumentExporter(
            Configuration configuration,
            UserConfiguration user,
            GoogleAdminService adminService,
            GoogleDriveAclReader aclReader,
            string accountIdOverride,
            UserStatistics userStatistics,
            IImportMonitor importMonitor,
            bool preserveUserFolderStructure,
            IFailedItemManager failedItemManager
            )
            : base(configuration, user)
        {
            // Stored before anything else so later steps can tell the caller's request apart from
            // the effective mode.
            _preserveUserFolderStructureRequested = preserveUserFolderStructure;

            AdminService = adminService;
            UserDriveChecker = new GoogleUserDriveChecker(configuration, preserveUserFolderStructure);
            Statistics = userStatistics;
            AclReader = aclReader;
            _userId = user.ImportName;
            // Each exporter gets its own processed-items store; it is released in Dispose.
            _processedDocuments = new SqliteBackedDictionary<object>(configuration, true);
            _importMonitor = importMonitor;
            _isGoogleDriveToGoogleDrive = _isGoogleDriveToGoogleDrive = user.ObjectType == UserType.TeamDrive &&
                PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport);
            // Shared drive exports act as the export admin and later add the all-drives and
            // shared-drive corpus options to every listing request.
            UseDomainAdmin = user.ExportObjectType == UserType.TeamDrive;
            _destinationFolder = user.DocumentsDestinationPath;
            _failedItemManager = failedItemManager;

            // A configured DocumentsPath turns on path-preserving mode even when the constructor
            // argument is false.
            if (!string.IsNullOrEmpty(_user.DocumentsPath))
            {
                _preserveUserFolderStructure = true;
            }

            // The acting account is chosen in this order: the export admin for shared drives, then
            // an explicit override (used as is when it is already an email, otherwise converted to
            // one), then the user's own export address.
            if (UseDomainAdmin)
            {
                AdminEmail = _configuration.GoogleExportAdminName;
            }
            else if (accountIdOverride != null)
            {
                AdminEmail = StringUtil.IsValidEmail(accountIdOverride) ? accountIdOverride : GoogleAddressUtil.GetEmail(
                    accountIdOverride,
                    _configuration,
                    Direction.Export);
            }
            else
            {
                AdminEmail = GoogleAddressUtil.GetEmail(_user, _configuration, Direction.Export);
            }

            _logger.Debug("Using Admin Account for Drive: {0}", AdminEmail);

            ServiceFactory = new GoogleServiceFactory(_configuration);
            // MaaS handling needs both the global MaaS mode and a shared drive source; a MaaS run
            // on a personal drive is treated as standard here.
            _isMaaSMigration = MigrationModeResolver.IsMaasMigrationMode && UseDomainAdmin;
            // Builds the client for the AdminEmail just chosen; CheckAndGetSharedDriveId repeats
            // this later if the acting account changes.
            InitializeGoogleDriveService(preserveUserFolderStructure);
        }

        /// <summary>
        /// Creates the Drive client for the current AdminEmail, the content exporter bound to that
        /// client, and points the import monitor's delegates at them; calling it again replaces all
        /// three, and rebuilds the orphan processor when that feature is enabled.
        /// </summary>
        private void InitializeGoogleDriveService(bool preserveUserFolderStructure)
        {
            DriveClient = ServiceFactory.Drive(AdminEmail, preserveUserFolderStructure, AdminPermissionType.Unknown);
            _driveContentProvider = new DriveFileExporter(_configuration, DriveClient, _userId, AdminEmail, preserveUserFolderStructure);

            if (_importMonitor != null)
            {
                // The monitor later pulls file streams and refreshed hashes through these
                // delegates, so they must be reassigned whenever the client changes or they would
                // keep using the old account.
                _importMonitor.SourceStreamGetter = _driveContentProvider.OpenSourceStream;
                _importMonitor.GetRefreshedFileHash = RefreshFileHash;

                if (ProcessOrphanedDocuments)
                {
                    // The orphan processor gets its own database access objects for
                    // InternalDocument and ItemResultExport, both scoped to this user id.
                    IOrphanedDocumentProcessorFactory orphanedDocumentProcessorFactory =
                        DIProvider.Resolve<IOrphanedDocumentProcessorFactory>();
                    IDbAccess orphanInternalDocumentAccess = DbAccessFactory.Create(
                        this._configuration,
                        typeof(InternalDocument),
                        this._userId);
                    IDbAccess orphanItemResultExportAccess = DbAccessFactory.Create(
                        this._configuration,
                        typeof(ItemResultExport),
                        this._userId);
                    this._orphanedDocumentProcessor = orphanedDocumentProcessorFactory.GetProcessor(
                        this._configuration,
                        this._user,
                        this._importMonitor,
                        this.Statistics,
                        this._userId,
                        orphanInternalDocumentAccess,
                        orphanItemResultExportAccess);
                }
            }
        }

        /// <summary>
        /// Standard dispose pattern: the processed-documents store is released only on an explicit
        /// dispose, and the base class is always called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    ((IDisposable)_processedDocuments)?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Requests a single item as a cheap probe that the acting account can reach Drive; with
        /// useAdmin the domain sharing policy is checked as well, which can throw.
        /// </summary>
        internal void VerifyDriveAccess(bool useAdmin)
        {
            FilesResource.ListRequest request = DriveClient.Files.List();
            request.MaxResults = 1;
            request.ExecuteWithRetry(_configuration, message: "Connecting to Google Drive");

            if (useAdmin)
            {
                CheckDomainSharingPolicy();
            }
        }

        /// <summary>
        /// Shared setup for a full export and for retries: loads failed items, checks the sharing
        /// policy, fills the user cache, records the source domains, reads the root id and, for
        /// shared drives, resolves the drive, which can change AdminEmail and rebuild the client.
        /// Returns the shared drive id, or null for personal drives.
        /// </summary>
        internal string PrepareExport()
        {
            string sharedDriveId = null;
            FailedItemsHelper.Load(_user.ImportName, MessageType.Document, _configuration, null);

            // Cloud storage imports always turn off migrating all Drive items, whatever the
            // configuration said.
            if (_configuration.IsCloudStorageImport())
            {
                _configuration.GoogleMigrateAllDriveItems = false;
            }

            CheckDomainSharingPolicy();

            // Must run before the domain union below, because UserDomains and the user and group
            // caches used for owner checks come from it.
            PrepareUserCache();

            DomainReplacer.SourceDomains.UnionWith(UserDomains);
            _logger.Debug("loading root document");

            // Deprovisioning archives keep the literal alias "root" instead of asking Drive for
            // the real root id, so later comparisons against _driveRootId match only parent ids
            // that are literally "root".
            if (_configuration.IsDeprovisioningArchive)
            {
                _driveRootId = "root";
            }
            else
            {
                _driveRootId = DriveClient.Files.Get("root").ExecuteWithRetry(_configuration, message: "Reading Root Folder").Id;
            }

            // Only shared drives resolve a drive id; the status update comes first because the
            // lookup and member export can take a while.
            if (UseDomainAdmin)
            {
                Statistics?.UpdateStatus("Resolving Shared Drive", MigrationState.InProgress);
                sharedDriveId = CheckAndGetSharedDriveId();
            }

            return sharedDriveId;
        }

        /// <summary>
        /// Runs the full export in a fixed order: prepare, build and migrate the folder tree, flush
        /// stored ids, list files, walk every folder's files, then flush stored ids again with the
        /// removed-member flag. Folders must be migrated before files so files can be linked to
        /// them.
        /// </summary>
        internal void ExportDocuments()
        {
            string sharedDriveId = PrepareExport();
            Statistics.UpdateStatus("Reading folders", MigrationState.InProgress);
            _logger.Debug("MigrateDocuments - beginning folder processing");

            // FolderUtils handles the configured top-level destination folder before any Drive
            // folder is processed.
            FolderUtils.ProcessTopLevelFolder(_configuration, _importMonitor, Statistics, _user, DocumentLocationType.GoogleDrive);
            // The folder everything hangs from: the DocumentsPath id in path mode, else the shared
            // drive id, else "root"; for example, a shared drive export with no DocumentsPath uses
            // the drive id.
            DefaultFolderName = _preserveUserFolderStructure ? _user.DocumentsPath :
                UseDomainAdmin ? sharedDriveId : "root";

            string driveName = string.Empty;

            // In path mode the configured path is fetched by id first so a wrong id fails the
            // whole export early instead of producing an empty one.
            if (_preserveUserFolderStructure)
            {
                // confirm the source document name exists, and is in the user's document path
                FilesResource.GetRequest filesGetRequest = DriveClient.Files.Get(_user.DocumentsPath);
                filesGetRequest.SupportsAllDrives = UseDomainAdmin;
                // NotFound is passed with ReturnBehaviour.Null, and the result is checked for null
                // just below.
                DriveFile result = filesGetRequest.ExecuteWithRetry(_configuration,
                    new List<HttpStatusCode> { HttpStatusCode.NotFound },
                    ReturnBehaviour.Null,
                    message: "Getting source folder id for preserving user folder structure from root");

                if (result == null)
                {
                    throw new GoogleExporterException("Documents path from command line not found: " + _user.DocumentsPath);
                }

                // For shared drives the path folder's driveId must equal the resolved shared drive
                // id; a folder from another drive or from My Drive stops the export.
                if (UseDomainAdmin && sharedDriveId != result.DriveId)
                {
                    throw new GoogleExporterException("Documents path is not in source Shared Drive");
                }

                // When the path folder itself should be exported, it is migrated as a folder
                // directly under "root" and becomes DefaultFolderName, so its contents are placed
                // beneath it.
                if (_configuration.ExportDocumentsPathFolder && _preserveUserFolderStructureRequested)
                {
                    // Uses a client for the export admin and looks the folder id up as a drive;
                    // when a drive is found, its name replaces the folder title so the exported
                    // folder carries the shared drive's name.
                    Drive teamDrive = FindDriveByName(
                        _configuration,
                        ServiceFactory.Drive(
                            _configuration.GoogleExportAdminName,
                            _preserveUserFolderStructureRequested,
                            AdminPermissionType.Unknown),
                        result.Id);
                    if (teamDrive != null)
                    {
                        driveName = teamDrive.Name;
                        result.Title = teamDrive.Name;
                    }
                    else
                    {
                        driveName = result.Title;
                    }

                    DefaultFolderName = result.Id;

                    // Registered under "root" before migration so the folder bookkeeping knows
                    // where it sits before its children arrive.
                    RegisterFile("root", string.Empty, result);
                    MigrateDocument(result, true, null);
                }
            }

            // From here shared drives always behave as path-preserving, which makes file listing
            // go by parent folder inside the drive instead of by owner.
            if (UseDomainAdmin)
            {
                _preserveUserFolderStructure = true;
            }

            string folderDisplayName = string.Empty;

            // The display name is only filled when the path folder itself was exported; otherwise
            // the tree starts with an empty display name.
            if (_configuration.ExportDocumentsPathFolder && _preserveUserFolderStructureRequested)
            {
                folderDisplayName = driveName;
            }

            // Builds the folder tree below DefaultFolderName; ProcessFolderList later reads
            // FilesByTitle keyed by parent id.
            ImportFolderTree(DefaultFolderName, folderDisplayName, true, UseDomainAdmin, sharedDriveId);

            // Orphan folders (owned by the user but outside the main tree) are only gathered in
            // owner-based mode.
            if (_configuration.GoogleMigrateOrphanedFolders && !_preserveUserFolderStructure)
            {
                _logger.Debug("Reading ORPHAN folders from Google Drive");
                LoadUserDriveFiles(AdminEmail, true);
            }

            Statistics?.UpdateStatus("Waiting on orphan checking", MigrationState.InProgress);
            _logger.Debug("Folder processing complete. Found {0} folders in total for ParentId {1}.", ProcessedFileIds.Count, DefaultFolderName);

            // Folders are only created when the collection type is Folder or Document; the orphan
            // folders gathered above are then processed from the empty parent key.
            if (_configuration.DocumentsCollectionType == DocumentCollectionType.Folder ||
                _configuration.DocumentsCollectionType == DocumentCollectionType.Document)
            {
                ProcessFolderList(DefaultFolderName);

                if (_configuration.GoogleMigrateOrphanedFolders && !_preserveUserFolderStructure)
                {
                    ProcessOrphanFolders();
                }
            }

            Statistics?.UpdateStatus("Processing DriveId Cache", MigrationState.InProgress);

            // Stored ids are flushed after folders and before files, and folder processing is then
            // switched off in the monitor so later flushes handle only documents.
            if (_importMonitor != null)
            {
                _importMonitor.ProcessStoredIds(Statistics, MessageType.Document);
                _importMonitor.ProcessFolders = false;
            }

            Statistics?.UpdateStatus("Processing Drive", MigrationState.InProgress);
            // Owner-based mode lists every non-trashed file owned by AdminEmail regardless of
            // folder; path mode lists only the direct children of DefaultFolderName, scoped to the
            // shared drive when there is one.
            if (!_preserveUserFolderStructure)
            {
                ListAndExportFiles(null, "Processing Drive Items", AdminEmail, false, false, null);
            }
            else
            {
                ListAndExportFiles(DefaultFolderName, DefaultFolderName, null, false, _preserveUserFolderStructure, sharedDriveId);
            }

            // With migrate-all on a Google Apps target, two extra passes run: every non-folder
            // item not owned by AdminEmail, then the direct children of DefaultFolderName not
            // owned by AdminEmail.
            if (!_preserveUserFolderStructure && _configuration.GoogleMigrateAllDriveItems && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps)
            {
                ListAndExportFiles(null, "Processing Drive Items", null, true, false, null);
                ListAndExportFiles(DefaultFolderName, DefaultFolderName, null, false, false, null);
            }

            // Finally walks every known folder below DefaultFolderName and lists its files; items
            // already handled above are skipped by the processed-items check in
            // ShouldBeginItemExport.
            ProcessAllChildDocuments(DefaultFolderName, string.Empty, _preserveUserFolderStructure, sharedDriveId);

            if (_importMonitor != null)
            {
                // The last flush passes whether default organizers are being removed, so the
                // monitor can account for that membership.
                _importMonitor.ProcessStoredIds(
                    Statistics,
                    MessageType.Document,
                    keyValues: new Dictionary<string, object>
                    {
                        { MigrationAttributes.RemovedMemberExists, _configuration.RemoveTeamDriveDefaultOrganizers }
                    });
            }
        }

        /// <summary>
        /// MaaS mode takes the organizer account and uses the export name as the drive id without
        /// any lookup; standard mode looks the drive up by name. The client is rebuilt afterwards
        /// because both paths change AdminEmail.
        /// </summary>
        private string CheckAndGetSharedDriveId()
        {
            string sharedDriveId;

            if (MigrationModeResolver.IsMaasMigrationMode)
            {
                sharedDriveId = HandleMaaSTeamDriveCreationAndMemberMigration();
            }
            else
            {
                sharedDriveId = HandleStandardTeamDriveCreationAndMemberMigration();
            }

            InitializeGoogleDriveService(true);

            return sharedDriveId;
        }

        /// <summary>
        /// Turns a shared drive's permissions into one InternalTeamDriveMembers record. Entries are
        /// skipped when the user is not an email, is outside the export domain (unless external
        /// members are allowed), shares a local part with another entry, or was already migrated; a
        /// failure on one entry is logged and the loop continues, and any other failure is logged
        /// without being rethrown.
        /// </summary>
        private void HandleTeamDriveMembers(PermissionList permissionList)
        {
            try
            {
                if (permissionList?.Items == null)
                {
                    return;
                }

                // The record id joins export and import names with the account separator, so it is
                // unique per pair of drives.
                InternalTeamDriveMembers members = new InternalTeamDriveMembers(_configuration, _user.ImportName)
                {
                    Id = $"{_user.ExportName}{InternalBase.AccountSeparator}{_user.ImportName}"
                };

                IEnumerable<IGrouping<string, string>> nameParts = permissionList.Items.Select(permission => StringUtil.GetEmailNamePart(permission.EmailAddress)).GroupBy(part => part);

                _logger.Debug("Exporting Team Drive ACLS.");

                // Results are collected and written only after members.Save, so success results
                // are not recorded for members that never reached the store.
                Dictionary<string, string> resultsToSave = [];
                for (int permissionItemIndex = 0; permissionItemIndex < permissionList.Items.Count; permissionItemIndex++)
                {
                    PermissionRecord permissionListItem = null;
                    try
                    {
                        Permission permission = permissionList.Items[permissionItemIndex];

                        permissionListItem = GoogleDrivePermissionsHelper.ToPermissionRecord(permission, permissionItemIndex);

                        string name = StringUtil.GetEmailNamePart(permissionListItem.User);

                        if (!StringUtil.IsValidEmail(permissionListItem.User))
                        {
                            _logger.Warn("Found a member who is not an email: \"{0}\". Skipping.", permissionListItem.User);
                            continue;
                        }

                        string domain = StringUtil.GetEmailDomainPart(permissionListItem.User);

                        // The domain comparison ignores case; with
                        // MigrateExternalSharedDriveMembers on, every domain passes.
                        if (!_configuration.MigrateExternalSharedDriveMembers && !string.Equals(_configuration.ExportDomain, domain, StringComparison.InvariantCultureIgnoreCase))
                        {
                            _logger.Warn("Skipping {0} in external domain: {1}", permissionListItem.User, domain);
                            continue;
                        }

                        // The source id is the team drive ACL prefix followed by the user id, the
                        // account separator and the member email; it is used for both the history
                        // check and the success result.
                        string sourceId = MigrationPrefix.TeamDriveAcl + _userId + InternalBase.AccountSeparator + permissionListItem.User;
                        bool skip = nameParts.Any(part => string.Equals(part.Key, name, StringComparison.InvariantCultureIgnoreCase) && part.Count() > 1);

                        if (skip)
                        {
                            _logger.Warn("Skipping \"{0}\" due to duplicate name. Unable to distinguish in Drive reporting.", name);
                            continue;
                        }

                        // Members already in the migration history get an already-migrated result
                        // and are not added again.
                        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, sourceId))
                        {
                            _logger.Trace("Skipping Previously Imported {0}", sourceId);

                            ItemResult.SaveAlreadyMigratedResult(_configuration, Statistics, sourceId, _userId, MessageType.TeamDriveAcl);
                            continue;
                        }

                        members.AddMember(permissionListItem.User, permissionListItem.Role, permissionListItem.Scope);
                        _logger.Trace("Found Team Drive ACL: {0} that is ExternalUser: {1} with Role {2}.", permissionListItem.User, permissionListItem.Role, permissionListItem.Scope);

                        // The Google role is kept so it can be embedded in the membership result
                        // message written after the save.
                        resultsToSave.Add(sourceId, permission.Role);
                    }
                    catch (Exception ex)
                    {
                        if (permissionListItem != null)
                        {
                            _logger.Error(ex, "Error adding a Team Drive ACL entry {0} Permission Type: {1} Role: {2}", new object[] { permissionListItem.User, permissionListItem.Role, permissionListItem.Scope });
                        }
                        else
                        {
                            _logger.Error(ex, "Unhandled Error adding a Team Drive ACL entry");
                        }
                    }
                }

                members.Save();

                foreach (KeyValuePair<string, string> pair in resultsToSave)
                {
                    ItemResult.SaveOtherExportResult(_configuration, Statistics, pair.Key, _userId, MigrationPrefix.ApiProcessedMembership + pair.Value + MigrationSuffix.MembershipProcessed, null, ItemResult.RESULT_SUCCESS);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Generic exception during Team Drive ACL Export.");
            }
        }

        /// <summary>
        /// Orphan folders are stored under the empty parent key, so this walks them and their child
        /// folders the same way as the main tree.
        /// </summary>
        private void ProcessOrphanFolders()
        {
            _logger.Debug("Processing orphan folders");
            ProcessFolderList(string.Empty);
        }

        /// <summary>
        /// Only checked for Google Apps targets with the check enabled; shared drive exports read
        /// the policy through the export admin, and a policy of "disallowed" or "incomingOnly"
        /// aborts the export.
        /// </summary>
        private void CheckDomainSharingPolicy()
        {
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps && _configuration.GoogleCheckDomainSharing)
            {
                About about = UseDomainAdmin
                    ? ServiceFactory.Drive(_configuration.GoogleExportAdminName, true, AdminPermissionType.Unknown).About.Get().ExecuteWithRetry(_configuration, message: "Reading domain sharing policy")
                    : DriveClient.About.Get().ExecuteWithRetry(_configuration, message: "Reading domain sharing policy");

                if (about.DomainSharingPolicy.Equals("disallowed") || about.DomainSharingPolicy.Equals("incomingOnly"))
                {
                    throw new DocumentExporterException("The domain sharing policy does not allow sharing documents outside the domain");
                }
            }
        }

        /// <summary>
        /// True when any owner is the account the request was authenticated as, that is, the
        /// current acting account.
        /// </summary>
        private static bool IsFileOwnedByMigratingUser(DriveFile file) => file.Owners.Any(owner => owner.IsAuthenticatedUser == true);

        /// <summary>
        /// Migrates the child folders of parentId level by level: a level's folders run in parallel
        /// up to DocumentsThreadCount, and only after they all finish does it descend into each
        /// accepted folder, so a parent is always queued before its children. A folder failure is
        /// rethrown by MigrateDocument and surfaces from Parallel.ForEach as an AggregateException.
        /// </summary>
        private void ProcessFolderList(string parentId)
        {
            if (FilesByTitle.ContainsKey(parentId))
            {
                List<DriveFile> folders = FilesByTitle[parentId];
                // A concurrent set because the parallel workers add to it at the same time; only
                // folders MigrateDocument accepted are descended into, so skipped or filtered
                // folders hide their subtree.
                ConcurrentHashSet<string> childIds = new ConcurrentHashSet<string>();

                Parallel.ForEach(
                    folders,
                    new ParallelOptions { MaxDegreeOfParallelism = _configuration.DocumentsThreadCount },
                    folder =>
                    {
                        _logger.Debug("Processing folder {0} - {1}", folder.Title, folder.Id);

                        if (MigrateDocument(folder, true, null))
                        {
                            childIds.Add(folder.Id);
                        }
                    });

                foreach (string childId in childIds)
                {
                    _logger.Debug("Processing child folders of {0}", childId);
                    ProcessFolderList(childId);
                }
            }
        }

        /// <summary>
        /// Depth-first walk over the known folder tree that lists and exports the files of each
        /// folder when allowed, then always recurses into its child folders, even when that
        /// folder's own files were not listed.
        /// </summary>
        private void ProcessAllChildDocuments(string parentId, string folderDescription, bool preserveUserFolderStructure, string sharedDriveId)
        {
            if (FilesByTitle.ContainsKey(parentId))
            {
                foreach (DriveFile folder in FilesByTitle[parentId])
                {
                    // Reads as (non-owned contents allowed or drive-to-drive) on a Google Apps
                    // target, or a shared drive export, or a folder owned by the acting account;
                    // any one of the three lets the folder's files be listed.
                    if ((_configuration.GoogleMigrateNonOwnedFolderContents || _isGoogleDriveToGoogleDrive) && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps
                        || UseDomainAdmin
                        || IsFileOwnedByMigratingUser(folder))
                    {
                        ListAndExportFiles(folder.Id, folderDescription, null, false, preserveUserFolderStructure, sharedDriveId);
                    }

                    ProcessAllChildDocuments(folder.Id, folderDescription, preserveUserFolderStructure, sharedDriveId);
                }
            }
        }

        /// <summary>
        /// Lists non-trashed items page by page with a Drive v2 query and sends each kept item to
        /// MigrateDocument. For example parentId "abc", owner-based mode, no account and admin
        /// "a@x" give the query "trashed = false  and 'abc' in parents and 'a@x' not in owners".
        /// </summary>
        internal void ListAndExportFiles(string parentId, string folderDescription, string googleAccountToCheck, bool migrateAllDrives, bool preserveUserFolderStructure, string sharedDriveId)
        {
            FilesResource.ListRequest request = DriveClient.Files.List();
            request.MaxResults = _configuration.ExportGoogleDriveMaxItems;
            request.Fields = "nextPageToken,items";
            request.Q = "trashed = false ";
            request.SupportsAllDrives = UseDomainAdmin;
            request.IncludeItemsFromAllDrives = UseDomainAdmin;
            // Shared drive exports search the single drive given by sharedDriveId; personal drives
            // leave corpora and drive id unset.
            request.Corpora = UseDomainAdmin ? "drive" : null;
            request.DriveId = UseDomainAdmin ? sharedDriveId : null;

            if (parentId != null)
            {
                request.Q += string.Format(" and '{0}' in parents", parentId);
            }

            // Owner filtering applies only outside path mode: a given account keeps items it owns,
            // and no account keeps items AdminEmail does not own.
            if (!preserveUserFolderStructure)
            {
                if (googleAccountToCheck != null)
                {
                    // protect against injection attack in q-function
                    request.Q += string.Format(" and '{0}' in owners", HttpUtility.HtmlEncode(googleAccountToCheck));
                }
                else
                {
                    request.Q += string.Format(" and '{0}' not in owners", HttpUtility.HtmlEncode(AdminEmail));
                }
            }

            // The all-drives pass leaves folders out, since folders come from the folder tree.
            if (migrateAllDrives)
            {
                request.Q += " and not mimeType = 'application/vnd.google-apps.folder' ";
            }

            // In deprovisioning mode the configured query is combined with everything built so
            // far, and the trashed condition is repeated after it.
            if (_configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(_configuration.Deprovisioning.GoogleDriveApiQuery))
            {
                _logger.Trace("Using Query: {0}", _configuration.Deprovisioning.GoogleDriveApiQuery);
                request.Q = "(" + request.Q + ") and (" + _configuration.Deprovisioning.GoogleDriveApiQuery + ") and trashed = false ";
            }

            _logger.Debug("Beginning find all files to migrate for {0}. Query = {1}.", folderDescription, request.Q);

            // A null page ends the loop; an empty page still advances the token, and continue
            // inside do-while jumps to the condition, so the next page is fetched.
            do
            {
                FileList folderList = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, message: "Finding documents to migrate");

                if (folderList == null)
                {
                    break;
                }

                request.PageToken = folderList.NextPageToken;

                if (folderList.Items == null || !folderList.Items.Any())
                {
                    continue;
                }

                _logger.Debug("Found {0} child folders for {1} - ParentID: {2}.", folderList.Items.Count, folderDescription, parentId);

                foreach (DriveFile folder in folderList.Items)
                {
                    // Items with the drive root among their parents are left out of this listing.
                    if (folder.Parents.FirstOrDefault(p => _driveRootId.Equals(p.Id)) != null)
                    {
                        continue;
                    }

                    // Items flagged as trashed in their labels are skipped as well as being
                    // excluded by the query.
                    if (folder.Labels != null && folder.Labels.Trashed != null && folder.Labels.Trashed.Value)
                    {
                        continue;
                    }

                    // Deprovision - skip anything in excluded parents.
                    if (_configuration.IsDeprovisioningMode && _excludedIds.Count > 0 && folder != null && folder.Parents?.Count > 0 && !string.IsNullOrEmpty(folder.Parents.FirstOrDefault(p => _excludedIds.Any(i => string.Compare(i, p?.Id, StringComparison.InvariantCultureIgnoreCase) == 0))?.Id))
                    {
                        _logger.Trace("Skipping {0} as requested due to an ancestry of excluded ids", folder?.Title);
                        continue;
                    }

                    // For personal Google Apps exports, an item that is not eligible on its own
                    // first has its parent chain queued, so its folders exist before the item is
                    // migrated.
                    if (!UseDomainAdmin && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps && !IsFileEligible(folder))
                    {
                        FindAllParentFolders(folder);
                    }

                    // The result is ignored: skipped, already processed and failed files are all
                    // just passed over here.
                    MigrateDocument(folder, false, null);
                }
            } while (!string.IsNullOrEmpty(request.PageToken));
        }

        // Ensure that every parent folder is known to us, and all parents are queued for processing, recursively
        private void FindAllParentFolders(DriveFile folder)
        {
            // Parents that are empty, already processed, or the root or configured destination
            // need no work; the others are fetched, checked for ownership, migrated as folders and
            // then walked upward in turn.
            foreach (ParentReference parent in folder.Parents)
            {
                if (string.IsNullOrEmpty(parent.Id) || ProcessedFileIds.ContainsKey(parent.Id) ||
                    IsAtConfiguredPostMigratedDestination(parent))
                {
                    // nothing to do, this one is handled
                    continue;
                }

                DriveFile parentFile = GetFileById(parent.Id, true, FileDetailFields);

                if (parentFile == null)
                {
                    _logger.Warn("ParentFolder {0} for {1} does not exist. Skipping.", parent.Id, folder.Title);
                    continue;
                }

                // A parent owned by someone else is skipped when its owner cannot be resolved or
                // is itself a user found in the configuration; only parents owned by an unresolved
                // non-project address continue.
                if (!IsFileOwnedByMigratingUser(parentFile))
                {
                    string parentOwnerEmail = ResolveOwnerEmail(parentFile);

                    if (string.IsNullOrEmpty(parentOwnerEmail) || _configuration.LocateUserFromExportName(parentOwnerEmail) != null)
                    {
                        _logger.Debug("Skipping Parent Folder Owned By Somebody Else");
                        continue;
                    }
                }

                // MigrateDocument returns false when the folder was filtered or already processed,
                // and the walk stops there instead of climbing further.
                if (!MigrateDocument(parentFile, true, null))
                {
                    _logger.Debug("Skipping Parent Folder - Already queued - {0}", parent.Id, folder.Title);
                    continue;
                }

                // Recorded so later walks stop at this parent; the recursion then climbs from the
                // parent's own parents.
                ProcessedFileIds.Add(parent.Id, string.Empty);
                FindAllParentFolders(parentFile);
            }
        }

        /// <summary>
        /// True for the drive root (IsRoot set, the "root" alias or the root id read in
        /// PrepareExport) and for DefaultFolderName; for example with DefaultFolderName "abc" a
        /// parent "abc" returns true and any other non-root id returns false.
        /// </summary>
        private bool IsAtConfiguredPostMigratedDestination(ParentReference parent)
        {
            if (parent.IsRoot != true)
            {
                if (!"root".Equals(parent.Id) && !_driveRootId.Equals(parent.Id))
                {
                    return DefaultFolderName.Equals(parent.Id);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads every comment and its replies for a file through the given service. It returns an
        /// empty list when comment export is off, the target is not Google Apps or the MIME type is
        /// skipped; a bad comment is logged and dropped, and a listing failure returns whatever was
        /// collected before it.
        /// </summary>
        private List<DocumentComment> ReadCommentsFromFileGetRequest(InternalDocument internalDocument, DriveService driveService)
        {
            if (internalDocument == null)
            {
                throw new ArgumentNullException(nameof(internalDocument));
            }

            if (driveService == null)
            {
                throw new ArgumentNullException(nameof(driveService));
            }

            if (!_configuration.GoogleExportDriveFileComments
                || _configuration.MigrationPlatformImport != MigrationPlatformImport.GoogleApps)
            {
                return [];
            }

            if (SkippedFileTypes.Contains(internalDocument.MimeType))
            {
                return [];
            }

            _logger.Debug("Reading comments from {0} - {1}", internalDocument.Id, internalDocument.Title);

            List<DocumentComment> comments = [];

            try
            {
                // OriginalLocation holds the Drive file id, so the comments are listed for the
                // source file itself.
                CommentsResource.ListRequest request = driveService.Comments.List(internalDocument.OriginalLocation);
                request.MaxResults = _configuration.GoogleExportDriveCommentsMaxItems;

                CommentList result;
                do
                {
                    result = request.ExecuteWithRetry(_configuration, message: "Comments list");

                    if (result != null)
                    {
                        request.PageToken = result.NextPageToken;
                        if (result.Items != null && result.Items.Any())
                        {
                            foreach (Comment comment in result.Items)
                            {
                                try
                                {
                                    if (comment != null)
                                    {
                                        // Missing created or modified dates fall back to the epoch
                                        // instead of leaving the fields unset.
                                        DocumentComment documentComment = new DocumentComment
                                        {
                                            Anchor = comment.Anchor,
                                            Author = new DocumentCommentUser
                                            {
                                                DisplayName = comment.Author.DisplayName,
                                                EmailAddress = GetNonAclUserEmail(comment.Author, true, internalDocument),
                                            },
                                            CommentId = comment.CommentId,
                                            Content = comment.Content,
                                            CreatedDate = comment.CreatedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                                            ModifiedDate = comment.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                                            Replies =
                                            [],
                                            Status = comment.Status,
                                            Context = comment.Context == null ? null : new ContextData()
                                            {
                                                Type = comment.Context.Type,
                                                Value = comment.Context.Value
                                            }
                                        };

                                        if (comment.Replies != null && comment.Replies.Count > 0)
                                        {
                                            foreach (CommentReply reply in comment.Replies)
                                            {
                                                documentComment.Replies.Add(new DocumentCommentReply
                                                {
                                                    Author = new DocumentCommentUser
                                                    {
                                                        DisplayName = reply.Author.DisplayName,
                                                        EmailAddress = GetNonAclUserEmail(reply.Author, false, internalDocument),
                                                    },
                                                    ReplyId = reply.ReplyId,
                                                    Content = reply.Content,
                                                    CreatedDate = reply.CreatedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                                                    ModifiedDate = reply.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                                                    Verb = reply.Verb,
                                                });
                                            }
                                        }

                                        comments.Add(documentComment);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // One malformed comment, for example one whose author is null,
                                    // is dropped without losing the rest of the page.
                                    _logger.Warn(ex, "Can't process comment. Skip it. Error message: {0}", [ex.Message]);
                                }
                            }
                        }
                    }
                    else
                    {
                        // No more results
                        request.PageToken = null;
                    }
                }
                while (!string.IsNullOrEmpty(request.PageToken));
            }
            catch (Exception ex)
            {
                // Comments gathered on earlier pages are still returned after this warning.
                _logger.Warn(ex, "There may not be any comments. Error message: {0}", [ex.Message]);
            }

            return comments;
        }

        /// <summary>
        /// Resolves a comment or reply author to an email in this order: no author or no display
        /// name gives null; a valid email is used directly; then a unique display-name match in the
        /// document's ACL; then the reversed user map; then the reversed group map; otherwise null.
        /// </summary>
        private string GetNonAclUserEmail(
            DriveUser user,
            bool isComment,
            InternalDocument internalDocument)
        {
            string getLog = isComment ? "comment" : "reply";

            if (user == null || string.IsNullOrEmpty(user.DisplayName))
            {
                _logger.Debug("Can't read display name. Skip it as {0}.", getLog);
                return null;
            }

            if (StringUtil.IsValidEmail(user.EmailAddress))
            {
                return user.EmailAddress;
            }

            //Cannot search by name, other than folders, so only search aclItemList
            //(read by Permissions#list) if internalDocument is either "application/vnd.google-apps.spreadsheet", "gap-xpable" or "gap-presentable".
            if (internalDocument.AclList != null && internalDocument.AclList.Count > 0)
            {
                // When two ACL entries share the display name, no email is picked from the ACL and
                // the lookup falls through to the user and group maps.
                IEnumerable<AclItem> validUserAcls = internalDocument.AclList.Where(p => p.UserDisplayName == user.DisplayName);

                int userCount = validUserAcls?.Count() ?? 0;

                if (userCount > 1)
                {
                    _logger.Debug("{0} Users found with displayName \"{1}\". Cannot obtain the correct email", userCount, user.DisplayName);
                }

                if (userCount == 1)
                {
                    return validUserAcls.FirstOrDefault()?.User;
                }
            }

            if (ReversedUsers != null && !string.IsNullOrEmpty(user.DisplayName)
                                      && ReversedUsers.ContainsKey(user.DisplayName))
            {
                string email = ReversedUsers[user.DisplayName];
                _logger.Debug("Found email address in Admin API for commentor {0}. Using email: {1}", email, user.DisplayName);
                return email;
            }

            if (ReversedGroups != null && !string.IsNullOrEmpty(user.DisplayName)
                                       && ReversedGroups.ContainsKey(user.DisplayName))
            {
                string email = ReversedGroups[user.DisplayName];
                _logger.Debug("Found email address in contacts for commentor {0}. Using email: {1}", email, user.DisplayName);
                return email;
            }

            return null;
        }

        /// <summary>
        /// Only folders in deprovisioning mode are checked; a match returns true so MigrateDocument
        /// skips the folder, and its id is kept so ListAndExportFiles also skips the items directly
        /// inside it.
        /// </summary>
        private bool IsExcludedDeprovisionFolder(DriveFile file, bool isFolder)
        {
            bool excluded = false;

            if (isFolder && _configuration.IsDeprovisioningMode)
            {
                if (_configuration.Deprovisioning.ExcludedDriveFolders?.Count > 0)
                {
                    _logger.Trace("Checking folder {0} - {1} against the excluded folders", file.Title, file.Id);

                    // Trimmed title against each configured name, ignoring case; for example a
                    // folder titled " Archive " matches the configured name "archive".
                    if (_configuration.Deprovisioning.ExcludedDriveFolders.Any(folderName => string.Compare(folderName, file.Title?.Trim(), StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        if (!_excludedIds.Contains(file.Title?.Trim()))
                        {
                            _excludedIds.Add(file.Id);
                            _logger.Trace("Excluding folder {0} and its contents", file.Title);
                        }

                        excluded = true;
                    }
                }
            }

            return excluded;
        }

        /// <summary>
        /// Turns one Drive item into a saved InternalDocument with its result. It returns false
        /// when the item is filtered, already processed, restricted or skipped for ownership, and
        /// true once it was saved or failed as a file; folder failures, thread-join timeouts and
        /// inner FailMigrationException are rethrown.
        /// </summary>
        private bool MigrateDocument(DriveFile file, bool isFolder, string fileHash)
        {
            if (MimeTypesHelper.IsUnmigratableGoogleMimeTypes(file.MimeType, _configuration.MigrationPlatformImport))
            {
                _logger.Warn("Can't convert MimeType: {0} - {1}. Skip this file/folder", file.MimeType, file.Title);
                return false;
            }

            if (PlatformHelper.ShortcutFileMigrationNotSupported(file.MimeType, _configuration))
            {
                _logger.Warn("Shortcuts are not supported as a source for type: {0} with file dd: {1} - IsDeprovisioningMode: {2}",
                    file.Title, _configuration.IsDeprovisioningMode);

                return false;
            }

            if (IsExcludedDeprovisionFolder(file, isFolder))
            {
                return false;
            }

            // Where the target cannot take slashes, the title is changed on the DriveFile itself,
            // so every later use sees it; for example "Q1/Q2" becomes "Q1-Q2".
            if (PlatformHelper.DocumentForwardSlashNotSupported(_configuration))
            {
                file.Title = string.IsNullOrEmpty(file.Title) ? file.Title : file.Title.Replace('/', '-');
            }

            // The item key is the Drive id, the account separator and the user id, so the same
            // file migrated for two users gets two keys.
            string itemKey = file.Id + InternalBase.AccountSeparator + _userId;

            // The failed-items filter applies only to files; folders always go on, since their
            // children depend on them.
            if (!isFolder && !FailedItemsHelper.ShouldMigrateFile(itemKey))
            {
                return false;
            }

            DocumentFilterModel model = DocumentFilter.GetDocumentToFilter(
                itemKey,
                _user.ImportName,
                isFolder,
                file.Title,
                file.CreatedDateDateTimeOffset?.UtcDateTime,
                file.ModifiedDateDateTimeOffset?.UtcDateTime,
                file.MimeType);

            // Configured document rules can drop the item by name, dates, MIME type or folder flag
            // before any Drive call is made.
            if (!DocumentFilter.CheckDocumentRules(_configuration, model))
            {
                return false;
            }

            // A hash passed by the caller (from shortcut resolution) is reused; otherwise it is
            // computed from the file.
            fileHash = fileHash ?? DriveFileHasher.ComputeFileHash(file);

            bool shouldForceRemigration = false;

            // Callout: isFolder doesn't specifically mean a folder
            //          it can mean to migrate the folder with or without the content
            bool? shouldBeginMigrationProcess = ShouldBeginItemExport(file, itemKey, isFolder, fileHash);

            // Null from ShouldBeginItemExport means force a remigration; false means skip, except
            // for shortcuts, which go on so ResolveShortcutDetails can decide. The call has
            // already marked the key as processed.
            if (!shouldBeginMigrationProcess.HasValue)
            {
                shouldForceRemigration = true;
            }
            else if (!shouldBeginMigrationProcess.Value && file.MimeType != MimeTypes.GoogleShortcut)
            {
                return false;
            }

            // The result is created before the try so the catch blocks can record a failure on it.
            ItemResultExport result = ItemExporterBase.GetItemResultExport(_configuration, itemKey, _userId, MessageType.Document);
            result.Details = GetLogLineForDriveItemExport(file, isFolder);
            // Only files get a retry record, built from the Drive id, so a failed file can be
            // fetched again by RetryFailedItem.
            result.FailedItem = isFolder
                ? null
                : _failedItemManager.CreateFailedItemRetry(
                    _configuration,
                    _userId,
                    itemKey,
                    MessageType.Document,
                    GoogleFailedItemHelper.CreateDocumentDictionary(file.Id),
                    _user.ExportName);

            try
            {
                _logger.Debug(
                    "Migrating a new {0} to be imported as {1}: {2} {3}",
                    isFolder ? "Folder" : "File",
                    file.Title,
                    file.Id);

                // Missing dates fall back to the epoch, and files take their name from GetFileName
                // while folders use the title.
                InternalDocument internalDocument = new InternalDocument(_configuration, _userId, null)
                {
                    Id = itemKey,
                    OriginalLocation = file.Id,
                    OriginalUriLocation = string.Format("https://drive.google.com/open?id={0}", file.Id),
                    Hash = fileHash,
                    Description = file.Description ?? string.Empty,
                    IsFolder = isFolder,
                    Title = file.Title,
                    FileBytes = [],
                    MimeType = file.MimeType,
                    LastModified = file.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                    Created = file.CreatedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                    IsStarred = file.Labels?.Starred ?? false,
                    WritersCanInvite = file.WritersCanShare ?? false,
                    IsGoogleDocument = true,
                    IsRestricted = file.Labels?.Restricted ?? false,
                    ForceRemigration = shouldForceRemigration,
                    FileName = isFolder ? file.Title : GetFileName(file),
                    FileSize = file.FileSize.GetValueOrDefault(),
                    IsTeamDriveItem = UseDomainAdmin,
                    SourceContentHash = file.Md5Checksum ?? string.Empty,
                    TargetFileId = file.ShortcutDetails?.TargetId ?? string.Empty,
                    TargetFileMimeType = file.ShortcutDetails?.TargetMimeType ?? string.Empty,
                    FailedItemRetry = result.FailedItem
                };

                // Non-Google targets need a download URL for file content; when none is found, app
                // scripts pass without content, deprovisioning skips the item, and everything else
                // throws and is recorded as a file failure.
                if (!isFolder && !PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
                {
                    internalDocument.StreamLocation = DriveFileExporter.GetDownloadUrl(file);
                    _logger.Debug("retrieving stream for {0} from {1}", file.Id, internalDocument.StreamLocation);

                    if (string.IsNullOrEmpty(internalDocument.StreamLocation))
                    {
                        if (file.MimeType.Equals(MimeTypes.GoogleScript))
                        {
                            _logger.Trace("Not resolving content for app scripts: {0} - {1}", file.Title, file.Id);
                        }
                        else
                        {
                            if (_configuration.IsDeprovisioningMode)
                            {
                                _logger.Trace("Not migrating content for {0} - {1} - {2}. not resolving contentstream.", file.Title, file.Id, file.MimeType);
                                return false;
                            }

                            throw new DocumentExporterException("Failed to resolve/export/translate downloading of " + file.Title + " getting file download url " + file.MimeType);
                        }
                    }
                }

                // The extension comes from the name just chosen, so it follows any extension
                // GetFileName appended.
                internalDocument.Extension = StringUtil.GetExtensionSafe(internalDocument.FileName);

                string itemAddress = null;

                // ACLs are read for every file, for folders only when migrating all items or in
                // MaaS; other folders get a single owner entry for AdminEmail in the else branch.
                if (_configuration.GoogleMigrateAllDriveItems || !isFolder || _isMaaSMigration)
                {
                    itemAddress = ResolveOwnerEmail(file);

                    List<AclItem> aclItems = null;
                    List<string> unknownPermissionIds = new List<string>();

                    // When the owner is unknown or the source is a shared drive, ACLs are read
                    // through the acting account; itemAddress and unknownPermissionIds are passed
                    // by reference and can be updated by the reader.
                    if (string.IsNullOrEmpty(itemAddress) || UseDomainAdmin)
                    {
                        _logger.Debug("Migrating item to {0}. Item Title: {1} Item Id: {2}", AdminEmail, file.Title, file.Id);

                        DriveService driveService = ServiceFactory.Drive(
                            AdminEmail,
                            true,
                            AdminPermissionType.Unknown);

                        aclItems = AclReader.ReadAcl(driveService, file.Id, ref itemAddress, ref unknownPermissionIds, UseDomainAdmin, _isMaaSMigration);
                    }

                    internalDocument.UnknownPermissionIds = unknownPermissionIds;

                    // On shared drives the ACLs go onto the document unless ignored by
                    // configuration, and ownership moves to the acting account only when it is
                    // listed with the "owner" role.
                    if (UseDomainAdmin)
                    {
                        if (_configuration.GoogleIgnoreSharedDriveFileAcls)
                        {
                            string type = isFolder ? "folder" : "file";
                            _logger.Debug("Skipping acls for shared drive {0} {1} {2}", type, file.Title, file.Id);
                        }
                        else
                        {
                            internalDocument.AclList = aclItems;
                        }

                        AclItem foundACI = aclItems.FirstOrDefault(p => AdminEmail.Equals(p.User));

                        if (foundACI != null && "owner".Equals(foundACI.Role))
                        {
                            itemAddress = AdminEmail;
                            SetDocumentOwnership(internalDocument, null, itemAddress);
                        }

                        // In MaaS mode everything is treated as in-domain and owned, with the
                        // configured organizer recorded as owner.
                        if (_isMaaSMigration)
                        {
                            internalDocument.IsOwnDomain = true;
                            internalDocument.IsOwnDocument = true;

                            // if the previous owner is removed before the scope change then use to track default organizer so that it can be migrated after scope change using access token
                            internalDocument.OwnerEmail = _configuration.MaasSettings.TeamDriveOrganizerEmail;
                        }
                    }
                    else if (!string.IsNullOrEmpty(itemAddress))
                    {
                        // Owner found on a personal drive: ownership and domain are set from the
                        // file's first owner before deciding which account reads the ACL.
                        _logger.Debug("Drive item '{0}' OWNED by '{1}'. Drive Title: '{2}' Drive Id: {3}", itemAddress, file.Title, file.Id);
                        SetDocumentOwnership(internalDocument, file, itemAddress);

                        // The acting account reads the ACL when the item is its own, the owner is
                        // outside our domains, the owner is a group, or the owner is not a cached
                        // user; only a known in-domain user who is not the acting account is
                        // impersonated below.
                        if (internalDocument.IsOwnDocument || !internalDocument.IsOwnDomain || CachedGroups.ContainsKey(itemAddress.ToLowerInvariant())
                            || !CachedUsers.ContainsKey(itemAddress.ToLowerInvariant()))
                        {
                            if (internalDocument.IsOwnDocument)
                            {
                                _logger.Debug("Reading acl list with account {0} for {1} - {2}", AdminEmail, file.Title, file.Id);
                            }
                            else
                            {
                                _logger.Warn("Acl List for Candidate File Title: '{0}' Id: {1}, getting from member address {2}", file.Title, file.Id, itemAddress);
                                _logger.Debug("Owner {0} is a known user: {1}", itemAddress, CachedUsers.ContainsKey(itemAddress.ToLowerInvariant()));
                                _logger.Debug("Owner {0} is a known group: {1}", itemAddress, CachedGroups.ContainsKey(itemAddress.ToLowerInvariant()));
                                _logger.Debug("Item {0} - {1} is owned outside our domains: {2}", file.Title, file.Id, !internalDocument.IsOwnDomain);
                            }

                            // ACLs already read through the acting account above are reused
                            // instead of being read again.
                            if (aclItems == null)
                            {
                                aclItems = GetFileAclAndUpdateOwnership(file, ref itemAddress, UseDomainAdmin);
                            }

                            internalDocument.AclList.AddRange(aclItems);
                        }
                        else
                        {
                            // Reads the ACL as the owner. On 401 or 403 a folder falls back to the
                            // acting account while a file fails with a GoogleExporterException;
                            // other API errors are rethrown as they are.
                            try
                            {
                                internalDocument.AclList.AddRange(
                                    AclReader.ReadAcl(
                                        ServiceFactory.Drive(itemAddress, true, AdminPermissionType.Unknown),
                                        file.Id,
                                        ref itemAddress,
                                        UseDomainAdmin));
                            }
                            catch (GoogleApiException ex)
                            {
                                if (ex.HttpStatusCode == HttpStatusCode.Unauthorized || ex.HttpStatusCode == HttpStatusCode.Forbidden)
                                {
                                    if (isFolder)
                                    {
                                        _logger.Warn(
                                            "Folder ACL for {0} {1} {2} not obtained -- switching to use the {3} user to migrate metadata",
                                            new object[] { itemAddress, file.Title, file.Id, AdminEmail });
                                        internalDocument.AclList.AddRange(GetFileAclAndUpdateOwnership(file, ref itemAddress, UseDomainAdmin));
                                    }
                                    else
                                    {
                                        throw new GoogleExporterException("Access ex- Cannot get other files acls " + ex.Message);
                                    }
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No owner could be found at all, so the acting account is recorded as
                        // sole owner.
                        _logger.Debug("No owner information returned - probably {0} {1} - {2}", file.Title, file.Id, AdminEmail);
                        itemAddress = AdminEmail;

                        internalDocument.AclList.Add(
                            new AclItem
                            {
                                Role = "owner",
                                Scope = GoogleDriveAclReader.DriveAclScopeUser,
                                User = AdminEmail
                            });
                    }

                    // With listed-users-only on a personal drive, an owner not found in the
                    // configuration means the file is skipped, while a folder is kept, taken over
                    // by AdminEmail, and stripped of user-scope entries for people not in the
                    // configuration.
                    if (_configuration.GoogleMigrateItemsFromListedUsers
                        && !UseDomainAdmin
                        && _configuration.LocateUserFromExportName(itemAddress) == null)
                    {
                        _logger.Debug("Skipping Document Owned By User {0} that is not in our project: {1} - {2}", itemAddress, file.Id);

                        if (isFolder)
                        {
                            internalDocument.IsOwnDomain = true;
                            internalDocument.IsOwnDocument = true;
                            internalDocument.OwnerEmail = AdminEmail;

                            List<AclItem> aclItemList = [];

                            foreach (AclItem aclItem in internalDocument.AclList)
                            {
                                if (aclItem.Scope == GoogleDriveAclReader.DriveAclScopeUser
                                    && _configuration.LocateUserFromExportName(aclItem.User) == null)
                                {
                                    aclItemList.Add(aclItem);
                                }
                            }

                            // Except removes every entry that was collected as a non-project user.
                            internalDocument.AclList = internalDocument.AclList.Except(aclItemList).ToList();
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // Folders that skipped ACL reading get just AdminEmail as owner, so they still
                    // import with an owner.
                    internalDocument.AclList.Add(
                        new AclItem
                        {
                            Role = "owner",
                            Scope = GoogleDriveAclReader.DriveAclScopeUser,
                            User = AdminEmail
                        });
                }

                // Items the account does not own are only kept as owned by others when migrating
                // all items to a Google Apps target; otherwise folders are taken over by
                // AdminEmail (with ACLs cleared unless MaaS) and files are skipped.
                if (!internalDocument.IsOwnDocument && (!_configuration.GoogleMigrateAllDriveItems
                    || _configuration.MigrationPlatformImport != MigrationPlatformImport.GoogleApps))
                {
                    if (isFolder)
                    {
                        internalDocument.IsOwnDomain = true;
                        internalDocument.IsOwnDocument = true;
                        internalDocument.OwnerEmail = AdminEmail;

                        if (!_isMaaSMigration)
                        {
                            internalDocument.AclList = [];
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                result.Details = GetLogLineForDriveItemExport(file, isFolder);

                // An owner outside our domains means files are skipped, while folders are taken
                // over by AdminEmail and keep only ACL entries without a user or inside our
                // domains.
                if (!internalDocument.IsOwnDomain)
                {
                    if (isFolder)
                    {
                        internalDocument.IsOwnDomain = true;
                        internalDocument.IsOwnDocument = true;
                        internalDocument.OwnerEmail = AdminEmail;
                        FilterExternalOwners(internalDocument);
                        _logger.Debug("Migrating folder {0} {1} with owner being {2}", file.Title, file.Id);
                    }
                    else
                    {
                        _logger.Debug("Migrating non-US domain other-user file {0} {1} - skipping", file.Title, file.Id);
                        return false;
                    }
                }

                // process the list of parents and get the drive file paths attached.
                GetParentPathAndParentNameForExportItem(file, out string firstParentId, out string firstParentName);

                internalDocument.FolderNames =
                    InternalDocument.SetFolderNames(
                        _configuration,
                        new List<string>() { firstParentName ?? string.Empty },
                        _user);

                // Team drive items get exactly one parent: the shallowest known parent, or "root"
                // when none is known.
                if (_user.ObjectType == UserType.TeamDrive)
                {
                    _logger.Debug("Migrate: {0} to relative path {1}", file.Title, firstParentId ?? "root");
                    internalDocument.ParentFolders.Add(firstParentId ?? "root");
                }
                else
                {
                    // Use our knowledge of the drive relationship to determine where it used to live in this processing data model.
                    foreach (ParentReference parent in file.Parents)
                    {
                        // Root parents map to "root". In path mode with ExportDocumentsPathFolder,
                        // a parent equal to DefaultFolderName keeps that id and the path folder
                        // itself maps to "root"; without ExportDocumentsPathFolder such a parent
                        // also maps to "root". Every other parent keeps its own Drive id.
                        if (parent.IsRoot == true
                            || (_preserveUserFolderStructure && parent.Id.Equals(DefaultFolderName))
                            || (_configuration.ExportDocumentsPathFolder && file.Id.Equals(DefaultFolderName)))
                        {
                            if (_configuration.ExportDocumentsPathFolder && file.Id.Equals(DefaultFolderName))
                            {
                                _logger.Debug("Adding Object: {0} with driveid: {1}", file.Title, "root");
                                internalDocument.ParentFolders.Add("root");
                            }
                            else if (_preserveUserFolderStructure && _configuration.ExportDocumentsPathFolder && parent.Id.Equals(DefaultFolderName))
                            {
                                _logger.Debug("Adding Object: {0} with driveid: {1}", file.Title, DefaultFolderName);
                                internalDocument.ParentFolders.Add(DefaultFolderName);
                            }
                            else
                            {
                                _logger.Debug("Adding Object: {0} with driveid: {1}", file.Title, "root");
                                internalDocument.ParentFolders.Add("root");
                            }
                        }
                        else
                        {
                            _logger.Debug("Adding Object: {0} with driveid: {1}", file.Title, parent.Id);
                            internalDocument.ParentFolders.Add(parent.Id);
                        }
                    }
                }

                // The collected parent ids are turned into the import-side ids after all parents
                // are known.
                InternalDocument.SetParentFolderIds(_configuration, internalDocument.ParentFolders, _user);

                // Only ordinary files have comments read, through a client for AdminEmail; folders
                // and shortcuts get an empty list.
                internalDocument.Comments = (isFolder || internalDocument.IsShortcut)
                    ? []
                    : ReadCommentsFromFileGetRequest(internalDocument, ServiceFactory.Drive(AdminEmail, true, AdminPermissionType.Unknown));

                // A shortcut whose target should not be migrated is dropped here, before anything
                // is saved.
                if (internalDocument.IsShortcut && !ResolveShortcutDetails(internalDocument, shouldBeginMigrationProcess, file.DriveId))
                {
                    return false;
                }

                // External entries are removed for every item when configured, not only for items
                // owned outside our domains.
                if (_configuration.GoogleExcludeExternalPermissions)
                {
                    _logger.Trace("Excluding external permissions as this item is owned by a different user: {0} {1}", internalDocument.Id, internalDocument.Title);
                    FilterExternalOwners(internalDocument);
                }

                // Entries whose email domain is in the excluded list are removed; entries without
                // a user are kept.
                if (_configuration.GoogleExcludeExplicitDomainPermissions != null
                    && CollectionHelpers.HasListElements(_configuration.GoogleExcludeExplicitDomainPermissions))
                {
                    _logger.Trace("Excluding external sharing domains: {0} {1}", internalDocument.Id, internalDocument.Title);
                    FilterExludeExplicitDomainPermissions(internalDocument);
                }

                // See if this is an orphaned document we haven't explicitly migrated due to non-ownership
                // and also capture references to the external document so item links don't break.
                _orphanedDocumentProcessor?.CheckAndProcessPossibleOrphanedDocument(internalDocument, OrphanedFolders, ProcessedFileIds);

                // Logs the whole document through its structured template before the save.
                _logger.Debug(
                    "Migrating {FULL_INTERNAL_DOC}",
                    internalDocument);

                // UPDATE THE DATABASE - NO LOGIC ALLOWED BETWEEN THESE POINTS.
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps)
                {
                    // On Google Apps targets the exported size is counted only when Save reports
                    // success, so an unchanged save adds no bytes.
                    if (internalDocument.Save())
                    {
                        var totalManager = TotalStatisticsManager.GetInstance(this._configuration);
                        totalManager.IncrementSizeExported(internalDocument.FileSize);
                    }
                }
                else
                {
                    internalDocument.Save();
                }
                // END UPDATE THE DATABASE

                result.Code = 200;
                // The result is saved as success only after the document itself was saved.
                result.Reason = "File Imported";
                result.Save();

                Statistics.DocumentExportSuccess++;

                if (_importMonitor != null)
                {
                    // The monitor is told about the item only after both records exist, so it
                    // reads a complete document.
                    _importMonitor.CheckImport(itemKey, 0, Statistics, MessageType.Document);
                }
            }
            catch (DownloadFileRestrictedException ex)
            {
                // Timeline:  The document was selected for migration and then the download url was checked.
                // Normally this works without error, but sometimes the item is banned from download during export,
                // and our checker caught it.
                _logger.Warn(ex, "File Download restricted. If import continues, the exported item will be used.");
                // A restricted download returns false without counting a failure or saving an
                // error.
                return false;
            }
            catch (Exception ex)
            {
                // The failure is counted and saved before deciding whether to rethrow, so even
                // fatal errors leave an error result behind.
                Statistics.DocumentExportFailure++;
                ItemExporterBase.SaveItemError(result, itemKey, MessageType.Document, ex);

                // folder exceptions are fatal
                if (isFolder)
                {
                    throw;
                }

                if (ex is ThreadJoinTimeoutIsOverException)
                {
                    throw;
                }

                if (ex?.InnerException is FailMigrationException)
                {
                    throw;
                }
            }

            // Also reached after a non-fatal file failure, so callers cannot tell a failed file
            // from a migrated one by this value.
            return true;
        }

        /// <summary>
        /// Builds the result details line; for example a folder titled "Q1" with id "x" gives
        /// "Folder Item: Name='Q1 Id='x'.", and a shortcut to a folder gives "Folder Shortcut
        /// Id='x'.".
        /// </summary>
        private string GetLogLineForDriveItemExport(DriveFile driveFile, bool isFolder)
        {
            StringBuilder sb = new StringBuilder();

            if (isFolder || driveFile.ShortcutDetails?.TargetMimeType == MimeTypes.GoogleFolder)
            {
                sb.Append("Folder");
            }
            else
            {
                sb.Append("File");
            }

            if (driveFile.MimeType == MimeTypes.GoogleShortcut)
            {
                sb.Append(" Shortcut");
            }
            else
            {
                sb.Append(" Item: Name='" + (driveFile.Title ?? "No drive Name"));
            }

            sb.Append(" Id='" + driveFile.Id + "'.");

            return sb.ToString();
        }

        /// <summary>
        /// Checks a shortcut's target and decides whether the shortcut is kept. A missing target
        /// id, a missing target, a target in another drive or a trashed target throws, which
        /// MigrateDocument records as a failure; otherwise it returns false to skip the shortcut or
        /// true to keep it, migrating the target first when needed.
        /// </summary>
        private bool ResolveShortcutDetails(InternalDocument internalDocument, bool? shouldBeginMigrationProcess, string exportedItemDriveId)
        {
            _logger.Debug("Resolving shortcut details for {0} - {1}", internalDocument.TargetFileId, internalDocument.Id, internalDocument.Title);

            if (string.IsNullOrEmpty(internalDocument.TargetFileId))
            {
                string exceptionMessage = $"Unable to obtain target item details for shortcut {internalDocument.Id}::{internalDocument.Title}";
                _logger.Debug(exceptionMessage);
                throw new GoogleExporterException(exceptionMessage);
            }

            DriveFile targetFile = GetFileById(internalDocument.TargetFileId, true, FileDetailFields);

            if (targetFile == null)
            {
                string exceptionMessage = $"Unable to obtain target file {internalDocument.TargetFileId}";
                _logger.Debug(exceptionMessage);
                throw new GoogleExporterException(exceptionMessage);
            }

            _logger.Debug("Found the shortcuts target file. Target details: {0} - {1}", targetFile.Title, targetFile.Id);

            // Null drive ids count as empty, so two My Drive items match; for example a shortcut
            // in My Drive pointing into shared drive "d1" compares "" with "d1" and throws.
            if ((exportedItemDriveId ?? string.Empty) != (targetFile.DriveId ?? string.Empty))
            {
                string errorMessage = "Skipping since the target file is in a shared drive with an id that does not match an exported item.";
                _logger.Debug(errorMessage);
                throw new GoogleExporterException(errorMessage);
            }

            // Use the Trashed property to determine if the file has been deleted or trashed:
            //  True if the file has been explicitly trashed, as opposed to recursively trashed from a parent folder.
            if (targetFile.Labels?.Trashed.HasValue == true && targetFile.Labels.Trashed.Value)
            {
                string errorMessage = $"Unable to process document \"{targetFile.Title}\" because it is in the trash folder \"{targetFile.Id}\"";
                _logger.Debug(errorMessage);
                throw new GoogleExporterException(errorMessage);
            }

            string itemAddress = ResolveOwnerEmail(targetFile);

            // A target owned outside our domains is kept as an external link, unless the shortcut
            // itself was already processed.
            if (!string.IsNullOrEmpty(itemAddress) && !UserDomains.Contains(StringUtil.GetEmailDomainPart(itemAddress)))
            {
                if (shouldBeginMigrationProcess.HasValue && !shouldBeginMigrationProcess.Value)
                {
                    return false;
                }

                internalDocument.IsTargetFileExternal = true;
                return true;
            }

            // For cloud storage imports only targets owned by AdminEmail are followed.
            if (!StringUtil.EqualsWithNullHandling(itemAddress, AdminEmail) && _configuration.IsCloudStorageImport())
            {
                _logger.Debug("Shortcut does not point to our item -- will be skipped if we haven't already processed the post-import reference mapping", targetFile.Title, targetFile.Id);
                return false;
            }

            // Targets owned by other users are only followed when migrating all Drive items.
            if (!StringUtil.EqualsWithNullHandling(itemAddress, AdminEmail) && !_configuration.GoogleMigrateAllDriveItems)
            {
                _logger.Debug("Shortcut does not point to our item -- it hasn't been verified if on a shared drive", targetFile.Title, targetFile.Id);
                return false;
            }

            // With listed-users-only on, a target owned by someone not in the configuration is not
            // followed.
            if (!StringUtil.EqualsWithNullHandling(itemAddress, AdminEmail)
                && _configuration.GoogleMigrateItemsFromListedUsers && _configuration.LocateUserFromExportName(itemAddress) == null)
            {
                _logger.Debug("Shortcut doesn't point to a target which should be migrated", targetFile.Title, targetFile.Id);
                return false;
            }

            string targetFileMd5Checksum = DriveFileHasher.ComputeFileHash(targetFile);

            // A target with an owner and no visible parents has its checksum read again through a
            // client for that owner.
            if (!string.IsNullOrEmpty(itemAddress) && targetFile.Parents.Count == 0)
            {
                targetFileMd5Checksum = GetFileMd5(itemAddress, internalDocument.TargetFileId);
            }

            internalDocument.TargetFileHash = targetFileMd5Checksum;
            string itemAlreadyMigratedKey = targetFile.Id + InternalBase.AccountSeparator + _userId;

            // Checked before the history lookup and before MigrateDocument, which would add the
            // key itself.
            bool alreadyProcessed = _processedDocuments.ContainsKey(itemAlreadyMigratedKey);

            // If the target is in the history and ForceRemigration says it needs no remigration,
            // the shortcut is kept unless the shortcut itself was already processed; otherwise the
            // checks below run.
            if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, itemAlreadyMigratedKey, out string driveId))
            {
                _logger.Debug("Shortcut may not need processing of the refering object - it matches a target object with the same hash - {0} - {1}", targetFile.Title, targetFile.Id);

                if (!FileUtils.ForceRemigration(
                    _configuration,
                    itemAlreadyMigratedKey,
                    driveId,
                    targetFileMd5Checksum,
                    targetFile.FileSize.GetValueOrDefault(),
                    internalDocument.IsFolder,
                    !string.IsNullOrEmpty(_destinationFolder),
                    internalDocument.ParentFolders.Any(fileId => fileId == DefaultFolderName)))
                {
                    _logger.Debug("Shortcut may not need processing of the refering object - it matches a target object with the same hash - new shortcut needed - {0} - {1}", targetFile.Title, targetFile.Id);

                    if (shouldBeginMigrationProcess.HasValue
                        && !shouldBeginMigrationProcess.Value)
                    {
                        _logger.Debug("Shortcut target didn't change (target had been migrated already, reference didn't) so not processing. - {0} - {1}.", internalDocument.Title, internalDocument.Id);

                        return false;
                    }

                    _logger.Debug("Shortcut processing as the target item!!! {0} -  {1}::{2}", internalDocument.Title, internalDocument.Id);

                    return true;
                }
            }

            // Flag shortcuts so we do not skip them when the source document itself was migrated but the shortcut reference was not.
            if (shouldBeginMigrationProcess.HasValue && !shouldBeginMigrationProcess.Value)
            {
                // A shortcut that was already processed is forced to remigrate so it is not lost
                // when its target goes through again.
                internalDocument.ForceRemigration = true;
            }

            // A target this run already handled is not migrated again; the shortcut is kept.
            if (alreadyProcessed)
            {
                return true;
            }

            // The target is migrated as a folder when its MIME type is a Google folder, reusing
            // the hash computed above; if it is filtered or skipped, the shortcut is dropped too.
            if (!MigrateDocument(targetFile, targetFile.MimeType == MimeTypes.GoogleFolder, targetFileMd5Checksum))
            {
                _logger.Warn("Unable to query target of shortcut {0} -  {1}::{2}.", internalDocument.TargetFileId, internalDocument.Id, internalDocument.Title);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the file as the given user and hashes it the same way as other files.
        /// </summary>
        private string GetFileMd5(string user, string targetId)
        {
            FilesResource.GetRequest request = ServiceFactory.Drive(user, true, AdminPermissionType.Unknown).Files.Get(targetId);
            request.Fields = FileDetailFields;

            return DriveFileHasher.ComputeFileHash(request.ExecuteWithRetry(_configuration, message: "Getting file checksum"));
        }

        /// <summary>
        /// Picks the parent with the shallowest known path, ignoring "root"; for example parents
        /// with paths "A/B" and "A/B/C" give "A/B". When two parents share a path, the later one's
        /// id is kept.
        /// </summary>
        private void GetParentPathAndParentNameForExportItem(DriveFile file, out string firstParentId, out string firstParentName)
        {
            firstParentId = null;
            firstParentName = null;
            Dictionary<string, string> parentFoldersProcessed = [];

            if (file.Parents != null)
            {
                foreach (ParentReference parent in file.Parents)
                {
                    if (FilePathById.ContainsKey(parent.Id) && parent.Id != "root")
                    {
                        parentFoldersProcessed[FilePathById[parent.Id]] = parent.Id;
                    }
                }
            }

            if (parentFoldersProcessed.Count > 0)
            {
                KeyValuePair<string, string> defaultParent = parentFoldersProcessed.OrderBy(x => x.Key.Split('/').Length).ToList()[0];
                firstParentName = defaultParent.Key;
                firstParentId = defaultParent.Value;
            }
        }

        /// <summary>
        /// Reads the ACL through a client for AdminEmail; the reader can update itemAddress by
        /// reference.
        /// </summary>
        private List<AclItem> GetFileAclAndUpdateOwnership(DriveFile file, ref string itemAddress, bool useDomainAdmin)
        {
            _logger.Debug("Attempting to get acl list for {0} -  {1}, with admin user {2}", AdminEmail, file.Title, file.Id);

            // use the admin user for higher levels of access
            return AclReader.ReadAcl(
                ServiceFactory.Drive(AdminEmail, true, AdminPermissionType.Unknown),
                file.Id,
                ref itemAddress,
                useDomainAdmin);
        }

        /// <summary>
        /// With a file, IsOwnDocument follows whether the first owner is the acting account;
        /// without one, it compares itemAddress to AdminEmail ignoring case. IsOwnDomain is set
        /// from the domain part of itemAddress.
        /// </summary>
        private void SetDocumentOwnership(InternalDocument internalDocument, DriveFile file, string itemAddress)
        {
            internalDocument.OwnerEmail = itemAddress;
            internalDocument.IsOwnDomain = UserDomains.Contains(StringUtil.GetEmailDomainPart(itemAddress));
            internalDocument.IsOwnDocument = file != null ? file.Owners[0].IsAuthenticatedUser == true : itemAddress.Equals(AdminEmail, StringComparison.OrdinalIgnoreCase);

            _logger.Debug("Document ACL List has been set for Drive Id: {0} - Identified Owner as {1} - MyDomain: {2} - Owned By Me in API: {3}", new object[] { internalDocument.Id, itemAddress, internalDocument.IsOwnDomain, internalDocument.IsOwnDocument });
        }

        /// <summary>
        /// When OriginalFilename differs from the title, the cleaned title is used, adding an
        /// extension from the MIME type unless it already ends in a well-known one; for example
        /// title "Report" and OriginalFilename "scan.pdf" give "Report" plus an extension for the
        /// MIME type. Without OriginalFilename, the title gets the SecondaryRoleMap suffix when one
        /// exists; otherwise, or after a failure, OriginalFilename is used.
        /// </summary>
        private string GetFileName(DriveFile driveFile)
        {
            if (!string.IsNullOrWhiteSpace(driveFile.OriginalFilename) && !driveFile.OriginalFilename.Equals(driveFile.Title))
            {
                try
                {
                    // for the dups
                    if (string.IsNullOrEmpty(driveFile.Title))
                    {
                        driveFile.Title = "No Title Exported From Google Drive";
                    }

                    // Trailing dots are trimmed, so "notes." becomes "notes" and is then treated
                    // as having no extension.
                    string cleaned = StringUtil.CleanFileName(driveFile.Title)
                        .TrimEnd('.');

                    string settableExtension = StringUtil.GetExtensionDirect(cleaned);

                    if (string.IsNullOrEmpty(settableExtension))
                    {
                        return AppendExtension(driveFile, cleaned);
                    }

                    return StringUtil.IsWellKnownExtension(settableExtension)
                        ? cleaned
                        : AppendExtension(driveFile, cleaned);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Can't handle the Title. Using originalName. Title: {0}", driveFile.Title);
                }
            }

            if (string.IsNullOrWhiteSpace(driveFile.OriginalFilename))
            {
                return SecondaryRoleMap.ContainsKey(driveFile.MimeType)
                    ? driveFile.Title + SecondaryRoleMap[driveFile.MimeType]
                    : driveFile.Title;
            }

            return driveFile.OriginalFilename ?? string.Empty;
        }

        /// <summary>
        /// Mapped Google MIME types are first translated through PrimaryRoleMap; unmapped types are
        /// used as they are to look up the extension.
        /// </summary>
        private static string AppendExtension(DriveFile driveFile, string name)
        {
            string extension = PrimaryRoleMap.ContainsKey(driveFile.MimeType)
                ? PrimaryRoleMap[driveFile.MimeType]
                : driveFile.MimeType;

            return name + StringUtil.GetExtensionFromMimeType(extension);
        }

        /// <summary>
        /// Keeps entries without a user and entries whose email domain is one of our domains.
        /// </summary>
        private void FilterExternalOwners(InternalDocument internalDocument)
        {
            internalDocument.AclList = [.. internalDocument.AclList.Where(aclItem => aclItem.User == null || UserDomains.Contains(StringUtil.GetEmailDomainPart(aclItem.User)))];
        }

        private void FilterExludeExplicitDomainPermissions(InternalDocument internalDocument)
        {
            internalDocument.AclList = [.. internalDocument.AclList
            .Where(aclItem => aclItem.User == null 
                              || !_configuration.GoogleExcludeExplicitDomainPermissions.Contains(StringUtil.GetEmailDomainPart(aclItem.User)))];
        }

        /// <summary>
        /// Returns false when the key was already seen this run or the file was already migrated
        /// and needs no remigration, null when FileUtils forces a remigration from the file size,
        /// and true otherwise. The key is marked as processed before the checks, so a file
        /// reachable from two parents is exported once.
        /// </summary>
        private bool? ShouldBeginItemExport(DriveFile file, string itemId, bool isFolder, string fileHash)
        {
            if (_processedDocuments.ContainsKey(itemId))
            {
                _logger.Debug("Skipping already Source Processed {0} - {1} - {2}", file.Title, itemId);
                return false;
            }
            _processedDocuments.Add(itemId);

            // Size-based forced remigration applies only to files; null makes MigrateDocument set
            // ForceRemigration.
            if (!isFolder && FileUtils.ForceRemigrationOverSize(_configuration, itemId, file.FileSize.GetValueOrDefault()))
            {
                _logger.Debug("Forced to force remigration due to 0b size for {0} -{1}: {2}", itemId, file.FileSize.GetValueOrDefault());
                return null;
            }

            string driveId;
            // Only files are checked against the migration history; folders always continue.
            if (!isFolder && DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, itemId, out driveId))
            {
                // The hash, size, destination folder and whether the file sits in the root go to
                // FileUtils.ForceRemigration, which decides whether a previously migrated file is
                // exported again.
                if (FileUtils.ForceRemigration(
                    _configuration,
                    itemId,
                    driveId,
                    fileHash,
                    file.FileSize.GetValueOrDefault(),
                    isFolder,
                    !string.IsNullOrEmpty(_destinationFolder),
                    file.Parents.Any(parent => parent.IsRoot == true)))
                {
                    _logger.Debug("Not skipping previously imported document {0} -  {1}: {2}", itemId, fileHash, driveId);
                    return true;
                }

                _logger.Debug("Skipping previously imported document with this same checksum {0}", itemId);

                // An already-migrated result is saved so the skipped file still shows up in
                // results and statistics.
                ItemResult.SaveAlreadyMigratedResult(_configuration, Statistics, itemId, _userId, MessageType.Document);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Import monitor callback that re-reads only the id, checksum, original name and size,
        /// with all-drives support always on, and returns the current checksum and size.
        /// </summary>
        public FileHashRefresh RefreshFileHash(string fileId)
        {
            FilesResource.GetRequest request = DriveClient.Files.Get(fileId);
            request.Fields = "id,md5Checksum,originalFilename,fileSize";
            request.SupportsAllDrives = true;
            DriveFile file = request.ExecuteWithRetry(_configuration, message: "Refreshing source file hash");

            return new FileHashRefresh()
            {
                FileSize = file.FileSize.GetValueOrDefault(),
                Hash = file.Md5Checksum
            };
        }

        /// <summary>
        /// Shared single-file lookup; NotFound is passed with ReturnBehaviour.Null, and callers
        /// check for a null result.
        /// </summary>
        private DriveFile GetFileById(string targetId, bool supportsAllDrives, string fields)
        {
            FilesResource.GetRequest request = DriveClient.Files.Get(targetId);
            request.Fields = fields;
            request.SupportsAllDrives = supportsAllDrives;

            DriveFile file = request.ExecuteWithRetry(_configuration,
                new List<HttpStatusCode> { HttpStatusCode.NotFound },
                ReturnBehaviour.Null,
                message: "Getting file by id");

            return file;
        }

        /// <summary>
        /// Retries individual failed items after the same preparation as a full export. An
        /// exception from one item is saved as its error with the retry record attached, and the
        /// loop goes on to the next item; stored ids are flushed at the end.
        /// </summary>
        internal void RetryFailedItems(IEnumerable<FailedItemRetry> failedItems)
        {
            if (failedItems == null || !failedItems.Any())
            {
                _logger.Debug("No failed documents to retry");
                return;
            }

            string sharedDriveId = PrepareExport();
            // DefaultFolderName is chosen as in ExportDocuments, but the documents path folder is
            // not exported again.
            string otherUserDriveRootId = UseDomainAdmin ? sharedDriveId : "root";
            DefaultFolderName = _preserveUserFolderStructure ? _user.DocumentsPath : otherUserDriveRootId;

            foreach (FailedItemRetry retry in failedItems)
            {
                try
                {
                    RetryFailedItem(retry);
                }
                catch (Exception ex)
                {
                    ItemResultExport result = ItemExporterBase.GetItemResultExport(_configuration, retry.Id, _user.ImportName, MessageType.Document);
                    result.Details = "Exception while reprocessing failed item: " + (ex?.Message);
                    Statistics.DocumentExportFailure++;
                    result.FailedItem = retry;
                    ItemExporterBase.SaveItemError(result, retry.Id, MessageType.Document, ex);
                }
            }

            if (_importMonitor != null)
            {
                _importMonitor.ProcessStoredIds(Statistics, MessageType.Document);
            }
        }

        /// <summary>
        /// Looks up the Drive id kept in the retry record, fetches the file, prepares its parents
        /// (the parent chain on personal Google exports, the supporting folders for shared-drive
        /// targets) and migrates it as a file.
        /// </summary>
        internal void RetryFailedItem(FailedItemRetry retry)
        {
            if (GoogleFailedItemHelper.GetDocument(retry.SourceIds, out string driveId))
            {
                DriveFile document = GetFileById(driveId, UseDomainAdmin, FileDetailFields);

                if (document != null)
                {
                    if (!UseDomainAdmin && PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
                    {
                        FindAllParentFolders(document);
                    }
                    else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleShared)
                    {
                        MigrateSharedDriveSupportingDocs(document, false);
                    }

                    MigrateDocument(document, false, null);
                }
            }
        }

        /// <summary>
        /// Walks up a document's parents and registers each relationship, skipping known, empty and
        /// unowned parents; the document itself is only registered as a child once the walk has
        /// reached a parent's own parents or the configured destination.
        /// </summary>
        private void MigrateSharedDriveSupportingDocs(DriveFile document, bool isParentSearch)
        {
            if (isParentSearch && document.Parents.Count == 0)
            {
                RegisterFile(string.Empty, string.Empty, document);
            }

            foreach (ParentReference parentReference in document.Parents)
            {
                if (string.IsNullOrEmpty(parentReference.Id) || ProcessedFileIds.ContainsKey(parentReference.Id))
                {
                    continue;
                }

                if (IsAtConfiguredPostMigratedDestination(parentReference))
                {
                    RegisterFile(string.Empty, string.Empty, document);
                    continue;
                }

                DriveFile parentFolder = GetFileById(parentReference.Id, true, FileDetailFields);

                if (parentFolder == null)
                {
                    _logger.Warn("ParentFolder {0} for {1} does not exist. Skipping.", parentReference.Id, document.Title);
                    continue;
                }

                if (!UseDomainAdmin && !IsFileOwnedByMigratingUser(parentFolder))
                {
                    string parentOwnerEmail = ResolveOwnerEmail(parentFolder);

                    if (string.IsNullOrEmpty(parentOwnerEmail) || _configuration.LocateUserFromExportName(parentOwnerEmail) != null)
                    {
                        _logger.Debug("Skipping Parent Folder Owned By Somebody Else");
                        continue;
                    }
                }

                if (isParentSearch)
                {
                    RegisterFile(parentFolder.Id, parentFolder.Title, document);
                }

                MigrateSharedDriveSupportingDocs(parentFolder, true);
            }
        }

        /// <summary>
        /// Finds the shared drive by its export name through the current client, switches
        /// AdminEmail to a member account returned by GetUserWithRole, exports the drive members
        /// when configured, and rebuilds the client for that account; a missing drive stops the
        /// export.
        /// </summary>
        private string HandleStandardTeamDriveCreationAndMemberMigration()
        {
            Drive sharedDrive = FindDriveByName(_configuration, DriveClient, _user.ExportName);

            if (sharedDrive != null)
            {
                string sharedDriveId = sharedDrive.Id;
                AdminEmail = GetUserWithRole(_configuration, DriveClient, sharedDrive, CachedUsers, CachedGroups, out PermissionList permissionList);

                if (_configuration.MigrateTeamDriveMembers)
                {
                    HandleTeamDriveMembers(permissionList);
                }

                InitializeGoogleDriveService(true);
                return sharedDriveId;
            }

            _logger.Warn("Unable to locate Shared Drive {0}", _user.ExportName);
            throw new GoogleExporterException("Unable to locate Shared Drive " + _user.ExportName);
        }

        /// <summary>
        /// MaaS mode skips the lookup: the configured organizer becomes the acting account and the
        /// export name itself is used as the shared drive id.
        /// </summary>
        private string HandleMaaSTeamDriveCreationAndMemberMigration()
        {
            AdminEmail = _configuration.MaasSettings.TeamDriveOrganizerEmail;
            return _user.ExportName;
        }
    }
}
