/*
 * Scans one Google Drive export source and saves a report row plus statistics for each item kept.
 * The source is a user's whole drive, a single folder, or a shared drive looked up by name.
 * Process stores the options, sets up validators and runs ProcessItemToScan on a worker task; that
 * opens the statistics database, loads the cached user maps and calls ProcessDriveItem.
 * ProcessDriveItem picks the start folder and the user to impersonate, has ScanFolder walk the
 * folder tree page by page, and for whole-drive scans then runs ScanOrphanedFiles. Two maps keyed
 * by export user are shared across these calls: the root folder title used by report validation,
 * and the set of folders whose subtrees are finished, which stops folders from being scanned
 * twice.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.CsvMapping;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Core.EnvironmentScan.Report;
using mireza.Migration.Core.EnvironmentScan.Statistics.File;
using mireza.Migration.Core.EnvironmentScan.Validation;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Report.EnvironmentScan;
using MelveVia.Grpc.Common.Models;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Requests;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using Permission = Google.Apis.Drive.v2.Data.Permission;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Drive v2 list and permission calls feed the base scanner's filters, validators, statistics
    /// and report writer; the per-user maps are concurrent collections.
    /// </summary>
    public class GoogleDriveEnvironmentScanner : EnvironmentScanner<GoogleDriveEnvironmentScanUnit, GoogleDriveEnvironmentScanUnitCsvMapping>, IEnvironmentScanner
    {
        private readonly Logger logger = LogManager.GetLogger(nameof(GoogleDriveEnvironmentScanner));
        private readonly GoogleServiceFactory factory;
        private readonly GoogleAdminService adminService;
        /// <summary>
        /// Filled together with usersTypeDictionary by LoadCachedUsers before any drive is scanned;
        /// both are passed to GetUserWithRole when a shared drive has to be resolved to a member.
        /// </summary>
        private Dictionary<string, string> usersQuotaDictionary;
        private Dictionary<string, string> usersTypeDictionary;
        private readonly GoogleDriveAclReader googleDriveAclReader;
        /// <summary>
        /// Maps an export user name to the root folder title shown in report rows. It holds an
        /// empty string for whole-drive and shared-drive scans and the folder's title for a
        /// single-folder scan. ReportItemValidator reads it with the indexer, so the entry must
        /// exist before any item is validated.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> exportUserDrivesMap = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// For each export user, the folder IDs whose whole subtree has been scanned; ScanFolder
        /// returns at once for these and ScanOrphanedFiles skips them.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentHashSet<string>> exportUsersProcessedFolders =
                new ConcurrentDictionary<string, ConcurrentHashSet<string>>();

        /// <summary>
        /// Caches permission lists by file ID so an item seen more than once costs only one
        /// permissions call; uses the default cap of 100,000 entries.
        /// </summary>
        private readonly BoundedOrderedCache<IList<Permission>> filePermissionCache = new BoundedOrderedCache<IList<Permission>>();

        /// <summary>
        /// Builds the Drive service factory, the ACL reader and an admin service bound to the
        /// export domain and its admin account.
        /// </summary>
        public GoogleDriveEnvironmentScanner(Configuration configuration, IHtmlFileReportWriter htmlReportWriter,
          IDbAccessCreator dbAccessCreator) : base(configuration, htmlReportWriter, dbAccessCreator)
        {
            factory = new GoogleServiceFactory(configuration);
            googleDriveAclReader = new GoogleDriveAclReader(configuration);
            adminService = GoogleAdminServiceFactory.GetAdminService(configuration, configuration.GoogleExportDomain,
                configuration.GoogleExportAdminName, true);
        }

        /// <summary>
        /// Adds the Drive-specific item validator after the base ones, so ValidateReportItem runs
        /// them all.
        /// </summary>
        protected override void InitValidators()
        {
            base.InitValidators();

            _exchangeScanItemValidators.Add(new GoogleDriveExchangeScanItemValidator());
        }

        /// <summary>
        /// Validates the options, then runs the synchronous scan on the thread pool.
        /// ProcessItemToScan catches its own failures, so the returned task only faults on a null
        /// argument or a validator setup error.
        /// </summary>
        public async Task Process(EnvironmentScanProcessOptions options)
        {
            ThrowIf.Argument.IsNull(options, nameof(options));

            // Must be set before scanning, because ProcessGoogleItem reads
            // Options.ReportOnFilePermissions for every item.
            this.Options = options;

            this.InitValidators();

            await Task.Run(() =>
              this.ProcessItemToScan(options.ItemToScan)
            ).ConfigureAwait(false);
        }

        private void ProcessItemToScan(ItemToScan itemToScan)
        {
            try
            {
                this.logger.Debug("Processing folder {folder}... (user {user})", itemToScan.ExportUserName, itemToScan.Folder);
                // Opens the statistics store keyed by the item's key; the _statistics.Save calls
                // further on write to this store.
                this.InitStatisticsDb(itemToScan.ItemKey.ToString());

                // Loads the user quota and type maps into the fields; the shared-drive branch of
                // ProcessDriveItem needs them.
                this.adminService.LoadCachedUsers("GoogleDriveEnvironmentScanner.Process", out this.usersQuotaDictionary,
                  out this.usersTypeDictionary, null);

                // Scan failures go to HandleGlobalException, while the outer catch only logs
                // failures of the setup steps above.
                try
                {
                    this.ProcessDriveItem(itemToScan);
                }
                catch (Exception ex)
                {
                    this.HandleGlobalException(ex, itemToScan);
                }
            }
            catch (Exception ex)
            {
                this.logger.Error(ex, "ProcessUnion failed");
            }
            finally
            {
                // Statistics are saved whether the scan succeeded or failed.
                _statistics.Save();
            }
        }

        private void ProcessDriveItem(ItemToScan itemToScan)
        {
            try
            {
                // Example: Folder "" or "root" gives a whole-drive scan from "root" followed by
                // the orphan search; Folder "abc" is an item request whose start ID is checked
                // through Files.Get.
                bool isItemRequest = !string.IsNullOrEmpty(itemToScan.Folder) && !"root".Equals(itemToScan.Folder);
                string folderId = string.IsNullOrEmpty(itemToScan.Folder) ? "root" : itemToScan.Folder;

                GoogleDriveScanProcessUserContext scanProcessContext = new GoogleDriveScanProcessUserContext(itemToScan);
                try
                {
                    bool isUnion = false;
                    string exportDriveId = null;
                    string exportUserName = itemToScan.ExportUserName;
                    // Resets the root folder title so ReportItemValidator always finds an entry
                    // for this user.
                    exportUserDrivesMap[itemToScan.ExportUserName] = string.Empty;

                    // For export type TeamDrive, ExportUserName holds a shared drive name. The
                    // drive is looked up as the admin, the scan starts at the drive ID, and calls
                    // impersonate the member returned by GetUserWithRole.
                    if (nameof(UserType.TeamDrive).Equals(itemToScan.ExportType))
                    {
                        DriveService driveService = this.factory.Drive(this._configuration.GoogleExportAdminName);
                        global::Google.Apis.Drive.v2.Data.Drive unionDrive = DriveMigrationBase.FindDriveByName(this._configuration, driveService, itemToScan.ExportUserName);

                        if (unionDrive != null)
                        {
                            exportDriveId = unionDrive.Id;
                            isUnion = true;
                            folderId = unionDrive.Id;
                            exportUserName = DriveMigrationBase.GetUserWithRole(this._configuration, driveService, unionDrive, this.usersQuotaDictionary, this.usersTypeDictionary, out PermissionList listPermissions);
                        }
                        else
                        {
                            // Without a matching shared drive there is no drive ID to scan or user
                            // to impersonate.
                            throw new GoogleExporterException("The union is missing. Can not process this, because none of the exporter user has been added to any union. Impersonate Username: " + itemToScan.ExportUserName);
                        }
                    }

                    // Impersonates either the export user or, for a shared drive, the member
                    // chosen above.
                    DriveService service = this.factory.Drive(exportUserName);

                    if (isItemRequest)
                    {
                        FilesResource.GetRequest getRequest = service.Files.Get(itemToScan.Folder);
                        getRequest.SupportsAllDrives = isUnion;
                        // NotFound is listed with ReturnBehaviour.Null, so a missing folder yields
                        // null here, which the next check turns into an error.
                        global::Google.Apis.Drive.v2.Data.File file = getRequest.ExecuteWithRetry(this._configuration, new List<HttpStatusCode>() { HttpStatusCode.NotFound }, ReturnBehaviour.Null, null, -1, null, ScopeMessageType.Unknown, null, "DriveService.Files.Get");
                        if (file == null)
                        {
                            throw new GoogleExporterException(string.Format("Export folder {0} not found", itemToScan.Folder));
                        }
                        // On a shared drive, a folder found by ID must also belong to that drive;
                        // otherwise the scan stops.
                        if (isUnion && !exportDriveId.Equals(file.DriveId))
                        {
                            throw new GoogleExporterException(string.Format("Export folder {0} not found or do not belong to union", itemToScan.Folder));
                        }

                        folderId = file.Id;
                        // The folder's title becomes the root folder value shown in every report
                        // row for this user.
                        exportUserDrivesMap[itemToScan.ExportUserName] = file.Title;
                    }

                    ScanFolder(service, scanProcessContext, folderId, null, true, isUnion, exportDriveId);
                    // Only a whole-drive scan also looks for parentless items shared into the
                    // drive.
                    if (!isItemRequest)
                    {
                        ScanOrphanedFiles(service, scanProcessContext, true);
                    }
                    // The permission count collected for this user is added to the global total
                    // once, after the whole tree has been scanned.
                    _statistics.Entity.TotalPermissionCount += scanProcessContext.TotalPermissionCount;
                    this.CheckMigrationLimits(scanProcessContext);
                }
                catch (Exception ex)
                {
                    // Marking the context Failed keeps the finally block from overwriting the
                    // status; the exception then reaches the outer catch.
                    scanProcessContext.ScanStatus = ScanProcessUserContextBase.ScanProcessStatus.Failed;
                    throw ex;
                }
                finally
                {
                    // Anything not failed becomes NoData when the context found zero items and
                    // Completed otherwise; one report row is written per user in every case.
                    if (scanProcessContext.ScanStatus != ScanProcessUserContextBase.ScanProcessStatus.Failed)
                    {
                        scanProcessContext.ScanStatus = scanProcessContext.IsZeroItems ? ScanProcessUserContextBase.ScanProcessStatus.NoData : ScanProcessUserContextBase.ScanProcessStatus.Completed;
                    }
                    _htmlReportWriter.WriteSingleUserFileReportRow(scanProcessContext);
                }
            }
            catch (Exception e)
            {
                base.HandleGlobalException(e, itemToScan);
            }
        }

        /// <summary>
        /// Lists the direct children of parentFolderId page by page, handles each item, then
        /// recurses into the subfolders found on that page before fetching the next page.
        /// pathParent is the slash-joined title path and is null at the top. isOwnerScan picks the
        /// export or import page size, and isUnion limits listing to the shared drive unionDriveId.
        /// Recursion depth grows with folder depth.
        /// </summary>
        internal void ScanFolder(DriveService service, GoogleDriveScanProcessUserContext context,
            string parentFolderId, string pathParent, bool isOwnerScan, bool isUnion, string unionDriveId)
        {
            // Folders are marked finished only after their subtree returns to the calling loop, so
            // a folder reached again through another parent or the orphan scan is skipped here.
            if (exportUsersProcessedFolders.ContainsKey(context.ExportName) && exportUsersProcessedFolders[context.ExportName].Contains(parentFolderId))
            {
                logger.Debug("Parent Folder {ParentFolderId} has been already processed for the user {ExportUserName}", parentFolderId, pathParent);
                return;
            }

            // The "root" label is used only in log output.
            string parentPath = string.IsNullOrEmpty(pathParent) ? "root" : pathParent;

            FilesResource.ListRequest request = service.Files.List();
            request.MaxResults = isOwnerScan ? _configuration.ExportGoogleDriveMaxItems : _configuration.ImportGoogleDriveMaxItems;
            // Folders come first within a page, then items by title.
            request.OrderBy = "folder,title";
            request.SupportsAllDrives = isUnion;
            request.IncludeItemsFromAllDrives = isUnion;
            // A shared-drive scan lists only that drive's corpus; other scans list across all
            // drives.
            request.Corpora = isUnion ? "drive" : "allDrives";
            request.DriveId = isUnion ? unionDriveId : null;
            // Only the fields in this mask are filled in on the returned file objects.
            request.Fields = "nextPageToken,items(id,title,mimeType,parents(id),createdDate,fileSize,modifiedDate,labels(trashed,hidden))";
            // The query already excludes trashed items; the Labels check in the loop is a second
            // guard.
            request.Q = string.Format("trashed=false and '{0}' in parents", parentFolderId);
            this.logger.Debug("START parent path: {ParentPath} with request.Q: {Q}", parentPath, request.Q);

            // Pages repeat while the API returns a next-page token; a null result ends the loop.
            do
            {
                FileList filesResult = request.ExecuteWithRetry(_configuration);

                if (filesResult != null)
                {
                    // The token is stored before the items are handled, so the next iteration
                    // fetches the following page.
                    request.PageToken = filesResult.NextPageToken;

                    if (filesResult.Items?.Any() == true)
                    {
                        // Holds only this page's subfolders, mapping folder ID to path; TryAdd
                        // ignores an ID repeated within the page.
                        ConcurrentDictionary<string, string> subFolders = new ConcurrentDictionary<string, string>();
                        this.logger.Debug("Found {FilesFolders} items for the parent path: {ParentPath}, parentFolderId {ParentFolderId}", filesResult.Items.Count, parentPath, parentFolderId);
                        foreach (global::Google.Apis.Drive.v2.Data.File file in filesResult.Items)
                        {
                            try
                            {
                                if (file.Labels?.Trashed == true)
                                {
                                    continue;
                                }
                                bool isFolder = Defaults.FolderMimeType.Equals(file.MimeType);

                                string mimeType = file.MimeType;

                                // Example: pathParent "Projects" and title "plan.docx" give
                                // "Projects/plan.docx"; with a null pathParent the path is just
                                // "plan.docx".
                                string filePath = GetPathForItem(pathParent, file);

                                bool continueProcessing = true;

                                // Filter files
                                if (!isFolder)
                                {
                                    // Files go through the filter, which also updates the file
                                    // counters. Folders skip it, so every folder is counted and
                                    // reported.
                                    continueProcessing = IsDocumentFilteredAndNoStatistics(context, file, isFolder, isUnion);
                                }

                                if (isFolder)
                                {
                                    subFolders.TryAdd(file.Id, filePath);
                                    IncrementFolderCounter(context, file);
                                }

                                if (continueProcessing)
                                {
                                    ProcessGoogleItem(service, context, parentFolderId, pathParent, isUnion, file, isFolder, filePath);
                                }

                                // Statistics are saved after each item, so progress is stored even
                                // if a later item fails.
                                _statistics.Save();
                            }
                            catch (OperationCanceledException)
                            {
                                // Cancellation ends the scan. Any other per-item failure is logged
                                // and recorded as an error, and the rest of the page continues.
                                throw;
                            }
                            catch (Exception ex)
                            {
                                logger.Warn(ex, "ProcessDriveItem > Google Drive exception. Item process failed for {FileId}: {ErrorMessage}", file?.Id, ex.GetFlattenedMessage());
                                this.AddError(context?.ExportName, $"FileId {file?.Id} Google Drive exception. Item process failed.", true);
                            }
                        }

                        foreach (string subFolder in subFolders.Keys)
                        {
                            this.ScanFolder(service, context, subFolder, subFolders[subFolder], isOwnerScan, isUnion, unionDriveId);
                            // A folder is marked finished only after its whole subtree has been
                            // scanned.
                            this.IncrementProcessedFolders(context, subFolder);
                        }
                    }
                }
                else
                {
                    // A null result clears the token and ends paging.
                    request.PageToken = null;
                }
            }
            while (!string.IsNullOrEmpty(request.PageToken));

        }

        /// <summary>
        /// Builds one report row for a file or folder and saves it. When permission reporting is
        /// on, the permissions are fetched (through the cache) and used for the owner, the
        /// validation, the external flags and the role counts. isSharedDrive selects "organizer"
        /// instead of "owner" as the owning role.
        /// </summary>
        private void ProcessGoogleItem(DriveService service, GoogleDriveScanProcessUserContext context, string parentFolderId, string pathParent, bool isSharedDrive, global::Google.Apis.Drive.v2.Data.File file, bool isFolder, string filePath)
        {

            IList<Permission> driveItemPermissions = null;
            if (base.Options.ReportOnFilePermissions)
            {
                driveItemPermissions = this.GetPermissions(service, file, isSharedDrive);
            }

            ScanItemValidationResult validationResult = this.ReportItemValidator(file, context, filePath, driveItemPermissions);

            string fileOwner = string.Empty;
            if (driveItemPermissions != null && driveItemPermissions.Any())
            {
                // Takes the email of the first permission with the owning role. It stays empty
                // when no permissions were fetched and becomes null when none has that role.
                fileOwner = driveItemPermissions.FirstOrDefault(x => x.Role.Equals(isSharedDrive ? "organizer" : "owner"))?.EmailAddress;
            }

            // The role counters start at zero and are filled only by GetPermissionCount. PathDepth
            // uses the folder's own path but a file's parent path, so a folder and the files
            // directly in it are measured on the same path.
            GoogleDriveEnvironmentScanUnit report = new GoogleDriveEnvironmentScanUnit(validationResult)
            {
                UserId = context.ExportName,
                Owner = fileOwner,
                Id = file.Id,
                Name = file.Title,
                Size = (!isFolder) ? file.FileSize ?? 0 : 0,
                ParentId = parentFolderId,
                ParentIds = file.Parents?.Select(x => x.Id).ToList(),
                Path = filePath,
                MimeType = file.MimeType,
                IsFolder = isFolder,
                Organizers = 0,
                Owners = 0,
                Readers = 0,
                Writers = 0,
                Commenters = 0,
                PathDepth = isFolder ? base.ExtractPathDeep(filePath) : base.ExtractPathDeep(pathParent),
                IsSharedDrive = isSharedDrive,
                DateCreated = file.CreatedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                DateModified = file.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime
            };

            // External-sharing flags and role counts are set only when permissions were fetched;
            // otherwise they keep their defaults.
            if (base.Options.ReportOnFilePermissions)
            {
                this.GetSecurityDetails(context, isFolder, driveItemPermissions, report);

                this.GetPermissionCount(context, driveItemPermissions, report);
            }

            this.SaveUnitReport(report);
        }

        /// <summary>
        /// Joins the parent path and the item title with "/". For Exchange WS imports, slashes in
        /// the title are first changed to "-" on the file object itself, so later reads of
        /// file.Title see the changed name. Example: "Q1/Q2" becomes "Q1-Q2".
        /// </summary>
        private string GetPathForItem(string pathParent, global::Google.Apis.Drive.v2.Data.File file)
        {
            if (_configuration.IsExchangeWsImport())
            {
                file.Title = string.IsNullOrEmpty(file.Title) ? file.Title : file.Title.Replace('/', '-');
            }
            string filePath = pathParent;
            if (!string.IsNullOrEmpty(filePath))
            {
                filePath += @"/";
            }

            filePath += file.Title;
            return filePath;
        }

        /// <summary>
        /// The per-user folder count grows only the first time a folder ID is added to the
        /// statistics, while TotalFolderCount grows on every sighting.
        /// </summary>
        private void IncrementFolderCounter(GoogleDriveScanProcessUserContext context, global::Google.Apis.Drive.v2.Data.File folder)
        {
            if (_statistics.AddUniqueFolder(folder.Id))
            {
                context.UserFoldersCount++;
            }

            _statistics.Entity.TotalFolderCount++;
        }

        /// <summary>
        /// Returns true when a file passes the document rules, has a migratable MIME type and, for
        /// Exchange WS or cloud storage imports outside a shared drive, is owned by the user. It
        /// also updates the statistics: total size on every call, file counts once per unique ID,
        /// and skip counts for rejected files.
        /// </summary>
        private bool IsDocumentFilteredAndNoStatistics(GoogleDriveScanProcessUserContext context, global::Google.Apis.Drive.v2.Data.File file, bool isFolder,
          bool isUnion)
        {
            string fileExtension = StringUtil.GetExtensionSafe(file.Title);

            DocumentFilterModel documentFilterModel = new DocumentFilterModel
            {
                Created = file.CreatedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                Extension = fileExtension,
                IsFolder = isFolder,
                LastModified = file.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                MessageId = GetMessageId(file.Id, context.ExportName),
                MimeType = StringUtil.GetMimeTypeFromExtension(fileExtension),
                Title = file.Title,
                UserId = context.ExportName,
            };

            var filterModel = CheckDocumentRules(documentFilterModel);

            // The document rules and the platform's unmigratable-type check must both pass.
            var isFilterModelValid = filterModel && !MimeTypesHelper.IsUnmigratableGoogleMimeTypes(file.MimeType, _configuration.MigrationPlatformImport);
            // Added for every file that reaches this point, including repeats and files that are
            // then skipped.
            _statistics.Entity.TotalFileSize += file.FileSize.GetValueOrDefault();

            if (isFilterModelValid)
            {
                // For these imports outside a shared drive, a file not owned by the user is
                // dropped without touching the skip counters.
                if ((_configuration.IsExchangeWsImport() || _configuration.IsCloudStorageImport()) && !isUnion &&
                  !(file.OwnedByMe.HasValue && file.OwnedByMe.Value))
                {
                    isFilterModelValid = false;
                    this.logger.Debug("IsDocumentFilteredAndNoStatistics - No updating statistics {ItemId} {ExchangeWsImport} {Union} {ExportType}",
                        file.Id, _configuration.IsExchangeWsImport(), isUnion, file.OwnedByMe.GetValueOrDefault());
                    return false;
                }

                // AddUniqueFile returns false for an ID seen before; the file is still reported,
                // but its size and count are added once.
                if (_statistics.AddUniqueFile(file.Id, file.FileSize.GetValueOrDefault()))
                {
                    context.UserFilesCount++;
                    context.TotalFileSize += file.FileSize.GetValueOrDefault();
                    _statistics.Entity.TotalFileCount++;
                }

                return true;
            }

            // A rejected file raises both the skipped count and the total file count.
            _statistics.Entity.TotalSkippedFileCount++;
            _statistics.Entity.TotalFileCount++;
            context.TotalSkippedFilesCount++;
            // Always false at this point.
            return isFilterModelValid;
        }

        /// <summary>
        /// Flags the report row and raises the per-user and global counters for external sharing
        /// and external ownership. An externally owned permission always also counts as shared
        /// externally, because both checks require a domain other than the export domain.
        /// TotalExternalPermissionCount grows once per item, not once per permission.
        /// </summary>
        private void GetSecurityDetails(GoogleDriveScanProcessUserContext context, bool isFolder, IList<Permission> permissions,
          GoogleDriveEnvironmentScanUnit report)
        {
            if (IsSharedExternallyPermissions(permissions))
            {
                report.SharedExternally = true;
                context.SharedExternally++;

                if (isFolder)
                {
                    _statistics.Entity.FolderCountSharedExternally++;
                }
                else
                {
                    _statistics.Entity.FileCountSharedExternally++;
                }
            }

            if (this.IsOwnedExternallyPermissions(permissions))
            {
                report.OwnedExternally = true;
                context.OwnedExternally++;

                if (isFolder)
                {
                    _statistics.Entity.FolderCountOwnedExternally++;
                }
                else
                {
                    _statistics.Entity.FileCountOwnedExternally++;
                }
            }

            if (report.SharedExternally || report.OwnedExternally)
            {
                _statistics.Entity.TotalExternalPermissionCount++;
            }
        }

        /// <summary>
        /// Returns cached permissions when present; otherwise calls Permissions.List and caches a
        /// non-null item list. A call that yields no list returns null and is not cached, so it is
        /// tried again the next time the item comes up.
        /// </summary>
        private IList<Permission> GetPermissions(DriveService service, global::Google.Apis.Drive.v2.Data.File file, bool isSharedDrive)
        {
            IList<Permission> permissions = null;

            if (filePermissionCache.ContainsKey(file.Id))
            {
                permissions = filePermissionCache.Get(file.Id);
            }
            else
            {
                PermissionsResource.ListRequest request = service.Permissions.List(file.Id);
                request.SupportsAllDrives = isSharedDrive;
                PermissionList pressult = request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, null,
                    ScopeMessageType.Unknown, null, "DriveService.Permissions.List");

                if (pressult != null && pressult.Items != null)
                {
                    permissions = pressult.Items;
                    filePermissionCache.Put(file.Id, permissions);
                }

            }

            return permissions;
        }

        /// <summary>
        /// Counts permissions by role into the report and adds each counted one to the user's
        /// TotalPermissionCount; roles other than the five listed are not counted.
        /// </summary>
        private void GetPermissionCount(GoogleDriveScanProcessUserContext context, IList<Permission> permissions, GoogleDriveEnvironmentScanUnit report)
        {
            if (permissions != null)
                foreach (Permission p in permissions)
                {
                    // Example: role "reader" with additional role "commenter" is counted only as a
                    // commenter. Role is overwritten on the Permission object, which may be the
                    // one held in the cache.
                    if (p.AdditionalRoles != null && p.AdditionalRoles.Contains("commenter"))
                    {
                        p.Role = "commenter";
                    }

                    bool added = true;
                    switch (p.Role)
                    {
                        case "commenter":
                            report.Commenters++;
                            break;
                        case "owner":
                            report.Owners++;
                            break;
                        case "reader":
                            report.Readers++;
                            break;
                        case "writer":
                            report.Writers++;
                            break;
                        case "organizer":
                            report.Organizers++;
                            break;
                        default:
                            added = false;
                            break;
                    }

                    if (added)
                    {
                        context.TotalPermissionCount++;
                    }
                }
        }

        /// <summary>
        /// Creates the user's set on first use; if TryAdd loses a race, the indexer still returns
        /// whichever set was stored.
        /// </summary>
        private void IncrementProcessedFolders(GoogleDriveScanProcessUserContext context, string id)
        {
            if (!exportUsersProcessedFolders.ContainsKey(context.ExportName))
            {
                exportUsersProcessedFolders.TryAdd(context.ExportName, new ConcurrentHashSet<string>());
            }
            exportUsersProcessedFolders[context.ExportName].Add(id);
        }

        /// <summary>
        /// Lists items that match sharedWithMe and have the export user among the owners, collects
        /// them once per ID, then handles those with no parents. Parentless folders are scanned as
        /// new roots with their title as path; parentless files are filtered and reported directly.
        /// This runs after ScanFolder, so it depends on the processed-folder set to skip finished
        /// folders.
        /// </summary>
        internal void ScanOrphanedFiles(DriveService service, GoogleDriveScanProcessUserContext context,
          bool isOwnerScan)
        {
            FilesResource.ListRequest request = service.Files.List();
            request.MaxResults = isOwnerScan ? _configuration.ExportGoogleDriveMaxItems : _configuration.ImportGoogleDriveMaxItems;
            request.Fields = "nextPageToken,items(id,title,mimeType,parents(id),createdDate,fileSize,modifiedDate,labels(trashed))";
            // The export name is HTML-encoded before it goes inside the quoted query value.
            request.Q = string.Format("trashed=false and sharedWithMe = true and '{0}' in owners", HttpUtility.HtmlEncode(context.ExportName));
            this.logger.Debug("Searching for orphaned files... with request.Q {Q}", request.Q);

            Dictionary<string, global::Google.Apis.Drive.v2.Data.File> orphanFiles = new Dictionary<string, global::Google.Apis.Drive.v2.Data.File>();

            FileList filesResult;
            do
            {
                filesResult = request.ExecuteWithRetry(_configuration);

                if (filesResult != null)
                {
                    request.PageToken = filesResult.NextPageToken;
                    if (filesResult.Items?.Any() == true)
                    {
                        foreach (global::Google.Apis.Drive.v2.Data.File file in filesResult.Items)
                        {
                            // Skips items whose ID is a folder already scanned for this user.
                            if (exportUsersProcessedFolders.ContainsKey(context.ExportName) && exportUsersProcessedFolders[context.ExportName].Contains(file.Id))
                            {
                                continue;
                            }

                            // Removes repeats across pages and application data items.
                            if (orphanFiles.ContainsKey(file.Id) || file.AppDataContents == true)
                            {
                                continue;
                            }
                            if (file.Labels?.Trashed == true || file.Labels?.Trashed == true)
                            {
                                continue;
                            }

                            // These files never pass through GetPathForItem, so the same title
                            // rewrite for Exchange WS imports is done here.
                            if (_configuration.IsExchangeWsImport())
                            {
                                file.Title = string.IsNullOrEmpty(file.Title) ? file.Title : file.Title.Replace('/', '-');
                            }

                            orphanFiles.Add(file.Id, file);
                        }
                    }
                }
                else
                {
                    request.PageToken = null;
                }
            }
            while (!string.IsNullOrEmpty(request.PageToken));

            {
                Dictionary<string, string> orphanFolders = new Dictionary<string, string>();

                foreach (global::Google.Apis.Drive.v2.Data.File file in orphanFiles.Values)
                {
                    // Only items without parents are handled; items with any parent are ignored
                    // here.
                    if ((file.Parents?.Count ?? 0) == 0)
                    {
                        if (Defaults.FolderMimeType.Equals(file.MimeType))
                        {
                            orphanFolders[file.Id] = file.Title;
                            _statistics.Entity.OrphanedFoldersCount++;
                        }
                        else
                        {
                            var added = this.IsDocumentFilteredAndNoStatistics(context, file, false, false);
                            if (added)
                            {
                                // An orphaned file has empty parent ID and parent path, and its
                                // path is its title alone.
                                this.ProcessGoogleItem(service, context, string.Empty, string.Empty, false, file, false, file.Title);
                            }
                        }
                    }
                }

                foreach (string orphanFolderId in orphanFolders.Keys)
                {
                    // Each orphaned folder is scanned outside shared-drive mode, with its title as
                    // the starting path.
                    this.ScanFolder(service, context, orphanFolderId, orphanFolders[orphanFolderId], isOwnerScan, false, null);
                }
            }
        }

        /// <summary>
        /// True when any permission is an external owner; a null list gives false.
        /// </summary>
        private bool IsOwnedExternallyPermissions(IList<Permission> permissions)
        {
            bool ownedExternally = false;
            if (permissions != null)
            {
                ownedExternally = permissions.Any(pf => IsOwnedExternallyPermissions(pf));
            }

            return ownedExternally;
        }

        /// <summary>
        /// True when any permission is external; a null list gives false.
        /// </summary>
        private bool IsSharedExternallyPermissions(IList<Permission> permissions)
        {
            bool isShared = false;
            if (permissions != null)
            {
                isShared = permissions.Any(p => IsSharedExternallyPermissions(p));
            }

            return isShared;
        }

        /// <summary>
        /// Builds the DriveReportItem the validators need and returns their result. RootFolder is
        /// read with the indexer, so exportUserDrivesMap must hold an entry for context.ExportName.
        /// External sharing is false when permissions were not fetched.
        /// </summary>
        private ScanItemValidationResult ReportItemValidator(global::Google.Apis.Drive.v2.Data.File file,
             GoogleDriveScanProcessUserContext context,
             string filePath,
             IList<Permission> permissions
        )
        {
            DriveReportItem driveReportItem = new DriveReportItem
            {
                ExportUserName = context.ExportName,
                ImportUserName = context.ImportName,
                ItemName = file.Title,
                Path = filePath,
                RootFolder = exportUserDrivesMap[context.ExportName],
                IsFolder = Defaults.FolderMimeType.Equals(file.MimeType),
                ImportType = context.ImportType,
                ParentIds = file.Parents?.Select(x => x.Id).ToList(),
                IsGoogleDocument = MimeTypesHelper.GoogleMimeTypes.Contains(file.MimeType),
                IsMigratable = !MimeTypesHelper.IsUnmigratableGoogleMimeTypes(file.MimeType, _configuration.MigrationPlatformImport),
                IsExternallyShared = this.IsSharedExternallyPermissions(permissions),
                Size = file.FileSize ?? 0,
                Created = file.CreatedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime,
                Updated = file.ModifiedDateDateTimeOffset?.UtcDateTime ?? DateTimeUtility.EpochTime
            };

            ScanItemValidationResult validationResult = ValidateReportItem(driveReportItem);
            return validationResult;
        }

        /// <summary>
        /// Explicit interface member that just calls the base cleanup.
        /// </summary>
        void IEnvironmentScanner.CleanUp()
        {
            base.CleanUp();
        }

        /// <summary>
        /// string.Equals returns false for a null Domain, so a permission without a domain also
        /// counts as external.
        /// </summary>
        private bool IsSharedExternallyPermissions(Permission pf)
        {
            // A permission counts as external when its domain differs from the export domain.
            return !_configuration.ExportDomain.Equals(pf.Domain);
        }

        /// <summary>
        /// A permission counts only when it has the owner role and its domain differs from the
        /// export domain.
        /// </summary>
        private bool IsOwnedExternallyPermissions(Permission pf)
        {
            return "owner".Equals(pf.Role) && !_configuration.ExportDomain.Equals(pf.Domain);
        }

        /// <summary>
        /// Insertion-ordered cache with a fixed entry limit, each call guarded by one lock. When
        /// full it drops the oldest insertion; Get does not change the order, so eviction follows
        /// insertion age, not use.
        /// </summary>
        internal sealed class BoundedOrderedCache<T> : IDisposable
        {
            private readonly int maxKeysToStore;
            private readonly OrderedDictionary cacheDictionary = new OrderedDictionary();
            private readonly object lockObject = new object();

            public BoundedOrderedCache(int val = 100_000)
            {
                maxKeysToStore = val;
            }

            /// <summary>
            /// Disposing only clears the entries.
            /// </summary>
            public void Dispose()
            {
                lock (lockObject)
                {
                    cacheDictionary.Clear();
                }
            }

            public void Put(string key, T val)
            {
                lock (lockObject)
                {
                    // Example with a limit of 3: after keys a, b and c, putting d removes a. The
                    // check runs before the key lookup, so putting an existing key when full also
                    // removes the oldest entry.
                    if (cacheDictionary.Count >= maxKeysToStore)
                    {
                        cacheDictionary.RemoveAt(0);
                    }
                    // A new key is added at the end; an existing key gets its value replaced and
                    // keeps its position.
                    cacheDictionary[key] = val;
                }
            }

            public bool ContainsKey(string key)
            {
                lock (lockObject)
                {
                    return cacheDictionary.Contains(key);
                }
            }

            public T Get(string key)
            {
                lock (lockObject)
                {
                    // OrderedDictionary returns null for a missing key, so GetPermissions checks
                    // ContainsKey before calling this.
                    return (T)cacheDictionary[key];
                }
            }
        }
    }
}
