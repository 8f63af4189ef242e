/*
 * Shared base for Google Drive migration steps: it caches the domain's users and domains through
 * the admin service, walks the Drive folder tree into path and id maps, finds shared drives and
 * items migrated earlier by their custom properties, and copies access lists onto destination
 * files. LoadDomainUsers has to run before GetLockUsers, IsAllowedPermission,
 * SetOwnerFromDomainReplacement and the insert fallbacks, because they read _allUsers,
 * _suspendedUsers and _allDomains. ProcessFolders fills the tree maps first, and
 * ProcessOrphanedFolders then only adds folders whose ids are not yet in _treeFolderIds. Inserts
 * on a shared drive's root group record roles in _sharedDriveRootPermissions, and later item-level
 * checks read them to skip grants the root already covers.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using Google;
using Google.Apis;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Requests;
using Google.Apis.Storage.v1;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using File = Google.Apis.Drive.v2.Data.File;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Google Drive base functions
    /// </summary>
    internal abstract class GoogleDriveBase : ItemExporterBase
    {
        #region Domain Environment Caching

        /// <summary>
        ///     List of All Users WITHOUT Suspended Users
        /// </summary>
        protected Dictionary<string, string> _allUsers;

        /// <summary>
        /// All domains for users in focus.
        /// </summary>
        protected HashSet<string> _allDomains;

        /// <summary>
        ///     List of Only Suspended Users
        /// </summary>
        protected Dictionary<string, string> _suspendedUsers;

        /// <summary>
        /// a reverse dictionary of all users for faster processing.
        /// </summary>
        protected Dictionary<string, string> _reverseAllUsers;

        /// <summary>
        ///  a reverse dictionary of suspended users for faster processing.
        /// </summary>
        protected Dictionary<string, string> _reverseSuspendedUsers;

        /// <summary>
        /// Runs each batch permission request through BatchRequestExecuteAndHandleWithRetry. A
        /// GoogleApiException is rethrown as is, and any other failure is rethrown as
        /// NonRetryableException.
        /// </summary>
        protected readonly IRetryExecuter _retryExecuter;

        /// <summary>
        /// Maps a parent folder id to the child folders visited under it. Orphan roots are filed
        /// under the key string.Empty. ProcessFolders treats an existing key as "already listed"
        /// and returns at once.
        /// </summary>
        protected Dictionary<string, List<File>> _treeFolders = new Dictionary<string, List<File>>();

        /// <summary>
        /// Ids of every folder passed through VisitFolder. ProcessOrphanedFolders skips any folder
        /// listed here, so only folders the root walk did not reach remain.
        /// </summary>
        protected HashSet<string> _treeFolderIds = new HashSet<string>();

        /// <summary>
        /// Full folder path, lowercased, to folder. The key is lowercased and the comparer is
        /// case-insensitive, so "A/b" and "a/B" share one entry and the folder visited last wins.
        /// </summary>
        protected ConcurrentDictionary<string, File> _treeFolderPaths =
                new ConcurrentDictionary<string, File>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Origin id read from a folder's custom properties, mapped to the destination folder that
        /// carries it. This lets an item migrated earlier be matched back to its folder.
        /// </summary>
        protected ConcurrentDictionary<string, File> _treeFolderIdPaths =
                new ConcurrentDictionary<string, File>();

        /// <summary>
        /// Folder id to full path, with the title's original case kept (unlike the lowercased keys
        /// of _treeFolderPaths).
        /// </summary>
        protected ConcurrentDictionary<string, string> _treeFolderIdMap =
                new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Role each user was granted on a shared drive's root group, overwritten on every
        /// successful root insert. It is read and written only under _syncRootDriveRootPermissions,
        /// because batch callbacks may touch it concurrently.
        /// </summary>
        protected Dictionary<string, DriveAclEnum> _sharedDriveRootPermissions =
               new Dictionary<string, DriveAclEnum>();

        #endregion Domain Environment Caching

        #region private variables

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion private variables

        #region public variables as static

        /// <summary>
        /// Dictionary of permission id to user account email addresses
        /// </summary>
        protected readonly Dictionary<string, string> _permissionIdMap = new Dictionary<string, string>();

        /// <summary>
        /// Guards _permissionIdMap in PatchOwnershipOrWriterPermission. The lookup and the insert
        /// happen inside the lock, so one email costs at most one id request.
        /// </summary>
        protected readonly object _permissionIdMapSyncRoot = new object();

        /// <summary>
        /// Serializes the bulk insert of sharing-link notifications in NotifySharedLinkAccessUsers.
        /// </summary>
        private readonly object _syncRootUserCreation = new object();

        /// <summary>
        /// Guards every read and write of _sharedDriveRootPermissions.
        /// </summary>
        private readonly object _syncRootDriveRootPermissions = new object();

        /// <summary>
        /// Source of the active and suspended user maps that LoadDomainUsers loads.
        /// </summary>
        protected GoogleAdminService _googleAdminService;

        /// <summary>
        /// Used to check that a destination owner has Drive enabled, and to downgrade public
        /// permissions before inserts.
        /// </summary>
        protected IUserDriveChecker _userDriveChecker;

        #endregion public variables as static

        #region class variables

                /// <summary>
                /// Reads the current destination access list in RePatchPermissions.
                /// </summary>
                protected GoogleDriveAclReader _aclReader;

        /// <summary>
        /// Service used to list folders and shared drives and to create a missing shared drive.
        /// </summary>
        protected DriveService _defaultService;

        /// <summary>
        /// Builds a DriveService that acts as a given email. It is used to act as item owners,
        /// duplicate owners and the migrating user.
        /// </summary>
        protected GoogleServiceFactory _serviceFactory;

        /// <summary>
        /// Starts as the "root" alias. NotifySharedLinkAccessUsers passes it as the teamDriveId
        /// when it looks up the migrated item.
        /// </summary>
        protected string _rootFolderId = RootFolderId;

        protected GoogleEmailSendService _emailSendService;

        /// <summary>
        /// statistics for tracking.
        /// </summary>
        protected UserStatistics _statistics;

        /// <summary>
        /// Email of the account being migrated. It is returned as the owner when the source's first
        /// owner is the authenticated user, and it builds the service for notification lookups.
        /// </summary>
        protected string _userEmail;

        /// <summary>
        /// True when the destination is a shared drive. It changes list corpora and
        /// SupportsTeamDrives flags, skips owner resolution, and turns on root permission tracking
        /// and checks.
        /// </summary>
        protected bool _supportsTeamDrives;

        #endregion class variables

        #region Global Variables

        /// <summary>
        /// Drive Api - Not Supported Mimetype Export conversion map
        /// </summary>
        public static readonly Dictionary<string, string> MimeTypeConversionMap =
                        new Dictionary<string, string>()
                        {
                            { "application/vnd.google-apps.document", "application/vnd.oasis.opendocument.text"},
                            { "application/vnd.google-apps.drawing", "application/pdf"},
                            { "application/vnd.google-apps.presentation", "application/vnd.oasis.opendocument.presentation"},
                            { "application/vnd.google-apps.script", "application/vnd.google-apps.script+json"},
                            { "application/vnd.google-apps.spreadsheet", "application/x-vnd.oasis.opendocument.spreadsheet"},
                            { "application/vnd.google-apps.site", "application/vnd.google-apps.site"},
                        };

        /// <summary>
        /// File extensions for the exported Google types. It only covers document, drawing,
        /// presentation and script. The spreadsheet and site types have no key, so indexing with
        /// them throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<string, string> MimeTypeExtensionMap =
                       new Dictionary<string, string>()
                       {
                            { "application/vnd.google-apps.document", ".odt"},
                            { "application/vnd.google-apps.drawing", ".pdf"},
                            { "application/vnd.google-apps.presentation", ".odp"},
                            { "application/vnd.google-apps.script", ".json"},
                       };

        /// <summary>
        /// Mimetypes that aren't handled by the Drive API's comments api to create or read anything from.
        /// </summary>
        /// <remarks>
        /// According to this list we should not be able to migrate comments from these mimetypes, its stripped/unsupportedat destination.
        /// https://developers.google.com/drive/api/v3/manage-comments
        /// </remarks>
        public static readonly HashSet<string> DocumentCommentsMimeTypeNotToMigrate =
                   new HashSet<string>() {
                        "application/vnd.oasis.opendocument.text",
                        "application/vnd.oasis.opendocument.spreadsheet",
                        "application/vnd.google-apps.site",
                        "application/zip",
                        "application/vnd.oasis.opendocument.presentation",
                        "application/vnd.google-apps.script+json",
                        "application/vnd.google-apps.audio",
                        "text/plain",
                        "application/vnd.android.package-archive",
                        "image/gif",
                        "application/zip",
                        "application/x-apple-diskimage",
                        "application/msword",
                        "application/atom+xml",
                        "application/vnd.google-apps.frm",
                        "application/x-sh",
                        "application/x-chrome-extension",
                        "image/jpeg",
                        "application/json",
                        "application/ld+json",
                        "application/geo+json",
                        "application/ogg",
                        "application/x-httpd-php",
                        "image/png",
                        "application/rtf",
                        "application/x-rar-compressed",
                        "video/x-msvideo",
                        "image/svg+xml",
                        "application/x-shockwave-flash",
                        "application/xhtml+xml",
                        "application/vnd.google-apps.unknown",
                        "application/vnd.google-apps.maps",
                        "application/x-executable",
                        "application/octet-stream",
                        "application/x-font-ttf"
                   };


        /// <summary>
        /// Batch endpoint handed to every BatchRequest this class builds, for both inserting and
        /// deleting permissions.
        /// </summary>
        protected const string BatchUri = "https://www.googleapis.com/batch/drive/v2";
        /// <summary>
        /// Format string. Its {0} placeholder takes a Drive file id.
        /// </summary>
        protected const string DriveFileEditTemplate = "https://drive.google.com/file/d/{0}/edit";
        /// <summary>
        /// Drive's alias for a user's root folder. It is also the default for _rootFolderId and the
        /// path label ProcessFolders logs when the path is empty.
        /// </summary>
        internal const string RootFolderId = "root";
        /// <summary>
        /// Keys of custom Drive properties stamped on migrated items. ForceRemigration compares the
        /// content hash, and the file-origin id is one of the keys LocateExistingDriveItem and
        /// AddToTreeFolderPathAndIdMap search for.
        /// </summary>
        internal const string PropertyVersion = "ZenroVo-Version";
        internal const string PropertyOriginId = "ZenroVo-OriginId";
        internal const string PropertyOriginHash = "ZenroVo-OriginHash";
        internal const string PropertyOriginIdFile = "ZenroVo-OriginId-File";
        /// <summary>
        /// The quoted asterisk is the HTTP If-Match wildcard, which matches any entity tag.
        /// </summary>
        internal const string EtagMatchAll = @"""*""";
        #endregion Global Variables

        #region Constructor

        /// <summary>
        /// Derived classes still assign the services, reader, checker and user fields before the
        /// methods below use them.
        /// </summary>
        protected GoogleDriveBase(Configuration configuration) : base(configuration)
        {
            _emailSendService = new GoogleEmailSendService();
            // The retry count comes from the GMail retry setting of the configuration, so
            // permission batches follow the same retry budget.
            _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration
                                            (_configuration.GMailRetryCount, 500, 10 * 1000));
        }

        #endregion Constructor

        #region Domain User Caching

        /// <summary>
        /// Fills the user caches. It changes the user's status text while loading and puts the
        /// earlier text back in the finally block, even when loading throws.
        /// </summary>
        protected void LoadDomainUsers()
        {
            // Statistics may be missing for this user. In that case no status is touched before or
            // after the load.
            var stats = StatisticsManager.GetUserStatistics(_configuration, _userId);

            string previousStatus = null;
            if (stats != null)
            {
                previousStatus = stats.Status;
                stats.UpdateStatus("Exporting Domain Users", MigrationState.InProgress);
            }

            try
            {
                // Both user maps come back through out parameters. UserHandlerImpl is called with
                // progress as user batches arrive.
                _googleAdminService.LoadCachedUsers(_userId, out _allUsers, out _suspendedUsers,
                                    new UsersObtainedHandler(UserHandlerImpl), true);

                // Swaps keys and values, so a lookup can go from a user's mapped value back to the
                // email key.
                _reverseAllUsers = new Dictionary<string, string>(
                             StringUtil.ReverseDictionaryItemsAndRemoveDuplicates(_allUsers));

                _reverseSuspendedUsers = new Dictionary<string, string>(
                            StringUtil.ReverseDictionaryItemsAndRemoveDuplicates(_suspendedUsers));

                _allDomains = new HashSet<string>(_allUsers.Keys.Select(s => s.GetEmailDomainPart()).Distinct(),
                                                  StringComparer.OrdinalIgnoreCase);
            }
            finally
            {
                // When no status existed before, previousStatus stays null and null is written
                // back.
                stats?.UpdateStatus(previousStatus, MigrationState.InProgress);
            }
        }

        /// <summary>
        /// Progress callback for the admin service. It writes the running user count into the
        /// status of the statistics entry for the id it is given.
        /// </summary>
        public void UserHandlerImpl(string id, long userCount, long count, long nextDelayInMilliseconds)
        {
            var stats = StatisticsManager.GetUserStatistics(_configuration, id);

            stats.UpdateStatus(string.Format(Strings.GetUsersBatchFormat, userCount), MigrationState.InProgress);
        }

        /// <summary>
        /// Returns the set of active users to lock. If user-list locking is off, that is every
        /// cached domain user; otherwise it is the configured import names turned into emails.
        /// Suspended users are removed either way.
        /// </summary>
        protected HashSet<string> GetLockUsers()
        {
            IEnumerable<string> lockUsers;
            if (!_configuration.DocumentsUserListLockUsers)
            {
                lockUsers = _allUsers.Keys;
            }
            else
            {
                lockUsers = _configuration.UserConfigurations.Select(uc => GetNormalizedUserEmailAddress(uc.ImportName));
            }

            // Except removes suspended users and also drops repeated entries. It compares with the
            // default comparer, so it is case-sensitive.
            var activeUsers = lockUsers.Except(_suspendedUsers.Keys).ToList();
            if (!CollectionHelpers.HasListElements(activeUsers))
            {
                // An empty result stops the run with an exception, because there is nobody to
                // lock.
                throw new GoogleImporterException(Strings.NoActiveUsersFound);
            }

            return new HashSet<string>(activeUsers);
        }

        /// <summary>
        /// IsValidEmail decides whether the identifier already has a domain. Only identifiers that
        /// fail the check get "@" and the configured domain appended.
        /// </summary>
        private string GetNormalizedUserEmailAddress(string identifier)
        {
            if (identifier.IsValidEmail())
            {
                return identifier;
            }
            else
            {
                return identifier + "@" + _configuration.GMailDomain;
            }
        }

        #endregion Domain User Caching

        #region Orphaned Folders

        /// <summary>
        /// Process and create list of folders and sub folders that don't have any parent folders.
        /// </summary>
        /// <param name="ownerEmail"></param>
        /// <param name="isExport"></param>
        internal void ProcessOrphanedFolders(string ownerEmail, bool isExport)
        {
            // Collects folders owned by ownerEmail that the root walk did not reach. Parentless
            // ones are treated as tree roots, and the walk continues below each of them. The page
            // size comes from the export or import setting.
            var driveRequest = _defaultService.Files.List();
            driveRequest.MaxResults = isExport ? _configuration.ExportGoogleDriveMaxItems
                                               : _configuration.ImportGoogleDriveMaxItems;
            driveRequest.Fields = ExporterConstants.ZenroVoDriveFileList;
            driveRequest.Q = string.Format("{0}=false", ExporterConstants.MimeTypeFolder);
            // The owner email is HTML-encoded before it goes inside the quoted owners clause.
            driveRequest.Q += string.Format(" and '{0}' in owners", HttpUtility.HtmlEncode(ownerEmail));

            _logger.Debug("Folder Query: " + driveRequest.Q);

            Dictionary<string, File> orphanedFolders = new Dictionary<string, File>();
            // Reads page after page until NextPageToken is empty. A null result clears the token
            // and ends the loop.
            do
            {
                FileList fileList = driveRequest.ExecuteWithRetry(_configuration);
                if (fileList != null)
                {
                    driveRequest.PageToken = fileList.NextPageToken;
                    if (fileList.Items != null && fileList.Items.Any())
                    {
                        foreach (var itemFile in fileList.Items)
                        {
                            // Folders already in the tree were placed by ProcessFolders and must
                            // not be filed again as orphans.
                            if (!_treeFolderIds.Contains(itemFile.Id))
                            {
                                // The same id may come back on more than one page. Only its first
                                // appearance is kept.
                                if (orphanedFolders.ContainsKey(itemFile.Id))
                                    continue;

                                // App data folders and trashed folders are left out of the orphan
                                // set.
                                if (itemFile.AppDataContents != null && itemFile.AppDataContents.Value)
                                    continue;

                                if (itemFile.Labels != null && itemFile.Labels.Trashed != null && itemFile.Labels.Trashed.Value)
                                    continue;

                                // On platforms without '/' in names, each slash becomes a dash, so
                                // "Q1/Q2" turns into "Q1-Q2".
                                if (PlatformHelper.DocumentForwardSlashNotSupported(_configuration))
                                {
                                    itemFile.Title = string.IsNullOrEmpty(itemFile.Title) ? itemFile.Title : itemFile.Title.Replace('/', '-');
                                }

                                orphanedFolders.Add(itemFile.Id, itemFile);
                            }
                        }
                    }
                }
                else
                {
                    driveRequest.PageToken = null;
                }
            } while (!string.IsNullOrEmpty(driveRequest.PageToken));

            // Holds string.Empty plus the id of every parentless orphan. Each entry is then walked
            // by ProcessFolders.
            HashSet<string> exportedFolders = new HashSet<string>();
            foreach (File itemFile in orphanedFolders.Values)
            {
                // Only folders with a null or empty Parents list count as roots. Orphans that do
                // have a parent are reached, if at all, through the walk under these roots.
                if ((itemFile.Parents?.Count ?? 0) == 0)
                {
                    exportedFolders.Add(string.Empty);
                    exportedFolders.Add(itemFile.Id);
                    // An empty parent and empty path make the folder's title its full path, and
                    // the folder is filed under the key string.Empty.
                    VisitFolder(string.Empty, string.Empty, itemFile);
                }
            }

            // For the string.Empty entry, ProcessFolders returns at once, because VisitFolder has
            // already added that key to _treeFolders.
            foreach (string exportedFolderId in exportedFolders)
            {
                // When the destination is Google, child paths start from the root folder text;
                // otherwise they start from an empty path.
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps)
                {
                    ProcessFolders(exportedFolderId, Strings.RootFolderText, isExport);
                }
                else
                {
                    ProcessFolders(exportedFolderId, string.Empty, isExport);
                }
            }
        }

        #endregion Orphaned Folders

        #region Locate Shared Drive

        /// <summary>
        /// Lists every shared drive visible with domain admin access, then matches by id first and
        /// by exact name second. It returns null when neither matches, and throws when the name
        /// matches more than one drive.
        /// </summary>
        public static TeamDrive LocateSharedDrive(Configuration configuration, DriveService driveService, string driveNameOrId, string driveOwnerId)
        {
            if (string.IsNullOrEmpty(driveNameOrId))
            {
                throw new ArgumentException(nameof(driveNameOrId));
            }

            _logger.Debug("Looking up shared drive by name/id: " + driveNameOrId);
            // Id match uses ordinal ==, so it is case-sensitive.
            bool isMatch(TeamDrive teamDrive) => teamDrive.Id == driveNameOrId;

            TeamDriveList teamDriveList;
            List<TeamDrive> allSharedDrives = new List<TeamDrive>();

            var request = driveService.TeamDrives.List();
            request.Fields = ExporterConstants.ZenroVoTeamDriveList;
            // Each request asks for at most 99 drives; the do/while loop follows NextPageToken for
            // the rest.
            request.MaxResults = 99;
            // Domain admin access lists drives the calling account is not a member of.
            request.UseDomainAdminAccess = true;

            do
            {
                teamDriveList = request.ExecuteWithRetry(configuration);
                if (teamDriveList != null)
                {
                    request.PageToken = teamDriveList.NextPageToken;
                    if (teamDriveList.Items != null && teamDriveList.Items.Any())
                    {
                        foreach (TeamDrive teamDriveItem in teamDriveList.Items)
                        {
                            allSharedDrives.Add(teamDriveItem);
                        }
                    }
                }
                else
                {
                    request.PageToken = null;
                }
            } while (!string.IsNullOrEmpty(request.PageToken));

            _logger.Debug($"Lookup shared drives finished, found: {allSharedDrives.Count}");

            // An id match wins over a name match. A drive named the same as another drive's id is
            // still found by that id.
            var teamDrive = allSharedDrives.FirstOrDefault(isMatch);

            if (teamDrive == null)
            {
                _logger.Debug("Drive NOT found by id, look up by name.");
                bool isNameMatch(TeamDrive t) => t.Name == driveNameOrId;
                var nameMatches = allSharedDrives.Where(isNameMatch).ToList();
                // Name matching is exact and case-sensitive. Two drives named "Sales" give an
                // exception asking for the id; one gives that drive.
                if (nameMatches.Count > 1)
                {
                    throw new GoogleExporterException(string.Format(
                                    "A non-unique shared drive name provided: {0}.  There are multiple drives with the same name.  Enter shared drives id instead.", driveNameOrId));
                }
                else if (nameMatches.Count > 0)
                {
                    teamDrive = nameMatches[0];
                }
            }

            return teamDrive;
        }

        /// <summary>
        /// Reads the shared drive's permissions with admin access and returns the user who holds
        /// the organizer role, as picked by the permissions helper from the given user maps. It
        /// throws when no such user is found.
        /// </summary>
        public static string GetSharedDriveOrganizer(Configuration configuration, DriveService impersonatedDriveService,
                                        TeamDrive teamDrive, Dictionary<string, string> allUsers,
                                        Dictionary<string, string> suspendedUsers,
                                        out PermissionList permissions)
        {
            _logger.Debug("Getting permissions for shared drive with id " + teamDrive.Id);
            var permissionRequest = impersonatedDriveService.Permissions.List(teamDrive.Id);
            permissionRequest.SupportsTeamDrives = true;
            permissionRequest.UseDomainAdminAccess = true;
            // The permission list also goes back to the caller through the out parameter.
            permissions = permissionRequest.ExecuteWithRetry(configuration);
            var oldTeamDriveManagerUser =
                    GoogleDrivePermissionsHelper.GetUserWithRoleFromPermissionList(permissions, ExporterConstants.UserRoleOrganizer, allUsers, suspendedUsers);

            if (string.IsNullOrEmpty(oldTeamDriveManagerUser))
            {
                var errorMsg = "Shared Drive does not have a valid member with Organizer role: " + teamDrive.Id;
                _logger.Warn(errorMsg);
                throw new GoogleExporterException(errorMsg);
            }

            _logger.Debug($"Shared Drive Owner/Organizer lookedup up as {oldTeamDriveManagerUser} at Shared Drive : {teamDrive.Id}");
            return oldTeamDriveManagerUser;
        }

        /// <summary>
        /// Finds the target shared drive by name or id, and creates it when it is absent and user
        /// creation is allowed. Otherwise it throws.
        /// </summary>
        protected TeamDrive GetSharedDriveRootFolder(string rootFolderNameOrId)
        {
            // Locate A SharedDrive
            TeamDrive teamDrive = GoogleDriveBase.LocateSharedDrive(_configuration, _defaultService, rootFolderNameOrId, _userId);

            if (teamDrive == null)
            {
                // It was not found. Check if we  can create users.
                if (_configuration.CreateUsers)
                {
                    // Getting here means we did not have the shared drive, so we must create it.
                    var addTDReq = _defaultService.TeamDrives.Insert(new TeamDrive() { Name = rootFolderNameOrId }, Guid.NewGuid().ToString());
                    // A fresh Guid is the insert's request id. Reusing the same request object on
                    // retry keeps that id, which is what Drive uses to tell a repeated create from
                    // a new one.
                    return addTDReq.ExecuteWithRetry(_configuration);
                }

                // Creating a drive is tied to the user-creation setting, so without it a missing
                // drive ends the import.
                throw new GoogleImporterException("Target Shared Drive Not Found, and user must be able to create users");
            }
            return teamDrive;
        }

        #endregion Locate Shared Drive

        #region Process Folders

        /// <summary>
        ///  Processs all folders
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="path"></param>
        /// <param name="isExport"></param>
        /// <param name="isSharedDriveRoot"></param>
        /// <param name="teamDriveId"></param>
        internal void ProcessFolders(string parentId, string path, bool isExport,
                        bool isSharedDriveRoot = false, string teamDriveId = null)
        {
            // A parent already present in _treeFolders has been listed before. Returning here
            // stops repeated listings and loops in the walk.
            if (_treeFolders.ContainsKey(parentId))
            {
                _logger.Debug("Tree folder already contains key: " + parentId + " path: " + path);
                return;
            }

            // Used only in log messages, so an empty path shows up as the root alias.
            var pathOrRoot = string.IsNullOrEmpty(path) ? RootFolderId : path;

            // Lists the folders whose parents include parentId. For each one it visits and then
            // recurses depth-first, so a folder's whole subtree is finished before its next
            // sibling.
            var driveRequest = _defaultService.Files.List();
            driveRequest.MaxResults = isExport ? _configuration.ExportGoogleDriveMaxItems
                                                : _configuration.ImportGoogleDriveMaxItems;
            // Orders results by folder and then title, which makes the visiting order and the log
            // output stable between runs.
            driveRequest.OrderBy = "folder,title";
            // On a shared drive the query must name the drive and search its corpus; otherwise it
            // searches the user's own corpus.
            driveRequest.SupportsTeamDrives = isSharedDriveRoot;
            driveRequest.IncludeTeamDriveItems = isSharedDriveRoot;
            driveRequest.Corpora = isSharedDriveRoot ? "teamDrive" : "user";
            driveRequest.TeamDriveId = isSharedDriveRoot ? teamDriveId : null;
            driveRequest.Fields = ExporterConstants.ZenroVoDriveFileList;

            // The folder filter and the parent clause are combined in one Drive query.
            driveRequest.Q = string.Format("{0}=false and '{1}' in parents ", ExporterConstants.MimeTypeFolder, parentId);
            _logger.Debug("Folder Query: " + pathOrRoot + " query: " + driveRequest.Q);

            do
            {
                FileList fileList = driveRequest.ExecuteWithRetry(_configuration);
                if (fileList != null)
                {
                    driveRequest.PageToken = fileList.NextPageToken;
                    if (fileList.Items != null && fileList.Items.Any())
                    {
                        _logger.Debug("Number of items from Folder: {0} {1} at path /{2}", fileList.Items.Count, pathOrRoot, parentId);

                        foreach (var itemFile in fileList.Items)
                        {
                            // VisitFolder returns null for trashed folders, so their subtrees are
                            // skipped.
                            var folderPath = VisitFolder(parentId, path, itemFile);

                            if (folderPath != null)
                            {
                                /// If folder path is not null, then the item is a folder.
                                ProcessFolders(itemFile.Id, folderPath, isExport, isSharedDriveRoot, teamDriveId);
                            }
                        }
                    }
                }
                else
                {
                    driveRequest.PageToken = null;
                }
            } while (!string.IsNullOrEmpty(driveRequest.PageToken));
        }

        /// <summary>
        /// Registers one folder and returns its full path, or null when the folder is trashed. The
        /// path maps are updated even when the same folder id is already under this parent.
        /// </summary>
        private string VisitFolder(string parentId, string path, File itemFile)
        {
            if (itemFile.Labels != null)
            {
                if (itemFile.Labels.Trashed != null && itemFile.Labels.Trashed.Value)
                    return null;
            }

            if (PlatformHelper.DocumentForwardSlashNotSupported(_configuration))
            {
                // Changes the File object in place. Later title reads and
                // AddToTreeFolderPathAndIdMap then see the dashed form.
                itemFile.Title = string.IsNullOrEmpty(itemFile.Title) ? itemFile.Title : itemFile.Title.Replace('/', '-');
            }

            string folderPath = AddToTreeFolderPathAndIdMap(path, itemFile);
            _treeFolderIds.Add(itemFile.Id);
            
            // Keeps each parent's child list free of repeated ids. A repeat still returns its
            // path, and the recursion that follows stops early if that folder was already listed.
            if (_treeFolders.ContainsKey(parentId))
            {
                if (!_treeFolders[parentId].Exists((File file) => file.Id.Equals(itemFile.Id)))
                {
                    _treeFolders[parentId].Add(itemFile);
                    return folderPath;
                }
            }
            else
            {
                _treeFolders.Add(parentId, new List<File> { itemFile });
            }

            return folderPath;
        }

        /// <summary>
        /// Builds the folder's full path and records it in the path, id and origin-id maps. With
        /// parent path "Projects" and title "A/B" where slashes are not allowed, the result is
        /// "Projects", the separator, then "A-B".
        /// </summary>
        private string AddToTreeFolderPathAndIdMap(string path, File itemFile)
        {
            string folderPath = path;

            // An empty parent path means a top-level folder, so no leading separator is added.
            if (!string.IsNullOrEmpty(folderPath))
            {
                folderPath += ExporterConstants.FolderSeparatorChar;
            }

            if (PlatformHelper.DocumentForwardSlashNotSupported(_configuration))
            {
                folderPath += string.IsNullOrEmpty(itemFile.Title) ? itemFile.Title : itemFile.Title.Replace('/', '-');
            }
            else
            {
                folderPath += itemFile.Title;
            }

            // Lowercased key, so a later folder with the same path in other casing replaces the
            // earlier one.
            this._treeFolderPaths[folderPath.ToLowerInvariant()] = itemFile;
            this._treeFolderIdMap[itemFile.Id] = folderPath;

            // The folder origin-id property is checked first and the file origin-id property only
            // when it is absent. Either value becomes a key of _treeFolderIdPaths.
            if (itemFile.Properties != null)
            {
                // Sources: 1) G Suite v1, 2) tmu, 3) File variant
                var property = itemFile.Properties.FirstOrDefault(t => ExporterConstants.PropertyOriginIdFolder == t.Key);
                if (property != null)
                {
                    this._treeFolderIdPaths[property.Value] = itemFile;
                }
                else
                {
                    property = itemFile.Properties.FirstOrDefault(id => PropertyOriginIdFile == id.Key);
                    if (property != null)
                    {
                        this._treeFolderIdPaths[property.Value] = itemFile;
                    }
                }
            }

            // Only picks the log wording: a folder owned by the authenticated user is logged as
            // owned, any other as shared.
            if (itemFile.Owners != null &&
                    itemFile.Owners.FirstOrDefault(owner => owner.IsAuthenticatedUser.GetValueOrDefault()) != null)
            {
                _logger.Debug("Owned Folder Path: " + folderPath + " Id: " + itemFile.Id);
            }
            else
            {
                _logger.Debug("Shared Folder Path: " + folderPath + " Id: " + itemFile.Id);
            }

            return folderPath;
        }

        #endregion Process Folders
             

        #region Acl for permissions

        /// <summary>
        /// Builds one access entry per destination user after domain replacement. User-scoped
        /// sharing-link entries are dropped. When the same user appears twice, the higher-ranked
        /// role in RolePriorityMap is kept.
        /// </summary>
        protected List<AclItem> CopyDocumentAclListWithReplacement(InternalDocument internalDoc)
        {
            var sharedUserAclItems = new List<AclItem>();
            string newRole;
            foreach (AclItem sourceAclItem in internalDoc.AclList)
            {
                // We do not pass link permissions to non domain users to access the file.
                if (sourceAclItem.IsSharingLinkPermission && sourceAclItem.Scope.Equals(ExporterConstants.UserTypeUser))
                {
                    // Link access for a single user is not copied as a direct grant.
                    continue;
                }

                string userId = sourceAclItem.User;
                newRole = sourceAclItem.Role;

                // userId is rewritten in place to the destination domain, so every comparison
                // below uses the replaced address.
                DomainReplacer.ReplaceDomainAddreses(ref userId, DomainReplacementType.Acl, _configuration, sourceAclItem);

                // If this should be deferred until after importing, then the user will not have access to the top level shared drive folder.
                if (!_supportsTeamDrives && GoogleDrivePermissionsHelper.IsNonRootFileOrFolderPermissionAllowed(sourceAclItem))
                {
                    newRole = DrivePermissionRoles.Writer;
                }

                var existingAclItem = sharedUserAclItems.FirstOrDefault(i => userId.Equals(i.User, StringComparison.OrdinalIgnoreCase));
                if (existingAclItem == null)
                {
                    sharedUserAclItems.Add(new AclItem()
                    {
                        IsSharingLinkPermission = sourceAclItem.IsSharingLinkPermission,
                        SharingLinkUsers = sourceAclItem.SharingLinkUsers,
                        ExpiryDate = sourceAclItem.ExpiryDate,
                        PermissionId = sourceAclItem.PermissionId,
                        Role = newRole,
                        Scope = sourceAclItem.Scope,
                        WithLink = sourceAclItem.WithLink,
                        User = userId
                    });
                }
                else
                {
                    // A repeated user with a role missing from RolePriorityMap is skipped with a
                    // warning, and the first entry's role stays.
                    if (!GoogleDriveAclReader.RolePriorityMap.ContainsKey(newRole))
                    {
                        _logger.Warn($"Skipping migration of ACL: {userId} with Role: {newRole} because no corresponding role in Drive : {newRole}");
                        continue;
                    }

                    // Example: reader first and writer second gives writer, when the map ranks
                    // writer above reader.
                    if (GoogleDriveAclReader.RolePriorityMap[newRole] > GoogleDriveAclReader.RolePriorityMap[existingAclItem.Role])
                    {
                        existingAclItem.Role = newRole;
                    }
                }
            }

            return sharedUserAclItems;
        }

        #endregion Acl for permissions
       
        #region Apply Permissions

        /// <summary>
        ///     Updates the owner of a file revieing the source permissions, source owner, destination owner and file copy results.
        /// </summary>
        /// <param name="internalDoc"></param>
        /// <param name="destinationFile">The destination file that has been copied.</param>
        /// <param name="destinationFileOwner">The file's owner/creator on the destination domain.</param>
        /// <param name="sourceFileOwner">Source File Owner's email as is on the source archive.</param>
        /// <param name="driveService">The Drive service from the file owners perspective.</param>
        /// <returns></returns>
        protected Dictionary<string, GoogleDriveAcl> ApplyDrivePermissionsToFile(InternalDocument internalDoc,
                    File destinationFile, string destinationFileOwner, string sourceFileOwner, DriveService driveService,
                    List<AclItem> sourceAclItems, bool isSharedDriveRootGroup = false)
        {
            // Builds one insert request per allowed access entry and sends them in groups of at
            // most 100, batched or one by one as configured. It returns the granted permissions
            // keyed by user, without regard to case. The label decides only the log wording.
            string objectType = GetObjectTypeFromFile(destinationFile);
            List<AclItem> sharingLinkPermissions = new List<AclItem>();
            var results = new Dictionary<string, GoogleDriveAcl>(StringComparer.InvariantCultureIgnoreCase);

            try
            {
                _logger.Debug($"({objectType}) Patching permissions on destination file/folder {destinationFile.Title} (Id {destinationFile.Id}), isTeamDrive Root Group: {isSharedDriveRootGroup}");

                // Public permissions are downgraded before the loop, so the allow check and the
                // inserts see the changed entries.
                GoogleDrivePermissionsHelper.DowngradePublicPermissionsIfNotAllowedAtDestination(sourceFileOwner, sourceAclItems, _userDriveChecker);

                // Setup permissions write requests
                List<PermissionsResource.InsertRequest> insertPermissions = new List<PermissionsResource.InsertRequest>();
                foreach (AclItem sourceAclItem in sourceAclItems)
                {
                    _logger.Debug($"User to create with access: {sourceAclItem.User} with role {sourceAclItem.Role} and scope {sourceAclItem.Scope} with withLink setting {sourceAclItem.WithLink}");

                    // Skips the owner, invalid emails, unlisted domain users, non-domain owners,
                    // and grants the shared-drive root already covers.
                    if (IsAllowedPermission(internalDoc, sourceAclItem, destinationFileOwner, isSharedDriveRootGroup))
                    {
                        PermissionsResource.InsertRequest createPerm =
                            driveService.Permissions.Insert(GetPermission(sourceAclItem.User, sourceAclItem.Scope, sourceAclItem.Role, sourceAclItem.WithLink,
                                                                          sourceAclItem.ExpiryDate), destinationFile.Id);
                        // Notification emails stay off by default. They are turned on only for
                        // external users in the fallback paths.
                        createPerm.SupportsTeamDrives = _supportsTeamDrives;
                        createPerm.SendNotificationEmails = false;
                        insertPermissions.Add(createPerm);

                        // Link entries are kept aside so their link users can be filtered and
                        // notified after the inserts.
                        if (sourceAclItem.IsSharingLinkPermission) sharingLinkPermissions.Add(sourceAclItem);

                        // Avoid blocked sizing write requests
                        if (insertPermissions.Count >= 100)
                        {
                            // Sending every 100 keeps each batch bounded. With 250 entries, groups
                            // go out at 100 and 200, and the last 50 are sent after the loop.
                            Dictionary<string, GoogleDriveAcl> insertPermRes;
                            if (_configuration.ImportGoogleBatchPermissions)
                            {
                                insertPermRes = InsertBatchPermissions(insertPermissions, driveService, destinationFile.Id, isSharedDriveRootGroup, objectType);
                            }
                            else
                            {
                                insertPermRes = InsertIndividualPermissions(insertPermissions, driveService, destinationFile.Id, isSharedDriveRootGroup, objectType);
                            }

                            foreach (string userId in insertPermRes.Keys)
                            {
                                results.Add(userId, insertPermRes[userId]);
                            }

                            insertPermissions.Clear();
                        }
                    }
                }
                
                // Sends whatever is left below the 100 threshold.
                if (insertPermissions.Count > 0)
                {
                    Dictionary<string, GoogleDriveAcl> insertPermRes;
                    if (_configuration.ImportGoogleBatchPermissions)
                    {
                        insertPermRes = InsertBatchPermissions(insertPermissions, driveService, destinationFile.Id, isSharedDriveRootGroup, objectType);
                    }
                    else
                    {
                        insertPermRes = InsertIndividualPermissions(insertPermissions, driveService, destinationFile.Id, isSharedDriveRootGroup, objectType);
                    }

                    foreach (string userId in insertPermRes.Keys)
                    {
                        results.Add(userId, insertPermRes[userId]);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure ends the remaining inserts. The results gathered up to that point
                // are still returned.
                _logger.Warn($"({objectType}) Patching permissions on destination file/folder {destinationFile.Title} (Id {destinationFile.Id}) failed! {exc.Message}");
            }

            // Runs even after a failure above, using whatever results exist.
            if (sharingLinkPermissions.Any())
            {
                this.SaveShareLinkUsersDisplayResults(results, sharingLinkPermissions);
                this.NotifySharedLinkAccessUsers(internalDoc.OriginalLocation, internalDoc.Id, sharingLinkPermissions);
            }

            return results;
        }

        /// <summary>
        /// Removes from aclList every link entry whose user did not get a permission. This changes
        /// the caller's list, so only granted link entries reach NotifySharedLinkAccessUsers.
        /// </summary>
        private void SaveShareLinkUsersDisplayResults(Dictionary<string, GoogleDriveAcl> results, List<AclItem> aclList)
        {
            // remove any share link users who are not suppose to be singled out private individuals access.
            List<AclItem> removeAclItems = new List<AclItem>();
            foreach (var aclItem in aclList)
            {
                if (!results.ContainsKey(aclItem.User))
                {
                    _logger.Warn($"Not saving share link invite for external email/user {aclItem.User} with role { aclItem.Role } and scope {aclItem.Scope}");
                    removeAclItems.Add(aclItem);
                }
            }

            removeAclItems.ForEach((aclItem) => aclList.Remove(aclItem));
        }

        /// <summary>
        /// When link notifications are enabled, stores one notification record per distinct
        /// domain-replaced link user. The record points at the migrated item, which is found
        /// through its origin-id property.
        /// </summary>
        private void NotifySharedLinkAccessUsers(string name, string id, List<AclItem> aclList)
        {
            if (!_configuration.NotifySharingLinkMembers)
                return;

            _logger.Trace("NotifySharedLinkAccessUsers: Notify Sharing Link Members Enabled.");
            // A set, so a user reached through several link entries is notified once. Matching is
            // case-sensitive.
            HashSet<string> sharingLinkUsers = new HashSet<string>();
            foreach (var aclItem in aclList)
            {
                foreach (string userItem in aclItem.SharingLinkUsers)
                {
                    string user = userItem;
                    DomainReplacer.ReplaceDomainAddreses(ref user, DomainReplacementType.Acl, _configuration);
                    sharingLinkUsers.Add(user);
                }
            }

            if (!sharingLinkUsers.Any())
            {
                _logger.Trace("NotifySharedLinkAccessUsers: No account has been found to notify share link access.");
                return;
            }
            try
            {                                                                               
                // Searches by the source location with the folder origin-id property, passing the
                // document id as the migrating user. If nothing is found, the null result throws
                // on Title and the catch below logs it.
                File newFile = LocateExistingDriveItem(name, _serviceFactory.Drive(_userEmail), ExporterConstants.PropertyOriginIdFolder,
                                                       _rootFolderId, true, false, id);
                string newTitle = newFile.Title;
                string newLink = newFile.AlternateLink;
                List<Dictionary<string, object>> notifications = new List<Dictionary<string, object>>();
                var bulkStore = DbAccessFactory.Create(_configuration, typeof(InternalSharingLinkNotification), _userId, true, false);
                foreach (string sharedWithUser in sharingLinkUsers)
                {
                    var notification = new InternalSharingLinkNotification() { FileTitle = newTitle, FileUrl = newLink, SharingUserEmail = sharedWithUser };
                    var dictRecord = notification.AsDictionary();
                    notifications.Add(dictRecord);
                }

                // The bulk insert is serialized under a lock shared by all calls on this instance.
                lock (_syncRootUserCreation)
                {
                    bulkStore.BulkInsert(notifications);
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "NotifySharedLinkAccessUsers: Sharing list notification setup failed.");
            }
        }

        /// <summary>
        /// Deletes Drive Permissions
        /// </summary>
        protected Dictionary<string, GoogleDriveAcl> SendBatchDeletePermissions(List<PermissionsResource.DeleteRequest> deletePermissions, DriveService driveService,
                                                            string objectTitle)
        {
            // Queues every delete in one batch. Any reply other than 204 No Content makes the
            // callback run that single delete again with retries, and a failure there is logged.
            _logger.Debug(string.Format("Removing permissions for {0} with {1} permissions", objectTitle, deletePermissions.Count));
            var batchRequest = new BatchRequest(driveService, BatchUri);

            var results = new Dictionary<string, GoogleDriveAcl>(StringComparer.InvariantCultureIgnoreCase);
            foreach (PermissionsResource.DeleteRequest deletePerm in deletePermissions)
            {
                // The callback index is the request's queue position, which matches its position
                // in deletePermissions because requests are queued in list order.
                batchRequest.Queue<Permission>(deletePerm, (content, error, index, message) =>
                {
                    if (!message.StatusCode.Equals(System.Net.HttpStatusCode.NoContent))
                    {
                        try
                        {
                            deletePermissions[index].ExecuteWithRetry(_configuration);
                        }
                        catch (Exception exc)
                        {
                            _logger.Warn("Deleting Batch Permissions on destination file/folder {0} failed! {1} with body {2}", objectTitle, exc.Message, JsonConvert.SerializeObject(content));
                        }
                    }
                });
            }

            // Batch call to update permissions
            _retryExecuter.Execute(() => BatchRequestExecuteAndHandleWithRetry(batchRequest), "ExecuteDeletePermissionsBatchRequest");

            return results;
        }

        /// <summary>
        /// Blocks until the batch finishes. Wait wraps failures in an AggregateException, so the
        /// GoogleApiException is found as InnerException. It is handed to the extension helper and
        /// the original exception is rethrown; any other failure becomes a NonRetryableException.
        /// </summary>
        private void BatchRequestExecuteAndHandleWithRetry(BatchRequest batchRequest)
        {
            try
            {
                batchRequest.ExecuteAsync().Wait();
            }
            catch (Exception exc)
            {
                if (exc.InnerException != null && exc.InnerException is GoogleApiException)
                {
                    GoogleExtensionHelpers.HandleGoogleApiException(exc.InnerException);
                    throw;
                }

                throw new NonRetryableException("Google API Request Operation Performed With Unknown Result; Not Retrying", exc);
            }
        }

        /// <summary>
        /// Sends the inserts as one batch. A 200 reply is recorded directly. Any other reply is
        /// retried as a single request, after turning on invitation emails for external users when
        /// that is allowed. Results are keyed by user.
        /// </summary>
        private Dictionary<string, GoogleDriveAcl> InsertBatchPermissions(List<PermissionsResource.InsertRequest> insertPermissions, DriveService driveService,
                                                                   string objectTitle, bool isSharedDriveRootGroup, string objectType)
        {
            var batchRequest = new BatchRequest(driveService, BatchUri);

            var results = new Dictionary<string, GoogleDriveAcl>(StringComparer.InvariantCultureIgnoreCase);
            foreach (PermissionsResource.InsertRequest insertPerm in insertPermissions)
            {
                // The expiry is captured and then cleared, so the insert carries none. A valid
                // date is put back afterwards by RestoreOriginalExpirationDate.
                var expiryDate = ExtractOriginalExpiryDate(insertPerm.Body);
                insertPerm.Body.ExpirationDateRaw = null;

                batchRequest.Queue<Permission>(insertPerm, (content, error, index, message) =>
                {
                    // Only 200 OK counts as success here. Every other status goes to the
                    // single-request path below.
                    if (message.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                    {
                        try
                        {
                            InsertRequestProcessSuccess(driveService, objectTitle, isSharedDriveRootGroup, results, expiryDate, content, index);
                        }
                        catch (Exception exc)
                        {
                            _logger.Warn("{0}(Id {1}) Patching UserInvitation on destination object failed! {2}", objectType, objectTitle, exc.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            // if the error is pertaining to non domain users having access rights, then send notification emails
                            if (error.Code == 400 && error.Errors != null)
                            {
                                // An external user is one who is named in a user-type permission,
                                // missing from _allUsers, and rejected with not-found "User not
                                // found". Such a user is either allowed with an invitation or
                                // rejected with an exception.
                                if (error.Errors.Any(err => err.Reason == ExporterConstants.NotFoundExceptionReason))
                                {
                                    if (error.Errors.Any(err => err.Message != null && err.Message.Contains("User not found")))
                                    {
                                        if (insertPermissions[index] != null && insertPermissions[index].Body != null)
                                        {
                                            var sharedWith = insertPermissions[index].Body.Value;
                                            var shareType = insertPermissions[index].Body.Type;

                                            if (!string.IsNullOrEmpty(sharedWith) && ExporterConstants.UserTypeUser.Equals(shareType) && !_allUsers.ContainsKey(sharedWith))
                                            {
                                                if (_configuration.ImportGoogleAllowNonAccountSharing)
                                                {
                                                    // The retried request then sends an invitation email
                                                    // to the external address.
                                                    insertPermissions[index].SendNotificationEmails = true;
                                                }
                                                else
                                                {
                                                    // Thrown inside the try, so the catch below logs it
                                                    // and the single retry is skipped.
                                                    throw new Exception($"External user {sharedWith} is not found.");
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            _logger.Debug("{0}({1}) Patching individual permissions from content:\r\n'{2}'", objectType, objectTitle, JsonConvert.SerializeObject(insertPermissions[index].Body));
                            // failed attempting a retry.
                            Permission otherPermission = insertPermissions[index].ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, objectTitle);
                            // Uses the permission returned by the retry instead of the batch
                            // content.
                            InsertRequestProcessSuccess(driveService, objectTitle, isSharedDriveRootGroup, results, expiryDate, otherPermission, index);
                        }
                        catch (Exception exc)
                        {
                            _logger.Warn("({0}) Patching Batch Permissions on destination file/folder {1} failed! {2}", objectType, objectTitle, exc.Message);
                        }
                    }
                });
            }

            // Batch call to update permissions
            _retryExecuter.Execute(() => InsertBatchRequestExecuteAndHandleWithRetry(batchRequest), "ExecuteInsertPermissionsBatchRequest");

            return results;
        }

        /// <summary>
        /// Same pattern as BatchRequestExecuteAndHandleWithRetry: a Google API error is handled and
        /// rethrown as is, and anything else becomes a NonRetryableException.
        /// </summary>
        private void InsertBatchRequestExecuteAndHandleWithRetry(BatchRequest batchRequest)
        {
            try
            {
                batchRequest.ExecuteAsync().Wait();
            }
            catch (Exception exc)
            {
                if (exc.InnerException != null && exc.InnerException is GoogleApiException)
                {
                    GoogleExtensionHelpers.HandleGoogleApiException(exc.InnerException);
                    throw;
                }

                throw new NonRetryableException("Google API Insert Request Operation Performed With Unknown Result; Not Retrying", exc);
            }
        }

        /// <summary>
        /// Sends each insert on its own with retries. A not-found "User not found" failure goes to
        /// InsertRequestProcessFallback; other failures are logged and the loop goes on.
        /// </summary>
        private Dictionary<string, GoogleDriveAcl> InsertIndividualPermissions(IEnumerable<PermissionsResource.InsertRequest> insertPermissions,
                                                                    DriveService driveService, string objectTitle, bool isSharedDriveRootGroup,
                                                                    string objectType)
        {
            Dictionary<string, GoogleDriveAcl> results = new Dictionary<string, GoogleDriveAcl>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var insertPerm in insertPermissions)
            {
                var expiryDate = ExtractOriginalExpiryDate(insertPerm.Body);
                // Same capture and clearing of the expiry as in the batch path.
                insertPerm.Body.ExpirationDateRaw = null;

                try
                {
                    _logger.Debug("{0}({1}) Patching individual permissions from content:\r\n'{2}'", objectType, objectTitle, JsonConvert.SerializeObject(insertPerm.Body));
                    Permission otherPermission = insertPerm.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, objectTitle);
                    try
                    {
                        // The index is -1 because there is no batch position for a single request.
                        InsertRequestProcessSuccess(driveService, objectTitle, isSharedDriveRootGroup, results, expiryDate, otherPermission, -1);
                    }
                    catch (Exception exc)
                    {
                        _logger.Warn("{0}(Id {1}) Patching UserInvitation on destination object failed! {2}", objectType, objectTitle, exc.Message);
                    }
                }
                catch (Exception exc)
                {
                    // Matches on the exception message text, since no structured error is
                    // available here.
                    if (exc.Message != null && exc.Message.Contains(ExporterConstants.NotFoundExceptionReason) && exc.Message.Contains("User not found"))
                    {
                        InsertRequestProcessFallback(driveService, objectTitle, isSharedDriveRootGroup, insertPerm, results, expiryDate, exc);
                    }
                    else
                    {
                        _logger.Warn("({0}) Patching Batch Permissions on destination file/folder {1} failed! {2}", objectType, objectTitle, exc.Message);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Retries an insert for an external user (user type, not in _allUsers) with an invitation
        /// email when non-account sharing is allowed. Otherwise it logs. Other rejected permissions
        /// are left without a log line here.
        /// </summary>
        private void InsertRequestProcessFallback(DriveService driveService, string objectTitle, bool isSharedDriveRootGroup, PermissionsResource.InsertRequest insertPerm, Dictionary<string, GoogleDriveAcl> results, DateTime? expiryDate, Exception exc)
        {
            string sharedWith = insertPerm.Body.Value;
            string shareType = insertPerm.Body.Type;

            // try to add to general permissions only not restricting notification to the non domain adminstrator account.
            if (!string.IsNullOrEmpty(sharedWith) && ExporterConstants.UserTypeUser.Equals(shareType) && !_allUsers.ContainsKey(sharedWith))
            {
                if (_configuration.ImportGoogleAllowNonAccountSharing)
                {
                    insertPerm.SendNotificationEmails = true;
                    Permission otherPermission = insertPerm.ExecuteWithRetry(_configuration);
                    try
                    {
                        InsertRequestProcessSuccess(driveService, objectTitle, isSharedDriveRootGroup, results, expiryDate, otherPermission, -1);
                    }
                    catch (Exception exc2)
                    {
                        _logger.Warn("Patching UserInvitation on destination object " + objectTitle + " failed! " + exc2.Message);
                    }
                }
                else
                {
                    _logger.Warn("Patching UserInvitation with external user on destination object " + objectTitle + " failed! " + exc.Message);
                }
            }
        }

        /// <summary>
        /// Keeps an expiry only when it falls after now and before one year from now, in local
        /// time; otherwise it returns null. Now plus 30 days is kept, while yesterday or now plus
        /// 400 days gives null, so the grant has no expiry.
        /// </summary>
        private static DateTime? ExtractOriginalExpiryDate(Permission body) => body?.ExpirationDate != null && body.ExpirationDate > DateTime.Now && body.ExpirationDate < DateTime.Now.AddYears(1) ? body.ExpirationDate.Value : new DateTime?();

        /// <summary>
        /// Puts back a saved expiry, turns the permission into a result, and adds it under its
        /// user. On a shared drive's root group it also records the role, parsed
        /// case-insensitively, for later item checks.
        /// </summary>
        private void InsertRequestProcessSuccess(DriveService driveService, string objectTitle, bool isSharedDriveRootGroup, Dictionary<string, GoogleDriveAcl> results, DateTime? expiryDate, Permission otherPermission, int index)
        {
            if (expiryDate != null)
            {
                RestoreOriginalExpirationDate(driveService, objectTitle, otherPermission, expiryDate.Value);
            }

            GoogleDriveAcl permissionResult = GoogleDrivePermissionsHelper.GetPermissionResult(otherPermission, index);

            results.Add(permissionResult.User, permissionResult);

            if (_supportsTeamDrives && isSharedDriveRootGroup)
            {
                lock (_syncRootDriveRootPermissions)
                {
                    _sharedDriveRootPermissions[permissionResult.User] = Enum<DriveAclEnum>.Parse(permissionResult.Role, true);
                }
            }
        }

        /// <summary>
        /// objectTitle carries the destination file id here, because ApplyDrivePermissionsToFile
        /// passes destinationFile.Id, and that is why it is used as the file id of the update.
        /// Failures are only logged, and the permission stays without an expiry.
        /// </summary>
        private void RestoreOriginalExpirationDate(DriveService driveService, string objectTitle, Permission otherPermission, DateTime expiryDate)
        {
            try
            {
                _logger.Debug($"Restoring Permission Id {otherPermission.Id} ExpirationDate on {objectTitle} to {expiryDate} ");
                otherPermission.ExpirationDate = expiryDate;
                PermissionsResource.UpdateRequest updatePermissionReq = driveService.Permissions.Update(otherPermission, objectTitle, otherPermission.Id);
                // Ignoring the ETag sends the update without a version precondition, so a change
                // since the insert does not block it.
                updatePermissionReq.ETagAction = ETagAction.Ignore;
                updatePermissionReq.ExecuteWithRetry(_configuration);
            }
            catch (Exception exc)
            {
                _logger.Warn($"Restoring Permission Id {otherPermission.Id} ExpirationDate on {objectTitle} to {expiryDate} failed {exc.Message} ");
            }
        }
    
        #endregion Apply Permissions

        /// <summary>
        ///     if this is a delta update whereby the hash changes perform a delete and set
        ///     the force remigrate flag to ignore the hash this time around. 
        /// </summary>
        /// <param name="internalDoc"></param>
        /// <param name="destinationFile"></param>
        /// <param name="destinationService">the user context to perform operations as the destinationFile owner/creator</param>
        protected bool CheckForceMigration(InternalDocument internalDoc, File destinationFile, DriveService destinationService)
        {
            // Only with delta migration on and an existing destination: a forced flag or a changed
            // hash deletes the destination and marks the document for forced remigration. It
            // returns false when nothing applied or the delete failed.
            if (_configuration.DocumentsEnableDeltaDriveMigration && destinationFile != null && (internalDoc.ForceRemigration || ForceRemigration(destinationFile, internalDoc.Hash)))
            {
                _logger.Debug("Source " + internalDoc.OriginalLocation + " document id " + internalDoc.Id + " was already migrated. Deleting destination before remigrate.");
                try
                {
                    var deleteDocReq = destinationService.Files.Delete(destinationFile.Id);
                    deleteDocReq.SupportsTeamDrives = _supportsTeamDrives;
                    deleteDocReq.ExecuteWithRetry(_configuration);
                    // Set only after the delete succeeds, so a failed delete leaves the flag as it
                    // was.
                    internalDoc.ForceRemigration = true;
                    return true;
                }
                catch (Exception exc)
                {
                    _logger.Warn("Unable to delete destination with id: " + destinationFile.Id + " by Id.  " + exc.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the destination has an origin-hash property whose value differs from
        /// sourceHash. A stored "abc" against source "abd" gives true. A missing property or any
        /// exception gives false.
        /// </summary>
        protected bool ForceRemigration(File destinationFile, string sourceHash)
        {
            try
            {
                if (destinationFile.Properties != null)
                {
                    // The key match is ordinal and case-sensitive.
                    var hashProp = destinationFile.Properties.FirstOrDefault(p => p.Key.Equals(PropertyOriginHash));
                    if (hashProp != null && hashProp.Value != null)
                    {
                        if (sourceHash != hashProp.Value)
                        {
                            _logger.Debug("Document Hash now different from migrated in file id : " + destinationFile.Id + ". Will do a re-migration.");
                            return true;
                        }
                        _logger.Debug("Document Hashed migrated already in file id : " + destinationFile.Id
                                        + ", hash " + sourceHash + ", destination hash " + hashProp.Value);
                    }
                    else
                    {
                        _logger.Debug("Document without hash migrated already in file id : " + destinationFile.Id
                                            + ", hash " + sourceHash);
                    }
                }
                else
                {
                    _logger.Debug("Document without hash migrated already in file id : " + destinationFile.Id
                                        + ", hash " + sourceHash);
                }
            }
            catch (Exception exc)
            {
                _logger.Debug("Document without hash with file id : " + destinationFile.Id + " Error " + exc.Message);
            }

            return false;
        }

        /// <summary>
        /// Builds a Drive permission. Commenter becomes reader plus commenter as an additional
        /// role. The user item type is swapped for the Gmail item type, and every other type passes
        /// unchanged.
        /// </summary>
        protected Permission GetPermission(string domain, string type, string domainRole, bool? withLink, DateTime? expiry = null)
        {
            var perm = new Permission
            {
                Value = domain,
                Role = DrivePermissionRoles.Commenter.Equals(domainRole) ? DrivePermissionRoles.Reader : domainRole,
                Type = DriveItemTypeValues.UserItemType.Equals(type) ? DriveItemTypeValues.GmailItemType : type,
                WithLink = withLink,
                ExpirationDate = expiry,

            };

            if (DrivePermissionRoles.Commenter.Equals(domainRole))
            {
                perm.AdditionalRoles = new List<string>() { DrivePermissionRoles.Commenter };
            }
            _logger.Debug($" Creating Permission: {perm.Value} assigned role {perm.Role} for type {perm.Type} withLink {perm.WithLink}");
            return perm;
        }

        /// <summary>
        /// Finds the destination item migrated from a source value through its origin properties,
        /// searching one corpus first and another when needed. It keeps the earliest created match,
        /// trashes the other matches as their owners, and untrashes the kept item if it is in the
        /// trash.
        /// </summary>
        protected File LocateExistingDriveItem(string value,
                        DriveService driveService, string property = PropertyOriginId,
                        string teamDriveId = null, bool supportsTeamDrives = true, bool isSharedDriveRootGroup = true, string migratingUser = null)
        {
            File sameFileDifferentLocation = null;
            try
            {
                var lookups = new List<KeyValuePair<string, string>>();
                // Between Google domains the given property and value are searched directly. Other
                // platforms search the lock title, plus the metadata id for the vault export, plus
                // the migrating user's lock title when one is given.
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps
                    && _configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration)
                {
                    lookups.Add(new KeyValuePair<string, string>(property, value));
                }
                else
                {
                    lookups.Add(new KeyValuePair<string, string>(PropertyOriginIdFile,
                                 DriveLockManager.GetLockTitle(value, _configuration.MigrationPlatform)));

                    if (_configuration.MigrationPlatform == MigrationPlatformExport.EmailVault)
                    {
                        lookups.Add(new KeyValuePair<string, string>(PropertyOriginIdFile,
                                     DriveLockManager.GetMetadataId(value)));
                    }

                    if (!string.IsNullOrEmpty(migratingUser))
                    {
                        lookups.Add(new KeyValuePair<string, string>(PropertyOriginIdFile,
                                     DriveLockManager.GetLockTitle(migratingUser, _configuration.MigrationPlatform)));
                    }
                }

                const string corpora = "teamDrive";
                const string corporaUser = "user";
                // With supportsTeamDrives true, the user corpus is searched first and the
                // teamDrive corpus second. LocateExistingDriveItemsWithProperties uses "teamDrive"
                // anyway whenever the class's _supportsTeamDrives is set.
                var corporaType = supportsTeamDrives ? corporaUser : corpora;

                _logger.Trace($"Looking up deltas matches outside of owner on {corporaType} level.");
                var matchingDriveFiles = LocateExistingDriveItemsWithProperties(lookups, driveService,
                                                        ExporterConstants.TeamDriveFilePrefix,
                                                        teamDriveId, corporaType);

                _logger.Trace($"Migrated {matchingDriveFiles.Count} delta migration items with {corporaType} reference source parent.");
                // The second search runs when cached mappings are off or the first found nothing.
                // Results are appended, so the same file can appear twice.
                if (!_configuration.UseCachedItemMappings || matchingDriveFiles.Count == 0)
                {
                    // Get items that have been migrated previously to another location (seeing if they have been moved or I own them).

                    corporaType = supportsTeamDrives ? corpora : corporaUser;

                    var messageMatched = matchingDriveFiles.Count == 0 ? "Found 0 matches" : "Found mismatch cache deltas";
                    _logger.Trace($"{messageMatched}, looking up potential migrated item on {corporaType} Drive level.");

                    matchingDriveFiles.AddRange(LocateExistingDriveItemsWithProperties(lookups, driveService,
                                            ExporterConstants.TeamDriveFilePrefix, teamDriveId, corporaType));
                    _logger.Trace($"Migrated Total {matchingDriveFiles.Count} other delta migration items.");
                }

                // Matches that pass IsValidExistingFile are reduced to one per id and ordered by
                // CreatedDate, oldest first. The oldest is kept and each later one is moved to
                // trash.
                if (matchingDriveFiles.Count > 0)
                {
                    // If only one perform no processing
                    var orderedList = matchingDriveFiles.Where(IsValidExistingFile).GroupBy(c => c.Id).Select(g => g.First())
                                                        .OrderBy(c => c.CreatedDate).ToList();
                    _logger.Debug($"Existing mached migrated found: {orderedList.Count}");

                    bool selected = false;
                    // Get the earliest, or the first and Delete any other
                    foreach (var driveFile in orderedList)
                    {
                        if (!selected)
                        {
                            _logger.Debug("Matches Source Id found, it was found loading: " + driveFile.Id + " createdDate: " + driveFile.CreatedDate + " source  location: " + value);
                            sameFileDifferentLocation = driveFile;
                            selected = true;
                            continue;
                        }
                        try
                        {
                            _logger.Debug("Duplicate found for item " + driveFile.Id + " createdDate: " + driveFile.CreatedDate + " source location " + value + " It was found loading  as duplicatedItem : " + driveFile.Id);
#pragma warning disable CCN0002 // Non exhaustive pattern matching
                            // Acts as the duplicate's first listed owner.
                            var ownerDriveService = _serviceFactory.Drive(driveFile.Owners[0].EmailAddress);
#pragma warning restore CCN0002 // Non exhaustive pattern matching
                            // Trash rather than delete, so a wrongly matched duplicate can still
                            // be restored.
                            var trashReq = ownerDriveService.Files.Trash(driveFile.Id);
                            trashReq.SupportsTeamDrives = _supportsTeamDrives;
                            trashReq.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, driveFile.Id);
                        }
                        catch (Exception exc)
                        {
                            _logger.Warn($"Unable to trash duplicate {driveFile.Id} : " + exc.Message);
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                _logger.Warn($"Unable to locate migrated matches by source id {value}: " + exc.Message);
                // The warning adds the source value, then the original exception goes on to the
                // caller.
                throw;
            }

            // Runs after the search, using the caller's service. Nothing happens when no item was
            // kept.
            UntrashItem(value, driveService, sameFileDifferentLocation);

            return sameFileDifferentLocation;
        }

        protected void UntrashItem(string value, DriveService driveService, File sameFileDifferentLocation)
        {
            // Only an item whose Trashed label is set and true is restored. A failure is logged,
            // and the item is still returned to the caller.
            if (sameFileDifferentLocation != null && sameFileDifferentLocation.Labels != null && sameFileDifferentLocation.Labels.Trashed.HasValue && sameFileDifferentLocation.Labels.Trashed.Value)
            {
                try
                {
                    _logger.Debug($"Cached Item Found but Trashed Restore to Drive " + sameFileDifferentLocation.Id + " createdDate: " + sameFileDifferentLocation.CreatedDate + " source  location: " + value);
                    var trashReq = driveService.Files.Untrash(sameFileDifferentLocation.Id);
                    trashReq.SupportsTeamDrives = _supportsTeamDrives;
                    trashReq.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, sameFileDifferentLocation.Id);
                }
                catch (Exception exc)
                {
                    _logger.Warn($"Unable to restore duplicate {sameFileDifferentLocation.Id} : " + exc.Message);
                }
            }
        }

        /// <summary>
        ///  Check destination for delta begind migration.
        /// </summary>
        protected List<File> LocateExistingDriveItemsWithProperty(string value, string key, DriveService driveservice,
                                string visibility,
                                string teamDriveId = null, string corpora = null)
        {
            //  Step 1: Generate properties filter
            var driveRequest = driveservice.Files.List();
            // With _supportsTeamDrives set, the search covers the shared drive whatever corpora is
            // passed.
            driveRequest.SupportsTeamDrives = _supportsTeamDrives;
            driveRequest.IncludeTeamDriveItems = _supportsTeamDrives;
            driveRequest.Corpora = _supportsTeamDrives ? "teamDrive" : corpora;
            driveRequest.TeamDriveId = _supportsTeamDrives ? teamDriveId : null;

            // The doubled braces are literal braces. Value "x", key "k" and visibility "PUBLIC"
            // give: properties has { key='k' and value='x' and visibility='PUBLIC' }.
            driveRequest.Q = string.Format("properties has {{ key='{1}' and value='{0}' and visibility='{2}' }}", value, key, visibility);

            // Step 2: Get a list of all Files
            FileList fileList = driveRequest.ExecuteWithRetry(_configuration);
            if (fileList.Items != null && fileList.Items.Count > 0)
            {
                return fileList.Items.ToList();
            }
            return new List<File>();
        }

        /// <summary>
        /// Check destination for delta begind migration.
        /// </summary>
        /// <param name="propertiesAndValues"></param>
        /// <param name="driveservice"></param>
        /// <returns></returns>
        protected List<File> LocateExistingDriveItemsWithProperties(List<KeyValuePair<string, string>> propertiesAndValues,
                                        DriveService driveservice,
                                        string property,
                                        string teamDriveId = null,
                                        string corpora = "default")
        {

            //  Step 1: Generate properties filter
            var driveRequest = driveservice.Files.List();
            // Same corpus rule as the single-property search: with _supportsTeamDrives set, the
            // corpora argument is ignored.
            driveRequest.SupportsTeamDrives = _supportsTeamDrives;
            driveRequest.IncludeTeamDriveItems = _supportsTeamDrives;
            driveRequest.Corpora = _supportsTeamDrives ? "teamDrive" : corpora;
            driveRequest.TeamDriveId = _supportsTeamDrives ? teamDriveId : null;
            var queryBuilder = new StringBuilder();

            // The separator starts empty and becomes " or " after the first clause, so two pairs
            // give "clause1 or clause2" with no leading operator.
            string join = string.Empty;
            foreach (var pair in propertiesAndValues)
            {
                queryBuilder.Append(join);
                // Each key is the property prefix followed by pair.Key. The visibility is fixed to
                // the default constant.
                queryBuilder.Append(string.Format("properties has {{ key='" + property + "{0}' and value='{1}' and visibility='"
                                                  + ExporterConstants.DefaultPropertyVisibility + "' }}", pair.Key, pair.Value));
                join = " or ";
            }

            driveRequest.Q = queryBuilder.ToString();

            // Step 2: Get a list of all Files
            FileList fileList = driveRequest.ExecuteWithRetry(_configuration);
            if (fileList.Items != null && fileList.Items.Count > 0)
            {
                return fileList.Items.ToList();
            }
            return new List<File>();
        }

        /// <summary>
        /// Patches one permission on a file, ignoring the ETag. In RePatchPermissions, resourceId
        /// is the file id and value is the permission id. Any failure is logged and the input
        /// permission is returned unchanged.
        /// </summary>
        protected Permission PatchDriveItemPermission(Permission perm,
                            string resourceId, string value,
                            DriveService destinationService, bool supportsTeamDrives = false)
        {                
            try
            {
                _logger.Debug("User to update with access: " + value + " and permission id: " + resourceId);
                var patchPermissionsReq = destinationService.Permissions.Patch(perm, resourceId, value);
                patchPermissionsReq.SupportsTeamDrives = supportsTeamDrives;
                patchPermissionsReq.ETagAction = ETagAction.Ignore;
                return patchPermissionsReq.ExecuteWithRetry(_configuration, new List<HttpStatusCode>() { HttpStatusCode.PreconditionFailed },
                                                            ReturnBehaviour.Throw, resourceId);
            }
            catch (Exception exc)
            {
                _logger.Warn($"Patching Permissions on destination file/folder {value} : PermID {resourceId}  failed! {exc.Message}");
                return perm;
            }
        }

        /// <summary>
        /// Obtains the owner of a Drive Item from the source item; first checking for "me";
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        protected string GetItemOwnerEmailForExport(File file)
        {
            // The first owner decides. If that owner is the authenticated account, _userEmail is
            // used, since that is the migrating user. It returns null when there are no owners.
            if (file.Owners != null && file.Owners.Count > 0)
            {
                if (file.Owners[0].IsAuthenticatedUser.HasValue && file.Owners[0].IsAuthenticatedUser.Value)
                {
                    _logger.Trace($"Using Source Authenticated Users Email for Value : {_userEmail}");
                    return _userEmail;
                }

                return GetItemOwnerEmail(file);
            }

            _logger.Trace($"Source File Owner Null");
            return null;
        }

        /// <summary>
        /// Obtains the owner of a Drive Item from the source item.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>

        protected string GetItemOwnerEmail(File file)
        {
            // Null when Owners is null or empty, or when the first owner has no email.
            string sourceFileOwner = file.Owners?.FirstOrDefault()?.EmailAddress;
            _logger.Trace($"Using Source Owners Email for Value : {sourceFileOwner}");

            return sourceFileOwner;
        }

        /// <summary>
        /// Saves the source location to destination id pair, so later runs can find what this item
        /// became.
        /// </summary>
        protected void SaveDriveFileMapping(InternalDocument internalDoc, string targetOwnersFileId)
        {
            // Save original id to new id reference
            var driveMapping = new InternalDriveFileMapping(_configuration);
            driveMapping.Id = internalDoc.OriginalLocation;
            driveMapping.DestinationId = targetOwnersFileId;
            driveMapping.Save(true);
        }

        /// <summary>
        /// Reconciles the destination's access list with what was granted. Owner and organizer
        /// entries are left alone. Granted users whose role differs from the source are patched
        /// back, and users who were not granted are removed.
        /// </summary>
        protected void RePatchPermissions(string destinationOwnerEmail, File destinationFile, 
                    DriveService destinationService, Dictionary<string, GoogleDriveAcl> targetAcls, 
                    List<AclItem> sourceAclList)
        {
            string aclsPageToken = null;
            _logger.Debug($"Approving destination Acls on {destinationFile.Id} owner {destinationOwnerEmail}");

            // Reads as the destination owner when one is given, and with destinationService
            // otherwise.
            foreach (AclItem destinationAcl in _aclReader.ReadAcl(
                  destinationOwnerEmail == null ? destinationService : _serviceFactory.Drive(destinationOwnerEmail), destinationFile.Id, ref aclsPageToken, _supportsTeamDrives))
            {
                if ((DrivePermissionRoles.Owner.Equals(destinationAcl.Role) || DrivePermissionRoles.Organizer.Equals(destinationAcl.Role)))
                {
                    continue;
                }

                if (targetAcls.ContainsKey(destinationAcl.User))
                {
                    string currentAclRole;
                    if (IsChangedRole(targetAcls, sourceAclList, destinationAcl, out currentAclRole))
                    {
                        _logger.Debug($"Resetting permission: {destinationAcl.User} to role: {destinationAcl.Role} from {currentAclRole} on destination file/folder {destinationFile.Id}");
                        // The patch uses the permission id from the insert results and the source
                        // role chosen by IsChangedRole.
                        PatchDriveItemPermission(GetPermission(destinationAcl.User, destinationAcl.Scope, currentAclRole,
                                    destinationAcl.WithLink), destinationFile.Id, targetAcls[destinationAcl.User].PermissionId,
                                    destinationService, _supportsTeamDrives);
                    }
                }
                else
                {
                    try
                    {
                        var deletePermissionReq = destinationService.Permissions.Delete(destinationFile.Id, destinationAcl.PermissionId);
                        deletePermissionReq.SupportsTeamDrives = _supportsTeamDrives;
                        // NotFound is passed as an expected status, so a permission that is
                        // already gone does not count as a failure.
                        deletePermissionReq.ExecuteWithRetry(_configuration, new List<HttpStatusCode>() { HttpStatusCode.NotFound }, ReturnBehaviour.Null);
                    }
                    catch (Exception exc)
                    {
                        _logger.Warn($"Unable to remove unwanted permissions for: {destinationAcl.User} from {destinationFile.Id} : message: {exc.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Compares the source role with the granted role for one destination user, and returns
        /// through currentAclRole the role to apply. Source writer with granted reader gives true
        /// and writer.
        /// </summary>
        private static bool IsChangedRole(Dictionary<string, GoogleDriveAcl> targetAcls, List<AclItem> sourceAclList,
            AclItem destinationAcl, out string currentAclRole)
        {
            // Users are matched without regard to case. Entries with empty users are skipped.
            var sourceAcl = sourceAclList.FirstOrDefault((AclItem i) => !string.IsNullOrEmpty(i.User) && i.User.Equals(destinationAcl.User, StringComparison.OrdinalIgnoreCase));
            if (sourceAcl == null)
            {
                // The User has been added
                currentAclRole = targetAcls[destinationAcl.User].Role;
                _logger.Debug("User has been added from group membership");
                return false;
            }

            currentAclRole = sourceAcl.Role;

            // The role comparison is case-sensitive.
            if (!sourceAcl.Role.Equals(targetAcls[destinationAcl.User].Role))
            {
                currentAclRole = sourceAcl.Role;
                return true;
            }
            return false;
        }

        protected string GetObjectTypeFromFile(File f)
        {
            // Only an exact match with the folder type counts as a folder. Every other type is
            // labelled as a file.
            if (!f.MimeType.Equals(ExporterConstants.MimeTypeFolder))
            {
                // We do all permission sets by default as files, so that root folder permissions are not left out.
                return "GoogleDriveFile";
            }
            else
            {
                return "GoogleDriveFolder";
            }
        }

        /// <summary>
        /// Gives userToRoleMapping the owner or writer role on the item whose id is in path, acting
        /// as destinationOwner. The user's permission id is fetched once and cached.
        /// </summary>
        protected void PatchOwnershipOrWriterPermission(string path, string destinationOwner, string userToRoleMapping, bool isTransferOwnership, bool isTeamDriveItem)
        {
            string permissionId;
            lock (_permissionIdMapSyncRoot)
            {
                if (!_permissionIdMap.ContainsKey(userToRoleMapping))
                {
                    _logger.Debug("Requesting permission id for  user " + userToRoleMapping);
                    // Drive's permission id for an email stays the same across files, so the
                    // cached id serves every later call.
                    var getPermissionIdReq = _serviceFactory.Drive(userToRoleMapping, isTeamDriveItem).Permissions.GetIdForEmail(userToRoleMapping);
                    PermissionId id = getPermissionIdReq.ExecuteWithRetry(_configuration);
                    _permissionIdMap.Add(userToRoleMapping, id.Id);
                }
                permissionId = _permissionIdMap[userToRoleMapping];
            }

            _logger.Debug("Permission id to update with access: " + permissionId);
            var patchPermissionsReq = _serviceFactory.Drive(destinationOwner, isTeamDriveItem).Permissions.Patch(
                                      new Permission()
                                      {
                                          Value = userToRoleMapping,
                                          Role = isTransferOwnership ? DrivePermissionRoles.Owner : DrivePermissionRoles.Writer,
                                          Type = ExporterConstants.PermissionTypeUser,
                                      }, path, permissionId);
            patchPermissionsReq.TransferOwnership = true;
            patchPermissionsReq.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, path);
        }

        protected string SetOwnerFromDomainReplacement(InternalDocument internalDoc, string userToRoleMapping, bool warnOnMappingMissingWithSuspendedUserSkip)
        {
            // On shared drives items have no personal owner, so the mapping user is returned
            // unchanged.
            if (_supportsTeamDrives || internalDoc.IsTeamDriveItem)
            {
                _logger.Debug("Migrating to target shared drive, destination owners do not matter: " + userToRoleMapping);
                return userToRoleMapping;
            }

            // Resolves the destination owner. The source owner's email is domain-replaced and used
            // when that account exists and has Drive enabled. Otherwise it either throws or falls
            // back to the mapping user, depending on warnOnMappingMissingWithSuspendedUserSkip.
            string destinationOwnerEmail = internalDoc.OwnerEmail;
            if (string.IsNullOrEmpty(destinationOwnerEmail))
            {
                _logger.Debug("Source owner email was null, falling back to ownership transfer to " + userToRoleMapping + ".  But the item will persists to live under another user, since we've lost the owners account info.  Just condition because checks are performed at a lower level likely.");
                return userToRoleMapping;
            }
   
            DomainReplacer.ReplaceDomainAddreses(ref destinationOwnerEmail, DomainReplacementType.Acl, _configuration);

            if (_allUsers.ContainsKey(destinationOwnerEmail) && _userDriveChecker.ValidateUserHasDriveEnabled(destinationOwnerEmail))
            {
                return destinationOwnerEmail;
            }
            else
            {
                if (!warnOnMappingMissingWithSuspendedUserSkip)
                {
                    _logger.Debug("The destination owners email could not be found in destination domain.");
                    throw new GoogleImporterException(
                                        $"The destination owners email with address {destinationOwnerEmail} assigned to {internalDoc.OriginalLocation} -- {internalDoc.Title} could not be found in destination domain.");
                }
                else
                {
                    _logger.Debug("The destination owner of " + internalDoc.Title + " -- " + internalDoc.Id + " could not be found in destination domain. Patching with " + userToRoleMapping + " instead.");
                    return userToRoleMapping;
                }
            }
        }

        /// <summary>
        /// Checks a source entry in order: the destination owner, invalid user or group emails,
        /// users of a known domain outside _allUsers, and owner entries for unlisted users are each
        /// rejected. Anything left goes to the shared-drive check.
        /// </summary>
        protected bool IsAllowedPermission(InternalDocument internalDoc, AclItem sourceAclItem, string destinationOwnerEmail, bool isMigratingRootGroup = false)
        {
            // The owner already has full access. The comparison is case-sensitive.
            if (destinationOwnerEmail.Equals(sourceAclItem.User))
            {
                return false;
            }

            if (PermissionScopeTypeValues.UserScopeType.Equals(sourceAclItem.Scope) ||
                PermissionScopeTypeValues.GroupScopeType.Equals(sourceAclItem.Scope))
            {
                if (!sourceAclItem.User.IsValidEmail())
                {
                    _logger.Debug($"Returning false for permission {sourceAclItem.User} is not a valid email address for {internalDoc.Title}");                    
                    return false;
                }    
            }

            if (PermissionScopeTypeValues.UserScopeType.Equals(sourceAclItem.Scope) && _allDomains.Contains(sourceAclItem.User.GetEmailDomainPart()) && !_allUsers.ContainsKey(sourceAclItem.User))
            {
                _logger.Debug($"Returning false for permission {sourceAclItem.User} is not an allowed user for selected import users");
                return false;
            }

            if (GoogleDrivePermissionsHelper.IsOwnerPermission(sourceAclItem)
                && !_allUsers.ContainsKey(sourceAclItem.User))
            {                
                _logger.Debug($"Returning false for permission {sourceAclItem.User} is not an allowed user for selected import users, since is an owner permission not allowed for file {internalDoc.Title}");
                return false;
            }

            return IsAuhtorizedForTargetSharedDrive(sourceAclItem, isMigratingRootGroup);
        }

        /// <summary>
        /// Without a shared drive every entry passes. On the root group, user and group scopes are
        /// rejected. On items, entries the helper allows are rejected, and so are users whose
        /// recorded root role is at or above the item's role.
        /// </summary>
        private bool IsAuhtorizedForTargetSharedDrive(AclItem aclItem, bool isSharedDriveRootGroup)
        {
            if (!_supportsTeamDrives)
            {
                // Impose no ACL checks for this context.
                return true;
            }

            if (isSharedDriveRootGroup)
            {
                if (DrivePermissionScopeValues.UserScopeType.Equals(aclItem.Scope)
                    || DrivePermissionScopeValues.GroupScopeType.Equals(aclItem.Scope))
                {
                    _logger.Debug("Returning false for top level sharedDrive group, scope must at least by domain; " +
                                               "owner/organizer/writer/commentor/fileOrganizer/reader/ preferred; " +
                                               "{0}, {1}, {2}", aclItem.User, aclItem.Scope, aclItem.Role);
                    return false;
                }
            }
            else
            {
                // We do not save non organizer/owner users at the shared drive root level unless its to the shared drive manager.
                if (GoogleDrivePermissionsHelper.IsNonRootFileOrFolderPermissionAllowed(aclItem))
                {
                    _logger.Trace($"Importing Shared Drive File/Folder Permission: {aclItem.Role} as is.");
                    return false;
                }

                lock (_syncRootDriveRootPermissions)
                {
                    if (_sharedDriveRootPermissions.ContainsKey(aclItem.User) &&
                        _sharedDriveRootPermissions[aclItem.User] >= Enum<DriveAclEnum>.Parse(aclItem.Role, true))
                    {
                        _logger.Debug("Returning false, user already has this or higher permission at the shared drive root level: {0} {1} {2}",
                                        aclItem.User, aclItem.Scope, aclItem.Role);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Delegates to the helper, passing the cached domains. It filters the candidates in
        /// LocateExistingDriveItem.
        /// </summary>
        private bool IsValidExistingFile(File file) => GoogleDriveHelper.IsValidExistingFile(file, _allDomains, _logger);
    }
}
