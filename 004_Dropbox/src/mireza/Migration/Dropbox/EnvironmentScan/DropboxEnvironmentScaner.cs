/*
 * Scans Dropbox accounts to report what a migration would move. For each requested user it walks
 * folders and files through a reader from the service factory, saves one report unit per accepted
 * folder and per first-seen file, and adds counts, sizes and permission totals into fields that
 * all user threads share. Process stores the options and runs ProcessItems on a pool thread, which
 * handles users in parallel. ProcessUser handles the chosen root folder, then
 * ProcessListFolderEntryFolderChildrenRecursively walks its children page by page, and ownership
 * and team-folder checks decide which entries each user's scan records. Reports are generated once
 * the user loop ends, however it ends, and GetScanEnvironmentFileReport adds the team-folder
 * totals to the base report data.
 */
namespace mireza.Migration.Dropbox.EnvironmentScan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Common;
    using Core;
    using Core.EnvironmentScan;
    using Core.EnvironmentScan.CsvMapping;
    using Core.EnvironmentScan.Dropbox;
    using Core.EnvironmentScan.Validation;

    using Interfaces;

    using Models.V2;
    using Models.V2.DropboxListFolder;
    using Models.V2.DropboxListMembers;

    using NLog;

    using Report.EnvironmentScan;

    /// <summary>
    /// Dropbox Environment Scanner
    /// </summary>
    /// <seealso cref="EnvironmentScanner" />
    public class DropboxEnvironmentScaner
        : EnvironmentScanner<DropboxEnvironmentScanUnit, DropboxEnvironmentScanUnitCsvMapping>,
            IEnvironmentScanner
    {
        /// <summary>
        /// The logger
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger("DropboxEnvironmentScaner");

        /// <summary>
        /// The unique directories lock
        /// </summary>
        private readonly object _uniqueDirectoriesLock = new object();

        /// <summary>
        /// The team folder file size lock
        /// </summary>
        private readonly object _teamFolderFileSizeLock = new object();

        /// <summary>
        /// The total folder file count inside team folders
        /// </summary>
        private long _totalFolderFileCountInsideTeamFolders;

        /// <summary>
        /// The total folder file size inside team folders
        /// </summary>
        private long _totalFolderFileSizeInsideTeamFolders;

        /// <summary>
        /// The total team folders count
        /// </summary>
        private long _totalTeamFoldersCount;

        /// <summary>
        /// The dropbox service factory
        /// </summary>
        private IDropboxServiceFactory dropboxServiceFactory;

        /// <summary>
        /// The scan start date time
        /// </summary>
        private DateTime _scanStartDateTime;

        /// <summary>
        /// The token types
        /// </summary>
        private Dictionary<DropboxTokenType, string> tokenTypes = new Dictionary<DropboxTokenType, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DropboxEnvironmentScaner" /> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="dropboxServiceFactory">The dropbox service factory.</param>
        /// <param name="htmlReportWriter">The HTML report writer.</param>
        public DropboxEnvironmentScaner(
            Configuration configuration,
            IDropboxServiceFactory dropboxServiceFactory,
            IHtmlFileReportWriter htmlReportWriter)
            : base(configuration, htmlReportWriter)
        {
            this.dropboxServiceFactory = dropboxServiceFactory;
            // The map is keyed by token type. The constructor stores the configured team member
            // file access token under FileAccess, and Dispose empties the map.
            tokenTypes.Add(DropboxTokenType.FileAccess, configuration.DropboxTeamMemberFileAccessTokenExport);

            // The external shared link validator goes into the base class's list of Exchange item
            // validators only when the configured import target is Exchange Online.
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.ExchangeOnline)
            {
                this._exchangeScanItemValidators.Add(new DropboxExtenalSharedLinkValidator());
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public override void Dispose()
        {
            // The token map is emptied before the base class releases its own resources. The null
            // check lets a repeated Dispose call run without failing.
            if (this.tokenTypes != null)
            {
                this.tokenTypes.Clear();
            }


            base.Dispose();
        }

        /// <summary>
        /// Gets the file report.
        /// </summary>
        /// <returns></returns>
        public override FileReportDataBase GetScanEnvironmentFileReport()
        {
            // The base report data is wrapped, and the three team totals gathered during the scan
            // are added to it. If this runs while a scan is still going, the values cover only the
            // work done so far.
            var reportData = new DropboxReportAnalysisData(base.GetScanEnvironmentFileReport())
                {
                    TeamFoldersCount = _totalTeamFoldersCount,
                    TeamFilesSize = _totalFolderFileSizeInsideTeamFolders,
                    TeamFilesCount = _totalFolderFileCountInsideTeamFolders
                };

            return reportData;
        }

        /// <summary>
        /// Processes the specified options.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns></returns>
        public async Task Process(BaseScanEnvironmentOptions options)
        {
            // Passing CancellationToken.None means a run started through this overload can't be
            // cancelled.
            await this.Process(options, CancellationToken.None);
        }

        /// <summary>
        /// Processes the specified options.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task Process(BaseScanEnvironmentOptions options, CancellationToken cancellationToken)
        {
            // Options, parallel options, token and output folder must be stored before
            // ProcessItems starts, because it and every recursive step read these fields rather
            // than parameters.
            this.Options = options;
            this.SetupParallelOptions(options.MaxThreads, cancellationToken);
            this._cancellationToken = cancellationToken;
            this._outputFolder = options.OutputFolderPath;

            // With an empty item list nothing runs. The start time stays unset, and no reports are
            // generated, since GenerateReports is called only from ProcessItems.
            if (options.ItemsToScan.Any())
            {
                this._scanStartDateTime = DateTime.Now;
                // If the token is already cancelled when Task.Run is called, ProcessItems never
                // starts and the await throws. Otherwise the blocking parallel loop runs on a pool
                // thread, off the caller's thread.
                await Task.Run(() => this.ProcessItems(options.ItemsToScan), this._cancellationToken);
            }
        }

        /// <summary>
        /// Processes the items.
        /// </summary>
        /// <param name="itemsToScan">The items to scan.</param>
        private void ProcessItems(List<ItemToScan> itemsToScan)
        {
            try
            {
                this._logger.Debug("Processing users");
                // Users are scanned in parallel under the limits set by SetupParallelOptions. Each
                // user's failures are caught inside the body, so one bad account adds a ScanError
                // and the other users still run.
                Parallel.ForEach(
                    itemsToScan,
                    this._scanParallelOptions,
                    (item, state) =>
                        {
                            // Cancellation is checked before each user starts, and again at every
                            // folder level and every file during that user's scan.
                            this._cancellationToken.ThrowIfCancellationRequested();

                            this._logger.Debug("Processing for user {0} {1}", item.ExportUserName, item.Folder);

                            // A reader is requested from the factory for each item, built from the
                            // configuration, the flag true and the export user name. It serves
                            // only that item's scan.
                            var dropboxTeamInitArgs = new DropboxServiceInitArgs(
                                this._configuration,
                                true,
                                item.ExportUserName);
                            IDropboxServiceReader serviceReader =
                                this.dropboxServiceFactory.CreateServiceReader(dropboxTeamInitArgs);

                            try
                            {
                                this._logger.Debug("Setting up user {UserId}", item.ExportUserName);
                                // The reader is set up for the export user before any listing
                                // call. The member ids it then exposes are used by the ownership
                                // checks.
                                serviceReader.SetUp(item.ExportUserName);

                                this.ProcessUser(serviceReader, item);

                                // The completion event fires only when the user's scan returns
                                // normally. A failed user gets a ScanError instead.
                                this.ItemScanCompletedFire(item);
                            }
                            catch (OperationCanceledException)
                            {
                                // Cancellation is rethrown so it ends the run instead of being
                                // recorded as one more user error.
                                throw;
                            }
                            catch (Exception exc)
                            {
                                this._logger.Warn(exc, "Error on scan of item");

                                // The error text carries the user name and the exception message.
                                // The full exception goes only to the log.
                                this.AddError(
                                    new ScanError(item.ExportUserName,
                                        "Error on scanning user: " + item.ExportUserName + "\nError: " + exc.Message
                                                                  + "\nPlease check log for more information"));
                            }
                        });
            }

            catch (OperationCanceledException)
            {
                // Cancellation leaving the parallel loop as an OperationCanceledException is
                // rethrown, after the finally block has run.
                throw;
            }
            catch (Exception exc)
            {
                // Any other exception from the loop is logged and swallowed, so Process completes
                // normally even though some users may not have been scanned.
                this._logger.Error(exc, "Unknown error on scanning users");
            }
            finally
            {
                // Reports are generated on success, on failure and on cancellation alike, so
                // partial results are always written.
                this.GenerateReports();
            }
        }

        /// <summary>
        /// Processes the user.
        /// </summary>
        /// <param name="serviceReader">The service reader.</param>
        /// <param name="itemToScan">The item to scan.</param>
        private void ProcessUser(IDropboxServiceReader serviceReader, ItemToScan itemToScan)
        {
            // This per-user context gathers the user's folder, file, size, permission and skip
            // counters across the whole recursive walk. The same instance is passed to every child
            // folder and file context.
            var scanProcessUserContext = new ScanProcessUserContextBase(
                itemToScan.ExportUserName,
                itemToScan.Folder,
                string.Empty,
                itemToScan.ImportType);
            // An empty Folder means the user's whole account is scanned, and the report shows the
            // My files text as its root.
            scanProcessUserContext.RootFolder = string.IsNullOrEmpty(itemToScan.Folder)
                                                    ? Resources.TextMyFiles
                                                    : itemToScan.Folder;

            var scanContext = new UserScanContext();
            scanContext.SetReader(serviceReader);
            scanContext.SetFolder(itemToScan.Folder);
            scanContext.SetContext(scanProcessUserContext);
            // An empty cursor starts a fresh listing. Later pages of the same folder reuse this
            // context with the cursor returned by the previous page.
            scanContext.SetCursor(string.Empty);
            // The root starts as not a team folder. ProcessRootFolder may set the team flags from
            // the folder's sharing metadata.
            scanContext.SetTeamFolder(false);
            // The admin flag is true only for the user configured as team folder owner. Only that
            // user's scan records team folders and the files inside them.
            scanContext.SetAdmin(this.GetOneFilePermissionIndicator(itemToScan.ExportUserName));
            scanContext.SetItem(itemToScan);

            // Children are walked only when the root was accepted. For a whole-account scan
            // ProcessRootFolder always returns true without saving a unit for the root.
            if (this.ProcessRootFolder(scanContext))
            {
                this.ProcessListFolderEntryFolderChildrenRecursively(scanContext);
            }

            // The Office 365 limit flag is taken from the user context only after the whole tree
            // has been walked, so it reflects every counted item.
            this.InitOffice365LimitFlag(scanProcessUserContext.IsOffice365LimitMet);
            // Each user gets one report row, even when the root folder failed or was skipped; the
            // counters are then left at whatever was reached.
            this._htmlReportWriter.WriteSingleUserFileReportRow(scanProcessUserContext);
        }

        /// <summary>
        /// Processes the root folder of the item to scan.
        /// </summary>
        /// <param name="scanContext">The user scan context.</param>
        /// <returns><c>true</c> if the children of the folder should be scanned; otherwise, <c>false</c>.</returns>
        private bool ProcessRootFolder(UserScanContext scanContext)
        {
            // The default is true, so an empty Folder skips every step below and the caller goes
            // straight to listing the account root.
            var isfldProcessed = true;
            var itemToScan = scanContext.GetItem();
            if (!string.IsNullOrEmpty(itemToScan.Folder))
            {
                try
                {
                    this._logger.Debug($"folder {itemToScan.Folder} write starts");
                    var dropboxServiceReader = scanContext.GetReader();
                    // Metadata for the chosen root folder is fetched by path with the flags true,
                    // true and no further argument. Its SharingInfo decides which shared-folder
                    // metadata is looked up next.
                    ListFolderEntry folderEntry =
                        dropboxServiceReader.GetMetadata(itemToScan.Folder, true, true, null);
                    DropboxFolderMetadata folderMetadata = null;
                    if (folderEntry.SharingInfo != null)
                    {
                        // A SharedFolderId means the root itself is a shared folder. Its id
                        // becomes the parent id for the root unit and for the files listed
                        // directly under it.
                        if (!string.IsNullOrEmpty(folderEntry.SharingInfo.SharedFolderId))
                        {
                            folderMetadata = dropboxServiceReader.GetFolderMetadata(
                                folderEntry.SharingInfo.SharedFolderId,
                                dropboxServiceReader.AdminTeamMemberId);
                            scanContext.SetParentId(folderEntry.SharingInfo.SharedFolderId);
                        }
                        else if (!string.IsNullOrEmpty(folderEntry.SharingInfo.ParentSharedFolderId))
                        {
                            folderMetadata = dropboxServiceReader.GetFolderMetadata(
                                folderEntry.SharingInfo.ParentSharedFolderId,
                                dropboxServiceReader.AdminTeamMemberId);
                        }
                    }

                    bool isProcessFolder = false;
                    // A folder with no sharing info belongs only to this user, so it is always
                    // processed.
                    if (folderEntry.SharingInfo == null)
                    {
                        isProcessFolder = true;
                    }
                    else
                    {
                        var folderItem = new DropboxEnvironmentScanFolderItem
                                             {
                                                 Entry = folderEntry,
                                                 Metadata = folderMetadata
                                             };
                        // The admin flag is passed as the isTeamFolder argument. For a team
                        // folder, or a folder inside one, that flag alone decides the result.
                        isProcessFolder = this.ProcessListFolderEntryFolder(
                            folderItem,
                            scanContext.IsAdmin(),
                            dropboxServiceReader.UserTeamMemberId,
                            dropboxServiceReader);

                        if (folderMetadata != null)
                        {
                            // A shared root takes both team flags straight from its own metadata.
                            // A root inside a shared folder counts as inside a team folder when
                            // that parent is a team folder or lies inside one.
                            if (!string.IsNullOrEmpty(folderEntry.SharingInfo.SharedFolderId))
                            {
                                scanContext.SetTeamFolder(folderMetadata.IsTeamFolder);
                                scanContext.SetInsideTeamFolder(folderMetadata.IsInsideTeamFolder);
                            }
                            else if (!string.IsNullOrEmpty(folderEntry.SharingInfo.ParentSharedFolderId))
                            {
                                scanContext.SetInsideTeamFolder(
                                    folderMetadata.IsTeamFolder || folderMetadata.IsInsideTeamFolder);
                            }
                        }
                    }

                    if (isProcessFolder)
                    {
                        if (scanContext.IsTeamFolder())
                        {
                            // The team folder counter is shared by all user threads, so it is
                            // updated atomically.
                            Interlocked.Increment(ref this._totalTeamFoldersCount);
                        }

                        var scanProcessUserContext = scanContext.GetContext();
                        bool sharedExternally = this.GetExternallySharedListIndicator(folderEntry);
                        ScanItemValidationResult validationResult = this.ValidateItem(
                            itemToScan,
                            folderEntry,
                            true,
                            sharedExternally);
                        // The depth of the root path is stored on the user context. Every unit in
                        // this user's tree measures its PathDepth against this base.
                        scanProcessUserContext.FolderToScanPathDeep = ExtractUserFolderPathDeep(folderEntry.PathLower);

                        var entry = new DropboxEnvironmentScanUnit(validationResult)
                                        {
                                            UserId = itemToScan.ExportUserName,
                                            Id = folderEntry.Id,
                                            Name = folderEntry.Name,
                                            Owner = string.IsNullOrEmpty(itemToScan.ExportUserName) ? string.Empty : itemToScan.ExportUserName,
                                            Size = folderEntry.Size ?? 0,
                                            ParentId = string.IsNullOrEmpty(scanContext.GetParentId()) ? string.Empty : scanContext.GetParentId(),
                                            Path = string.IsNullOrEmpty(folderEntry.PathLower) ? string.Empty : folderEntry.PathLower,
                                            MimeType = string.Empty,
                                            IsFolder = true,
                                            SharedExternally = sharedExternally,
                                            IsTeamFolder = scanContext.IsTeamFolder(),
                                            InsideTeamFolder = scanContext.IsInsideTeamFolder(),
                                            PathDepth = ExtractPathDeep(
                                                itemToScan.Folder,
                                                scanProcessUserContext.FolderToScanPathDeep,
                                                StringSplitOptions.RemoveEmptyEntries)
                                        };
                        // The user's folder count grows only for folders that get a unit saved.
                        Interlocked.Increment(ref scanProcessUserContext.UserFoldersCount);
                        // Sharing counts are filled in only when the options ask for a permission
                        // report.
                        if (Options.ReportOnFilePermissions)
                        {
                            this.SetUpUnitFileParams(entry, folderEntry, scanProcessUserContext);
                        }

                        this.SaveUnitReport(entry);
                    }
                    else
                    {
                        // A folder that fails the ownership or team-folder check gets no unit. The
                        // false result stops its children from being scanned.
                        this._logger.Debug($"Skipping group folder {folderEntry.Id}");
                        isfldProcessed = false;
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exc)
                {
                    this._logger.Warn(exc, $"Error occured when processing dropbox folder {itemToScan.Folder}");
                    // A failed metadata or ownership lookup is logged and recorded as a scan
                    // error. Returning false then skips the children of the root.
                    this.AddError(
                        new ScanError
                            {
                                UserId = scanContext.GetContext().ExportName,
                                Message = string.Format("Error processing dropbox folder {0}", itemToScan.Folder)
                            });

                    isfldProcessed = false;
                }
            }

            return isfldProcessed;
        }

        /// <summary>
        /// Validates the item.
        /// </summary>
        /// <param name="itemToScan">The item to scan.</param>
        /// <param name="listFolderEntry">The list folder entry.</param>
        /// <param name="isFolder">if set to <c>true</c> [is folder].</param>
        /// <param name="sharedExternally">if set to <c>true</c> [shared externally].</param>
        /// <returns>
        /// The scan item validation result
        /// </returns>
        private ScanItemValidationResult ValidateItem(
            ItemToScan itemToScan,
            ListFolderEntry listFolderEntry,
            bool isFolder,
            bool sharedExternally)
        {
            ScanItemValidationResult validationResult = new ScanItemValidationResult();
            // Validation runs only for an Exchange destination. For any other destination an empty
            // ScanItemValidationResult is returned.
            if (this.IsExchangeDestination())
            {
                // The report item maps a null root folder to an empty string and a missing size to
                // 0. It sets AllUsersFromSameTeam to the opposite of the external-sharing
                // indicator.
                DropboxReportItem dbxItem = new DropboxReportItem()
                    {
                        ExportUserName = itemToScan.ExportUserName,
                        ImportUserName = itemToScan.ImportUserName,
                        ItemName = listFolderEntry.Name,
                        Path = listFolderEntry.PathLower,
                        RootFolder = itemToScan.Folder == null ? string.Empty : itemToScan.Folder,
                        IsFolder = isFolder,
                        ImportType = itemToScan.ImportType,
                        AllUsersFromSameTeam = !sharedExternally,
                        Size = listFolderEntry.Size ?? 0
                    };
                validationResult = this.ValidateReportItem(dbxItem);
            }

            return validationResult;
        }

        /// <summary>
        /// Gets the externally shared list indicator.
        /// </summary>
        /// <param name="listFolderEntry">The list folder entry.</param>
        /// <returns>Indicator that the item has shared external users</returns>
        private bool GetExternallySharedListIndicator(ListFolderEntry listFolderEntry)
        {
            // Any invitee at all marks the entry as shared externally. Users and then groups are
            // checked only while no external share has been found yet.
            bool sharedExternally = ((listFolderEntry.Invitees != null) && (listFolderEntry.Invitees.Count > 0));
            if (!sharedExternally)
            {
                if ((listFolderEntry.Users != null) && (listFolderEntry.Users.Any()))
                {
                    // Users without details are ignored. One user whose SameTeam is false is
                    // enough. For example, three same-team users and one outside user give true.
                    sharedExternally = listFolderEntry.Users.Any(a => (a.User != null) && !a.User.SameTeam);
                }
            }

            if (!sharedExternally)
            {
                if ((listFolderEntry.Groups != null) && (listFolderEntry.Groups.Count > 0))
                {
                    // Groups follow the same rule. With no invitees and only same-team users, one
                    // group whose SameTeam is false still makes the result true.
                    sharedExternally = listFolderEntry.Groups.Any(a => (a.Group != null) && !a.Group.SameTeam);
                }
            }

            return sharedExternally;
        }

        /// <summary>
        /// Processes the list folder entry folder.
        /// </summary>
        /// <param name="itemScanRule">The item scan rule.</param>
        /// <param name="isTeamFolder">if set to <c>true</c> [is team folder].</param>
        /// <param name="currentMemberId">The current member identifier.</param>
        /// <param name="dropboxServiceReader">The dropbox service reader.</param>
        /// <returns></returns>
        private bool ProcessListFolderEntryFolder(
            DropboxEnvironmentScanFolderItem itemScanRule,
            bool isTeamFolder,
            string currentMemberId,
            IDropboxServiceReader dropboxServiceReader)
        {
            bool isProcessFolder = false;
            // An unshared folder is always processed, whichever member is scanning it.
            if (itemScanRule.Entry.SharingInfo == null)
            {
                isProcessFolder = true;
            }
            else
            {
                if (itemScanRule.Metadata != null)
                {
                    // A team folder, or any folder inside one, returns the isTeamFolder argument
                    // straight away without any ownership check. Callers pass their admin flag
                    // here, so only the team folder owner's scan records such folders.
                    if (itemScanRule.Metadata.IsTeamFolder || itemScanRule.Metadata.IsInsideTeamFolder)
                    {
                        isProcessFolder = isTeamFolder;
                        return isProcessFolder;
                    }
                }

                // With permission reporting on, ownership is read from the entry's own user list.
                // If that list is null, neither branch runs and the folder is skipped.
                if (itemScanRule.Entry.Users != null && Options.ReportOnFilePermissions)
                {
                    isProcessFolder = this.IsOwnedByMe(itemScanRule.Entry.Users, currentMemberId);
                }
                else if (!Options.ReportOnFilePermissions && itemScanRule.Entry.SharingInfo != null)
                {
                    // With permission reporting off, the folder's own shared id is preferred, and
                    // the parent's shared id is used when it has none. If both are null, an empty
                    // id is sent to the reader's ownership check.
                    var sharedId = string.Empty;
                    if (itemScanRule.Entry.SharingInfo.SharedFolderId != null)
                    {
                        sharedId = itemScanRule.Entry.SharingInfo.SharedFolderId;
                    }
                    else if (itemScanRule.Entry.SharingInfo.ParentSharedFolderId != null)
                    {
                        sharedId = itemScanRule.Entry.SharingInfo.ParentSharedFolderId;
                    }

                    isProcessFolder = dropboxServiceReader.IsSharedFolderOwner(
                        sharedId,
                        currentMemberId,
                        dropboxServiceReader.AdminTeamMemberId);
                }
            }
            return isProcessFolder;
        }

        /// <summary>
        /// Processes the list folder entry file.
        /// </summary>
        /// <param name="listFolderEntry">The list folder entry.</param>
        /// <param name="exportUserName">Name of the export user.</param>
        /// <param name="currentMemberId">The current member identifier.</param>
        /// <param name="dropboxServiceReader">The dropbox service reader.</param>
        /// <returns></returns>
        private bool ProcessListFolderEntryFile(
            ListFolderEntry listFolderEntry,
            string exportUserName,
            string currentMemberId,
            IDropboxServiceReader dropboxServiceReader)
        {
            var isProcessFolder = false;
            // Files follow the same rules as folders, but without the team-folder shortcut.
            // Unshared files are accepted, and shared ones need the scanning member to be owner.
            if (listFolderEntry.SharingInfo == null)
            {
                isProcessFolder = true;
            }
            else if (listFolderEntry.Users != null && Options.ReportOnFilePermissions)
            {
                isProcessFolder = this.IsOwnedByMe(listFolderEntry.Users, currentMemberId);
            }
            else if (!Options.ReportOnFilePermissions)
            {
                // With permission reporting off, ownership of a shared file is asked of the reader
                // by file id, using the current member and the admin member ids.
                isProcessFolder = dropboxServiceReader.IsSharedFileOwner(
                    listFolderEntry.Id,
                    currentMemberId,
                    dropboxServiceReader.AdminTeamMemberId);
            }

            return isProcessFolder;
        }

        /// <summary>
        /// Determines whether [is owned by me] [the specified user details].
        /// </summary>
        /// <param name="userDetails">The user details.</param>
        /// <param name="memberId">The member identifier.</param>
        /// <returns>
        ///   <c>true</c> if [is owned by me] [the specified user details]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsOwnedByMe(List<UserDetail> userDetails, string memberId)
        {
            // The owner tag is matched exactly and case-sensitively, and the member id with
            // ordinary string equality. A null list, or a list with no owner entry for this
            // member, gives false.
            var span = userDetails != null && userDetails.Any(
                           p => p.AccessType.Tag.Equals("owner") && p.User.TeamMemberId != null
                                && p.User.TeamMemberId.Equals(memberId));
            return span;
        }

        /// <summary>
        /// Processes the list folder entry folder children recursively.
        /// </summary>
        /// <param name="scanContext">The user scan context.</param>
        private void ProcessListFolderEntryFolderChildrenRecursively(UserScanContext scanContext)
        {
            // The check runs on every call, and so on every page and every subfolder level.
            this._cancellationToken.ThrowIfCancellationRequested();

            var dropboxServiceReader = scanContext.GetReader();
            var scanProcessUserContext = scanContext.GetContext();
            var itemToScan = scanContext.GetItem();
            var folderPath = scanContext.GetFolder();
            // An empty folder value means the account root. That root is never added to the folder
            // totals below.
            bool isRootFolder = string.IsNullOrEmpty(folderPath);
            this._logger.Debug("Getting entry for path {Path}", isRootFolder ? Resources.TextMyFiles : folderPath);

            DropboxEnvironmentScanResults listFolder = null;
            try
            {
                // One page of entries is fetched. The first call passes an empty cursor, and later
                // calls pass the cursor from the previous page.
                listFolder = dropboxServiceReader.EnvironmentScan(
                    folderPath,
                    Options.ReportOnFilePermissions,
                    scanContext.GetCursor(),
                    dropboxServiceReader.AdminTeamMemberId);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // If a page fails, an error is recorded and the method returns. The folder is not
                // counted, and the remaining pages and subfolders of this branch are not scanned.
                this._logger.Warn(exc, $"Error occured when processing dropbox folder {folderPath}");
                this.AddError(
                    new ScanError
                        {
                            UserId = scanProcessUserContext.ExportName,
                            Message = string.Format(
                                "Error processing for dropbox folder {0}",
                                folderPath)
                        });
                return;
            }

            // A folder is counted once, on its last page (HasMore false) or when the listing
            // returned null. Earlier pages of a paged folder don't count it.
            if (listFolder == null || !listFolder.HasMore)
            {
                if (!isRootFolder)
                {
                    Interlocked.Increment(ref _totalFolderCount);
                    lock (this._uniqueDirectoriesLock)
                    {
                        // The unique directory key is the shared folder id when one is set,
                        // otherwise the folder value, which is the entry id for subfolders. So a
                        // shared folder reached from several users' scans counts once among unique
                        // directories.
                        var directoryId = string.IsNullOrEmpty(scanContext.GetParentId())
                                              ? folderPath
                                              : scanContext.GetParentId();
                        if (!_totalUniqueDirectories.Contains(directoryId))
                        {
                            _totalUniqueDirectories.Add(directoryId);
                        }
                    }
                }
            }

            // A null listing has already been counted above, if not the root, and there are no
            // entries to process.
            if (listFolder == null)
            {
                return;
            }

            if (listFolder.Files != null && listFolder.Files.Any())
            {
                var fileScanContext = new FolderScanContext();
                fileScanContext.SetReader(dropboxServiceReader);
                fileScanContext.SetEntries(listFolder.Files);
                fileScanContext.SetContext(scanProcessUserContext);
                // The file context's team folder flag is given the admin flag, not the folder's
                // own team status. ProcessFileEntries reads it to decide whether team-folder files
                // are recorded.
                fileScanContext.SetTeamFolder(scanContext.IsAdmin());
                // Files count as inside a team folder when the folder being listed is a team
                // folder or lies inside one.
                fileScanContext.SetInsideTeamFolder(scanContext.IsTeamFolder() || scanContext.IsInsideTeamFolder());
                fileScanContext.SetTeamMemberId(dropboxServiceReader.UserTeamMemberId);
                fileScanContext.SetParentId(scanContext.GetParentId());
                fileScanContext.SetItem(itemToScan);
                ProcessFileEntries(fileScanContext);
            }

            foreach (var folderItem in listFolder.Folders)
            {
                bool isFldTeamFolder = false;
                bool insideTmFolder = false;
                var sharedFolderId = string.Empty;

                // For a folder that is itself shared, its own metadata sets both team flags, and a
                // missing metadata object counts as false. A folder only inside a shared folder is
                // marked inside a team folder when that parent is a team folder or inside one.
                if (folderItem.Entry.SharingInfo != null)
                {
                    if (!string.IsNullOrEmpty(folderItem.Entry.SharingInfo.SharedFolderId))
                    {
                        sharedFolderId = folderItem.Entry.SharingInfo.SharedFolderId;
                        isFldTeamFolder = folderItem.Metadata?.IsTeamFolder ?? false;
                        insideTmFolder = folderItem.Metadata?.IsInsideTeamFolder ?? false;
                    }
                    else if (!string.IsNullOrEmpty(folderItem.Entry.SharingInfo.ParentSharedFolderId))
                    {
                        insideTmFolder = (folderItem.Metadata?.IsTeamFolder == true
                                          || folderItem.Metadata?.IsInsideTeamFolder == true);
                    }
                }

                // A non-admin scan skips folders inside team folders before any other work. A
                // top-level team folder not marked as inside one is still rejected later by
                // ProcessListFolderEntryFolder.
                if (!scanContext.IsAdmin() && insideTmFolder)
                {
                    this._logger.Debug($"Skipping team folder {folderItem.Entry.Id}", folderItem.Entry.Id);
                    continue;
                }
                // Team folders are counted only in the admin scan, so each one is counted once
                // rather than once per member.
                if (isFldTeamFolder && scanContext.IsAdmin())
                {
                    Interlocked.Increment(ref this._totalTeamFoldersCount);
                }

                var childScanContext = new UserScanContext();
                childScanContext.SetCursor(string.Empty);
                childScanContext.SetReader(dropboxServiceReader);
                // Children are listed by entry id, not by path. The child's parent id is its own
                // shared folder id, or empty for a plain folder.
                childScanContext.SetFolder(folderItem.Entry.Id);
                childScanContext.SetParentId(sharedFolderId);
                childScanContext.SetContext(scanProcessUserContext);
                childScanContext.SetTeamFolder(isFldTeamFolder);
                childScanContext.SetInsideTeamFolder(insideTmFolder);
                childScanContext.SetAdmin(scanContext.IsAdmin());
                childScanContext.SetItem(itemToScan);

                // The admin flag again takes the isTeamFolder argument. Only accepted folders get
                // a unit and have their children scanned.
                if (this.ProcessListFolderEntryFolder(
                                folderItem,
                                scanContext.IsAdmin(),
                                dropboxServiceReader.UserTeamMemberId,
                                dropboxServiceReader))
                {
                    bool sharedExternally =
                        this.GetExternallySharedListIndicator(folderItem.Entry);
                    ScanItemValidationResult validationResult = this.ValidateItem(
                        itemToScan,
                        folderItem.Entry,
                        true,
                        sharedExternally);

                    var entry = new DropboxEnvironmentScanUnit(validationResult)
                                         {
                                             UserId = itemToScan.ExportUserName,
                                             Id = folderItem.Entry.Id,
                                             Name = folderItem.Entry.Name,
                                             Owner = string.IsNullOrEmpty(itemToScan.ExportUserName) ? string.Empty : itemToScan.ExportUserName,
                                             Size = folderItem.Entry.Size ?? 0,
                                             ParentId = string.IsNullOrEmpty(scanContext.GetParentId()) ? string.Empty : scanContext.GetParentId(),
                            Path =  string.IsNullOrEmpty(folderItem.Entry.PathLower) ? string.Empty: folderItem.Entry.PathLower,
                            MimeType = string.Empty,
                                             IsFolder = true,
                                             SharedExternally = sharedExternally,
                                             IsTeamFolder = isFldTeamFolder,
                                             InsideTeamFolder = insideTmFolder,
                                             PathDepth = ExtractPathDeep(
                                                 folderItem.Entry.PathLower,
                                                 scanProcessUserContext.FolderToScanPathDeep,
                                                 StringSplitOptions.RemoveEmptyEntries)
                                         };
                    Interlocked.Increment(ref scanProcessUserContext.UserFoldersCount);
                    if (Options.ReportOnFilePermissions)
                    {
                        this.SetUpUnitFileParams(entry, folderItem.Entry, scanProcessUserContext);
                    }

                    this.SaveUnitReport(entry);

                    // The walk is depth-first. Each accepted subfolder is fully scanned, including
                    // all its pages, before the next sibling starts, and each level adds one call
                    // to the stack.
                    this.ProcessListFolderEntryFolderChildrenRecursively(childScanContext);
                }
                else
                {
                    this._logger.Debug($"Skipping group folder {folderItem.Entry.Id}");
                }
            }

            // A further page of the same folder reuses this context with the new cursor. The
            // folder is counted only when its last page arrives.
            if (listFolder.HasMore)
            {
                scanContext.SetCursor(listFolder.Cursor);
                ProcessListFolderEntryFolderChildrenRecursively(scanContext);
            }
        }

        /// <summary>
        /// Processes the file entries.
        /// </summary>
        /// <param name="fileScanContext">The folder scan context.</param>
        private void ProcessFileEntries(FolderScanContext fileScanContext)
        {
            foreach (var listFolderEntryFile in fileScanContext.GetEntries())
            {
                _cancellationToken.ThrowIfCancellationRequested();

                // Files inside a team folder skip the ownership check. They are recorded, and
                // marked as inside a team folder, only when the context's team folder flag, the
                // admin flag, is set. Otherwise they are passed over without touching any counter.
                if (fileScanContext.IsInsideTeamFolder())
                {
                    if (fileScanContext.IsTeamFolder())
                    {
                        ProcessListFolderEntryFile(
                            listFolderEntryFile,
                            fileScanContext,
                            true);
                    }

                    continue;
                }

                // Other files are recorded with insideTeamFolder false only when the scanning
                // member passes the ownership check.
                if (this.ProcessListFolderEntryFile(
                    listFolderEntryFile,
                    fileScanContext.GetContext().ExportName,
                    fileScanContext.GetTeamMemberId(),
                    fileScanContext.GetReader()))
                {
                    ProcessListFolderEntryFile(
                        listFolderEntryFile,
                        fileScanContext,
                        false);
                }
            }
        }

        /// <summary>
        /// Gets the one file permission indicator.
        /// </summary>
        /// <param name="exportUserName">Name of the export user.</param>
        /// <returns>flag true or false</returns>
        private bool GetOneFilePermissionIndicator(string exportUserName)
        {
            // The comparison ignores case under the current culture. A null configured owner
            // matches only a null user name.
            return string.Compare(this._configuration.DropboxTeamFolderOwnerExport, exportUserName, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Processes the list folder entry file.
        /// </summary>
        /// <param name="listFolderEntry">The list folder entry.</param>
        /// <param name="fileScanContext">The folder scan context.</param>
        /// <param name="insideTeamFolder">if set to <c>true</c> [inside team folder].</param>
        private void ProcessListFolderEntryFile(
            ListFolderEntry listFolderEntry,
            FolderScanContext fileScanContext,
            bool insideTeamFolder)
        {
            // The total file count and total size grow for every file that reaches this point,
            // including files that the document rules later skip.
            Interlocked.Increment(ref _totalFileCount);

            var itemToScan = fileScanContext.GetItem();
            var scanProcessUserContext = fileScanContext.GetContext();
            // The MIME type is derived from the file name and used both for the document rules and
            // for the saved unit.
            string mimeType = this.ExtractMimeTypeFromPath(listFolderEntry.Name);

            var docFilterModel = this.GetDocumentFilterModel(
                listFolderEntry,
                itemToScan.ExportUserName,
                mimeType);

            // A missing size counts as 0 in every total below.
            long fileSize = listFolderEntry.Size ?? 0;

            lock (_totalFileSizeLock)
            {
                _totalFileSize += fileSize;
            }

            // For example, one file id of size s accepted in two users' scans adds 2 to the total
            // file count and 2s to total size, but 1 and s to the unique totals. It gets one
            // report row, and each user's own count and size grow by 1 and s.
            if (this.CheckDocumentRules(docFilterModel))
            {
                Interlocked.Increment(ref scanProcessUserContext.UserFilesCount);

                // The check and the add are one atomic step on the shared set, since other
                // users' threads also touch it. Only the first sighting of an id gets a
                // report row and adds to the unique counts; later sightings still add to the
                // per-user count and size below.
                bool uniqueEntryAdd = _totalUniqueFiles.Add(listFolderEntry.Id);
                // The indicator is computed for every accepted file, even when no unit is saved
                // for a repeat sighting.
                var sharedExternally = this.GetExternallySharedListIndicator(listFolderEntry);

                if (uniqueEntryAdd)
                {
                    Interlocked.Increment(ref _uniqueFileCount);
                    lock (_uniqueFileSizeLock)
                    {
                        _totalUniqueFileSize += fileSize;
                    }

                    // Validation and the report unit are produced only for the first sighting of a
                    // file id.
                    var validationResult = this.ValidateItem(itemToScan, listFolderEntry, false, sharedExternally);

                    var entry = new DropboxEnvironmentScanUnit(validationResult)
                                    {
                                        UserId = itemToScan.ExportUserName,
                                        Id = listFolderEntry.Id,
                                        Name = listFolderEntry.Name,
                                        Owner = string.IsNullOrEmpty(itemToScan.ExportUserName) ? string.Empty : itemToScan.ExportUserName,
                                        Size = listFolderEntry.Size ?? 0,
                                        ParentId = string.IsNullOrEmpty(fileScanContext.GetParentId()) ? string.Empty : fileScanContext.GetParentId(),
                                        Path = string.IsNullOrEmpty(listFolderEntry.PathLower) ? string.Empty: listFolderEntry.PathLower,
                                        MimeType = mimeType,
                                        IsFolder = false,
                                        SharedExternally = sharedExternally,
                                        InsideTeamFolder = insideTeamFolder,
                                        PathDepth = ExtractPathDeep(
                                            listFolderEntry.ParentPath ?? string.Empty,
                                            scanProcessUserContext.FolderToScanPathDeep,
                                            StringSplitOptions.RemoveEmptyEntries)
                                    };

                    if (Options.ReportOnFilePermissions)
                    {
                        this.SetUpUnitFileParams(entry, listFolderEntry, scanProcessUserContext);
                    }

                    this.SaveUnitReport(entry);
                }

                // The per-user size is updated under the same lock as the global total, because
                // the user context can be reached from other threads.
                lock (_totalFileSizeLock)
                {
                    scanProcessUserContext.TotalFileSize += fileSize;
                }

                // Team-folder file totals count every accepted sighting of a team-folder file, not
                // just unique ones.
                if (insideTeamFolder)
                {
                    lock (_teamFolderFileSizeLock)
                    {
                        _totalFolderFileSizeInsideTeamFolders += fileSize;
                    }

                    Interlocked.Increment(ref _totalFolderFileCountInsideTeamFolders);
                }
            }
            else
            {
                // Skipped files add to both the global and the per-user skip counts, and get no
                // unit.
                this._logger.Debug("File {0} skipped by the document rules", listFolderEntry.Name);
                Interlocked.Increment(ref _totalSkippedFilesCount);
                Interlocked.Increment(ref scanProcessUserContext.TotalSkippedFilesCount);
            }
        }

        /// <summary>
        /// Sets up unit file parameters.
        /// </summary>
        /// <param name="scanUnit">The scan unit.</param>
        /// <param name="openLinkContext">The list folder entry.</param>
        /// <param name="scanProcessUserContext">The scan process user context.</param>
        private void SetUpUnitFileParams(
            DropboxEnvironmentScanUnit scanUnit,
            ListFolderEntry openLinkContext,
            ScanProcessUserContextBase scanProcessUserContext)
        {
            // Sharing counts are gathered only when some form of email document sharing is
            // configured. Any other access tag, such as owner, is not counted.
            if (this._configuration.DropboxDocumentSharingType
                != DocumentEmailSharingType.NoEmailSharing)
            {
                if (openLinkContext.Users?.Count > 0)
                {
                    // Users, groups and invitees are each split into editor and viewer counts by
                    // exact tag match. Entries without an access type are left out.
                    scanUnit.UsersEditor = openLinkContext.Users.Count(
                        p => p.AccessType != null && p.AccessType.Tag == "editor");
                    scanUnit.UsersViewer = openLinkContext.Users.Count(
                        p => p.AccessType != null && p.AccessType.Tag == "viewer");
                }

                if (openLinkContext.Groups?.Count > 0)
                {
                    scanUnit.GroupsEditor = openLinkContext.Groups.Count(
                        p => p.AccessType != null && p.AccessType.Tag == "editor");
                    scanUnit.GroupsViewer = openLinkContext.Groups.Count(
                        p => p.AccessType != null && p.AccessType.Tag == "viewer");
                }

                if (openLinkContext.Invitees?.Count > 0)
                {
                    scanUnit.InviteesEditor = openLinkContext.Invitees.Count(
                        p => p.AccessType != null && p.AccessType.Tag == "editor");
                    scanUnit.InviteesViewer = openLinkContext.Invitees.Count(
                        p => p.AccessType != null && p.AccessType.Tag == "viewer");
                }

                // For example, two user editors, one user viewer, one group viewer and one invitee
                // editor give 5. That sum goes into both the user's total and the global
                // permission total.
                var permissionCount = scanUnit.UsersEditor + scanUnit.UsersViewer + scanUnit.GroupsEditor
                                      + scanUnit.GroupsViewer + scanUnit.InviteesEditor + scanUnit.InviteesViewer;
                scanProcessUserContext.TotalPermissionCount += permissionCount;

                lock (this._permissionCountLock)
                {
                    _totalPermissionCount += permissionCount;
                }
            }

            // The external permission count grows once per externally shared unit, whatever the
            // sharing type setting.
            if (scanUnit.SharedExternally)
            {
                lock (this._permissionExternalCountLock)
                {
                    Interlocked.Increment(ref _totalExternalPermissionCount);
                }
            }
        }

        /// <summary>
        /// Gets the document filter model.
        /// </summary>
        /// <param name="listFolderEntry">The list folder entry.</param>
        /// <param name="exportUserName">Name of the export user.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <returns>The document filter model</returns>
        private DocumentFilterModel GetDocumentFilterModel(
            ListFolderEntry listFolderEntry,
            string exportUserName,
            string mimeType)
        {
            // Created is taken from the server modified time and LastModified from the client
            // modified time. Either falls back to the epoch when missing, and the model always
            // describes a file, never a folder.
            var docFilterModel = new DocumentFilterModel
                                     {
                                         Extension = listFolderEntry.Extension,
                                         IsFolder = false,
                                         Created =
                                             listFolderEntry.ServerModified ?? DateTimeUtility.EpochTime,
                                         LastModified =
                                             listFolderEntry.ClientModified ?? DateTimeUtility.EpochTime,
                                         MessageId = GetMessageId(listFolderEntry.Id, exportUserName),
                                         MimeType = mimeType,
                                         Title = listFolderEntry.Name,
                                         UserId = exportUserName
                                     };
            return docFilterModel;
        }

        /// <summary>
        /// The state of the file entries of a listed folder.
        /// </summary>
        private sealed class FolderScanContext
        {
            private IDropboxServiceReader _reader;

            /// <summary>
            /// This holds only the files of one listed page. Subfolders of that page are handled by
            /// the recursive walk.
            /// </summary>
            private List<ListFolderEntry> _entries;

            private ScanProcessUserContextBase _context;

            /// <summary>
            /// Set when the listed folder is a team folder or inside one. It sends every file of
            /// the page down the team-folder branch.
            /// </summary>
            private bool _insideTeamFolder;

            /// <summary>
            /// The caller stores the admin flag here, so it decides whether team-folder files are
            /// recorded.
            /// </summary>
            private bool _teamFolder;

            /// <summary>
            /// The scanning member's id, used by the file ownership checks.
            /// </summary>
            private string _teamMemberId;

            private ItemToScan _item;

            /// <summary>
            /// The shared folder id of the listed folder, or empty. It becomes the ParentId of
            /// saved file units.
            /// </summary>
            private string _parentId;

            public IDropboxServiceReader GetReader()
            {
                return _reader;
            }

            public void SetReader(IDropboxServiceReader reader)
            {
                _reader = reader;
            }

            public List<ListFolderEntry> GetEntries()
            {
                return _entries;
            }

            public void SetEntries(List<ListFolderEntry> entries)
            {
                _entries = entries;
            }

            public ScanProcessUserContextBase GetContext()
            {
                return _context;
            }

            public void SetContext(ScanProcessUserContextBase context)
            {
                _context = context;
            }

            public bool IsInsideTeamFolder()
            {
                return _insideTeamFolder;
            }

            public void SetInsideTeamFolder(bool insideTeamFolder)
            {
                _insideTeamFolder = insideTeamFolder;
            }

            public bool IsTeamFolder()
            {
                return _teamFolder;
            }

            public void SetTeamFolder(bool teamFolder)
            {
                _teamFolder = teamFolder;
            }

            public string GetTeamMemberId()
            {
                return _teamMemberId;
            }

            public void SetTeamMemberId(string teamMemberId)
            {
                _teamMemberId = teamMemberId;
            }

            public ItemToScan GetItem()
            {
                return _item;
            }

            public void SetItem(ItemToScan item)
            {
                _item = item;
            }

            public string GetParentId()
            {
                return _parentId;
            }

            public void SetParentId(string parentId)
            {
                _parentId = parentId;
            }
        }

        /// <summary>
        /// The state of a folder scan for a user.
        /// </summary>
        private sealed class UserScanContext
        {
            private IDropboxServiceReader _reader;

            /// <summary>
            /// An empty value means the account root. A path is used for a chosen root folder, and
            /// an entry id for every subfolder.
            /// </summary>
            private string _folder;

            /// <summary>
            /// The shared folder id of this folder, used as ParentId for its units and as its
            /// unique directory key when not empty.
            /// </summary>
            private string _parentId;

            private ScanProcessUserContextBase _context;

            /// <summary>
            /// An empty cursor starts a new listing. A returned cursor continues the same folder on
            /// its next page.
            /// </summary>
            private string _cursor;

            private bool _teamFolder;

            private bool _insideTeamFolder;

            /// <summary>
            /// Copied unchanged from parent to child, so the whole tree of one user uses the admin
            /// flag chosen in ProcessUser.
            /// </summary>
            private bool _admin;

            private ItemToScan _item;

            public IDropboxServiceReader GetReader()
            {
                return _reader;
            }

            public void SetReader(IDropboxServiceReader reader)
            {
                _reader = reader;
            }

            public string GetFolder()
            {
                return _folder;
            }

            public void SetFolder(string folder)
            {
                _folder = folder;
            }

            public string GetParentId()
            {
                return _parentId;
            }

            public void SetParentId(string parentId)
            {
                _parentId = parentId;
            }

            public ScanProcessUserContextBase GetContext()
            {
                return _context;
            }

            public void SetContext(ScanProcessUserContextBase context)
            {
                _context = context;
            }

            public string GetCursor()
            {
                return _cursor;
            }

            public void SetCursor(string cursor)
            {
                _cursor = cursor;
            }

            public bool IsTeamFolder()
            {
                return _teamFolder;
            }

            public void SetTeamFolder(bool teamFolder)
            {
                _teamFolder = teamFolder;
            }

            public bool IsInsideTeamFolder()
            {
                return _insideTeamFolder;
            }

            public void SetInsideTeamFolder(bool insideTeamFolder)
            {
                _insideTeamFolder = insideTeamFolder;
            }

            public bool IsAdmin()
            {
                return _admin;
            }

            public void SetAdmin(bool admin)
            {
                _admin = admin;
            }

            public ItemToScan GetItem()
            {
                return _item;
            }

            public void SetItem(ItemToScan item)
            {
                _item = item;
            }
        }
    }
}
