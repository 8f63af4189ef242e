/*
 * Shared groundwork for Google Drive migration operations: it indexes a user's Drive folder tree
 * into SQLite-backed dictionaries, finds destination files by their migration lock properties, and
 * copies source ACLs onto destination files as Drive permissions. LoadUserDriveFiles lists the
 * files under an export folder, registers them and their parents through RegisterFile, then walks
 * each subtree with ImportFolderTree. Permissions flow from BuildAclItems through
 * ApplyPermissions, which filters with ShouldImportAcl and inserts in chunks of up to 100, into
 * RecordPermission; SyncPermissions then patches or deletes what differs. PrepareUserCache must
 * run before anything that reads CachedUsers, CachedGroups or UserDomains.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using Resources = mireza.Migration.Core.Resources;
using mireza.Migration.Google;
using mireza.Migration.Google.OrphanedDocuments;
using Google.Apis;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using File = Google.Apis.Drive.v2.Data.File;
using Google.Apis.Requests;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

/// <summary>
/// This is the base class of all Google Drive related Operations.
/// </summary>
internal abstract class DriveMigrationBase : DriveBase
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(DriveMigrationBase));

    /// <summary>
    /// Wraps execution of the permission insert and delete batches; it is built in the constructor
    /// from the configured retry count.
    /// </summary>
    protected readonly IRetryExecuter RetryExecuter;
    /// <summary>
    /// Despite its name, this is keyed by parent id: each entry lists the files registered under
    /// that parent, with the empty string standing for the root. ImportFolderTree treats an
    /// existing key as an already listed parent and returns early.
    /// </summary>
    protected SqliteBackedDictionary<List<File>> FilesByTitle;
    /// <summary>
    /// Holds every file id that has gone through RegisterFile, stored with empty values;
    /// LoadUserDriveFiles and IsFileEligible skip ids found here.
    /// </summary>
    protected SqliteBackedDictionary<string> ProcessedFileIds;
    /// <summary>
    /// Maps the lower-cased full path built by BuildFilePath to a file id; when two files end up
    /// with the same lower-cased path, the later registration overwrites the earlier one.
    /// </summary>
    protected SqliteBackedDictionary<string> FilePathIndex;
    /// <summary>
    /// Maps a migration property value read from a file's properties to that file's id, so a
    /// destination item can be found by its tag value.
    /// </summary>
    protected SqliteBackedDictionary<string> PropertyIndex;
    /// <summary>
    /// Reverse of FilePathIndex: file id to the path with its original casing.
    /// </summary>
    protected SqliteBackedDictionary<string> FilePathById;
    /// <summary>
    /// May be null; every use in this class goes through a null-conditional call.
    /// </summary>
    protected IUserStatistics Statistics;

    /// <summary>
    /// The service and client fields below are not assigned in this class and must be set before
    /// the methods that use them run.
    /// </summary>
    protected GoogleAdminService AdminService;
    protected IUserDriveChecker UserDriveChecker;
    protected GoogleDriveAclReader AclReader;
    protected DriveService DriveClient;
    protected GoogleServiceFactory ServiceFactory;
    protected GoogleEmailSendService EmailSender;
    /// <summary>
    /// Filled by PrepareUserCache; its keys are user email addresses and serve as the set of known
    /// accounts when filtering ACLs and choosing owners.
    /// </summary>
    protected Dictionary<string, string> CachedUsers;
    /// <summary>
    /// Domain parts of the cached user addresses, compared ignoring case; ShouldImportAcl uses it
    /// to tell addresses in the migrated domains from outside ones.
    /// </summary>
    protected HashSet<string> UserDomains;
    protected Dictionary<string, string> CachedGroups;
    /// <summary>
    /// Both reversed maps are built only when Drive file comments are exported; otherwise they stay
    /// null.
    /// </summary>
    protected Dictionary<string, string> ReversedUsers;
    protected Dictionary<string, string> ReversedGroups;
    protected string AdminEmail;
    /// <summary>
    /// When true, file delete, trash, untrash and permission requests ask for all-drives support,
    /// lock-based queries switch to the all-drives corpora with a drive id, and ShouldImportAcl
    /// applies the shared-drive rules in IsAllowedForSharedDrive.
    /// </summary>
    protected bool UseDomainAdmin;
    /// <summary>
    /// Fixed at construction; when true, LoadUserDriveFiles records OrphanedFolderData for listed
    /// files and their parents.
    /// </summary>
    protected readonly bool ProcessOrphanedDocuments;
    private bool _disposed;

    /// <summary>
    /// Passed as the drive id when NotifySharingLinkMembers looks up the destination file;
    /// ImportFolderTree logs the same lookup value as the display path of the root.
    /// </summary>
    protected string DefaultFolderName = StringLookup.bpk(-1515403610);

    /// <summary>
    /// Role each user was granted on a shared drive root, written by RecordPermission under
    /// DestinationTeamDriveAclsLock and read by IsAllowedForSharedDrive to skip child permissions
    /// that would add nothing.
    /// </summary>
    protected Dictionary<string, DriveAclEnum> RoleLevelByUser = new Dictionary<string, DriveAclEnum>();
    private readonly object DestinationTeamDriveAclsLock = new object();

    /// <summary>
    /// Cache of Drive permission ids per email for TransferOwnership; entries are added there and
    /// not removed in this class.
    /// </summary>
    protected readonly Dictionary<string, string> PermissionIdsByEmail = new Dictionary<string, string>();
    protected readonly object PermissionLock = new object();

    /// <summary>
    /// Folder id to OrphanedFolderData; a later entry for the same id replaces the earlier one.
    /// </summary>
    protected readonly Dictionary<string, OrphanedFolderData> OrphanedFolders = new Dictionary<string, OrphanedFolderData>();

    /// <summary>
    /// Serializes the bulk insert of sharing link notification rows.
    /// </summary>
    private readonly object NotificationLock = new object();

    // Index initializers: the hidden role names are empty here, and a repeated key must not fail the type's initialization.
    public static readonly Dictionary<string, string> PrimaryRoleMap = new Dictionary<string, string>
    {
        [StringLookup.bpk(-1515403528)] = StringLookup.bpk(-1515431583),
        [StringLookup.bpk(-1515403985)] = StringLookup.bpk(-1515431501),
        [StringLookup.bpk(-1515403947)] = StringLookup.bpk(-1515431473),
        [StringLookup.bpk(-1515403562)] = StringLookup.bpk(-1515431905),
        [StringLookup.bpk(-1515403900)] = StringLookup.bpk(-1515431833),
        [StringLookup.bpk(-1515431799)] = StringLookup.bpk(-1515431799)
    };

    public static readonly Dictionary<string, string> SecondaryRoleMap = new Dictionary<string, string>
    {
        [StringLookup.bpk(-1515403528)] = StringLookup.bpk(-1515431773),
        [StringLookup.bpk(-1515403985)] = StringLookup.bpk(-1515431753),
        [StringLookup.bpk(-1515403947)] = StringLookup.bpk(-1515431750),
        [StringLookup.bpk(-1515403562)] = StringLookup.bpk(-1515431730),
        [StringLookup.bpk(-1515404239)] = StringLookup.bpk(-1515431726)
    };

    public static readonly HashSet<string> SkippedFileTypes = new HashSet<string>
    {
        StringLookup.bpk(-1515431719),
        StringLookup.bpk(-1515431583),
        StringLookup.bpk(-1515431682),
        StringLookup.bpk(-1515430080),
        StringLookup.bpk(-1515430021),
        StringLookup.bpk(-1515429966),
        StringLookup.bpk(-1515431905),
        StringLookup.bpk(-1515429931),
        StringLookup.bpk(-1515430376),
        StringLookup.bpk(-1515430315),
        StringLookup.bpk(-1515430259),
        StringLookup.bpk(-1515430202),
        StringLookup.bpk(-1515430150),
        StringLookup.bpk(-1515431473),
        StringLookup.bpk(-1515430618),
        StringLookup.bpk(-1515430550),
        StringLookup.bpk(-1515430465),
        StringLookup.bpk(-1515430411),
        StringLookup.bpk(-1515430862),
        StringLookup.bpk(-1515430793),
        StringLookup.bpk(-1515430793),
        StringLookup.bpk(-1515431799)
    };

    /// <summary>
    /// Constructs a new instance for the specified configuration and user.
    /// </summary>
    protected DriveMigrationBase(Configuration configuration, UserConfiguration user)
            : base(configuration, user)
    {
        // Unlike the other service fields, the email sender and the retry executer are created
        // here; the executer takes the configured GMail retry count and two fixed values.
        EmailSender = new GoogleEmailSendService();
        RetryExecuter = new mireza.Common.RetryExecuterBase(
            new RetryExecuterManualConfiguration(_configuration.GMailRetryCount, 500, 10000));

        // True only for a Documents migration whose import platform the orphaned-documents helper
        // accepts.
        ProcessOrphanedDocuments = _configuration.MigrationType == MigrationType.Documents &&
                DocumentOrphanedUtils.IsProcessOrphanedDocumentsRequired(_configuration.MigrationPlatformImport);

        // Each instance owns five SQLite-backed dictionaries, released in Dispose; FilePathIndex
        // is the only one created with true as the second argument.
        FilesByTitle = new SqliteBackedDictionary<List<File>>(_configuration, false);
        ProcessedFileIds = new SqliteBackedDictionary<string>(_configuration, false);
        FilePathIndex = new SqliteBackedDictionary<string>(_configuration, true);
        PropertyIndex = new SqliteBackedDictionary<string>(_configuration, false);
        FilePathById = new SqliteBackedDictionary<string>(_configuration, false);
    }

    protected override void Dispose(bool disposing)
    {
        // The flag stops the dictionaries from being disposed twice, and they are released only
        // when disposing is true.
        if (!_disposed)
        {
            if (disposing)
            {
                FilesByTitle?.Dispose();
                ProcessedFileIds?.Dispose();
                FilePathIndex?.Dispose();
                PropertyIndex?.Dispose();
                FilePathById?.Dispose();
            }

            _disposed = true;
        }

        // Runs on every call, including repeated ones after _disposed is set, so the base class
        // sees each call.
        base.Dispose(disposing);
    }

    protected IGlobalLockManager CreateLockManager()
    {
        // Redis selects the Redis lock manager; any other lock type falls back to the Drive-based
        // manager, which calls GetLockUserList and so needs PrepareUserCache to have run first.
        switch (_configuration.DistributedLockType)
        {
            case DistributedLockType.Redis:
                return new RedisLockManager(_configuration);
            default:
                {
                    return new GoogleDriveLockManager(_configuration, ServiceFactory, GetLockUserList(), _userId,
                        UseDomainAdmin, UserDriveChecker);
                }
        }
    }

    protected void PrepareUserCache()
    {
        //update user statistics for this user
        var userStatistics = StatisticsManager.GetUserStatistics(_configuration, _userId);
        // The status shown before caching is kept so the finally block can put it back once users
        // are loaded, even when loading throws.
        string previousStatus = null;
        if (userStatistics != null)
        {
            previousStatus = userStatistics.Status;
            userStatistics.UpdateStatus(Resources.ProcessingUserNameProgressMessage, MigrationState.InProgress);
        }

        try
        {
            // Loads users and groups into the two out fields; progress for each page is reported
            // through OnUsersObtained.
            AdminService.LoadCachedUsers(_userId, out CachedUsers, out CachedGroups,
                OnUsersObtained, true);
            // Distinct uses the default case-sensitive comparer, and the set's ignore-case
            // comparer then merges what is left, so two keys whose domain parts differ only in
            // letter case yield a single entry.
            UserDomains = new HashSet<string>(CachedUsers.Keys.Select(
                StringUtil.GetEmailDomainPart).Distinct(), StringComparer.OrdinalIgnoreCase);
            if (_configuration.GoogleExportDriveFileComments)
            {
                ReversedUsers = new Dictionary<string, string>(
                    StringUtil.ReverseDictionaryItemsAndRemoveDuplicates(CachedUsers));
                ReversedGroups = new Dictionary<string, string>(
                    StringUtil.ReverseDictionaryItemsAndRemoveDuplicates(CachedGroups));
            }
        }
        finally
        {
            // Restores the saved status, still marked in progress; when no statistics exist for
            // the user, nothing is updated at either end.
            if (userStatistics != null)
                userStatistics.UpdateStatus(previousStatus, MigrationState.InProgress);
        }
    }

    public void OnUsersObtained(string currentUserId, long currentPage, long userCount, long groupCount)
    {
        //update user statistics for this user
        var usersStatistics = StatisticsManager.GetUserStatistics(_configuration, currentUserId);

        // A page and a group count of -1 together mark the final callback, which reports the
        // cached user total; any other call reports the current page. The statistics object is
        // used without a null check, so one must exist for currentUserId.
        if (currentPage == -1 && groupCount == -1)
        {
            usersStatistics.UpdateStatus(
                string.Format(Resources.CachedUserCountStatisticsMessage, userCount),
                MigrationState.InProgress);
        }
        else
        {
            usersStatistics.UpdateStatus(
                string.Format(Resources.StoringUsersNameProgressMessage, currentPage), MigrationState.InProgress);
        }
    }

    /// <summary>
    /// Gets the unique users set to perform locking.
    /// </summary>
    /// <returns>Domain users list.</returns>
    protected HashSet<string> GetLockUserList()
    {
        // With DocumentsUserListLockUsers off, every cached user is a lock candidate; with it on,
        // only configured entries of user type are, each turned into an email address.
        var usersEmailList = !_configuration.DocumentsUserListLockUsers ?
            CachedUsers.Keys :
            _configuration.UserConfigurations.Where(user => user.ObjectType == UserType.User)
                .Select(user => ExtractValidUserEmail(user.ImportName));

        // Group addresses are removed, so a name that is also a cached group never becomes a lock
        // user; an empty result throws GoogleImporterException.
        var lockUsers =
            usersEmailList.Except(CachedGroups.Keys)
                .ToList();
        if (!CollectionHelpers.HasListElements(lockUsers))
        {
            throw new GoogleImporterException(Resources.EmptyUserListErrorMessage);
        }

        return new HashSet<string>(lockUsers);
    }

    private string ExtractValidUserEmail(string importName)
    {
        // A valid email is kept as it is; any other import name gets Resources.At and the
        // configured GMail domain appended.
        if (StringUtil.IsValidEmail(importName))
            return importName;
        return importName + Resources.At +
                    _configuration.GMailDomain;
    }

    internal bool IsFileEligible(File file)
    {
        if (file != null)
        {
            // A file is eligible only when it is not null, not yet processed, not app-data content
            // and not trashed; a flag with no value counts as false.
            if (
                (ProcessedFileIds.ContainsKey(file.Id) || (file.AppDataContents.HasValue && file.AppDataContents.Value)) ||
                (file.Labels != null &&
                 (file.Labels.Trashed.HasValue && file.Labels.Trashed.Value))
                )
            {
                return false;
            }

            return true;
        }

        return false;
    }

    internal void LoadUserDriveFiles(string exportFolder, bool isSource)
    {
        // Lists the direct children of exportFolder, with the folder id HTML-encoded into the
        // parent condition; the page size follows the export or import setting according to
        // isSource.
        var listRequest = DriveClient.Files.List();
        listRequest.MaxResults = isSource ? _configuration.ExportGoogleDriveMaxItems : _configuration.ImportGoogleDriveMaxItems;
        listRequest.Fields = Constants.FILE_FILTER_MINIMAL;
        listRequest.Q = string.Format(StringLookup.bpk(-1515433423), StringLookup.bpk(-1515433400));
        listRequest.Q += string.Format(Constants.PARENT_CONDITION_FORMAT, HttpUtility.HtmlEncode(exportFolder));
        Logger.Debug(Constants.PAGING_QUERY_FORMAT, listRequest.Q);

        FileList obtainedFiles;
        Dictionary<string, File> allFiles = new Dictionary<string, File>();
        // Pages are read until no next token is returned; a null response also ends the loop by
        // clearing the token.
        do
        {
            obtainedFiles = listRequest.ExecuteWithRetry(_configuration);
            if (obtainedFiles != null)
            {
                listRequest.PageToken = obtainedFiles.NextPageToken;
                if (obtainedFiles.Items != null && obtainedFiles.Items.Any())
                {
                    foreach (File file in obtainedFiles.Items)
                    {
                        // Skips ids registered in earlier runs and ids already seen in this
                        // listing, so a file repeated across pages is added once.
                        if (ProcessedFileIds.ContainsKey(file.Id) || allFiles.ContainsKey(file.Id))
                        {
                            continue;
                        }

                        if ((file.AppDataContents.HasValue && file.AppDataContents.Value) ||
                                (file.Labels != null && (file.Labels.Trashed.HasValue && file.Labels.Trashed.Value)))
                            continue;
                        // Where the target cannot store forward slashes they become hyphens, so a
                        // title a/b is stored as a-b; null or empty titles are left alone.
                        if (PlatformHelper.DocumentForwardSlashNotSupported(_configuration))
                        {
                            file.Title = string.IsNullOrEmpty(file.Title)
                                ? file.Title
                                : file.Title.Replace('/', '-');
                        }

                        Statistics?.UpdateStatus(Resources.AddedDocumentStatisticsMessage + file.Title, MigrationState.InProgress);

                        //add the file id to a list of complete files
                        allFiles.Add(file.Id, file);

                        // For orphan processing, each listed file is recorded with its title,
                        // whether the authenticated user owns it, and its first parent id, or null
                        // when its parent list is empty.
                        if (ProcessOrphanedDocuments)
                            OrphanedFolders[file.Id] =
                                  new OrphanedFolderData
                                  {
                                      FolderName = file.Title,
                                      IsAuthenticatedUser = DocumentOrphanedUtils.IsAuthenticatedUserAnOwner(file.Owners),
                                      ParentId = file.Parents.FirstOrDefault()?.Id
                                  };
                    }
                }
            }
            else
            {
                listRequest.PageToken = null;
            }
        }
        while (!string.IsNullOrEmpty(listRequest.PageToken));
        Statistics?.UpdateStatus(Resources.ProcessedDriveFilesStatisticsMessage, MigrationState.InProgress);
        //Get file parents
        bool isAuthenticatedUserAnOwner;
        {
            // Ids whose subtrees are listed afterwards; the set keeps the empty root id and each
            // listed file id once.
            HashSet<string> locallyCompletedFiles = new HashSet<string>();
            foreach (File file in allFiles.Values)
            {
                if (file.Parents.Count == 0)
                {
                    // The empty string stands for the root; adding it once per parentless file is
                    // harmless because the set ignores repeats.
                    locallyCompletedFiles.Add(string.Empty);
                }

                //add the file id to a list of complete files
                locallyCompletedFiles.Add(file.Id);

                //Add files that do not have a parent to the root 
                if (file.Parents.Count == 0)
                {
                    // Root-level files are registered under the empty parent with an empty parent
                    // path, so their path is just the title.
                    RegisterFile(string.Empty, string.Empty, file);
                }
                else
                {
                    // For a Google import the file is registered at the root with an empty parent
                    // path; otherwise its own title is passed as the parent path, giving a path of
                    // the title, the separator and the title again.
                    if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
                    {
                        RegisterFile(string.Empty, string.Empty, file);
                    }
                    else
                    {
                        RegisterFile(string.Empty, file.Title, file);
                    }

                    // Each parent is fetched by id; a failed lookup is logged and the remaining
                    // parents are still processed.
                    foreach (var fileParent in file.Parents)
                    {
                        try
                        {
                            var parent = DriveClient.Files.Get(fileParent.Id).ExecuteWithRetry(_configuration);
                            if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
                            {
                                RegisterFile(string.Empty, string.Empty, parent);
                            }
                            else
                            {
                                if (ProcessOrphanedDocuments)
                                {
                                    // Parents are recorded for orphan processing with an empty
                                    // ParentId, and they keep their name only when the
                                    // authenticated user owns them.
                                    isAuthenticatedUserAnOwner = DocumentOrphanedUtils.IsAuthenticatedUserAnOwner(parent.Owners);
                                    OrphanedFolders[parent.Id] =
                                        new OrphanedFolderData
                                        {
                                            IsAuthenticatedUser = isAuthenticatedUserAnOwner,
                                            FolderName = isAuthenticatedUserAnOwner ? parent.Title : string.Empty,
                                            ParentId = string.Empty
                                        };
                                }
                                // The parent is registered under its own id, with its title as the
                                // parent path, so FilesByTitle gains a key for that parent id.
                                RegisterFile(parent.Id, parent.Title, parent);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(ex, Resources.ParentRetrievalErrorMessage, fileParent.Id);
                        }
                    }
                }
            }

            // Each collected id is then expanded recursively; GoogleApps imports start paths at a
            // slash and others at an empty path, and shared-drive listing is off for this walk.
            foreach (var fileId in locallyCompletedFiles)
            {
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps)
                {
                    ImportFolderTree(fileId, @"/", isSource, false, null);
                }
                else
                {
                    ImportFolderTree(fileId, string.Empty, isSource, false, null);
                }
            }
        }
    }

    /// <summary>
    /// Resolves a shared drive from an id or a name: every drive visible with domain admin access
    /// is read page by page, then an id match wins over a name match. An empty driveId throws
    /// ArgumentException, a name shared by more than one drive throws GoogleExporterException, and
    /// no match returns null.
    /// </summary>
    public static Drive FindDriveByName(Configuration configuration, DriveService adminServiceOAuth2, string driveId)
    {
        if (string.IsNullOrEmpty(driveId))
        {
            throw new ArgumentException(Resources.ImportDriveCannotBeNullMessage);
        }

        Logger.Debug(Resources.FindDriveFromName, driveId);

        DriveList driveList;
        List<Drive> allDrives = new List<Drive>();
        Drive matchedDrive = null;

        var drivesListRequest = adminServiceOAuth2.Drives.List();
        // nextPageToken must stay in the field list, because the paging loop below reads it.
        drivesListRequest.Fields =
            $"kind,nextPageToken,items({Constants.INT_NAME_KIND},{Constants.INT_NAME_ID},{Constants.INT_NAME_NAME})";
        drivesListRequest.MaxResults = 99;
        drivesListRequest.UseDomainAdminAccess = true;

        do
        {
            driveList = drivesListRequest.ExecuteWithRetry(configuration);
            if (driveList != null)
            {
                drivesListRequest.PageToken = driveList.NextPageToken;
                if (driveList.Items != null && driveList.Items.Any())
                {
                    foreach (var item in driveList.Items)
                    {
                        allDrives.Add(item);
                    }
                }
            }
            else
            {
                drivesListRequest.PageToken = null;
            }
        }
        while (!string.IsNullOrEmpty(drivesListRequest.PageToken));

        Logger.Debug(Resources.DrivesObtainedAtDomain, allDrives.Count);
        // An exact, case-sensitive id match is tried first, and names are compared only when no id
        // matches. For example, if driveId is Sales and no drive has that id, two drives named
        // Sales cause a throw, while a single one is returned.
        matchedDrive = allDrives.FirstOrDefault(sd => sd.Id == driveId);
        //If driveId (shared source Id) not matched
        if (matchedDrive == null)
        {
            Logger.Debug(Resources.DriveNameMatch);
            List<Drive> foundTeamDrives = allDrives.Where(sd => sd.Name == driveId).ToList();
            if (foundTeamDrives.Count > 1)
            {
                throw new GoogleExporterException(string.Format(Resources.ExportDriveNameMatchedDriveErrorMessage, driveId));
            }
            else if (foundTeamDrives.Count > 0)
            {
                matchedDrive = foundTeamDrives[0];
            }
        }

        return matchedDrive;
    }

    /// <summary>
    /// Reads the shared drive's permissions in one request with domain admin access and returns a
    /// user holding the organizer role, as picked by the permissions helper from the two lookup
    /// maps. The permission list comes back through the out parameter; when no organizer is found,
    /// a warning is logged and GoogleExporterException is thrown.
    /// </summary>
    public static string GetUserWithRole(
            Configuration configuration, DriveService adminServiceOAuth2, Drive matchedDrive,
            Dictionary<string, string> workspaceUserEmailListLower, Dictionary<string, string> workspaceUserEmailListLookupLower,
            out PermissionList permissionList)
    {
        Logger.Debug(Resources.FileCheckingTeamDriveRoleMessage, matchedDrive.Id);

        var permissionsListRequest = adminServiceOAuth2.Permissions.List(matchedDrive.Id);
        permissionsListRequest.SupportsAllDrives = true;
        permissionsListRequest.UseDomainAdminAccess = true;

        permissionList = permissionsListRequest.ExecuteWithRetry(configuration);

        string foundUserWithRole = GoogleDrivePermissionsHelper
            .GetUserWithRoleFromPermissionList(permissionList, Constants.ROLE_TYPE_ORGANIZER,
                workspaceUserEmailListLower, workspaceUserEmailListLookupLower);

        if (string.IsNullOrEmpty(foundUserWithRole))
        {
            string message = Resources.LSharedDriveNoOrganizerMessage + matchedDrive.Id;
            Logger.Warn(message);
            throw new GoogleExporterException(message);
        }

        Logger.Debug(Resources.FindOrganizerOwnerSourceSharedDriveMessage, foundUserWithRole, matchedDrive.Id);
        return foundUserWithRole;
    }

    /// <summary>
    /// Looks the drive up by id or name. When none exists, it is created only if CreateUsers is
    /// set, using driveId as the new drive's name and a new GUID as the request id; otherwise
    /// GoogleImporterException is thrown.
    /// </summary>
    protected Drive GetOrCreateDrive(string driveId)
    {
        var matchedTeamDrive = FindDriveByName(_configuration, DriveClient, driveId);
        if (matchedTeamDrive == null)
        {
            if (_configuration.CreateUsers)
            {
                var createTeamDrive = new Drive
                {
                    Name = driveId
                };

                var insertRequest = DriveClient.Drives.Insert(createTeamDrive, Guid.NewGuid().ToString());
                return insertRequest.ExecuteWithRetry(_configuration);
            }
            else
            {
                throw new GoogleImporterException(Resources.ImportSharedDriveNotFoundErrorMessage);
            }
        }
        return matchedTeamDrive;
    }

    internal void ImportFolderTree(string parentId, string parentPath, bool isSource, bool useSharedDrive, string driveId)
    {
        // A parent already present as a FilesByTitle key has had a child registered, so the walk
        // stops; this keeps a parent reached again through another path from being listed twice,
        // as long as it had at least one child.
        if (FilesByTitle.ContainsKey(parentId))
        {
            Logger.Debug(StringLookup.bpk(-1515431942), parentId, parentPath);
            return;
        }

        // An empty parent path is logged using the default folder lookup value instead.
        string displayPath = string.IsNullOrEmpty(parentPath) ? StringLookup.bpk(-1515403610) : parentPath;

        var listRequest = DriveClient.Files.List();
        listRequest.MaxResults = isSource ? _configuration.ExportGoogleDriveMaxItems : _configuration.ImportGoogleDriveMaxItems;
        listRequest.OrderBy = StringLookup.bpk(-1515432370);
        // Shared-drive listing sets the all-drives flags, the all-drives corpora and the drive id;
        // otherwise the drive id is cleared and another corpora value is used.
        listRequest.SupportsAllDrives = useSharedDrive;
        listRequest.IncludeItemsFromAllDrives = useSharedDrive;
        listRequest.Corpora = useSharedDrive ? Constants.DRIVE_CORPORA_ALLDRIVES : StringLookup.bpk(-1515429342);
        listRequest.DriveId = useSharedDrive ? driveId : null;
        listRequest.Fields = StringLookup.bpk(-1515432352);
        // The query format is filled with the mime-type lookup value and parentId.
        listRequest.Q = string.Format(StringLookup.bpk(-1515432638), StringLookup.bpk(-1515433400), parentId);
        Logger.Debug(StringLookup.bpk(-1515432586), displayPath, listRequest.Q);

        FileList obtainedFiles;
        do
        {
            obtainedFiles = listRequest.ExecuteWithRetry(_configuration);
            if (obtainedFiles != null)
            {
                listRequest.PageToken = obtainedFiles.NextPageToken;
                if (obtainedFiles.Items != null && obtainedFiles.Items.Any())
                {
                    Logger.Debug(StringLookup.bpk(-1515432491), obtainedFiles.Items.Count, displayPath, parentId);
                    foreach (var file in obtainedFiles.Items)
                    {
                        Statistics?.UpdateStatus(Resources.AddedDocumentStatisticsMessage + file.Title, MigrationState.InProgress);
                        // RegisterFile returns null for trashed items, so those are neither
                        // indexed nor descended into; every other child returned is listed in turn
                        // as a parent, so the recursion goes one call deeper per nesting level.
                        string filePath = RegisterFile(parentId, parentPath, file);
                        if (filePath != null)
                        {
                            ImportFolderTree(file.Id, filePath, isSource, useSharedDrive, driveId);
                        }
                    }
                }
            }
            else
            {
                listRequest.PageToken = null;
            }
        }
        while (!string.IsNullOrEmpty(listRequest.PageToken));
    }

    protected string RegisterFile(string parentId, string parentPath, File file)
    {
        // Trashed items are rejected before any index is touched; a Trashed flag without a value
        // counts as not trashed.
        if (file.Labels != null && file.Labels.Trashed.HasValue && file.Labels.Trashed.Value)
        {
            return null;
        }

        if (PlatformHelper.DocumentForwardSlashNotSupported(_configuration))
        {
            file.Title = string.IsNullOrEmpty(file.Title) ? file.Title : file.Title.Replace('/', '-');
        }

        // The path is built and indexed first; then the id is marked processed and appended to its
        // parent's list, unless that list already holds the same id.
        string filePath = BuildFilePath(parentPath, file);
        ProcessedFileIds.Add(file.Id, string.Empty);
        if (FilesByTitle.ContainsKey(parentId))
        {
            // The check compares ids, so a file registered twice under one parent appears there
            // once; under different parents it is listed under each.
            if (!FilesByTitle[parentId].Exists(existing => existing.Id.Equals(file.Id)))
            {
                var files = FilesByTitle[parentId];
                files.Add(file);
                FilesByTitle[parentId] = files;
            }
        }
        else
        {
            // The first file seen for a parent creates that parent's key, which later makes
            // ImportFolderTree treat the parent as already listed.
            FilesByTitle.Add(parentId, new List<File> { file });
        }

        return filePath;
    }

    private string BuildFilePath(string parentPath, File file)
    {
        // The separator lookup value is added only between a non-empty parent path and the title:
        // parent path A with title B gives A, the separator, then B, while an empty parent path
        // gives just B.
        string filePath = parentPath;
        if (!string.IsNullOrEmpty(filePath))
        {
            filePath += StringLookup.bpk(-1515401441);
        }

        if (PlatformHelper.DocumentForwardSlashNotSupported(_configuration))
        {
            filePath += string.IsNullOrEmpty(file.Title) ? file.Title : file.Title.Replace('/', '-');
        }
        else
        {
            filePath += file.Title;
        }

        // The path index is keyed in lower case so lookups can ignore case, while FilePathById
        // keeps the original casing; later files with the same path replace earlier ones.
        FilePathIndex[filePath.ToLowerInvariant()] = file.Id;
        FilePathById[file.Id] = filePath;

        // A split migration-tag property takes precedence, and its combined value is indexed; the
        // plain lock property's value is used only when that tag is absent.
        if (file.Properties != null)
        {
            var splitProperty = file.Properties.FirstOrDefault(property => Constants.MIGRATION_TAG_PREFIX == property.Key);
            if (splitProperty != null)
            {
                PropertyIndex[GooglePropertyUtil.GetSplitPropertyValue(file.Properties, splitProperty)] = file.Id;
            }
            else
            {
                var lockProperty = file.Properties.FirstOrDefault(property => Constants.PROPERTY_KEY_PREFIX == property.Key);
                if (lockProperty != null)
                {
                    PropertyIndex[lockProperty.Value] = file.Id;
                }
            }
        }

        // Only the log message depends on whether the authenticated user is among the owners.
        if (file.Owners != null &&
            file.Owners.FirstOrDefault(owner => owner.IsAuthenticatedUser.HasValue && owner.IsAuthenticatedUser.Value) != null)
        {
            Logger.Debug(StringLookup.bpk(-1515432906), filePath, file.Id);
        }
        else
        {
            Logger.Debug(StringLookup.bpk(-1515432849), filePath, file.Id);
        }

        return filePath;
    }

    /// <summary>
    /// Turns a document's ACL list into one AclItem per user. Sharing-link entries with one
    /// particular scope value are dropped, user addresses pass through domain replacement, and
    /// without domain admin rights some non-root permissions are rewritten to a single lookup role.
    /// </summary>
    protected List<AclItem> BuildAclItems(InternalDocument document)
    {
        var aclItems = new List<AclItem>();
        foreach (var acl in document.AclList)
        {
            if (acl.IsSharingLinkPermission && acl.Scope.Equals(StringLookup.bpk(-1515396641)))
            {
                continue;
            }

            string user = acl.User;
            string role = acl.Role;
            DomainReplacer.ReplaceDomainAddreses(ref user, DomainReplacementType.Acl, _configuration, acl);
            if (!UseDomainAdmin && GoogleDrivePermissionsHelper.IsNonRootFileOrFolderPermissionAllowed(acl, document.IsFolder))
            {
                role = StringLookup.bpk(-1515423177);
            }

            // Users match ignoring case; an empty or null user never matches, so each such entry
            // becomes its own item.
            var existing = aclItems.FirstOrDefault(item =>
                !string.IsNullOrEmpty(user) && user.Equals(item?.User, StringComparison.OrdinalIgnoreCase));
            if (existing == null)
            {
                aclItems.Add(new AclItem
                {
                    IsSharingLinkPermission = acl.IsSharingLinkPermission,
                    SharingLinkUsers = acl.SharingLinkUsers,
                    ExpiryDate = acl.ExpiryDate,
                    PermissionId = acl.PermissionId,
                    Role = role,
                    Scope = acl.Scope,
                    WithLink = acl.WithLink,
                    User = user
                });
            }
            else if (!GoogleDriveAclReader.RolePriorityMap.ContainsKey(role))
            {
                // A repeated user whose role is missing from RolePriorityMap keeps the first role
                // and only produces a warning.
                Logger.Warn(StringLookup.bpk(-1515432800), user, role);
            }
            else if (GoogleDriveAclReader.RolePriorityMap[role] < GoogleDriveAclReader.RolePriorityMap[existing.Role])
            {
                // A lower priority number wins: if the kept role maps to 3 and the new role maps
                // to 1, the item takes the new role, while equal or higher numbers leave it
                // unchanged.
                Logger.Trace(StringLookup.bpk(-1515443425), document.Id, user, existing.Role, role);
                existing.Role = role;
            }
        }

        return aclItems;
    }

    protected Dictionary<string, PermissionRecord> ApplyPermissions(InternalDocument document, File file, string ownerEmail,
        string destinationUser, DriveService driveService, List<AclItem> aclItems, bool isDriveRoot)
    {
        // The sharing scope depends only on the file's mime type and is used to log and adjust the
        // role of each inserted permission.
        string sharingScope = GetSharingScope(file);
        var sharingLinkAcls = new List<AclItem>();
        var results = new Dictionary<string, PermissionRecord>(StringComparer.InvariantCultureIgnoreCase);
        try
        {
            Logger.Trace(StringLookup.bpk(-1515443278), sharingScope, file.Title, file.Id, isDriveRoot);
            // This runs before filtering, so any changes it makes to the ACL items apply to every
            // permission built below.
            GoogleDrivePermissionsHelper.DowngradePublicPermissionsIfNotAllowedAtDestination(destinationUser, aclItems, UserDriveChecker);
            var permissions = new List<Permission>();
            foreach (var acl in aclItems)
            {
                Logger.Trace(StringLookup.bpk(-1515443688), acl.User, acl.Role, acl.Scope, acl.WithLink);
                // ACLs failing ShouldImportAcl are skipped entirely and are not added to the
                // sharing-link list either.
                if (!ShouldImportAcl(document, acl, ownerEmail, isDriveRoot))
                {
                    continue;
                }

                permissions.Add(BuildPermission(acl.User, acl.Scope, acl.Role, acl.WithLink, acl.ExpiryDate, true));
                if (acl.IsSharingLinkPermission)
                {
                    sharingLinkAcls.Add(acl);
                }

                // Permissions are flushed in chunks of up to 100, batched or one by one as
                // configured; 250 eligible ACLs give inserts of 100, 100 and 50.
                if (permissions.Count >= 100)
                {
                    var insertedPermissions = _configuration.ImportGoogleBatchPermissions
                        ? InsertPermissionsBatch(permissions, driveService, file.Id, isDriveRoot, sharingScope)
                        : InsertPermissionsSequentially(permissions, driveService, file.Id, isDriveRoot, sharingScope);
                    foreach (var key in insertedPermissions.Keys)
                    {
                        // Results are merged by user ignoring case; a user already present makes
                        // Add throw, and the outer catch logs it and abandons the remaining ACLs.
                        results.Add(key, insertedPermissions[key]);
                    }
                    permissions.Clear();
                }
            }

            if (permissions.Count > 0)
            {
                var insertedPermissions = _configuration.ImportGoogleBatchPermissions
                    ? InsertPermissionsBatch(permissions, driveService, file.Id, isDriveRoot, sharingScope)
                    : InsertPermissionsSequentially(permissions, driveService, file.Id, isDriveRoot, sharingScope);
                foreach (var key in insertedPermissions.Keys)
                {
                    results.Add(key, insertedPermissions[key]);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure while building or inserting is logged, not thrown, so callers receive
            // whatever permissions were recorded before it.
            Logger.Warn(StringLookup.bpk(-1515443584), sharingScope, file.Title, file.Id, ex.Message);
        }

        // Sharing-link handling runs after the try block, so it also happens when inserting failed
        // part way; links whose user has no recorded permission are removed first, and only the
        // rest are notified.
        if (CollectionHelpers.HasListElements(sharingLinkAcls))
        {
            RemoveUnappliedSharingLinks(results, sharingLinkAcls);
            NotifySharingLinkMembers(document, sharingLinkAcls);
        }

        return results;
    }

    private void RemoveUnappliedSharingLinks(Dictionary<string, PermissionRecord> results, List<AclItem> sharingLinkAcls)
    {
        var unappliedAcls = new List<AclItem>();
        foreach (var acl in sharingLinkAcls)
        {
            // results ignores case, so a link user that differs from a recorded permission only in
            // letter case still counts as applied.
            if (!results.ContainsKey(acl.User))
            {
                Logger.Warn(StringLookup.bpk(-1515443491), acl.User, acl.Role, acl.Scope);
                unappliedAcls.Add(acl);
            }
        }

        // Removal happens after the loop because a List cannot be changed while it is being
        // enumerated.
        unappliedAcls.ForEach(acl => sharingLinkAcls.Remove(acl));
    }

    private void NotifySharingLinkMembers(InternalDocument document, List<AclItem> sharingLinkAcls)
    {
        // Nothing is collected or written unless the configuration asks for sharing-link
        // notifications.
        if (!_configuration.NotifySharingLinkMembers)
        {
            return;
        }

        Logger.Trace(StringLookup.bpk(-1515443888));
        var members = new HashSet<string>();
        foreach (var acl in sharingLinkAcls)
        {
            foreach (var sharingLinkUser in acl.SharingLinkUsers)
            {
                string memberEmail = sharingLinkUser;
                DomainReplacer.ReplaceDomainAddreses(ref memberEmail, DomainReplacementType.Acl, _configuration, null);
                // Addresses go through domain replacement and are de-duplicated by exact,
                // case-sensitive text, giving one notification row per distinct address.
                members.Add(memberEmail);
            }
        }

        if (!members.Any())
        {
            Logger.Trace(StringLookup.bpk(-1515443840));
            return;
        }

        try
        {
            // The destination file is found through the admin account's Drive service using the
            // document's lock data; if none is found, reading its title throws and the catch logs
            // the error, so no rows are written.
            var existingFile = FindExistingExport(document.OriginalLocation,
                ServiceFactory.Drive(AdminEmail, false, mireza.Migration.Core.MaaS.AdminPermissionType.Discovery), DefaultFolderName, true, false,
                document.Id, document.PreviousOriginalLocations);
            string fileTitle = existingFile.Title;
            string fileUrl = existingFile.AlternateLink;
            var rows = new List<Dictionary<string, object>>();
            var dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalSharingLinkNotification), _userId, true, false, false);
            foreach (var memberEmail in members)
            {
                rows.Add(DictionaryExtensions.AsDictionary(new InternalSharingLinkNotification
                {
                    FileTitle = fileTitle,
                    FileUrl = fileUrl,
                    SharingUserEmail = memberEmail
                }));
            }

            // Only the bulk insert is locked; the rows are prepared outside the lock.
            lock (NotificationLock)
            {
                dbAccess.BulkInsert(rows);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, StringLookup.bpk(-1515443739));
        }
    }

    /// <summary>
    /// Sends the deletes as one Google batch run under RetryExecuter. For any response other than
    /// 204 No Content, the callback runs the same delete again on its own and logs a failure; the
    /// callback index matches the position in deleteRequests because requests are queued in list
    /// order.
    /// </summary>
    protected Dictionary<string, PermissionRecord> ExecuteDeleteBatch(List<PermissionsResource.DeleteRequest> deleteRequests,
        DriveService driveService, string contextName)
    {
        Logger.Debug(StringLookup.bpk(-1515444196), contextName, deleteRequests.Count);
        var batch = new BatchRequest(driveService, StringLookup.bpk(-1515444126));
        var results = new Dictionary<string, PermissionRecord>(StringComparer.InvariantCultureIgnoreCase);

        BatchRequest.OnResponse<Permission> responseHandler = (permission, error, index, message) =>
        {
            if (message.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    deleteRequests[index].ExecuteWithRetry(_configuration);
                }
                catch (Exception ex)
                {
                    Logger.Warn(StringLookup.bpk(-1515430965), contextName, ex.Message, JsonConvert.SerializeObject(permission));
                }
            }
        };

        foreach (var deleteRequest in deleteRequests)
        {
            batch.Queue<Permission>(deleteRequest, responseHandler);
        }

        RetryExecuter.Execute(() => RunDeleteBatch(batch), nameof(ExecuteDeleteBatch), false, false);
        return results;
    }

    private void RunDeleteBatch(BatchRequest batch)
    {
        try
        {
            batch.ExecuteAsync().Wait();
        }
        catch (Exception ex)
        {
            // ExecuteAsync is waited on synchronously, so failures arrive wrapped and the inner
            // exception is inspected: a Google API error is handed to
            // GoogleErrorHandler.ShouldRetry and rethrown unchanged, and anything else is rethrown
            // as NonRetryableException carrying the original.
            if (ex.InnerException is Google.GoogleApiException)
            {
                GoogleErrorHandler.ShouldRetry(_configuration, ex.InnerException, null, ReturnBehaviour.Default, null);
                throw;
            }

            throw new NonRetryableException(StringLookup.bpk(-1515444078), ex);
        }
    }

    /// <summary>
    /// Queues one insert per permission, each without notification emails, and runs them as a
    /// single batch under RetryExecuter. Roles are adjusted for the scope and expiry dates are read
    /// before queuing; the expiry local is declared inside the loop, so each callback keeps its own
    /// value.
    /// </summary>
    private Dictionary<string, PermissionRecord> InsertPermissionsBatch(List<Permission> permissions, DriveService driveService,
        string fileId, bool isDriveRoot, string sharingScope)
    {
        var batch = new BatchRequest(driveService, StringLookup.bpk(-1515444126));
        var results = new Dictionary<string, PermissionRecord>(StringComparer.InvariantCultureIgnoreCase);

        foreach (var permission in permissions)
        {
            AdjustRoleForScope(permission, sharingScope);
            Logger.Trace(StringLookup.bpk(-1515444020), sharingScope, fileId, JsonConvert.SerializeObject(permission));
            DateTime? expirationDate = GetValidExpirationDate(permission);
            var insertRequest = CreateInsertRequest(driveService, fileId, permission, false);
            batch.Queue<Permission>(insertRequest, (insertedPermission, error, index, message) =>
            {
                // A 200 response is recorded directly; a failure while recording is logged and
                // does not repeat the insert.
                if (message.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        RecordPermission(driveService, fileId, insertedPermission, index, results, expirationDate, isDriveRoot);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(StringLookup.bpk(-1515431409), sharingScope, fileId, ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        bool sendNotification = false;
                        // The special case needs a 400 error carrying both a particular reason and
                        // a particular message fragment, for a user-type permission whose address
                        // is not a cached account. The insert is then retried with notifications
                        // only if non-account sharing is allowed; otherwise the exception thrown
                        // here is caught below and logged.
                        if (error.Code == 400 && error.Errors != null
                            && error.Errors.Any(singleError => singleError.Reason == StringLookup.bpk(-1515431140))
                            && error.Errors.Any(singleError => singleError.Message != null && singleError.Message.Contains(StringLookup.bpk(-1515431120)))
                            && permissions[index] != null)
                        {
                            string permissionValue = permissions[index].Value;
                            string permissionType = permissions[index].Type;
                            if (!string.IsNullOrEmpty(permissionValue) && StringLookup.bpk(-1515396641).Equals(permissionType) &&
                                !CachedUsers.ContainsKey(permissionValue))
                            {
                                if (_configuration.ImportGoogleAllowNonAccountSharing)
                                {
                                    sendNotification = true;
                                }
                                else
                                {
                                    throw new GoogleImporterException(string.Format(StringLookup.bpk(-1515431337), permissionValue));
                                }
                            }
                        }

                        // Any other failed item is inserted again by itself through
                        // InsertPermission and recorded under its batch index, which equals its
                        // position in permissions.
                        if (permissions[index] != null)
                        {
                            var retriedPermission = InsertPermission(driveService, fileId, permissions[index], sendNotification);
                            RecordPermission(driveService, fileId, retriedPermission, index, results, expirationDate, isDriveRoot);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(StringLookup.bpk(-1515431668), sharingScope, fileId, ex.Message);
                    }
                }
            });
        }

        RetryExecuter.Execute(() => RunInsertBatch(batch), nameof(InsertPermissionsBatch), false, false);
        return results;
    }

    private void RunInsertBatch(BatchRequest batch)
    {
        try
        {
            batch.ExecuteAsync().Wait();
        }
        catch (Exception ex)
        {
            if (ex.InnerException is Google.GoogleApiException)
            {
                GoogleErrorHandler.ShouldRetry(_configuration, ex.InnerException, null, ReturnBehaviour.Default, null);
                throw;
            }

            throw new NonRetryableException(StringLookup.bpk(-1515442384), ex);
        }
    }

    /// <summary>
    /// Inserts one permission at a time with notifications off, recording each with index -1.
    /// Recording failures are caught separately, so a permission that was created is not treated as
    /// a failed insert; GoogleInvalidSharingRequestException goes to HandleInvalidSharing, and
    /// other insert errors are logged.
    /// </summary>
    private Dictionary<string, PermissionRecord> InsertPermissionsSequentially(IEnumerable<Permission> permissions,
        DriveService driveService, string fileId, bool isDriveRoot, string sharingScope)
    {
        var results = new Dictionary<string, PermissionRecord>(StringComparer.InvariantCultureIgnoreCase);
        foreach (var permission in permissions)
        {
            DateTime? expirationDate = GetValidExpirationDate(permission);
            try
            {
                AdjustRoleForScope(permission, sharingScope);
                Logger.Trace(StringLookup.bpk(-1515444020), sharingScope, fileId, JsonConvert.SerializeObject(permission));
                var insertedPermission = InsertPermission(driveService, fileId, permission, false);
                try
                {
                    RecordPermission(driveService, fileId, insertedPermission, -1, results, expirationDate, isDriveRoot);
                }
                catch (Exception ex)
                {
                    Logger.Warn(StringLookup.bpk(-1515431409), sharingScope, fileId, ex.Message);
                }
            }
            catch (Exception ex)
            {
                if (ex is GoogleInvalidSharingRequestException)
                {
                    HandleInvalidSharing(driveService, fileId, isDriveRoot, permission, results, expirationDate, ex);
                }
                else
                {
                    Logger.Warn(StringLookup.bpk(-1515442326), sharingScope, fileId, ex.Message);
                }
            }
        }

        return results;
    }

    private PermissionsResource.InsertRequest CreateInsertRequest(DriveService driveService, string fileId, Permission permission,
        bool sendNotificationEmails)
    {
        var insertRequest = driveService.Permissions.Insert(permission, fileId);
        // All-drives support follows UseDomainAdmin for every insert, whatever the caller passes
        // elsewhere.
        insertRequest.SupportsAllDrives = UseDomainAdmin;
        insertRequest.SendNotificationEmails = sendNotificationEmails;
        return insertRequest;
    }

    protected Permission InsertPermission(DriveService driveService, string fileId, Permission permission, bool sendNotificationEmails)
    {
        return CreateInsertRequest(driveService, fileId, permission, sendNotificationEmails)
            .ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, fileId);
    }

    protected void HandleInvalidSharing(DriveService driveService, string fileId, bool isDriveRoot, Permission permission,
        Dictionary<string, PermissionRecord> results, DateTime? expirationDate, Exception exception)
    {
        string permissionValue = permission.Value;
        string permissionType = permission.Type;
        // Acts only when the permission is of the user type and its address is not a cached
        // account. If non-account sharing is allowed, it is inserted again with notification
        // emails on; otherwise a warning is logged. All other cases are dropped silently, and an
        // exception from the second insert is not caught here.
        if (!string.IsNullOrEmpty(permissionValue) && StringLookup.bpk(-1515396641).Equals(permissionType) &&
            !CachedUsers.ContainsKey(permissionValue))
        {
            if (_configuration.ImportGoogleAllowNonAccountSharing)
            {
                var insertedPermission = InsertPermission(driveService, fileId, permission, true);
                try
                {
                    RecordPermission(driveService, fileId, insertedPermission, -1, results, expirationDate, isDriveRoot);
                }
                catch (Exception ex)
                {
                    Logger.Warn(StringLookup.bpk(-1515442222), fileId, ex.Message);
                }
            }
            else
            {
                Logger.Warn(StringLookup.bpk(-1515442669), fileId, exception.Message);
            }
        }
    }

    private static DateTime? GetValidExpirationDate(Permission permission)
    {
        // Returns the expiry in UTC only when it lies after now and before one year from now: a
        // date 30 days ahead is kept, while one two years ahead or in the past gives null, as does
        // a missing permission or expiry.
        if (permission == null || !permission.ExpirationDateDateTimeOffset.HasValue)
        {
            return null;
        }

        DateTime expirationDate = permission.ExpirationDateDateTimeOffset.Value.UtcDateTime;
        if (expirationDate > DateTime.Now && expirationDate < DateTime.Now.AddYears(1))
        {
            return expirationDate;
        }

        return null;
    }

    private void RecordPermission(DriveService driveService, string fileId, Permission permission, int index,
        Dictionary<string, PermissionRecord> results, DateTime? expirationDate, bool isDriveRoot)
    {
        // The expiry is applied in a separate update once the permission exists.
        if (expirationDate.HasValue)
        {
            UpdateExpirationDate(driveService, fileId, permission, expirationDate.Value);
        }

        var permissionRecord = GoogleDrivePermissionsHelper.ToPermissionRecord(permission, index);
        // Add throws when the user is already recorded; each caller in this class wraps this call
        // in a catch that logs.
        results.Add(permissionRecord.User, permissionRecord);
        // On a shared-drive root, the granted role is stored for the user, parsed ignoring case
        // into DriveAclEnum.
        if (UseDomainAdmin & isDriveRoot)
        {
            lock (DestinationTeamDriveAclsLock)
            {
                RoleLevelByUser[permissionRecord.User] = Enum<DriveAclEnum>.Parse(permissionRecord.Role, true);
            }
        }
    }

    private void UpdateExpirationDate(DriveService driveService, string fileId, Permission permission, DateTime expirationDate)
    {
        try
        {
            Logger.Debug(StringLookup.bpk(-1515442603), permission.Id, fileId, expirationDate);
            // The permission object is changed in place and the ETag check is skipped; a failure
            // is only logged, so the permission keeps going without the intended expiry.
            permission.ExpirationDateDateTimeOffset = new DateTimeOffset(expirationDate);
            var updateRequest = driveService.Permissions.Update(permission, fileId, permission.Id);
            updateRequest.ETagAction = ETagAction.Ignore;
            updateRequest.ExecuteWithRetry(_configuration);
        }
        catch (Exception ex)
        {
            Logger.Warn(StringLookup.bpk(-1515442528), permission.Id, fileId, expirationDate, ex.Message);
        }
    }

    protected bool TryDeleteForRemigration(InternalDocument document, File existingFile, DriveService driveService)
    {
        // Needs delta migration enabled and an existing destination file, plus either a forced
        // remigration or IsDeltaUnchanged returning true, which happens when a stored hash
        // differs. The file is deleted, ForceRemigration is set on the document and true is
        // returned; a failed delete is logged and gives false.
        if (_configuration.DocumentsEnableDeltaDriveMigration && existingFile != null &&
            (document.ForceRemigration || IsDeltaUnchanged(existingFile, document.Hash, document.TargetFileHash)))
        {
            Logger.Debug(StringLookup.bpk(-1515442941), document.OriginalLocation, document.Id);
            try
            {
                var deleteRequest = driveService.Files.Delete(existingFile.Id);
                deleteRequest.SupportsAllDrives = UseDomainAdmin;
                deleteRequest.ExecuteWithRetry(_configuration);
                document.ForceRemigration = true;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn(StringLookup.bpk(-1515442810), existingFile.Id, ex.Message);
            }
        }

        return false;
    }

    protected bool IsDeltaUnchanged(File file, string sourceHash, string targetHash)
    {
        try
        {
            // Returns true when the stored source-hash property has a value different from
            // sourceHash, or the stored target-hash property is non-empty and differs from
            // targetHash. For example, a stored source hash abc with sourceHash abd gives true.
            // Missing properties, matching hashes or any exception give false.
            if (file.Properties != null)
            {
                var hashProperty = file.Properties.FirstOrDefault(property => property.Key.Equals(StringLookup.bpk(-1515431058)));
                if (hashProperty != null && hashProperty.Value != null)
                {
                    // The source check accepts an empty stored value but the target check does
                    // not, so an empty stored source hash compared with a non-empty sourceHash
                    // counts as a difference.
                    if (sourceHash != hashProperty.Value)
                    {
                        Logger.Debug(StringLookup.bpk(-1515442703), file.Id);
                        return true;
                    }

                    Logger.Debug(StringLookup.bpk(-1515443139), file.Id, sourceHash, hashProperty.Value);
                }
                else
                {
                    Logger.Debug(StringLookup.bpk(-1515443032), file.Id, sourceHash);
                }

                hashProperty = file.Properties.FirstOrDefault(property => property.Key.Equals(StringLookup.bpk(-1515431039)));
                if (hashProperty != null && !string.IsNullOrEmpty(hashProperty.Value))
                {
                    if (targetHash != hashProperty.Value)
                    {
                        Logger.Debug(StringLookup.bpk(-1515445504), file.Id);
                        return true;
                    }

                    Logger.Debug(StringLookup.bpk(-1515445424), file.Id, targetHash, hashProperty.Value);
                }
            }
            else
            {
                Logger.Debug(StringLookup.bpk(-1515445278), file.Id, sourceHash);
            }
        }
        catch (Exception ex)
        {
            Logger.Debug(StringLookup.bpk(-1515445701), file.Id, ex.Message);
        }

        return false;
    }

    protected Permission BuildPermission(string permValue, string permType, string permRole, bool? permWithLink, DateTime? expirationDate, bool removeExpirationRaw)
    {
        Permission permission = new Permission();
        permission.Value = permValue;
        // One role lookup value is rewritten to another and one type value to another; when
        // permRole equals the first role value, that value is also set as an additional role.
        // Other roles and types pass through unchanged.
        permission.Role = StringLookup.bpk(-1515436621).Equals(permRole) ? StringLookup.bpk(-1515396638) : permRole;
        permission.Type = StringLookup.bpk(-1515429342).Equals(permType) ? StringLookup.bpk(-1515436859) : permType;
        permission.WithLink = permWithLink;
        permission.ExpirationDateDateTimeOffset = expirationDate.HasValue
            ? new DateTimeOffset(expirationDate.Value)
            : default(DateTimeOffset?);
        if (removeExpirationRaw)
        {
            permission.ExpirationDateRaw = null;
        }

        if (StringLookup.bpk(-1515436621).Equals(permRole))
        {
            permission.AdditionalRoles = new List<string>() { StringLookup.bpk(-1515436621) };
        }

        Logger.Debug(Resources.NewDrivePermissionsDetailsMessage, permission.Value, permission.Role,
            permission.Type, permission.WithLink);
        return permission;
    }

    /// <summary>
    /// Finds the destination file carrying the migration lock for a source item. It builds property
    /// key/value pairs, lists matching files in one corpora and, when cached mappings are off or
    /// nothing was found, also in the other, merging by id. Valid files are ordered by creation
    /// date; the oldest is returned and later ones are trashed or logged as duplicates. Failures
    /// are logged and rethrown, and a found file that is trashed gets untrashed.
    /// </summary>
    protected File FindExistingExport(string migrationLock, DriveService driveService, string driveId, bool useUserCorpora,
        bool isFolder, string previousExecutionLockTitle, List<string> previousLocations)
    {
        File foundExisting = null;
        try
        {
            var migrationLocks = new List<KeyValuePair<string, string>>();
            string joinOperator = StringLookup.bpk(-1515445505);

            // A Google-to-Google migration matches on split properties joined with the alternative
            // operator lookup value; other platforms match on the lock title, with extra Box,
            // Office 365 and previous-execution pairs joined by the default operator.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps &&
                _configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration)
            {
                foreach (var splitProperty in GooglePropertyUtil.CreateSplitProperties(Constants.MIGRATION_TAG_PREFIX,
                    migrationLock))
                {
                    migrationLocks.Add(new KeyValuePair<string, string>(splitProperty.Key, splitProperty.Value));
                }

                joinOperator = StringLookup.bpk(-1515446012);
            }
            else
            {
                migrationLocks.Add(new KeyValuePair<string, string>(Constants.PROPERTY_KEY_PREFIX,
                    GlobalLockManager.GetLockTitle(migrationLock, _configuration.MigrationPlatform)));

                // Box adds a lock title for each previous location plus one more pair under a
                // separate key; Office 365 adds the metadata id form.
                if (previousLocations != null && CollectionHelpers.HasListElements(previousLocations) &&
                    _configuration.MigrationPlatform == MigrationPlatformExport.Box)
                {
                    foreach (var previousLocation in previousLocations)
                    {
                        migrationLocks.Add(
                            new KeyValuePair<string, string>(Constants.PROPERTY_KEY_PREFIX,
                                GlobalLockManager.GetLockTitle(previousLocation, _configuration.MigrationPlatform)));
                    }
                }

                if (_configuration.MigrationPlatform == MigrationPlatformExport.Box)
                {
                    migrationLocks.Add(new KeyValuePair<string, string>(StringLookup.bpk(-1515446006),
                    GlobalLockManager.GetLockTitle(migrationLock, _configuration.MigrationPlatform)));
                }

                if (_configuration.MigrationPlatform == MigrationPlatformExport.Office365)
                {
                    migrationLocks.Add(new KeyValuePair<string, string>(Constants.PROPERTY_KEY_PREFIX,
                        GlobalLockManager.GetMetadataId(migrationLock)));
                }

                if (!string.IsNullOrEmpty(previousExecutionLockTitle))
                {
                    migrationLocks.Add(new KeyValuePair<string, string>(Constants.PROPERTY_KEY_PREFIX,
                    GlobalLockManager.GetLockTitle(previousExecutionLockTitle, _configuration.MigrationPlatform)));
                }
            }

            var corpora = useUserCorpora ? StringLookup.bpk(-1515429342) : StringLookup.bpk(-1515426262);
            Logger.Trace(StringLookup.bpk(-1515445961), corpora);

            var matchedFiles = ListFilesByLocks(migrationLocks, driveService, StringLookup.bpk(-1515396666), driveId, corpora, joinOperator);
            Logger.Trace(StringLookup.bpk(-1515445919), matchedFiles.Count, corpora);

            // With cached mappings on, the second corpora is searched only when the first found
            // nothing; files from the second search already present by id are skipped.
            if (!_configuration.UseCachedItemMappings || matchedFiles.Count == 0)
            {
                corpora = useUserCorpora ? StringLookup.bpk(-1515426262) : StringLookup.bpk(-1515429342);
                Logger.Trace(matchedFiles.Count == 0
                    ? StringLookup.bpk(-1515446266) + corpora + StringLookup.bpk(-1515401730)
                    : StringLookup.bpk(-1515445859) + corpora + StringLookup.bpk(-1515401730));
                foreach (var cacheFile in ListFilesByLocks(migrationLocks, driveService, StringLookup.bpk(-1515396666), driveId, corpora, joinOperator))
                {
                    if (matchedFiles.Any(f => f.Id == cacheFile.Id))
                        continue;
                    matchedFiles.Add(cacheFile);
                }

                Logger.Trace(StringLookup.bpk(-1515446224), matchedFiles.Count);
            }

            if (matchedFiles.Count > 0)
            {
                // Invalid files are dropped using the user domains; ordering by a nullable date
                // puts files without a creation date first.
                var orderedMatchedFiles = matchedFiles
                    .Where(file => GoogleDriveHelper.IsValidExistingFile(file, UserDomains, Logger))
                    .OrderBy(file => file.CreatedDateDateTimeOffset?.UtcDateTime).ToList();

                Logger.Debug(Resources.MatchedExistingFileCountStatisticsMessage, orderedMatchedFiles.Count, migrationLock);
                bool foundMatch = false;
                foreach (var file in orderedMatchedFiles)
                {
                    if (!foundMatch)
                    {
                        Logger.Debug(Resources.FirstMatchExistingFileStatisticsMessage,
                            file.Id, file.Title, file.CreatedDateDateTimeOffset?.UtcDateTime, file.MimeType, migrationLock);
                        foundExisting = file; //Found matching file
                        foundMatch = true;
                        continue;
                    }
                    else
                    {
                        //Duplicate file
                        if (_configuration.ImportGoogleDriveTrashDuplicateItems && file.MimeType != StringLookup.bpk(-1515433400))
                        {
                            // Duplicates are trashed only when configured and their mime type
                            // differs from the lookup value; with domain admin the given service
                            // trashes them, otherwise the first owner's Drive service does. Trash
                            // failures are logged and the loop continues.
                            Logger.Warn(Resources.TrashDuplicateExistingFileStatisticsMessage,
                                file.Id, file.Title, file.CreatedDateDateTimeOffset?.UtcDateTime, file.MimeType, migrationLock);
                            try
                            {
                                FilesResource.TrashRequest driveTrashRequest;
                                if (UseDomainAdmin)
                                {
                                    driveTrashRequest = driveService.Files.Trash(file.Id);
                                }
                                else
                                {
                                    //Use authenticated user instance
                                    var foundDuplicateUserDriveService =
                                        ServiceFactory.Drive(file.Owners[0].EmailAddress, false, mireza.Migration.Core.MaaS.AdminPermissionType.Discovery);
                                    driveTrashRequest = foundDuplicateUserDriveService.Files.Trash(file.Id);
                                }
                                driveTrashRequest.SupportsAllDrives = UseDomainAdmin;
                                driveTrashRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, file.Id);
                            }
                            catch (Exception ex)
                            {
                                Logger.Warn(Resources.TrashDuplicateFileFailed, file.Id, ex.Message);
                            }
                        }
                        else
                        {
                            Logger.Warn(Resources.IgnoreDuplicateExistingFileStatisticsMessage,
                                file.Id, file.Title, file.CreatedDateDateTimeOffset?.UtcDateTime, file.MimeType, migrationLock);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(Resources.GetExistingFileFailed, migrationLock, ex.Message);
            // The exception is rethrown after logging, so no untrash is attempted after a failed
            // search.
            throw;
        }

        // Update trashed state of the file
        UntrashIfNeeded(migrationLock, driveService, foundExisting);

        return foundExisting;
    }

    /// <summary>
    /// If found matching the migration lock, then ensure untrashed of the file
    /// </summary>
    /// <param name="parentFolderName">Destination parent folder name</param>
    /// <param name="driveService">Drive service used to untrash the file</param>
    /// <param name="foundExisting">Google drive file instance found at destination</param>
    protected void UntrashIfNeeded(string parentFolderName, DriveService driveService, File foundExisting)
    {
        // Update trashed state of the file
        if (foundExisting == null || foundExisting.Labels == null)
            return;

        // Only a file whose Trashed flag is set and true is untrashed; a failure is logged and the
        // method returns normally.
        if (!foundExisting.Labels.Trashed.HasValue || foundExisting.Labels.Trashed.Value == false)
            return;
        try
        {
            Logger.Debug(Resources.UntrashFoundMatchingFileMessage, foundExisting.Id, foundExisting.CreatedDateDateTimeOffset?.UtcDateTime, parentFolderName);
            var untrashRequest = driveService.Files.Untrash(foundExisting.Id);
            untrashRequest.SupportsAllDrives = UseDomainAdmin;
            untrashRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, foundExisting.Id);
        }
        catch (Exception fatEx)
        {
            Logger.Warn(Resources.UntrashFoundMatchingFileFails, foundExisting.Id, fatEx.Message);
        }
    }

    protected List<File> ListFilesByQuery(string searchValue, string searchField, DriveService driveService,
        string mimeTypeFilter, string driveId, string corpora)
    {
        // Runs a single list request and returns only its first page; an absent or empty item list
        // gives an empty list rather than null.
        var listRequest = driveService.Files.List();
        listRequest.SupportsAllDrives = UseDomainAdmin;
        listRequest.IncludeItemsFromAllDrives = UseDomainAdmin;
        listRequest.Corpora = UseDomainAdmin ? Constants.DRIVE_CORPORA_ALLDRIVES : corpora;
        listRequest.DriveId = UseDomainAdmin ? driveId : null;
        listRequest.Q = string.Format(StringLookup.bpk(-1515445234), searchValue, searchField, mimeTypeFilter);
        var matchedFiles = listRequest.ExecuteWithRetry(_configuration);
        if (matchedFiles.Items != null && matchedFiles.Items.Count > 0)
        {
            return matchedFiles.Items.ToList();
        }
        else
        {
            return new List<File>();
        }
    }

    /// <summary>
    /// Forms query string from available migration lock object and performs drive query
    /// </summary>
    protected List<File> ListFilesByLocks(List<KeyValuePair<string, string>> migrationLocks
        , DriveService driveService, string mimeTypeFilter, string driveId, string filesCorpora, string joinOperator)
    {
        var listRequest = driveService.Files.List();
        listRequest.SupportsAllDrives = UseDomainAdmin;
        listRequest.IncludeItemsFromAllDrives = UseDomainAdmin;
        listRequest.Corpora = UseDomainAdmin ? Constants.DRIVE_CORPORA_ALLDRIVES : filesCorpora;
        listRequest.DriveId = UseDomainAdmin ? driveId : null;

        // Builds the query from one clause per lock pair, each made of a lookup prefix, the mime
        // filter and a suffix, filled with the key and value. Every clause after the first is
        // preceded by joinOperator padded with the separator lookup value, so three pairs give
        // clause one, operator, clause two, operator, clause three.
        StringBuilder sb = new StringBuilder();
        string separator = string.Empty;
        foreach (var migrationLock in migrationLocks)
        {
            sb.Append(separator);
            sb.Append(string.Format(StringLookup.bpk(-1515445113) + mimeTypeFilter + StringLookup.bpk(-1515445041), migrationLock.Key, migrationLock.Value));
            separator = StringLookup.bpk(-1515395182) + joinOperator + StringLookup.bpk(-1515395182);
        }

        listRequest.Q = sb.ToString();
        // Bad Request is passed to the retrying call as an extra status list; as with
        // ListFilesByQuery, only the first page is read.
        var matchedFile = listRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null,
            ScopeMessageType.Unknown, new List<HttpStatusCode>() { HttpStatusCode.BadRequest });
        if (matchedFile.Items != null && matchedFile.Items.Count > 0)
        {
            return matchedFile.Items.ToList();
        }
        else
        {
            return new List<File>();
        }
    }

    protected Permission PatchPermission(Permission permission, string fileId, string permissionId, DriveService driveService,
        bool supportsAllDrives)
    {
        // Patches with the ETag check skipped; any failure is logged and the permission passed in
        // is returned, so the returned object alone does not show whether the patch failed.
        try
        {
            Logger.Debug(StringLookup.bpk(-1515439354), permissionId, fileId);
            var patchRequest = driveService.Permissions.Patch(permission, fileId, permissionId);
            patchRequest.SupportsAllDrives = supportsAllDrives;
            patchRequest.ETagAction = ETagAction.Ignore;
            return patchRequest.ExecuteWithRetry(_configuration,
                new List<HttpStatusCode>() { HttpStatusCode.PreconditionFailed }, ReturnBehaviour.Throw, fileId);
        }
        catch (Exception ex)
        {
            Logger.Warn(StringLookup.bpk(-1515439264), permissionId, fileId, ex.Message);
            return permission;
        }
    }

    protected string ResolveOwnerEmail(File file)
    {
        // When the first owner is the authenticated user, AdminEmail stands in for that owner;
        // with no owners, the result is null.
        if (file.Owners != null && file.Owners.Count > 0)
        {
            if (file.Owners[0].IsAuthenticatedUser.HasValue && file.Owners[0].IsAuthenticatedUser.Value)
            {
                Logger.Trace(StringLookup.bpk(-1515439184), AdminEmail);
                return AdminEmail;
            }

            return GetFirstOwnerEmail(file);
        }

        Logger.Trace(StringLookup.bpk(-1515439113));
        return null;
    }

    protected string GetFirstOwnerEmail(File file)
    {
        string ownerEmail = file.Owners?.FirstOrDefault()?.EmailAddress;
        Logger.Trace(StringLookup.bpk(-1515439606), ownerEmail);
        return ownerEmail;
    }

    protected void SaveFileMapping(InternalDocument document, string destinationId)
    {
        var fileMapping = new InternalDriveFileMapping(_configuration);
        fileMapping.Id = document.OriginalLocation;
        fileMapping.DestinationId = destinationId;
        // Stores the document's original location against the destination id.
        fileMapping.Save(true);
    }

    /// <summary>
    /// Reconciles the destination file's live ACL with the permissions just applied. The ACL is
    /// read as ownerEmail when given, otherwise through driveService. Entries with two role values
    /// are left alone, entries for applied users are patched when the source role differs, and any
    /// other entry is deleted, with Not Found tolerated and other failures logged.
    /// </summary>
    protected void SyncPermissions(string ownerEmail, File file, DriveService driveService,
        Dictionary<string, PermissionRecord> appliedPermissions, List<AclItem> aclItems)
    {
        string nextPageToken = null;
        Logger.Trace(StringLookup.bpk(-1515439556), file.Id, ownerEmail);
        var readerService = ownerEmail == null
            ? driveService
            : ServiceFactory.Drive(ownerEmail, false, mireza.Migration.Core.MaaS.AdminPermissionType.Discovery);

        foreach (var acl in AclReader.ReadAcl(readerService, file.Id, ref nextPageToken, UseDomainAdmin))
        {
            if (StringLookup.bpk(-1515423176).Equals(acl.Role) || StringLookup.bpk(-1515436577).Equals(acl.Role))
            {
                continue;
            }

            // An appliedPermissions map built by ApplyPermissions ignores case, so users match
            // here whatever their letter case.
            if (appliedPermissions.ContainsKey(acl.User))
            {
                if (TryGetUpdatedRole(appliedPermissions, aclItems, acl, out string updatedRole))
                {
                    Logger.Trace(StringLookup.bpk(-1515439480), acl.User, acl.Role, updatedRole, file.Id);
                    PatchPermission(BuildPermission(acl.User, acl.Scope, updatedRole, acl.WithLink, null, false),
                        file.Id, appliedPermissions[acl.User].Scope, driveService, UseDomainAdmin);
                }
            }
            else
            {
                try
                {
                    var deleteRequest = driveService.Permissions.Delete(file.Id, acl.PermissionId);
                    deleteRequest.SupportsAllDrives = UseDomainAdmin;
                    deleteRequest.ExecuteWithRetry(_configuration,
                        new List<HttpStatusCode>() { HttpStatusCode.NotFound }, ReturnBehaviour.Null);
                }
                catch (Exception ex)
                {
                    Logger.Warn(StringLookup.bpk(-1515439378), acl.User, file.Id, ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Looks up the source ACL for the user ignoring case. Without one, it returns the applied role
    /// and false. Otherwise it returns the source role, with true when that differs from the
    /// applied role by exact comparison, so roles spelled A and a count as different.
    /// </summary>
    private static bool TryGetUpdatedRole(Dictionary<string, PermissionRecord> appliedPermissions, List<AclItem> aclItems,
        AclItem acl, out string role)
    {
        var sourceAcl = aclItems.FirstOrDefault(item =>
            !string.IsNullOrEmpty(item.User) && item.User.Equals(acl.User, StringComparison.OrdinalIgnoreCase));
        if (sourceAcl == null)
        {
            role = appliedPermissions[acl.User].Role;
            Logger.Trace(StringLookup.bpk(-1515439815), StringLookup.bpk(-1515439780));
            return false;
        }

        role = sourceAcl.Role;
        return !sourceAcl.Role.Equals(appliedPermissions[acl.User].Role);
    }

    protected string GetSharingScope(File file)
    {
        // Files whose mime type differs from the lookup value get one scope value; matching files
        // get the other.
        if (!file.MimeType.Equals(StringLookup.bpk(-1515433400)))
        {
            return StringLookup.bpk(-1515436663);
        }

        return StringLookup.bpk(-1515439762);
    }

    protected void TransferOwnership(string fileId, string currentOwner, string newOwner, bool makeOwner, bool forceOAuth)
    {
        // The permission ID lookup per email is cached, filled and read under PermissionLock,
        // because several imports may ask for the same user.
        string newOwnerPermissionId;
        lock (PermissionLock)
        {
            if (!PermissionIdsByEmail.ContainsKey(newOwner))
            {
                Logger.Trace(StringLookup.bpk(-1515439757), newOwner);
                // The id lookup runs as the new owner and inside the lock, so concurrent callers
                // wait for the network call; a failure throws before anything is cached.
                var permissionId = ServiceFactory.Drive(newOwner, forceOAuth, mireza.Migration.Core.MaaS.AdminPermissionType.Discovery)
                    .Permissions.GetIdForEmail(newOwner).ExecuteWithRetry(_configuration);
                PermissionIdsByEmail.Add(newOwner, permissionId.Id);
            }
            newOwnerPermissionId = PermissionIdsByEmail[newOwner];
        }

        Logger.Trace(StringLookup.bpk(-1515439660), newOwnerPermissionId);
        // The patch is sent as the current owner with ownership transfer requested; makeOwner
        // picks between two role values.
        var patchRequest = ServiceFactory.Drive(currentOwner, forceOAuth, mireza.Migration.Core.MaaS.AdminPermissionType.Discovery).Permissions.Patch(
            new Permission
            {
                Value = newOwner,
                Role = makeOwner ? StringLookup.bpk(-1515423176) : StringLookup.bpk(-1515423177),
                Type = StringLookup.bpk(-1515396641)
            }, fileId, newOwnerPermissionId);
        patchRequest.TransferOwnership = true;
        patchRequest.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, fileId);
    }

    protected string ResolveOwnerForImport(InternalDocument document, string defaultOwner, bool allowFallback)
    {
        // With domain admin or a team drive item, the default owner is used directly, and an empty
        // owner email also yields it. Otherwise the document owner, after domain replacement, is
        // used when it is a cached account with Drive enabled; if not, GoogleImporterException is
        // thrown unless fallback is allowed, in which case the default owner is returned.
        if (UseDomainAdmin || document.IsTeamDriveItem)
        {
            Logger.Trace(StringLookup.bpk(-1515440082), defaultOwner);
            return defaultOwner;
        }

        string ownerEmail = document.OwnerEmail;
        if (string.IsNullOrEmpty(ownerEmail))
        {
            Logger.Trace(StringLookup.bpk(-1515439963), defaultOwner);
            return defaultOwner;
        }

        DomainReplacer.ReplaceDomainAddreses(ref ownerEmail, DomainReplacementType.Acl, _configuration, null);
        if (CachedUsers.ContainsKey(ownerEmail) && UserDriveChecker.ValidateUserHasDriveEnabled(ownerEmail))
        {
            return ownerEmail;
        }

        if (!allowFallback)
        {
            Logger.Trace(StringLookup.bpk(-1515439902));
            throw new GoogleImporterException(StringLookup.bpk(-1515438211) + ownerEmail + StringLookup.bpk(-1515438145) +
                document.OriginalLocation + StringLookup.bpk(-1515408581) + document.Title + StringLookup.bpk(-1515438132));
        }

        Logger.Trace(StringLookup.bpk(-1515438348), document.Title, document.Id, defaultOwner);
        return defaultOwner;
    }

    protected bool ShouldImportAcl(InternalDocument document, AclItem acl, string ownerEmail, bool isDriveRoot)
    {
        // Rejects, in order: the ACL of the owner itself, compared case-sensitively; user or one
        // other scope without a valid email; addresses in a migrated domain that are not cached
        // accounts when non-account sharing is off; and owner permissions for uncached users.
        // Whatever remains passes, except that domain admin mode also applies the shared-drive
        // rules.
        if (ownerEmail.Equals(acl.User))
        {
            return false;
        }

        if ((StringLookup.bpk(-1515396641).Equals(acl.Scope) || StringLookup.bpk(-1515409354).Equals(acl.Scope)) &&
            !StringUtil.IsValidEmail(acl.User))
        {
            Logger.Debug(StringLookup.bpk(-1515438790), acl.User, document.Title);
            return false;
        }

        if (!_configuration.ImportGoogleAllowNonAccountSharing && StringLookup.bpk(-1515396641).Equals(acl.Scope) &&
            UserDomains.Contains(StringUtil.GetEmailDomainPart(acl.User)) && !CachedUsers.ContainsKey(acl.User))
        {
            Logger.Debug(StringLookup.bpk(-1515438698), acl.User);
            return false;
        }

        if (GoogleDrivePermissionsHelper.IsOwnerPermission(acl) && !CachedUsers.ContainsKey(acl.User))
        {
            Logger.Debug(StringLookup.bpk(-1515438637), acl.User, document.Title);
            return false;
        }

        return !UseDomainAdmin || IsAllowedForSharedDrive(acl, isDriveRoot, document.IsFolder);
    }

    private bool IsAllowedForSharedDrive(AclItem acl, bool isDriveRoot, bool isFolder)
    {
        if (!UseDomainAdmin)
        {
            return true;
        }

        // At the drive root, two scope values are refused. Below the root, a permission the helper
        // flags is refused, as is one whose role is no higher than the level the user already
        // holds at the root, so a user stored at the same level gets nothing added on children.
        if (isDriveRoot)
        {
            if (StringLookup.bpk(-1515436859).Equals(acl.Scope) || StringLookup.bpk(-1515426262).Equals(acl.Scope))
            {
                Logger.Debug(StringLookup.bpk(-1515439055), acl.User, acl.Scope, acl.Role);
                return false;
            }
        }
        else
        {
            if (GoogleDrivePermissionsHelper.IsNonRootFileOrFolderPermissionAllowed(acl, isFolder))
            {
                Logger.Trace(StringLookup.bpk(-1515438957), acl.Role);
                return false;
            }

            lock (DestinationTeamDriveAclsLock)
            {
                if (RoleLevelByUser.ContainsKey(acl.User) &&
                    RoleLevelByUser[acl.User] >= Enum<DriveAclEnum>.Parse(acl.Role, true))
                {
                    Logger.Debug(StringLookup.bpk(-1515438895), acl.User, acl.Scope, acl.Role);
                    return false;
                }
            }
        }

        return true;
    }

    private void AdjustRoleForScope(Permission permission, string sharingScope)
    {
        // Only for SharePoint or Office 365 exports of a TeamSite user is the role swapped between
        // two lookup values: for items matching the mime lookup one role becomes the other, and
        // for all other items the reverse.
        if (!IsRoleAdjustmentRequired())
        {
            return;
        }

        if (permission.Role == StringLookup.bpk(-1515423177) && sharingScope == StringLookup.bpk(-1515439762))
        {
            Logger.Trace(StringLookup.bpk(-1515441380), StringLookup.bpk(-1515423177), StringLookup.bpk(-1515436605), sharingScope);
            permission.Role = StringLookup.bpk(-1515436605);
            return;
        }

        if (permission.Role == StringLookup.bpk(-1515436605) && sharingScope == StringLookup.bpk(-1515436663))
        {
            Logger.Trace(StringLookup.bpk(-1515441224), StringLookup.bpk(-1515436605), StringLookup.bpk(-1515423177), sharingScope);
            permission.Role = StringLookup.bpk(-1515423177);
        }
    }

    private bool IsRoleAdjustmentRequired()
    {
        return (_configuration.MigrationPlatform == MigrationPlatformExport.SharePoint ||
                _configuration.MigrationPlatform == MigrationPlatformExport.Office365) &&
               _user.ObjectType == UserType.TeamSite;
    }
}
