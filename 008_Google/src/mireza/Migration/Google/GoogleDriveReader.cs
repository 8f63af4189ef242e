/*
 * Reads a Google Drive through the Drive v2 API, either a user's own drive or a shared drive, and
 * turns each folder and file into an InternalDocument that is saved for migration. ExportDocuments
 * runs the whole sequence: it checks the domain sharing policy and loads domain users, then
 * resolves the root folder. It walks the folder tree, exports folders, then lists files by owner
 * or by parent folder, and finally walks the tree again for folder contents the owner filter
 * missed. ProcessDocument is the per-item step; it filters, checks history, resolves owner and
 * ACLs, maps parent folders, reads comments, saves, and notifies the import monitor. The acting
 * user (_userEmail) and the Drive services built for it are shared state, and the services must be
 * rebuilt through SwitchToImpersonatedService whenever that user changes.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google.Export;
using Google;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Newtonsoft.Json.Linq;
using NLog;
using PoweredBy.Common.Json;
using PoweredBy.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Enumerates Documents to Export
    /// </summary>
    internal class GoogleDriveReader : GoogleDriveBase
    {
        /// <summary>
        /// The logger name joins the Google log scope and the class name, so log filtering can
        /// target this reader alone.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger($"{LogScope.Google}-{nameof(GoogleDriveReader)}");

        /// <summary>
        /// May be null; every direct use in this class checks for null first.
        /// </summary>
        private readonly IImportMonitor monitor;

        /// <summary>
        /// Built for the current acting user, and replaced each time SwitchToImpersonatedService
        /// runs.
        /// </summary>
        private GoogleDriveFileDownloadService fileDownloadService;

        /// <summary>
        /// Id of the folder returned for the "appdata" alias. It stays null until ExportDocuments
        /// sets it, and IsDriveRootParent dereferences it, so ProcessFiles must not run before that
        /// point.
        /// </summary>
        private string driveRootId;

        /// <summary>
        /// Export keys whose processing has already started in this run. Add returns false for a
        /// key seen before, which is how FileWasPreviouslyProcessed stops the same item being
        /// exported twice by overlapping listing passes.
        /// </summary>
        private readonly HybridSet<string> fileExportStartedId = new HybridSet<string>(false);

        private readonly string _rootOwnerEmail;
        /// <summary>
        /// Starts true only when the user has a DocumentsPath. ExportDocuments later forces it true
        /// for shared drives and My Drive imports. When true, file listing filters by parent folder
        /// instead of by owner, and orphaned folder handling is skipped.
        /// </summary>
        private bool _legacyFolders;
        /// <summary>
        /// True only for a Google user whose import target is a Google platform. Such imports list
        /// folder contents even when the folder is not owned.
        /// </summary>
        private readonly bool isMyDriveImport;

        /// <summary>
        /// Creates a reader for the drive of the given user configuration.
        /// </summary>
        internal GoogleDriveReader(Configuration config, UserConfiguration user, GoogleAdminService googleAdminService, GoogleDriveAclReader aclReader,
            string userEmail, UserStatistics statistics, IImportMonitor importMonitor, bool serviceAccountImpersonate) : base(config)
        {
            // The constructor only stores collaborators and picks the acting user. No Drive call
            // is made until SwitchToImpersonatedService builds the services at the end.
            _user = user;

            _googleAdminService = googleAdminService;

            // The drive checker receives the same impersonation flag as the services built below.
            _userDriveChecker = new GoogleUserDriveChecker(_configuration, serviceAccountImpersonate);
            _statistics = statistics;
            _aclReader = aclReader;

            _userId = user.ImportName;
            // Replaces the set created by the field initializer, so the constructor argument
            // decides how keys are compared.
            fileExportStartedId = new HybridSet<string>(true);

            monitor = importMonitor;

            isMyDriveImport = user.ObjectType == UserType.GoogleUser &&
                             PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport);

            // Shared drive mode is chosen when the export object type is GoogleUser; every
            // team-drive branch in this class keys off this flag.
            _supportsTeamDrives = user.ExportObjectType == UserType.GoogleUser;

            // A non-empty DocumentsPath is used as a folder id: ExportDocuments takes it as the
            // root and checks that it exists.
            if (!string.IsNullOrEmpty(_user.DocumentsPath))
            {
                _legacyFolders = true;
            }

            if (_supportsTeamDrives)
            {
                // In shared drive mode the export admin acts first. ExportDocuments later replaces
                // it with the drive organizer once the drive is found.
                this._userEmail = this._configuration.GoogleExportAdminName;
            }
            else
            {
                if (userEmail != null)
                {
                    // A value that is not a valid email address is treated as a name and resolved
                    // through GoogleAddressUtil for the export direction.
                    this._userEmail = userEmail.IsValidEmail()
                                          ? userEmail
                                          : GoogleAddressUtil.GetEmail(userEmail, _configuration, Direction.Export);
                }
                else
                {
                    // With no email passed in, the address is derived from the user configuration.
                    this._userEmail = GoogleAddressUtil.GetEmail(user, _configuration, Direction.Export);
                }
            }

            Logger.Debug("Email Address" + this._userEmail);
            // The factory must exist before SwitchToImpersonatedService, which reads it together
            // with _userEmail.
            this._serviceFactory = new GoogleServiceFactory(_configuration);

            SwitchToImpersonatedService(serviceAccountImpersonate);
        }

        /// <summary>
        /// Builds the default Drive service and the download service for the current _userEmail. It
        /// also re-points the monitor's stream and hash delegates, so content downloads and hash
        /// refreshes started later by the monitor use the same identity. It is called once from the
        /// constructor and again after a shared drive organizer becomes the acting user.
        /// </summary>
        private void SwitchToImpersonatedService(bool serviceAccountImpersonate)
        {
            _defaultService = _serviceFactory.Drive(_userEmail, serviceAccountImpersonate);

            fileDownloadService = new GoogleDriveFileDownloadService(_configuration, _defaultService, _userId, _userEmail, serviceAccountImpersonate);

            if (monitor != null)
            {
                monitor.SourceStreamGetter = fileDownloadService.GetStream;
                monitor.GetRefreshedFileHash = GetRefreshedFileMd5;
            }
        }

        /// <summary>
        /// Lists a single item with retry to prove the service and credentials work. An API failure
        /// propagates to the caller, as does a disallowed domain sharing policy when that check is
        /// requested.
        /// </summary>
        internal void TestConnection(bool domainSharingTest)
        {
            var testRequest = _defaultService.Files.List();
            testRequest.MaxResults = 1;
            testRequest.ExecuteWithRetry(_configuration);

            if (domainSharingTest)
                GetDomainSharingStatus();
        }

        /// <summary>
        /// The order of steps matters: each later phase reads state produced by an earlier one
        /// (domains, drive root id, acting user, folder tree, monitor id queues).
        /// </summary>
        internal void ExportDocuments()
        {
            GetDomainSharingStatus();

            // Domains known after LoadDomainUsers are added to the DomainReplacer source set;
            // ProcessDocument's domain and user lookups also run after this point.
            LoadDomainUsers();
            DomainReplacer.SourceDomains.UnionWith(_allDomains);

            Logger.Debug("Root start...");
            // Must be set before any ProcessFiles call, because IsDriveRootParent compares every
            // listed parent with this id.
            driveRootId = _defaultService.Files.Get("appdata").ExecuteWithRetry(_configuration).Id;

            string teamDriveId = null;
            TeamDrive sharedDrive;
            global::Google.Apis.Drive.v2.Data.File rootfolder;

            if (_supportsTeamDrives)
            {
                _statistics.UpdateStatus($"Located '{_user.ExportName}' as Shared Drive. Reading Information.",
                                         MigrationState.InProgress);

                // The shared drive is found by its export name. A null result throws a
                // GoogleExporterException below and ends the export.
                sharedDrive = LocateSharedDrive(_configuration, _defaultService, _user.ExportName, _userId);

                if (sharedDrive != null)
                {
                    teamDriveId = sharedDrive.Id;

                    // The organizer becomes the acting user. The permission list returned
                    // alongside is reused for the member export, so no second read is needed.
                    _userEmail = GetSharedDriveOrganizer(_configuration, _defaultService, sharedDrive, _allUsers, _suspendedUsers, out PermissionList permissionList);

                    if (_configuration.MigrateTeamDriveMembers)
                    {
                        ExportTeamDriveAcl(permissionList);
                    }

                    // Services are rebuilt as the organizer with impersonation forced on, so every
                    // later request runs in that account's view.
                    SwitchToImpersonatedService(true);
                }
                else
                {
                    Logger.Warn($"Failed to Locate information for TeamDrive:{_user.ExportName}");
                    throw new GoogleExporterException($"Failed to Locate information for TeamDrive:{_user.ExportName}");
                }
            }

            _statistics.UpdateStatus($"Located '{_user.ExportName}' as Google Drive. Reading Information.", MigrationState.InProgress);

            Logger.Debug($"Starting Recursive DriveItemExport.");

            FileUtils.ProcessTopLevelFolder(_configuration, monitor, _statistics, _user,
                                            DocumentLocationType.Native, null);

            // Root choice example: with DocumentsPath "abc" the root is "abc". Without it, a
            // shared drive uses its drive id, and any other drive uses the "root" alias.
            _rootFolderId = _legacyFolders
                                ? _user.DocumentsPath
                                : _supportsTeamDrives
                                    ? teamDriveId
                                    : "root";

            if (_legacyFolders)
            {
                // Confirms the configured folder exists. A NotFound reply returns null instead of
                // throwing, which leads to the clearer exception below.
                var rootFolderRequest = _defaultService.Files.Get(_user.DocumentsPath);
                rootFolderRequest.SupportsTeamDrives = _supportsTeamDrives;

                rootfolder = rootFolderRequest
                    .ExecuteWithRetry(_configuration, new List<HttpStatusCode>(){HttpStatusCode.NotFound},
                                      ReturnBehaviour.Null);

                if (rootfolder == null)
                {
                    throw new GoogleExporterException(
                        $"Unable to locate Path: '{_user.DocumentsPath}' in Drive/MyDrive or TeamDrive.");
                }

                if (_supportsTeamDrives)
                {
                    // In shared drive mode the configured folder must belong to the located drive;
                    // a mismatch means either the drive name or the folder is wrong.
                    if (teamDriveId != rootfolder.TeamDriveId)
                    {
                        throw new GoogleExporterException(
                            "Check your TeamDrive name or Folder name. One of them did not match.");
                    }
                }
            }

            // This is set only after the root has been chosen, so the root selection above still
            // sees the original value. From here on, these drives list files by parent, not by
            // owner.
            if (_supportsTeamDrives || isMyDriveImport)
            {
                _legacyFolders = true;
            }

            // Later steps read _treeFolders and _treeFolderIds, so the folder walk from the chosen
            // root must come first.
            ProcessFolders(_rootFolderId, string.Empty, true, _supportsTeamDrives, teamDriveId);

            if (_configuration.GoogleMigrateOrphanedFolders && !_legacyFolders)
            {
                Logger.Debug("Orphaned Folders");
                // Orphaned folders are gathered only in owner-filtered mode, since parent-filtered
                // listing never reaches folders outside the root.
                ProcessOrphanedFolders(_userEmail, true);
            }

            _statistics.UpdateStatus("Completed reading folder information. Reading items information.",
                                     MigrationState.InProgress);

            Logger.Debug($"There were {_treeFolderIds.Count} folders below {_rootFolderId} root-folder.");

            // Folders are exported as documents only for the FolderHierarchy and ConsolidatedList
            // collection types; other types skip straight to files.
            if (_configuration.DocumentsCollectionType.Equals(DocumentCollectionType.FolderHierarchy) || _configuration.DocumentsCollectionType.Equals(DocumentCollectionType.ConsolidatedList))
            {
                ProcessFilePaths(_rootFolderId);

                if (_configuration.GoogleMigrateOrphanedFolders && !_legacyFolders)
                {
                    ProcessOrphanedFilePaths();
                }
            }

            // Ids queued during the folder phase are flushed before files start, and the monitor's
            // folder processing is then switched off.
            if (monitor != null)
            {
                monitor.ProcessStoredIds(_statistics, MessageType.FileExport);
                monitor.ProcessFolders = false;
            }

            // Owner-filtered mode lists every non-trashed item owned by the acting user anywhere
            // in the drive; "root" here is only the path label for logging. Legacy mode lists the
            // children of the root folder with no owner filter.
            if (!_legacyFolders)
            {
                ProcessFiles(null, "root", _userEmail, false);
            }
            else
            {
                ProcessFiles(_rootFolderId, _rootFolderId, null, false, legacyFolders: _legacyFolders, teamDriveId: teamDriveId);
            }

            // Extra passes for migrate-all on Google Apps: first all owned items not shared with
            // the user, then the root folder's children. Both still filter by the acting user as
            // owner, because the owner argument is null and legacyFolders is false. Items already
            // seen are dropped by fileExportStartedId.
            if (!_legacyFolders &&
                _configuration.GoogleMigrateAllDriveItems &&
                _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps)
            {
                ProcessFiles(null, "root", null, true);

                ProcessFiles(_rootFolderId, _rootFolderId, null, false);
            }

            // Walks every folder in the tree and lists the contents of the folders that qualify,
            // picking up items the earlier owner-based listing did not return.
            ProcessNonOwnedFiles(_rootFolderId, string.Empty, _legacyFolders, _rootFolderId);

            if (monitor != null)
            {
                // Final flush, so ids queued during the file phases reach the monitor before the
                // export returns.
                monitor.ProcessStoredIds(_statistics, MessageType.FileExport);
            }
        }

        /// <summary>
        ///     Stores the members of the shared drive so they can be added on the import side.
        /// </summary>
        private void ExportTeamDriveAcl(PermissionList allTeamDriveAclList)
        {
            try
            {
                // A null permission list or item list means nothing is stored and no results are
                // written.
                if (allTeamDriveAclList?.Items == null)
                {
                    return;
                }

                // The record id joins the export and import names; for example, export name
                // "Sales" and import name "sales-new" give "Sales-sales-new".
                InternalTeamDriveMembers teamDriveMembers = new InternalTeamDriveMembers(_configuration, _user.ImportName)
                                                            {
                                                                Id = _user.ExportName + "-" + _user.ImportName
                                                            };

                Logger.Debug($"Exporting updated ACl on shared drive:");

                Dictionary<string, string> teamDriveAclList = new Dictionary<string, string>();

                // The index is passed along to GetPermissionResult. Two permissions with the same
                // email part share one key, and the later role is kept.
                for (int i = 0; i < allTeamDriveAclList.Items.Count(); i++)
                {
                    var googlePermission = allTeamDriveAclList.Items[i];

                    GoogleDriveAcl teamDriveAcl = googlePermission.GetPermissionResult(i);

                    string email = teamDriveAcl.User.GetEmailNamePart();
                    // History key example: member email part "sam" for user id "u1" gives
                    // "TeamDriveMembers-u1-sam". A member already in history is skipped and logged
                    // as already migrated, under the DelegateExport message type.
                    var dbExport = $"{ImportDataType.TeamDriveMembers}-{_userId}-{email}";

                    if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, dbExport))
                    {
                        Logger.Trace($"User {dbExport} had history result of export. Skipped");
                        ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, dbExport, _userId,
                                                             MessageType.DelegateExport, true, true);
                        continue;
                    }

                    // The member is added to the member set now; nothing is written until Save
                    // below.
                    teamDriveMembers.AddMember(teamDriveAcl.User, teamDriveAcl.Role, teamDriveAcl.Scope);

                    Logger.Trace($"Team Drive Member User:{teamDriveAcl.User}  Role:{teamDriveAcl.Role}  Type: {teamDriveAcl.Scope}");

                    // Keyed by the history key, so permissions with the same email part collapse
                    // into one result entry carrying the last role seen.
                    teamDriveAclList[dbExport] = googlePermission.Role;
                }

                // Save runs before any per-member result is written. If it throws, the catch below
                // is reached and no member results are recorded for this run.
                teamDriveMembers.Save();

                foreach(var keyValue in teamDriveAclList)
                {
                    ItemResult.SaveOtherExportResult(_configuration, _statistics, keyValue.Key, _userId,
                                                     $"Team Drive ({keyValue.Value})");
                }
            }
            catch (Exception exceptionDetail)
            {
                // Any failure is logged and swallowed, so a member export problem never stops the
                // document export.
                Logger.Error(exceptionDetail, "Error from {ExportTeamDriveAcl}");
            }
        }

        /// <summary>
        ///     Processes the folders that were gathered without a known parent folder.
        /// </summary>
        private void ProcessOrphanedFilePaths()
        {
            Logger.Debug("Start");
            // Reads the tree entry keyed by the empty string, which holds folders with no known
            // parent, and walks it like a top-level level.
            ProcessFilePaths(string.Empty);
        }

        /// <summary>
        /// Checked only when the import target is Google Apps and the GoogleCheckDomainSharing
        /// setting is on; otherwise it returns without any request.
        /// </summary>
        private void GetDomainSharingStatus()
        {
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps
                && _configuration.GoogleCheckDomainSharing)
            {
                // In shared drive mode the About data is read through an admin service with
                // impersonation, otherwise through the default service.
                var dataFromAbout = (_supportsTeamDrives
                                       ? _serviceFactory.Drive(_configuration.GoogleExportAdminName, true).About.Get()
                                       : _defaultService.About.Get()).ExecuteWithRetry(_configuration);

                // Only the "allowed" and "allowedWithWarning" policies pass; any other value
                // cancels the whole migration with an exception that names the setting to turn
                // off.
                if (!(dataFromAbout.DomainSharingPolicy.Equals("allowed")
                    || dataFromAbout.DomainSharingPolicy.Equals("allowedWithWarning")))
                {
                    throw new DocumentExporterException(
                        "Domain Policy does not allow this migration. Cancelling. To disable this check, set the property `GoogleCheckDomainSharing` to false in `Migration.config.json`");
                }
            }
        }

        /// <summary>
        ///     Walks the folder tree and drops the branch below the nearest owned folder
        ///     when a leaf folder sits under folders that are not owned by the user.
        /// </summary>
        private void PruneNonOwnedFolders(string parentFolderId, List<global::Google.Apis.Drive.v2.Data.File> folderPath)
        {
            if (!_treeFolders.ContainsKey(parentFolderId))
            {
                return;
            }

            List<global::Google.Apis.Drive.v2.Data.File> childFolders = _treeFolders[parentFolderId];

            if (childFolders.IsNullOrEmpty())
            {
                string nonOwnedFolderId = null;

                for (int i = folderPath.Count - 1; i > -1; i--)
                {
                    var folder = folderPath[i];

                    if (IsOwnedByUser(folder))
                    {
                        if (nonOwnedFolderId != null)
                        {
                            _treeFolders.Remove(nonOwnedFolderId);
                        }

                        return;
                    }

                    nonOwnedFolderId = folder.Id;
                }

                return;
            }

            foreach (var childFolder in childFolders)
            {
                var childPath = new List<global::Google.Apis.Drive.v2.Data.File>(folderPath) { childFolder };
                PruneNonOwnedFolders(childFolder.Id, childPath);
            }
        }

        private static bool IsOwnedByUser(global::Google.Apis.Drive.v2.Data.File file)
        {
            // Checks whether any listed owner is flagged as the account making the request.
            // Because the owners come from the listing, this reflects the acting user.
            return file.Owners.Any(owner => owner.IsAuthenticatedUser == true);
        }

        /// <summary>
        ///     Processes every folder below the given parent folder, then its sub folders.
        /// </summary>
        private void ProcessFilePaths(string parentFolderId)
        {
            // Depth first. A folder's sub folders are visited only when ProcessDocument returns
            // true; a folder rejected by the mime type check, the document rules, or an earlier
            // start in this run cuts off its whole branch. A parent id missing from the tree does
            // nothing.
            if (_treeFolders.ContainsKey(parentFolderId))
            {
                foreach (var folder in _treeFolders[parentFolderId])
                {
                    Logger.Debug($"Processing folder '{folder.Title}' {folder.Id}");

                    bool? processed = ProcessDocument(folder, isFolder: true);

                    if (processed.HasValue && processed.Value)
                    {
                        Logger.Debug($"Processing sub folders of '{folder.Title}' {folder.Id}");
                        ProcessFilePaths(folder.Id);
                    }
                    else
                    {
                        Logger.Debug($"Skipped sub folders of '{folder.Title}' {folder.Id}");
                    }
                }
            }
        }

        /// <summary>
        /// Walks the whole tree below parentFolderId. The recursion at the end runs for every
        /// folder, whether or not that folder's own contents were listed.
        /// </summary>
        private void ProcessNonOwnedFiles(string parentFolderId, string parentFilePath,
                                          bool legacyFolders, string teamDriveId)
        {
            if (_treeFolders.ContainsKey(parentFolderId))
            {
                List<global::Google.Apis.Drive.v2.Data.File> parentFolders = _treeFolders[parentFolderId];

                foreach (var parentFolder in parentFolders)
                {
                    // Because && binds tighter than ||, contents are listed when the first two
                    // conditions both hold (non-owned or My Drive allowed, and a Google Apps
                    // target), or in shared drive mode, or when the folder is owned by the acting
                    // user.
                    if ((_configuration.GoogleMigrateNonOwnedFolderContents || isMyDriveImport)
                        && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps
                        || _supportsTeamDrives
                        || IsOwnedByUser(parentFolder))
                    {
                        ProcessFiles(parentFolder.Id, parentFilePath, null, false, legacyFolders: legacyFolders, teamDriveId: teamDriveId);
                    }

                    ProcessNonOwnedFiles(parentFolder.Id, parentFilePath, legacyFolders, teamDriveId);
                }
            }
        }

        /// <summary>
        ///     This processes all the file items for a user.
        /// </summary>
        /// <param name="parentFolderId">If this is not null, it processes all content from the folder.</param>
        /// <param name="filePath">Initial path. Subsequent items will use this data to build its path.</param>
        /// <param name="getUnownedFiles">If true, it adds the shared items condition to the query.</param>
        /// <param name="legacyFolders">If true, items are not filtered by owner.</param>
        internal void ProcessFiles(string parentFolderId, string filePath, string owner,
                                   bool getUnownedFiles, bool legacyFolders = false, string teamDriveId = null)
        {
            // Builds one Drive query and pages through it. Example: parentFolderId "f1" with
            // legacyFolders false and owner null gives "trashed = false and 'f1' in parents and
            // '<acting user>' in owners". Each returned item goes to ProcessDocument as a file,
            // even if it is a folder.
            FilesResource.ListRequest request = _defaultService.Files.List();
            // Page size comes from the configuration; the loop below fetches every page, so this
            // only limits the size of each request.
            request.MaxResults = _configuration.ExportGoogleDriveMaxItems;
            // Only these fields are returned. ProcessDocument reads Labels, Owners, Parents,
            // checksums, sizes and dates from them, so any new field it reads must be added here
            // or it arrives null.
            request.Fields =
                "items(id,title,parents/id,parents/isRoot,ownerNames,kind,fileSize,originalFilename,fileExtension,md5Checksum,mimeType,createdDate,modifiedDate,description,labels(hidden,restricted,starred,trashed),userPermission(role),owners(displayName,emailAddress,isAuthenticatedUser),writersCanShare),nextLink,nextPageToken";
            request.Q = "trashed = false";

            request.SupportsTeamDrives = _supportsTeamDrives;
            request.IncludeTeamDriveItems = _supportsTeamDrives;
            // In shared drive mode the corpus is restricted to the given drive id. Otherwise both
            // values are null and the request is not scoped to one drive.
            request.Corpora = _supportsTeamDrives ? "teamDrive" : null;
            request.TeamDriveId = _supportsTeamDrives ? teamDriveId : null;

            if (parentFolderId != null)
            {
                request.Q += $" and '{parentFolderId}' in parents";
            }

            // In legacy mode there is no owner clause, so every item under the parent is returned
            // whoever owns it.
            if (!legacyFolders)
            {
                if (owner != null)
                {
                    // The owner text is HTML-encoded before it is placed inside the single quotes
                    // of the query.
                    request.Q += $" and '{HttpUtility.HtmlEncode(owner)}' in owners";
                }
                else
                {
                    request.Q += $" and '{HttpUtility.HtmlEncode(_userEmail)}' in owners";
                }
            }

            if (getUnownedFiles)
            {
                // Added only when getUnownedFiles is true, which limits the pass to items not
                // marked as shared with the user.
                request.Q += " and sharedWithMe = false";
            }

            Logger.Debug($"FileListPath to Get:{filePath} where:{request.Q}");

            // Each page supplies the token for the next. A null response clears the token and ends
            // the loop, as does an empty NextPageToken.
            do
            {
                FileList filesAndFolders = request.ExecuteWithRetry(_configuration);

                if (filesAndFolders != null)
                {
                    request.PageToken = filesAndFolders.NextPageToken;

                    if (filesAndFolders.Items != null && filesAndFolders.Items.Any())
                    {
                        Logger.Debug($"Counted {filesAndFolders.Items.Count} items at Path:{filePath} Parent:{parentFolderId}");

                        foreach (var file in filesAndFolders.Items)
                        {
                            // Skip items placed directly in the drive root lookup folder
                            if (file.Parents.FirstOrDefault(IsDriveRootParent) != null)
                            {
                                continue;
                            }

                            if (file.Labels?.Trashed == true) // ignore trashed file.
                            { continue;}

                            // Only a result with no value stops the listing. A false result (item
                            // skipped) or a true result (item processed, or a failed file) moves
                            // on to the next item.
                            if (!ProcessDocument(file, isFolder: false).HasValue)
                            {
                                return;
                            }
                        }
                    }
                }
                else
                {
                    request.PageToken = null;
                }
            } while (!string.IsNullOrEmpty(request.PageToken));
        }

        /// <summary>
        /// Returns the comments of one document, with their replies, for Google Apps targets. Both
        /// arguments are required. An empty list comes back when comment export is off, the target
        /// is not Google Apps, or the mime type is on the exclusion list.
        /// </summary>
        private List<DocumentComment> ProcessDocumentComments(InternalDocument internalDocument,
                                                              DriveService userDriveService)
        {
            if (internalDocument == null)
            {
                throw new ArgumentNullException(nameof(internalDocument));
            }

            if (userDriveService == null)
            {
                throw new ArgumentNullException(nameof(userDriveService));
            }

            if (!_configuration.GoogleExportDriveFileComments ||
                _configuration.MigrationPlatformImport != MigrationPlatformImport.GoogleApps)
            {
                return (new List<DocumentComment>());
            }

            if (DocumentCommentsMimeTypeNotToMigrate.Contains(internalDocument.MimeType))
            {
                return (new List<DocumentComment>());
            }

            //tranverse the comments
            Logger.Debug
                (
                 $"--Getting comments for document (Identifier:{internalDocument.Id} Title:{internalDocument.Title} )...");

            var documentComments = new List<DocumentComment>();

            try
            {
                // OriginalLocation holds the Drive file id set by ProcessDocument, which is what
                // the comments API expects.
                var commentRequest = userDriveService.Comments.List(internalDocument.OriginalLocation);
                commentRequest.MaxResults = _configuration.GoogleExportDriveCommentsMaxItems;

                CommentList commentList;

                // Same paging pattern as ProcessFiles: the next token comes from each page, and a
                // null page ends the loop.
                do
                {
                    commentList = commentRequest.ExecuteWithRetry(_configuration);

                    if (commentList != null)
                    {
                        commentRequest.PageToken = commentList.NextPageToken;

                        if (commentList.Items != null && commentList.Items.Any())
                        {
                            foreach (var comment in commentList.Items)
                            {
                                // A failure on one comment is logged and that comment is dropped;
                                // the rest of the page continues.
                                try
                                {
                                    if (comment != null)
                                    {
                                        // Missing created or modified dates become EpochTime. The
                                        // author email is resolved by GetCommentAuthorEmail and
                                        // may be null.
                                        var newComment = new DocumentComment
                                                         {
                                                             Anchor = comment.Anchor,
                                                             Author = new DocumentCommentUser
                                                                      {
                                                                          DisplayName = comment.Author.DisplayName,
                                                                          EmailAddress =
                                                                              GetCommentAuthorEmail(comment.Author, true, internalDocument
                                                                                                   )
                                                                      },
                                                             CommentId = comment.CommentId,
                                                             Content = comment.Content,
                                                             CreatedDate = comment.CreatedDate ??
                                                                           DateTimeUtility.EpochTime,
                                                             ModifiedDate = comment.ModifiedDate ??
                                                                            DateTimeUtility.EpochTime,
                                                             Status = comment.Status,
                                                             Context = comment.Context == null
                                                                           ? null
                                                                           : new ContextData
                                                                             {
                                                                                 Type         = comment.Context.Type,
                                                                                 Value        = comment.Context.Value
                                                                             },
                                                             Replies             = new List<DocumentCommentReply>()
                                                         };

                                        // Replies are copied in API order, with the same date
                                        // fallback and author resolution as comments.
                                        if (comment.Replies != null && comment.Replies.Count > 0)
                                        {
                                            foreach (var commentReply in comment.Replies)
                                            {
                                                newComment.Replies.Add(new DocumentCommentReply
                                                                       {
                                                                           Author = new DocumentCommentUser
                                                                                    {
                                                                                        DisplayName =
                                                                                            commentReply.Author
                                                                                                        .DisplayName,
                                                                                        EmailAddress =
                                                                                            GetCommentAuthorEmail(
                                                                                                commentReply.Author,
                                                                                                false, internalDocument
                                                                                                )
                                                                                    },
                                                                           ReplyId       = commentReply.ReplyId,
                                                                           Content       = commentReply.Content,
                                                                           CreatedDate   = commentReply.CreatedDate ?? DateTimeUtility.EpochTime,
                                                                           ModifiedDate  = commentReply.ModifiedDate ?? DateTimeUtility.EpochTime,
                                                                           Verb = commentReply.Verb
                                                                       });
                                            }
                                        }

                                        documentComments.Add(newComment);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Logger.Warn(exc, $"--Unable to save Comment Message:{exc.Message}");
                                }
                            }
                        }
                    }
                    else
                    {
                        commentRequest.PageToken = null;
                    }
                } while (!string.IsNullOrEmpty(commentRequest.PageToken));
            }
            catch (Exception exc)
            {
                // A failure of the listing itself is logged, and the comments gathered up to that
                // point are still returned.
                Logger.Warn(exc, $"Unable to Export to File System:{exc.Message}");
            }

            return documentComments;
        }

        /// <summary>
        ///     Gets the best guess email address for the comment author.
        /// </summary>
        private string GetCommentAuthorEmail(User documentCommentAuthor, bool isCommentAuthor, InternalDocument internalDocument)
        {
            // Resolution order: a blank author gives null; an author email that is valid is used
            // as is; exactly one ACL entry with the same display name gives that entry's user;
            // then the active user table, then the suspended user table, by display name;
            // otherwise null.
            const string commentText = "Comment";
            const string replyText = "Reply";
            string commentOrReplyText = isCommentAuthor ? commentText : replyText;

            if (documentCommentAuthor == null || string.IsNullOrEmpty(documentCommentAuthor.DisplayName))
            {
                Logger.Debug(commentOrReplyText + " has blank author - ignored");
                return null;
            }

            // Only an address that passes IsValidEmail is returned directly; anything else falls
            // through to matching by display name.
            if (documentCommentAuthor.EmailAddress.IsValidEmail())
            {
                return documentCommentAuthor.EmailAddress;
            }

            //if valid Acl exists and user is the same

            var aclWithEmailAddress = internalDocument.AclList?.Where(acl => acl.UserDisplayName == documentCommentAuthor.DisplayName);
            var aclWithEmailAddressCount = aclWithEmailAddress?.Count() ?? 0;

            // Two or more ACL entries with the same display name are ambiguous. That case is only
            // logged, and resolution falls through to the lookup tables.
            if (aclWithEmailAddressCount > 1)
            {
                Logger.Debug(string.Format("{0} user display names used - '{1}' - this may not be correct", aclWithEmailAddressCount, documentCommentAuthor.DisplayName));
            }

            if (aclWithEmailAddressCount == 1)
            {
                var email = aclWithEmailAddress?.FirstOrDefault()?.User;
                return email;
            }

            //have to compare against existing users
            if (_reverseAllUsers != null
                && !string.IsNullOrEmpty(documentCommentAuthor.DisplayName)
                && _reverseAllUsers.ContainsKey(documentCommentAuthor.DisplayName))
            {
                var email = _reverseAllUsers[documentCommentAuthor.DisplayName];
                Logger.Debug($"{commentOrReplyText} author found {email} for {documentCommentAuthor.DisplayName} by matching lookup tables");
                return email;
            }

            // Suspended users are searched only after the active users, so an active match wins
            // when both tables hold the display name.
            if (_reverseSuspendedUsers != null
                && !string.IsNullOrEmpty(documentCommentAuthor.DisplayName)
                && _reverseSuspendedUsers.ContainsKey(documentCommentAuthor.DisplayName))
            {
                var email = _reverseSuspendedUsers[documentCommentAuthor.DisplayName];
                Logger.Debug($"{commentOrReplyText} author found {email} for {documentCommentAuthor.DisplayName} by matching suspended lookup tables");
                return email;
            }

            return null;
        }

        /// <summary>
        ///     Processes a single document.
        /// </summary>
        private bool? ProcessDocument(global::Google.Apis.Drive.v2.Data.File file, bool isFolder)
        {
            // Returns false when the item is skipped, and true when it is saved or when a file
            // fails, since file errors are recorded and swallowed. A folder failure is rethrown,
            // so folder errors stop the calling walk.
            if (!string.IsNullOrEmpty(file.MimeType) && MimeTypes.UnmigratableGoogleMimeTypes.Contains(file.MimeType))
            {
                Logger.Warn("File with unmigratable mime type - '{mime}' - skipping - '{filetitle}' ", file.MimeType, file.Title);
                return false;
            }

            if (PlatformHelper.DocumentForwardSlashNotSupported(_configuration))
            {
                // The title is changed on the Drive object itself, so later uses of file.Title,
                // including GetFileName, see the replaced text; for example "a/b" becomes "a-b".
                file.Title = string.IsNullOrEmpty(file.Title) ? file.Title : file.Title.Replace('/', '-');
            }

            // Example: file id "f1" and user id "u1" give "f1-u1". This key is shared by the
            // document filter, the run-wide duplicate set, history, the result record and the
            // monitor.
            var exportKey = file.Id + "-" + _userId;

            var documentToFilter = DocumentFilter.GetDocumentToFilter(exportKey, _user.ImportName, isFolder, file.Title, file.CreatedDate, file.ModifiedDate);

            if (!DocumentFilter.CheckDocumentRules(_configuration, documentToFilter))
            {
                return false;
            }

            // The fingerprint is stored as Hash and compared with the stored history hash to
            // detect content changes.
            var fileChecksum = file.ComputeFingerprint();
            var forceRemigration = false;

            // Three outcomes: null means continue with ForceRemigration set, false means stop, and
            // true means continue normally.
            var doContinue = FileWasPreviouslyProcessed(file, exportKey, isFolder, fileChecksum);

            if (!doContinue.HasValue)
            {
                forceRemigration = true;
            }
            else if (!doContinue.Value)
            {
                return false;
            }

            //------------------------------------
            //Create a History Record with Pending
            var itemResultExport = ItemExporterBase.GetItemResultExport(_configuration, exportKey, _userId, MessageType.FileExport);

            itemResultExport.Details = string.Format(".START: {0} {1} {2}",
                (isFolder ? "folder" : "file"), file.Title ?? "<no title>", file.Id);

            try
            {
                Logger.Debug(
                             $".Start: Processing {(isFolder ? "folder" : "file")} (Title:{file.Title}. Id:{file.Id})");

                // No content bytes are loaded here; FileBytes starts empty. Missing dates become
                // EpochTime and a missing size becomes 0.
                var internalDocument = new InternalDocument(_configuration, _userId)
                {
                    Id = exportKey,
                    OriginalLocation = file.Id,
                    OriginalUriLocation = string.Format("https://drive.google.com/drive/folders/{0}/", file.Id),
                    Hash = fileChecksum,
                    Description = file.Description ?? string.Empty,
                    IsFolder = isFolder,
                    Title = file.Title,
                    FileBytes = new byte[0],
                    MimeType = file.MimeType,
                    LastModified = file.ModifiedDate ?? DateTimeUtility.EpochTime,
                    Created = file.CreatedDate ?? DateTimeUtility.EpochTime,
                    IsStarred = file.Labels.Starred ?? false,
                    WritersCanInvite = file.WritersCanShare ?? false,
                    IsGoogleDocument = true,
                    IsRestricted = file.Labels.Restricted ?? false,
                    ForceRemigration = forceRemigration,
                    FileName = isFolder ? file.Title : GetFileName(file),
                    FileSize = file.FileSize ?? 0,
                    IsTeamDriveItem = _supportsTeamDrives,
                    SourceContentHash = file.Md5Checksum ?? string.Empty
                };

                // Taken from FileName, so for files it follows the extension chosen by
                // GetFileName.
                internalDocument.Extension = internalDocument.FileName.GetExtensionSafe();

                string ownerEmail = null;

                // Owner and ACL resolution runs for files, and for folders only when
                // GoogleMigrateAllDriveItems is on. Other folders get a single owner ACL for the
                // acting user in the else branch.
                if (_configuration.GoogleMigrateAllDriveItems || !isFolder)
                {
                    ownerEmail = GetItemOwnerEmailForExport(file);

                    List<AclItem> aclList = null;
                    List<string> unknownAclPermissionIds = new List<string>();

                    // ACLs are read up front when no owner is known, or always in shared drive
                    // mode. ReadAcl may fill ownerEmail through ref and collects the permission
                    // ids it could not map.
                    if (string.IsNullOrEmpty(ownerEmail) || _supportsTeamDrives)
                    {
                        Logger.Debug($"Getting ACLs for item:{file.Title} ({file.Id}) in drive:{_userEmail}.");
                        aclList = _aclReader.ReadAcl(_serviceFactory.Drive(_userEmail, true), file.Id, ref ownerEmail, ref unknownAclPermissionIds, _supportsTeamDrives, false);
                    }

                    internalDocument.UnknownPermissionIds = unknownAclPermissionIds;

                    if (_supportsTeamDrives)
                    {
                        // With this setting on, ACLs are still read, since they are needed for the
                        // owner check below, but they are not attached to the document.
                        if (_configuration.GoogleIgnoreSharedDriveFileAcls)
                        {
                            var itemType = isFolder ? "folders" : "files";

                            Logger.Debug($"Shared drive {itemType} permissions will not be migrated due to the 'GoogleIgnoreSharedDriveFileAcls' setting. Item:{file.Title} ({file.Id})");
                        }
                        else
                        {
                            internalDocument.AclList = aclList;
                        }

                        // aclList is not null here, because the read above always runs in shared
                        // drive mode. If the acting user's entry has the "owner" role, the acting
                        // user becomes the owner; with no file passed, IsOwnDocument then comes
                        // from the email comparison and is true.
                        AclItem team = aclList.FirstOrDefault(IsMyUser);

                        if (team != null && "owner".Equals(team.Role))
                        {
                            ownerEmail = _userEmail;
                            SetEmailDetails(internalDocument, null, ownerEmail);
                        }
                    }
                    else
                    {
                        // With no owner found, the acting user is recorded as the owner with an
                        // explicit owner ACL entry, so the item is never left without an owner.
                        if (string.IsNullOrEmpty(ownerEmail))
                        {
                            ownerEmail = _userEmail;
                            internalDocument.AclList.Add(new AclItem
                                        {
                                            Role = "owner",
                                            Scope = "user",
                                            User = _userEmail
                                        });

                            Logger.Debug($"Unable to locate 'Owner' acl setting for item:{file.Title} ({file.Id}). Will use '{_userEmail}' instead.");
                        }
                        else
                        {
                            Logger.Debug($"Processing Document ACL for Item '{file.Title}' ({file.Id}) and owner {ownerEmail}.");

                            // With the file passed in, IsOwnDocument comes from the first listed
                            // owner's IsAuthenticatedUser flag, and IsOwnDomain from the owner's
                            // email domain.
                            SetEmailDetails(internalDocument, file, ownerEmail);

                            //------------------------
                            if (internalDocument.IsOwnDocument || !internalDocument.IsOwnDomain || _suspendedUsers.ContainsKey(ownerEmail.ToLowerInvariant())
                                || !_allUsers.ContainsKey(ownerEmail.ToLowerInvariant()))
                            {
                                if (internalDocument.IsOwnDocument)
                                {
                                    Logger.Debug($"File is Owned by main user {_userEmail}. File Id:{file.Title} ({file.Id}).");
                                }
                                else
                                {
                                    Logger.Warn($"Problem: Source item identified owner '{file.Title} ({file.Id})' was not in tenant or user not found '{ownerEmail}'. Will load the ACL from the current user instead.");
                                    Logger.Debug($"Users contains item: {ownerEmail} - {_allUsers.ContainsKey(ownerEmail.ToLowerInvariant())}");
                                    Logger.Debug($"Users Suspended contains item: {ownerEmail} - {_suspendedUsers.ContainsKey(ownerEmail.ToLowerInvariant())}");
                                    Logger.Debug($@"File ({file.Title} {file.Id}) item external domain:{!internalDocument.IsOwnDomain }");
                                }

                                // For non-owned items - we just get the permission based on the best avail.
                                // If none were read yet, the current user's view is used.
                                if (aclList == null)
                                {
                                    aclList = GetFileAcls(file, ref ownerEmail, _supportsTeamDrives);
                                }
                                internalDocument.AclList.AddRange(aclList);
                            }
                            else
                            {
                                try
                                {
                                    internalDocument.AclList.AddRange(_aclReader.ReadAcl(_serviceFactory.Drive(ownerEmail, true), file.Id,
                                        ref ownerEmail, _supportsTeamDrives));
                                }
                                catch (GoogleApiException exc)
                                {
                                    // A 401 or 403 from the owner's view falls back to the acting
                                    // user's view for folders. For files it raises an exception,
                                    // which the outer catch records as a failed file. Any other
                                    // status is rethrown to the same catch.
                                    if (exc.HttpStatusCode == HttpStatusCode.Unauthorized ||
                                        exc.HttpStatusCode == HttpStatusCode.Forbidden)
                                    {
                                        if (isFolder)
                                        {
                                            //Since we cannot migrate other user folders without ACLs.
                                            Logger.Warn($"Unable to read ACL for {ownerEmail} on {file.Title} ({file.Id}). Will use {_userEmail} acl for migration");

                                            internalDocument.AclList.AddRange(GetFileAcls(file, ref ownerEmail, _supportsTeamDrives));
                                        }
                                        else
                                        {
                                            throw new Exception("Unable to read ACL list of non-owned document. One of possible issues. API issue, Up-arrow items contains a mime-type for which API does not serve acl list. " + exc.Message);
                                        }
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                    }

                    // Applies only outside shared drives. An owner missing from the configured
                    // user maps makes files skipped; folders are kept but reassigned to the acting
                    // user.
                    if (_configuration.GoogleMigrateItemsFromListedUsers && !_supportsTeamDrives)
                    {
                        if (_configuration.LocateUserFromExportName(ownerEmail) == null)
                        {
                            Logger.Debug($@"Found Item {ownerEmail} not in part of configured UserMaps. Skipped Item:{file.Id}.");

                            if (isFolder)
                            {
                                internalDocument.IsOwnDomain = true;
                                internalDocument.IsOwnDocument = true;
                                internalDocument.OwnerEmail = _userEmail;

                                var nonListedAcls = new List<AclItem>();

                                foreach (var aclItem in internalDocument.AclList)
                                {
                                    // Only user-scope entries for unmapped users are removed;
                                    // entries of other scopes stay.
                                    if (aclItem.Scope == "user" && _configuration.LocateUserFromExportName(aclItem.User) == null)
                                    {
                                        nonListedAcls.Add(aclItem);
                                    }
                                }

                                internalDocument.AclList = internalDocument.AclList.Except(nonListedAcls).ToList();
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    // Folders handled without reading ACLs: the acting user is recorded as owner
                    // with a single owner entry.
                    ownerEmail = _userEmail;

                    internalDocument.AclList.Add(new AclItem
                    {
                        Role = "owner",
                        Scope = "user",
                        User = _userEmail
                    });
                }

                // Items not owned by the acting user are kept only when migrate-all is on and the
                // target is Google Apps. Otherwise folders are taken over by the acting user with
                // an empty ACL, so the tree stays intact, and files are skipped. Example: a file
                // owned by a colleague with migrate-all off returns false here.
                if (!internalDocument.IsOwnDocument &&
                    (!_configuration.GoogleMigrateAllDriveItems ||
                     _configuration.MigrationPlatformImport != MigrationPlatformImport.GoogleApps))
                {
                    if (isFolder)
                    {
                        internalDocument.IsOwnDomain = true;
                        internalDocument.IsOwnDocument = true;
                        internalDocument.OwnerEmail = _userEmail;
                        internalDocument.AclList = new List<AclItem>();
                    }
                    else
                    {
                        return false;
                    }
                }

                // From here the details show the resolved owner email in place of the file id.
                itemResultExport.Details = string.Format(".START: {0} {1} {2}",
                                                         (isFolder ? "folder" : "file"), file.Title, ownerEmail);

                // An owner outside the known domains makes a folder reassigned to the acting user,
                // with its ACL trimmed to in-domain users; a file is skipped.
                if (!internalDocument.IsOwnDomain)
                {
                    if (isFolder)
                    {
                        internalDocument.IsOwnDomain = true;
                        internalDocument.IsOwnDocument = true;
                        internalDocument.OwnerEmail = _userEmail;
                        RemoveInvalidFileOrFolderAcl(internalDocument);

                        Logger.Debug($@"Processing External Folder '{file.Title}' ({file.Id}).");
                    }
                    else
                    {
                        Logger.Debug($@"Skipping External File '{file.Title}' ({file.Id}).");
                        return false;
                    }
                }

                // The parent path and id come from the folder tree built earlier; both are null
                // when no parent is in the tree.
                GetFileParentFolderFromTree(file, out string owningParentFolderId, out string parentPath);

                internalDocument.FolderNames = InternalDocument.SetFolderNames(_configuration, new List<string>() { parentPath ?? string.Empty }, _user);

                // For GoogleUser objects exactly one parent is recorded: the known parent with the
                // shortest path, or "/" when none is known. Other object types record every
                // parent, mapping the drive root, or the legacy root folder, to "/".
                if (_user.ObjectType == UserType.GoogleUser)
                {
                    Logger.Debug($"Document '{file.Title}' has parent path '{owningParentFolderId ??  Forward.Slash}'");
                    internalDocument.ParentFolders.Add(owningParentFolderId ?? Forward.Slash);
                }
                else
                {
                    foreach (var parentFolder in file.Parents)
                    {
                        if (parentFolder.IsRoot == true || (_legacyFolders && parentFolder.Id.Equals(_rootFolderId)))
                        {
                            Logger.Debug($"Document '{file.Title}' has parent '/'");
                            internalDocument.ParentFolders.Add(Forward.Slash);
                        }
                        else
                        {
                            Logger.Debug($"Document '{file.Title}' has parent Id '{parentFolder.Id}'");
                            internalDocument.ParentFolders.Add(parentFolder.Id);
                        }
                    }
                }

                var tempId = _userId;

                // Example: user id "u1" with export name "Sales" gives "u1-Sales" when multiple
                // sources are allowed, which keeps parent folder ids from different sources apart.
                if (_configuration.IsMultipleSourceAllowed)
                {
                    tempId += "-" + _user.ExportName;
                }

                InternalDocument.SetParentFolderIds(_configuration, internalDocument.ParentFolders, tempId);

                // Only files have their comments read, using the acting user's service with
                // impersonation.
                internalDocument.Comments = isFolder
                                                ? new List<DocumentComment>()
                                                : ProcessDocumentComments(internalDocument,
                                                                          _serviceFactory.Drive(_userEmail, true));

                Logger.Debug($"Save to database {internalDocument}");

                // Google Apps targets store the document through the inherited _document and
                // SaveDocument path; other targets save the InternalDocument directly.
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps)
                {
                    _document = internalDocument;
                    SaveDocument();
                }
                else
                {
                    internalDocument.Save();
                }

                // Overwrites the pending record created earlier, so a saved item ends with code
                // 200.
                itemResultExport.Code = (int)HttpStatusCode.OK;
                itemResultExport.Reason = "Document Export Initiated";
                itemResultExport.Save(true);

                _statistics.DocumentExportSuccess++;

                if (monitor != null)
                {
                    // The size passed is 0; the monitor is given only the export key.
                    monitor.CheckImport(exportKey, 0L, _statistics, MessageType.FileExport);
                }
            }
            catch (Exception other)
            {
                // The failure is counted and saved against the pending record. Folders rethrow,
                // which stops the calling walk; files fall through and the method returns true.
                _statistics.DocumentExportFailure++;

                ItemExporterBase.SaveItemError(itemResultExport, _userId, exportKey, MessageType.FileExport, other);

                if (isFolder)
                { //fail on folders is fatal;

                    throw;
                }
            }

            return true;
        }

        /// <summary>
        ///     This does a best guess to determine the filename
        /// </summary>
        private string GetFileName(global::Google.Apis.Drive.v2.Data.File file)
        {
            // Example: with Title "Report.pdf", OriginalFilename "scan.pdf" and pdf counted as
            // well known, the result is "Report.pdf". With Title "Plan" and no extension, the
            // extension comes from the converted mime type. When OriginalFilename equals the
            // title, or the title handling throws, the later steps decide.
            if (!string.IsNullOrWhiteSpace(file.OriginalFilename) &&
                !file.OriginalFilename.Equals(file.Title))
            {
                try
                {
                    if (string.IsNullOrEmpty(file.Title))
                    {
                        // An empty title is replaced on the Drive object, so later uses of the
                        // title see "no-title.txt".
                        file.Title = "no-title.txt";
                    }

                    // The title is cleaned of invalid characters and trailing dots are trimmed
                    // before the extension is read.
                    string title = file.Title.CleanFileName().TrimEnd('.');

                    var ext = title.GetExtensionDirect();

                    if (string.IsNullOrEmpty(ext))
                    {
                        return GetConvertedFileName(file, title);
                    }

                    return ext.IsWellKnownExtension() ? title : GetConvertedFileName(file, title);
                }
                catch (Exception exceptionDetail)
                {
                    Logger.Warn(exceptionDetail, "Unable to calculate file name using 'Title'. " + file.Title);
                }
            }

            if (string.IsNullOrWhiteSpace(file.OriginalFilename))
            {
                // Without an original file name, the title is used, plus the mapped extension when
                // the mime type has one.
                if (!MimeTypeExtensionMap.ContainsKey(file.MimeType))
                {
                    return file.Title;
                }

                return file.Title + MimeTypeExtensionMap[file.MimeType];
            }

            // Let Export service set the file name.
            return file.OriginalFilename ?? string.Empty;
        }

        /// <summary>
        /// The extension comes from the export mime type in the conversion map when the file's mime
        /// type has an entry, and from the file's own mime type otherwise.
        /// </summary>
        private static string GetConvertedFileName(global::Google.Apis.Drive.v2.Data.File file, string title)
        {
            var extMimeType = MimeTypeConversionMap.ContainsKey(file.MimeType)
                                  ? MimeTypeConversionMap[file.MimeType]
                                  : file.MimeType;

            // Add extension to filename

            return title + extMimeType.GetExtensionFromMimeType();
        }

        /// <summary>
        ///     This removes acls for external domains
        /// </summary>
        private void RemoveInvalidFileOrFolderAcl(InternalDocument file)
        {
            // Keeps entries with no user, and entries whose user's domain is in _allDomains; every
            // other user entry is removed.
            file.AclList = file.AclList
                                .Where(by => by.User == null || _allDomains.Contains(by.User.GetEmailDomainPart())).ToList();
        }

        /// <summary>
        /// Returns false for a key already started in this run, or for a file already in history
        /// that needs no remigration; in that second case an already-migrated result is recorded.
        /// It returns null for files that must be remigrated, over the size threshold or with a
        /// changed hash, and true otherwise. Folders only go through the duplicate check.
        /// </summary>
        private bool? FileWasPreviouslyProcessed(global::Google.Apis.Drive.v2.Data.File file, string exportKey, bool isFolder, string fileChecksum)
        {
            // The key is marked as started before any other check, so it stays marked even when a
            // later check rejects the item.
            if (!fileExportStartedId.Add(exportKey))
            {
                Logger.Debug($"File '{file.Title}' ({exportKey}) is already being processed. NOT continuing");
                return false;
            }

            if (!isFolder)
            {
                if (FileUtils.ForceRemigrationOverSize(_configuration, exportKey, file.FileSize ?? 0))
                {
                    Logger.Debug(
                                 $"Force remigration over configured size. Current file size:{file.FileSize ?? 0}B. ('{exportKey}') "
                                );
                    return null;
                }
            }

            // Check if the file has been previously exported
            if (!isFolder && MigrationHistoryManager.HadHistoryResult(_configuration, _userId, exportKey,
                                                                     out string dbHash))
            {
                // The stored hash, the new fingerprint and the size decide whether a file with
                // history is exported again.
                if (FileUtils.ForceRemigration(_configuration, exportKey, dbHash, fileChecksum,
                                               file.FileSize ?? 0))
                {
                    Logger.Debug(
                                 $@"Force remigration of content changes. FileId:{exportKey} 
->         New Hash:'{fileChecksum}'  
->  Current/DB Hash:'{dbHash}'");
                    return null;
                }

                Logger.Debug($"Skipping {exportKey}. Already had record of export.");
                ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, exportKey, _userId,
                                                     MessageType.FileExport, true, true);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads ACLs through the acting user's service with impersonation. ownerEmail may be
        /// filled in by the reader through ref.
        /// </summary>
        private List<AclItem> GetFileAcls(global::Google.Apis.Drive.v2.Data.File file, ref string ownerEmail, bool supportsTeamDrives)
        {
            Logger.Debug($"Using current user {_userEmail} to get ACLs for {file.Title} ({file.Id}).");
            return _aclReader.ReadAcl(_serviceFactory.Drive(_userEmail, true), file.Id, ref ownerEmail, supportsTeamDrives);
        }

        /// <summary>
        /// ownerEmail must not be null, since its domain part is read. With a file, IsOwnDocument
        /// uses the first owner's IsAuthenticatedUser flag; without one, it is a case-insensitive
        /// match with the acting user's email.
        /// </summary>
        private void SetEmailDetails(InternalDocument internalDocument, global::Google.Apis.Drive.v2.Data.File file, string ownerEmail)
        {
            internalDocument.OwnerEmail = ownerEmail;
            internalDocument.IsOwnDomain = _allDomains.Contains(ownerEmail.GetEmailDomainPart());
            internalDocument.IsOwnDocument = file != null ? file.Owners[0].IsAuthenticatedUser == true :
                                             ownerEmail.Equals(_userEmail, StringComparison.OrdinalIgnoreCase);

            Logger.Debug($@"Identified '{internalDocument.Id}' owner as:{ownerEmail}. IsOwnDomain: {internalDocument.IsOwnDomain} IsOwnDocument: {internalDocument.IsOwnDocument}");
        }

        /// <summary>Picks the known parent folder with the shortest folder path and returns its id and path</summary>
        private void GetFileParentFolderFromTree(global::Google.Apis.Drive.v2.Data.File file, out string owningParentFolderId, out string parentPath)
        {
            // Parents not in _treeFolderIdMap are ignored. Paths are the dictionary keys, so two
            // parents with the same path keep the later id. Example: known parents with paths
            // "A/B" (2 segments) and "C" (1 segment) give "C" and its id.
            owningParentFolderId = null;
            parentPath = null;

            Dictionary<string, string> parentFolders = new Dictionary<string, string>();

            if(file.Parents != null)
            {
                foreach (var parent in file.Parents)
                {
                    if (_treeFolderIdMap.ContainsKey(parent.Id) && parent.Id != Forward.Slash)
                    {
                        parentFolders[_treeFolderIdMap[parent.Id]] = parent.Id;
                    }
                }
            }

            if(parentFolders.Count > 0)
            {
                var contextItem = parentFolders.OrderBy(item => item.Key.Split('/').Length).ToList()[0];
                parentPath = contextItem.Key;
                owningParentFolderId = contextItem.Value;
            }
        }

        /// <summary>
        /// Wraps the inherited overload. Success is counted and the result saved only when that
        /// overload returns true. An exception counts a failure and returns false; otherwise the
        /// result is true, even when the overload returned false.
        /// </summary>
        public bool ProcessInternalDocument(InternalDocument internalDocument)
        {
            try
            {
                var itemResultExport = ItemExporterBase.GetItemResultExport(_configuration, internalDocument.Id, _userId, MessageType.FileExport);

                if (ProcessInternalDocument(_statistics, internalDocument, _user))
                {
                    itemResultExport.Save(true);
                    _statistics.DocumentExportSuccess++;
                }
            }
            catch
            {
                _statistics.DocumentExportFailure++;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Used by the monitor as GetRefreshedFileHash. Only the id, checksum and size are fetched,
        /// and a missing size becomes 0.
        /// </summary>
        public FileHashRefresh GetRefreshedFileMd5(string id)
        {
            var request = _defaultService.Files.Get(id);
            request.Fields = "id,md5Checksum,fileSize";
            var file = request.ExecuteWithRetry(_configuration);

            return new FileHashRefresh { FileSize = file.FileSize ?? 0, Hash = file.Md5Checksum };
        }

        private bool IsDriveRootParent(ParentReference parent)
        {
            // Throws if driveRootId has not been set yet by ExportDocuments.
            return driveRootId.Equals(parent.Id);
        }

        private bool IsMyUser(AclItem acl)
        {
            // Exact, case-sensitive comparison with the acting user's email.
            return _userEmail.Equals(acl.User);
        }
    }
}
