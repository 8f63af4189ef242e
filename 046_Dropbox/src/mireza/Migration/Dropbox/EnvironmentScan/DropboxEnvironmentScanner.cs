/*
 * Scans one user's Dropbox content for a migration environment scan and writes one report unit for
 * each accepted folder and file, along with per-user and global statistics. Process stores the
 * options and runs the synchronous scan on a worker task. The outer ProcessUserDrive opens the
 * statistics store, creates and sets up a service reader and builds a FolderScanContext.
 * DetermineProcessStatus then checks and records an optional start folder, and the recursive
 * ProcessUserDrive lists entries page by page with a cursor, passes files to ProcessFiles and
 * descends into each accepted subfolder. Team-folder ownership and sharing rules decide what
 * counts. OperationCanceledException is rethrown at each folder level, while other errors are
 * logged so the scan can go on.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.CsvMapping;
using mireza.Migration.Core.EnvironmentScan.Dropbox;
using mireza.Migration.Core.EnvironmentScan.Report;
using mireza.Migration.Core.EnvironmentScan.Validation;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Dropbox.Interfaces;
using mireza.Migration.Dropbox.Models.V2;
using static mireza.Migration.Dropbox.Models.V2.DropboxListFolder;
using static mireza.Migration.Dropbox.Models.V2.DropboxListMembers;
using mireza.Migration.Report.EnvironmentScan;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace mireza.Migration.Dropbox.EnvironmentScan
{
    /// <summary>
    /// The generic arguments bind the base scanner to Dropbox scan units and their CSV mapping.
    /// _configuration, _statistics, Options, _htmlReportWriter and the validator list come from the
    /// base class, and every method below shares them.
    /// </summary>
    public class DropboxEnvironmentScanner : EnvironmentScanner<DropboxEnvironmentScanUnit, DropboxEnvironmentScanUnitCsvMapping>, IEnvironmentScanner
    {
        private readonly Logger _log = LogManager.GetLogger("mireza.Dropbox.EnvironmentScanner");

        /// <summary>
        /// Creates one service reader per scanned user. The outer ProcessUserDrive calls it once
        /// for each item.
        /// </summary>
        private readonly IDropboxServiceFactory _dropboxServiceFactory;

        /// <summary>
        /// Passed unchanged into DropboxServiceInitArgs for every reader the factory creates.
        /// </summary>
        private readonly IDropboxTokensWrapper _dropboxTokenWrapper;

        /// <summary>
        /// Both Dropbox dependencies are null-checked before assignment. The external shared-link
        /// validator joins the base validator list only when the import platform is Dropbox, so
        /// other platforms keep the base set.
        /// </summary>
        public DropboxEnvironmentScanner(Configuration configuration, IDropboxServiceFactory dropboxServiceFactory, IHtmlFileReportWriter htmlReportWriter, IDbAccessCreator dbAccessCreator, IDropboxTokensWrapper dropboxTokenWrapper) : base(configuration, htmlReportWriter, dbAccessCreator)
        {
            ThrowIf.Argument.IsNull(dropboxServiceFactory, "dropboxServiceFactory");
            ThrowIf.Argument.IsNull(dropboxTokenWrapper, "dropboxTokenWrapper");
            _dropboxServiceFactory = dropboxServiceFactory;
            _dropboxTokenWrapper = dropboxTokenWrapper;
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.Dropbox)
            {
                _exchangeScanItemValidators.Add(new DropboxExtenalSharedLinkValidator());
            }
        }

        /// <summary>
        /// The cast goes through object, so it succeeds only when the runtime object is an
        /// EnvironmentScanProcessOptions or a subtype. Any other type throws InvalidCastException
        /// before any scanning starts.
        /// </summary>
        public async Task Process(MelveVia.Grpc.Common.Models.BaseScanEnvironmentOptions options)
        {
            await Process((EnvironmentScanProcessOptions)(object)options);
        }

        /// <summary>
        /// Options must be set before scanning, because ReportOnFilePermissions is read from it
        /// throughout the recursion. A null ItemToScan ends the call with no statistics store
        /// opened and no report row written.
        /// </summary>
        public async Task Process(EnvironmentScanProcessOptions options)
        {
            ThrowIf.Argument.IsNull(options, "options");
            this.Options = options;
            if (options.ItemToScan != null)
            {
                // The scan itself is synchronous and is moved to a pool thread here. Awaiting it
                // lets exceptions, including cancellation, reach the caller.
                await Task.Run(() => ProcessUserDrive(options.ItemToScan));
            }
        }

        /// <summary>
        /// Runs the whole scan for one item. Errors raised after the reader exists go to
        /// HandleGlobalException, and earlier ones are only logged.
        /// </summary>
        private void ProcessUserDrive(ItemToScan item)
        {
            try
            {
                _log.Debug("Process user drive file perssions");
                // The statistics store is keyed by the item's key and must exist before anything
                // touches _statistics. The finally block below saves it on every exit path,
                // including cancellation.
                InitStatisticsDb(item.ItemKey.ToString());
                _log.Debug("User to Scan: {0} - ExportDomainName: {1}", item.ExportUserName, item.Folder);
                Configuration config = _configuration;
                string exportUserName = item.ExportUserName;
                DropboxServiceInitArgs args = new DropboxServiceInitArgs(config, exportUserName, null, _dropboxTokenWrapper);
                IDropboxServiceReader drive = _dropboxServiceFactory.CreateServiceReader(args);
                try
                {
                    _log.Debug("Processing Dropbox Service Reader for {0}", item.ExportUserName);
                    // SetUp with the export user name runs before any reader call, because the
                    // scan below reads AdminTeamMemberId and UserTeamMemberId from this reader.
                    drive.SetUp(item.ExportUserName);
                    ProcessUserDrive(drive, item);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // Covers failures in SetUp and in the scan itself. The outer catch handles
                    // errors from statistics initialisation and reader creation.
                    HandleGlobalException(e, item);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error occurred processing. See log for details.");
            }
            finally
            {
                _statistics.Save();
            }
        }

        /// <summary>
        /// Builds the per-user context, scans, then sets the final status and always writes exactly
        /// one report row for the user.
        /// </summary>
        private void ProcessUserDrive(IDropboxServiceReader drive, ItemToScan item)
        {
            // The context receives item.Folder before it is normalised on the next line.
            ScanProcessUserContextBase drpc = new ScanProcessUserContextBase(item.ExportUserName, item.Folder, string.Empty, item.ImportType);
            // Normalises the shared ItemToScan in place. For example, "Docs" becomes "/Docs",
            // "/Docs" stays as it is, and null or "" becomes "". RootFolder gets the same result,
            // except that an empty folder becomes "/". Later validation reads the mutated
            // item.Folder.
            item.Folder = (string.IsNullOrEmpty(item.Folder) ? string.Empty : (item.Folder.StartsWith("/") ? item.Folder : "/" + item.Folder));
            drpc.RootFolder = (string.IsNullOrEmpty(item.Folder) ? "/" : (item.Folder.StartsWith("/") ? item.Folder : "/" + item.Folder));

            FolderScanContext options = new FolderScanContext();
            options.SetServiceReader(drive);
            options.SetFolderPath(item.Folder);
            options.SetUserContext(drpc);
            // An empty cursor asks for the first page of the listing.
            options.SetCursor(string.Empty);
            options.SetIsTeamFolder(false);
            // Owner mode is on only when the export user name matches the configured team-folder
            // owner. The comparison ignores case and uses the current culture.
            options.SetIsTeamFolderOwner(IsTeamItem(item.ExportUserName));
            options.SetItemToScan(item);

            // When the start folder is rejected or its lookup throws, no listing happens, but the
            // status and report row below are still produced.
            bool process = DetermineProcessStatus(options);

            if (process)
            {
                ProcessUserDrive(options);
            }

            CheckMigrationLimits(drpc);
            // A Failed status is kept. Otherwise IsZeroItems chooses NoData over Completed.
            if (drpc.ScanStatus != ScanProcessUserContextBase.ScanProcessStatus.Failed)
            {
                if (!drpc.IsZeroItems)
                {
                    drpc.ScanStatus = ScanProcessUserContextBase.ScanProcessStatus.Completed;
                }
                else
                {
                    drpc.ScanStatus = ScanProcessUserContextBase.ScanProcessStatus.NoData;
                }
            }
            _htmlReportWriter.WriteSingleUserFileReportRow(drpc);
        }

        /// <summary>
        /// Returns true straight away when no start folder is given, so the user's root is listed.
        /// Otherwise it looks up the folder, applies the same ownership rules used for subfolders,
        /// and saves a report unit for the folder before its contents are scanned.
        /// </summary>
        private bool DetermineProcessStatus(FolderScanContext options)
        {
            bool processFiles = true;

            if (!string.IsNullOrEmpty(options.GetItemToScan().Folder))
            {
                _log.Debug("Dropbox check for folder {0}'s existence.", options.GetItemToScan().Folder);
                try
                {
                    var metaData = options.GetServiceReader().GetMetadata(options.GetItemToScan().Folder, true, true);
                    DropboxFolderMetadata folderMetadata = null;

                    //Check for existence of folder prior to attempting to query items inside it.
                    if (metaData.SharingInfo != null)
                    {
                        // The folder's own shared id takes precedence over its parent's. Only the
                        // folder's own id becomes the ParentId used for its contents.
                        if (!string.IsNullOrEmpty(metaData.SharingInfo.SharedFolderId))
                        {
                            folderMetadata = options.GetServiceReader().GetFolderMetadata(metaData.SharingInfo.SharedFolderId, options.GetServiceReader().AdminTeamMemberId);

                            options.SetParentId(metaData.SharingInfo.SharedFolderId);
                        }
                        else if (!string.IsNullOrEmpty(metaData.SharingInfo.ParentSharedFolderId))
                        {
                            folderMetadata = options.GetServiceReader().GetFolderMetadata(metaData.SharingInfo.ParentSharedFolderId, options.GetServiceReader().AdminTeamMemberId);
                        }
                    }

                    bool isValid = false;

                    if (metaData.SharingInfo == null)
                    {
                        isValid = true;
                    }
                    else
                    {
                        // Wrapping the entry with its shared-folder metadata lets the start folder
                        // go through the same IsValidFolderEntry rules as listed subfolders.
                        DropboxEnvironmentScanFolderItem f = new DropboxEnvironmentScanFolderItem() { Entry = metaData, Metadata = folderMetadata };
                        isValid = IsValidFolderEntry(f, options.IsTeamFolderOwner(), options.GetServiceReader().UserTeamMemberId, options.GetServiceReader());
                        if (folderMetadata != null)
                        {
                            if (!string.IsNullOrEmpty(metaData.SharingInfo.SharedFolderId))
                            {
                                // A shared folder takes both team flags from its own metadata. A
                                // folder under a shared parent counts as inside a team folder when
                                // that parent is a team folder or lies inside one.
                                options.SetIsTeamFolder(folderMetadata.IsTeamFolder);
                                options.SetIsInsideTeamFolder(folderMetadata.IsInsideTeamFolder);
                            }
                            else if (!string.IsNullOrEmpty(metaData.SharingInfo.ParentSharedFolderId))
                            {
                                options.SetIsInsideTeamFolder(folderMetadata.IsTeamFolder || folderMetadata.IsInsideTeamFolder);
                            }
                        }
                    }

                    if (isValid)
                    {
                        if (options.IsTeamFolder())
                        {
                            // This is the only place the start folder adds to TeamFoldersCount.
                            // Nested team folders are counted in the recursive loop.
                            _statistics.Entity.TeamFoldersCount++;
                        }

                        bool isSharedEx = CheckIfSharedExternally(metaData);

                        var validationResult = GetValidationResult(options.GetItemToScan(), metaData, true, isSharedEx);

                        // The depth baseline is taken from the start folder's lower-case path
                        // before any descendant computes PathDepth. With no start folder this line
                        // never runs.
                        options.GetUserContext().FolderToScanPathDeep = ExtractUserFolderPathDeep(metaData.PathLower);
                        // Folders use ServerModified as the created date and ClientModified as the
                        // modified date. Both fall back to epoch when missing, and a missing size
                        // becomes 0.
                        DropboxEnvironmentScanUnit unit = new DropboxEnvironmentScanUnit(validationResult)
                        {
                            UserId = options.GetItemToScan().ExportUserName,
                            Id = metaData.Id,
                            Name = metaData.Name,
                            Owner = (string.IsNullOrEmpty(options.GetItemToScan().ExportUserName) ? string.Empty : options.GetItemToScan().ExportUserName),
                            Size = metaData.Size ?? 0,
                            ParentId = (string.IsNullOrEmpty(options.GetParentId()) ? string.Empty : options.GetParentId()),
                            Path = (string.IsNullOrEmpty(metaData.PathLower) ? string.Empty : metaData.PathLower),
                            MimeType = string.Empty,
                            IsFolder = true,
                            SharedExternally = isSharedEx,
                            IsTeamFolder = options.IsTeamFolder(),
                            InsideTeamFolder = options.IsInsideTeamFolder(),
                            PathDepth = ExtractPathDeep(options.GetItemToScan().Folder, options.GetUserContext().FolderToScanPathDeep, System.StringSplitOptions.RemoveEmptyEntries),
                            DateCreated = metaData.ServerModified ?? DateTimeUtility.EpochTime,
                            DateModified = metaData.ClientModified ?? DateTimeUtility.EpochTime
                        };

                        options.GetUserContext().UserFoldersCount++;
                        if (Options.ReportOnFilePermissions)
                        {
                            ProcessScanUnitPermissions(unit, metaData, options.GetUserContext());
                        }
                        SaveUnitReport(unit);
                        // Statistics are saved right after the start folder's unit, separately
                        // from the final save in the outer method.
                        _statistics.Save();
                    }
                    else
                    {
                        _log.Debug("Skipping Drive, team drive, folder or parent processing because the folder with Id {0} is a child folder of the users shared team drive.", metaData.Id);
                        // A rejected start folder returns false, so the caller skips listing its
                        // contents.
                        processFiles = false;
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // A failed lookup is logged and recorded as a user error, and the folder's
                    // contents are not listed.
                    _log.Error(e, "Error Processing Folder in base drive: {0}", options?.GetItemToScan()?.Folder);
                    base.AddError(options.GetUserContext().ExportName, $"Exception occurred reviewing {options?.GetItemToScan()?.Folder}. See log file for details.", true);
                    processFiles = false;
                }
            }
            return processFiles;
        }

        /// <summary>
        /// Handles one page of one folder. FolderPath is empty for the user root, the normalised
        /// start path at the top level, or a folder Id for subfolders. Subfolders and later pages
        /// both recurse, so stack depth grows with nesting depth plus the number of pages.
        /// </summary>
        private void ProcessUserDrive(FolderScanContext options)
        {
            DropboxEnvironmentScanResults results;
            bool isBaseFolder = string.IsNullOrEmpty(options.GetFolderPath());
            string driveCommentType = isBaseFolder ? "to base user" : options.GetFolderPath();

            try
            {
                _log.Debug("Reading files from {0}", driveCommentType);

                results = null;

                try
                {
                    // An empty cursor fetches the first page. A non-empty one continues the
                    // listing set by an earlier page.
                    results = options.GetServiceReader().EnvironmentScan(options.GetFolderPath(), Options.ReportOnFilePermissions, options.GetCursor(), options.GetServiceReader().AdminTeamMemberId);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    _log.Error(e, "Error Processing Folder for data files: {0}", options?.GetFolderPath());
                    base.AddError(options.GetUserContext().ExportName, $"Exception occurred reviewing data within {options?.GetFolderPath()}. See log file for details.", false);
                    return;
                }

                // A non-root folder is counted only on its last page, or when the listing came
                // back null. A folder spanning three pages therefore adds one to TotalFolderCount.
                // The unique-folder key is the shared id when set, otherwise the path or Id.
                if (results == null || (results != null && !results.HasMore))
                {
                    if (!isBaseFolder)
                    {
                        _statistics.Entity.TotalFolderCount++;
                        string folderId = (string.IsNullOrEmpty(options.GetParentId()) ? options.GetFolderPath() : options.GetParentId());
                        _statistics.AddUniqueFolder(folderId);
                    }
                }

                if (results == null)
                {
                    _log.Trace("Results object is null to base user {0}, returning", options.GetFolderPath());
                    return;
                }

                // Files on this page are handled before its subfolders. They count as in a team
                // folder when this folder is a team folder or lies inside one.
                if ((results.Files != null) && results.Files.Any())
                {
                    FolderEntriesScanContext filesContext = new FolderEntriesScanContext();
                    filesContext.SetServiceReader(options.GetServiceReader());
                    filesContext.SetEntries(results.Files);
                    filesContext.SetUserContext(options.GetUserContext());
                    filesContext.SetIsTeamFolderOwner(options.IsTeamFolderOwner());
                    filesContext.SetIsInTeamFolder(options.IsTeamFolder() || options.IsInsideTeamFolder());
                    filesContext.SetUserTeamMemberId(options.GetServiceReader().UserTeamMemberId);
                    filesContext.SetParentId(options.GetParentId());
                    filesContext.SetItemToScan(options.GetItemToScan());
                    _log.Trace("Processing Files for {0}", options.GetFolderPath());
                    ProcessFiles(filesContext);
                }
                else
                {
                    _log.Trace("Results object has no files within. Returning.", options.GetFolderPath());
                }

                // Each subfolder gets its team flags from its own sharing info, recurses with a
                // fresh context and an empty cursor, and is isolated from its siblings by its own
                // try block.
                foreach (DropboxEnvironmentScanFolderItem _folder in results.Folders)
                {
                    try
                    {
                        _log.Trace("Processing Folder with id {0}", _folder.Entry.Id);
                        bool isTeamFolder = false;
                        bool isInsideTeamFolder = false;
                        string sharedId = string.Empty;
                        if (_folder.Entry.SharingInfo != null)
                        {
                            if (!string.IsNullOrEmpty(_folder.Entry.SharingInfo.SharedFolderId))
                            {
                                sharedId = _folder.Entry.SharingInfo.SharedFolderId;
                                // The flags stay false when the listing returned no shared-folder
                                // metadata for this entry.
                                isTeamFolder = (_folder.Metadata != null) && _folder.Metadata.IsTeamFolder;
                                isInsideTeamFolder = (_folder.Metadata != null) && _folder.Metadata.IsInsideTeamFolder;
                            }
                            else if (!string.IsNullOrEmpty(_folder.Entry.SharingInfo.ParentSharedFolderId))
                            {
                                isInsideTeamFolder = (_folder.Metadata != null) && (_folder.Metadata.IsTeamFolder || _folder.Metadata.IsInsideTeamFolder);
                            }
                        }

                        // When scanning for non-team files, skip team folders.
                        if (!(options.IsTeamFolderOwner()) && (isInsideTeamFolder || isTeamFolder))
                        {
                            _log.Debug("Skipping folder {0} in folder {1} because the folder is a team folder", _folder.Entry.Id, _folder.Entry.Id);
                            continue;
                        }
                        else if (isTeamFolder && options.IsTeamFolderOwner())
                        {
                            // Only the owner-mode scan counts team folders here. Folders that are
                            // merely inside a team folder are not counted.
                            _statistics.Entity.TeamFoldersCount++;
                        }

                        FolderScanContext loopOptions = new FolderScanContext();
                        loopOptions.SetCursor(string.Empty);
                        loopOptions.SetServiceReader(options.GetServiceReader());
                        loopOptions.SetFolderPath(_folder.Entry.Id);
                        // ParentId is the subfolder's own shared id, or empty when the subfolder
                        // is not itself shared.
                        loopOptions.SetParentId(sharedId);
                        loopOptions.SetUserContext(options.GetUserContext());
                        loopOptions.SetIsTeamFolder(isTeamFolder);
                        loopOptions.SetIsInsideTeamFolder(isInsideTeamFolder);
                        loopOptions.SetIsTeamFolderOwner(options.IsTeamFolderOwner());
                        loopOptions.SetItemToScan(options.GetItemToScan());

                        // The folder's unit is saved before recursing, so a parent's report row
                        // always comes before its children's. A rejected folder is neither
                        // reported nor descended into.
                        if (IsValidFolderEntry(_folder, options.IsTeamFolderOwner(), options.GetServiceReader().UserTeamMemberId, options.GetServiceReader()))
                        {
                            bool sharedEx = CheckIfSharedExternally(_folder.Entry);

                            var validationResult = GetValidationResult(options.GetItemToScan(), _folder.Entry, true, sharedEx);

                            DropboxEnvironmentScanUnit unit = new DropboxEnvironmentScanUnit(validationResult)
                            {
                                UserId = options.GetItemToScan().ExportUserName,
                                Id = _folder.Entry.Id,
                                Name = _folder.Entry.Name,
                                Owner = (string.IsNullOrEmpty(options.GetItemToScan().ExportUserName) ? string.Empty : options.GetItemToScan().ExportUserName),
                                Size = _folder.Entry.Size ?? 0,
                                ParentId = (string.IsNullOrEmpty(options.GetParentId()) ? string.Empty : options.GetParentId()),
                                Path = (string.IsNullOrEmpty(_folder.Entry.PathLower) ? string.Empty : _folder.Entry.PathLower),
                                MimeType = string.Empty,
                                IsFolder = true,
                                SharedExternally = sharedEx,
                                IsTeamFolder = isTeamFolder,
                                InsideTeamFolder = isInsideTeamFolder,
                                PathDepth = ExtractPathDeep(_folder.Entry.PathLower, options.GetUserContext().FolderToScanPathDeep, System.StringSplitOptions.RemoveEmptyEntries),
                                DateCreated = _folder.Entry.ServerModified ?? DateTimeUtility.EpochTime,
                                DateModified = _folder.Entry.ClientModified ?? DateTimeUtility.EpochTime
                            };

                            options.GetUserContext().UserFoldersCount++;
                            if (Options.ReportOnFilePermissions)
                            {
                                ProcessScanUnitPermissions(unit, _folder.Entry, options.GetUserContext());
                            }
                            SaveUnitReport(unit);

                            ProcessUserDrive(loopOptions);
                        }
                        else
                        {
                            _log.Debug("Skipping folder to base user processing for this folder. Folder id {0} is a child folder of the users shared team drive.", _folder.Entry.Id);
                            continue;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception recurexc)
                    {
                        // A failure in one subfolder, including its whole subtree, is logged, and
                        // the loop moves on to the next sibling.
                        _log.Error(recurexc, $"Error processing folder to base user scan for folder {_folder.Entry.Id}.");
                        continue;
                    }
                }

                // The cursor is overwritten on the same context and the method calls itself.
                // Subfolders from the current page are therefore scanned fully before the next
                // page is fetched.
                if (results.HasMore)
                {
                    options.SetCursor(results.Cursor);
                    ProcessUserDrive(options);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exc)
            {
                _log.Error(exc, "Error Processing Folder {0}", (isBaseFolder ? "base user" : options.GetFolderPath()));
            }
        }

        /// <summary>
        /// Returns an empty result unless the destination is Exchange. In that case a report item
        /// is built from the entry and checked by the base validators.
        /// </summary>
        private ScanItemValidationResult GetValidationResult(ItemToScan item, ListFolderEntry entry, bool isFolder, bool isSharedEx)
        {
            var validationResult = new ScanItemValidationResult();

            if (IsExchangeDestination())
            {
                var report = new DropboxReportItem
                {
                    ExportUserName = item.ExportUserName,
                    ImportUserName = item.ImportUserName,
                    ItemName = entry.Name,
                    Path = entry.PathLower,
                    RootFolder = (item.Folder == null ? string.Empty : item.Folder),
                    IsFolder = isFolder,
                    ImportType = item.ImportType,
                    Size = entry.Size ?? 0,
                    Created = entry.ServerModified ?? DateTimeUtility.EpochTime,
                    Updated = entry.ClientModified ?? DateTimeUtility.EpochTime,
                    AllUsersFromSameTeam = !isSharedEx //Invert the value here.
                };

                validationResult = ValidateReportItem(report);
            }

            return validationResult;
        }

        /// <summary>
        /// An entry counts as shared externally when it has any invitee, any user from another
        /// team, or any group from another team, checked in that order. User or group entries with
        /// a null detail are ignored. For example, no invitees, two same-team users and one group
        /// with SameTeam false gives true.
        /// </summary>
        private bool CheckIfSharedExternally(ListFolderEntry folder)
        {
            bool result = (folder.Invitees != null) && folder.Invitees.Count > 0;
            if (!result)
            {
                if (folder.Users != null && (folder.Users.Count > 0))
                {
                    result = folder.Users.Any(u => u.User != null && !u.User.SameTeam);
                }
            }
            if (!result)
            {
                if (folder.Groups != null && (folder.Groups.Count > 0))
                {
                    result = folder.Groups.Any(g => g.Group != null && !g.Group.SameTeam);
                }
            }

            return result;
        }

        /// <summary>
        /// An export name counts as the team-folder owner when it matches
        /// DropboxTeamFolderOwnerExport, ignoring case with the current culture.
        /// </summary>
        private bool IsTeamItem(string item)
        {
            return (string.Compare(_configuration.DropboxTeamFolderOwnerExport, item, StringComparison.CurrentCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// Decides whether a folder may be reported and descended into. Unshared folders always
        /// pass. Team folders, and folders inside them, pass only in owner mode. With permission
        /// reporting on and a user list present, the folder needs an owner whose member id matches.
        /// With permission reporting off, the service is asked about ownership. Permission
        /// reporting on with no user list gives false.
        /// </summary>
        private bool IsValidFolderEntry(DropboxEnvironmentScanFolderItem entry, bool isTeamItem, string drvTeamAdminMemberId, IDropboxServiceReader drive)
        {
            bool isValid = false;

            if (entry.Entry.SharingInfo == null)
            {
                isValid = true;
            }
            else if ((entry.Metadata != null) && (entry.Metadata.IsTeamFolder || entry.Metadata.IsInsideTeamFolder))
            {
                isValid = isTeamItem;
            }
            else if ((entry.Entry.Users != null) && Options.ReportOnFilePermissions)
            {
                isValid = HasOwnerRootPermissions(entry.Entry.Users, drvTeamAdminMemberId);
            }
            else if (!Options.ReportOnFilePermissions && (entry.Entry.SharingInfo != null))
            {
                string id = string.Empty;

                // The folder's own shared id takes precedence. If neither id is set, the service
                // is asked with an empty id.
                if (entry.Entry.SharingInfo.SharedFolderId != null)
                {
                    id = entry.Entry.SharingInfo.SharedFolderId;
                }
                else if (entry.Entry.SharingInfo.ParentSharedFolderId != null)
                {
                    id = entry.Entry.SharingInfo.ParentSharedFolderId;
                }

                isValid = drive.IsSharedFolderOwner(id, drvTeamAdminMemberId, drive.AdminTeamMemberId);
            }

            return isValid;
        }

        /// <summary>
        /// The file counterpart of IsValidFolderEntry. It has no team-folder branch because
        /// ProcessFiles settles files in team folders before calling it. Permission reporting on
        /// with no user list gives false.
        /// </summary>
        private bool IsValidEntry(ListFolderEntry entry, string drvTeamAdminMemberId, IDropboxServiceReader drive)
        {
            bool isValid = false;

            if (entry.SharingInfo == null)
            {
                isValid = true;
            }
            else if ((entry.Users != null) && Options.ReportOnFilePermissions)
            {
                isValid = HasOwnerRootPermissions(entry.Users, drvTeamAdminMemberId);
            }
            else if (!Options.ReportOnFilePermissions)
            {
                isValid = drive.IsSharedFileOwner(entry.Id, drvTeamAdminMemberId, drive.AdminTeamMemberId);
            }

            return isValid;
        }

        /// <summary>
        /// True when any user holds the exact, case-sensitive access tag "owner" and has a team
        /// member id equal to the given id. Callers pass the reader's UserTeamMemberId.
        /// </summary>
        private bool HasOwnerRootPermissions(List<UserDetail> users, string drvTeamAdminMemberId)
        {
            bool result = false;

            if (users != null)
            {
                result = users.Any(u => u.AccessType != null && u.AccessType.Tag.Equals("owner") &&
                                        u.User != null && u.User.TeamMemberId != null && 
                                        u.User.TeamMemberId.Equals(drvTeamAdminMemberId));
            }

            return result;
        }

        /// <summary>
        /// Files in a team folder are processed only in owner mode and are flagged as inside a team
        /// folder. All other files must pass the ownership check.
        /// </summary>
        private void ProcessFiles(FolderEntriesScanContext options)
        {
            foreach (ListFolderEntry i in options.GetEntries())
            {
                if (options.GetIsInTeamFolder())
                {
                    if (options.GetIsTeamFolderOwner())
                    {
                        ProcessFile(i, options, true);
                    }
                }
                else if (IsValidEntry(i, options.GetUserTeamMemberId(), options.GetServiceReader()))
                {
                    ProcessFile(i, options, false);
                }
            }
        }

        /// <summary>
        /// Totals for file count and size are added before the document rules run, so they include
        /// skipped files. This catch has no separate OperationCanceledException clause, so
        /// cancellation raised inside is logged like any other error.
        /// </summary>
        private void ProcessFile(ListFolderEntry fi, FolderEntriesScanContext options, bool isInsideTeamFolder)
        {
            long length;
            string fileName = string.Empty;
            try
            {
                fileName = fi.Name;
                _statistics.Entity.TotalFileCount++;
                // The MIME type is derived from the file name, not from service metadata.
                string mimeType = base.ExtractMimeTypeFromPath(fi.Name);

                //Check file rule
                DocumentFilterModel fmodel = GetDocumentFilterModel(fi, options.GetItemToScan().ExportUserName, mimeType);

                length = fi.Size ?? 0;
                _statistics.Entity.TotalFileSize += length;

                // Files that fail the filter rules add to both the global and per-user skipped
                // counters and get no unit.
                if (CheckDocumentRules(fmodel))
                {
                    options.GetUserContext().UserFilesCount++;
                    var isSharedEx = CheckIfSharedExternally(fi);

                    // The unit is built and saved only when AddUniqueFile, keyed by file Id and
                    // size, returns true. The per-user size and team counters below still add the
                    // length either way.
                    if (_statistics.AddUniqueFile(fi.Id, length))
                    {
                        var validationResult = GetValidationResult(options.GetItemToScan(), fi, false, isSharedEx);

                        DropboxEnvironmentScanUnit unit = new DropboxEnvironmentScanUnit(validationResult)
                        {
                            UserId = options.GetItemToScan().ExportUserName,
                            Id = fi.Id,
                            Name = fi.Name,
                            Owner = (string.IsNullOrEmpty(options.GetItemToScan().ExportUserName) ? string.Empty : options.GetItemToScan().ExportUserName),
                            Size = fi.Size ?? 0,
                            ParentId = (string.IsNullOrEmpty(options.GetParentId()) ? string.Empty : options.GetParentId()),
                            Path = (string.IsNullOrEmpty(fi.PathLower) ? string.Empty : fi.PathLower),
                            MimeType = mimeType,
                            IsFolder = false,
                            SharedExternally = isSharedEx,
                            InsideTeamFolder = isInsideTeamFolder,
                            PathDepth = ExtractPathDeep(fi.ParentPath ?? string.Empty, options.GetUserContext().FolderToScanPathDeep, System.StringSplitOptions.RemoveEmptyEntries),
                            DateCreated = fi.ServerModified ?? DateTimeUtility.EpochTime,
                            DateModified = fi.ClientModified ?? DateTimeUtility.EpochTime
                        };

                        if (Options.ReportOnFilePermissions)
                        {
                            ProcessScanUnitPermissions(unit, fi, options.GetUserContext());
                        }
                        SaveUnitReport(unit);
                    }

                    options.GetUserContext().TotalFileSize += length;
                    if (isInsideTeamFolder)
                    {
                        _statistics.Entity.TeamFilesSize += length;
                        _statistics.Entity.TeamFilesCount++;
                    }
                }
                else
                {
                    _log.Trace("Skipping file: {0}. Document failed document model rules.", fi.Name);
                    _statistics.Entity.TotalSkippedFileCount++;
                    options.GetUserContext().TotalSkippedFilesCount++;
                }
            }
            catch (Exception e)
            {
                _log.Error(e, "Error Processing File: {0}", fileName);
                base.AddError(options.GetUserContext().ExportName, $"Error occurred processing the file: {fileName}. Details can be found in the log.", false);
            }
        }

        /// <summary>
        /// When the sharing type is not None, counts writers and readers among users, groups and
        /// invitees by exact tag. Other tags, such as "owner", are not counted. For example, two
        /// writer users and one reader group add 3 to both permission totals. The external-share
        /// count grows by one per shared unit whatever the sharing type.
        /// </summary>
        private void ProcessScanUnitPermissions(DropboxEnvironmentScanUnit unit, ListFolderEntry folder, ScanProcessUserContextBase driveProcessContext)
        {
            if (_configuration.DropboxDocumentSharingType != DocumentEmailSharingType.None)
            {
                if ((folder.Users != null) && (folder.Users.Count > 0))
                {
                    unit.UsersEditor = folder.Users.Where(u => u.AccessType != null && u.AccessType.Tag != null && u.AccessType.Tag.Equals("writer")).Count();
                    unit.UsersViewer = folder.Users.Where(u => u.AccessType != null && u.AccessType.Tag != null && u.AccessType.Tag == "reader").Count();
                }

                if ((folder.Groups != null) && (folder.Groups.Count > 0))
                {
                    unit.GroupsEditor = folder.Groups.Where(g => g.AccessType != null && g.AccessType.Tag != null && g.AccessType.Tag.Equals("writer")).Count();
                    unit.GroupsViewer = folder.Groups.Where(g => g.AccessType != null && g.AccessType.Tag != null && g.AccessType.Tag == "reader").Count();
                }

                if ((folder.Invitees != null) && (folder.Invitees.Count > 0))
                {
                    unit.InviteesEditor = folder.Invitees.Where(i => i.AccessType != null && i.AccessType.Tag != null && i.AccessType.Tag.Equals("writer")).Count();
                    unit.InviteesViewer = folder.Invitees.Where(i => i.AccessType != null && i.AccessType.Tag != null && i.AccessType.Tag == "reader").Count();
                }
                var currentPermissions = unit.UsersEditor + unit.UsersViewer + unit.GroupsEditor + unit.GroupsViewer + unit.InviteesEditor + unit.InviteesViewer;
                driveProcessContext.TotalPermissionCount += currentPermissions;
                _statistics.Entity.TotalPermissionCount += currentPermissions;
            }

            if (unit.SharedExternally)
            {
                _statistics.Entity.TotalExternalPermissionCount += 1;
            }
        }

        /// <summary>
        /// Builds the input for the base document rules. Missing dates fall back to epoch, and the
        /// message id is derived from the file Id and the export user.
        /// </summary>
        private DocumentFilterModel GetDocumentFilterModel(ListFolderEntry driveFile, string exportUserKey, string mimeType)
        {
            return new DocumentFilterModel()
            {
                Extension = driveFile.Extension,
                IsFolder = false,
                Created = driveFile.ServerModified.GetValueOrDefault(DateTimeUtility.EpochTime),
                LastModified = driveFile.ClientModified.GetValueOrDefault(DateTimeUtility.EpochTime),
                MessageId = GetMessageId(driveFile.Id, exportUserKey),
                MimeType = mimeType,
                Title = driveFile.Name,
                UserId = exportUserKey
            };
        }

        /// <summary>
        /// The explicit interface member forwards cleanup to the base scanner.
        /// </summary>
        void IEnvironmentScanner.CleanUp() => base.CleanUp();

        /// <summary>
        /// Holds one page of file entries and the flags ProcessFiles needs. It is filled once per
        /// page and never changed afterwards.
        /// </summary>
        private sealed class FolderEntriesScanContext
        {
            private IDropboxServiceReader _serviceReader;
            private List<ListFolderEntry> _entries;
            private ScanProcessUserContextBase _userContext;
            private bool _isInTeamFolder;
            private bool _isTeamFolderOwner;
            private string _userTeamMemberId;
            private ItemToScan _itemToScan;
            private string _parentId;

            public IDropboxServiceReader GetServiceReader() => _serviceReader;

            public void SetServiceReader(IDropboxServiceReader serviceReader) => _serviceReader = serviceReader;

            public List<ListFolderEntry> GetEntries() => _entries;

            public void SetEntries(List<ListFolderEntry> entries) => _entries = entries;

            public ScanProcessUserContextBase GetUserContext() => _userContext;

            public void SetUserContext(ScanProcessUserContextBase userContext) => _userContext = userContext;

            public bool GetIsInTeamFolder() => _isInTeamFolder;

            public void SetIsInTeamFolder(bool isInTeamFolder) => _isInTeamFolder = isInTeamFolder;

            public bool GetIsTeamFolderOwner() => _isTeamFolderOwner;

            public void SetIsTeamFolderOwner(bool isTeamFolderOwner) => _isTeamFolderOwner = isTeamFolderOwner;

            public string GetUserTeamMemberId() => _userTeamMemberId;

            public void SetUserTeamMemberId(string userTeamMemberId) => _userTeamMemberId = userTeamMemberId;

            public ItemToScan GetItemToScan() => _itemToScan;

            public void SetItemToScan(ItemToScan itemToScan) => _itemToScan = itemToScan;

            public string GetParentId() => _parentId;

            public void SetParentId(string parentId) => _parentId = parentId;
        }

        /// <summary>
        /// Holds the state for one folder listing. The cursor is the only field changed after
        /// setup; it is reset each time another page is requested.
        /// </summary>
        private sealed class FolderScanContext
        {
            private IDropboxServiceReader _serviceReader;
            private string _folderPath;
            private string _parentId;
            private ScanProcessUserContextBase _userContext;
            private string _cursor;
            private bool _isTeamFolder;
            private bool _isInsideTeamFolder;
            private bool _isTeamFolderOwner;
            private ItemToScan _itemToScan;

            public IDropboxServiceReader GetServiceReader() => _serviceReader;

            public void SetServiceReader(IDropboxServiceReader serviceReader) => _serviceReader = serviceReader;

            public string GetFolderPath() => _folderPath;

            public void SetFolderPath(string folderPath) => _folderPath = folderPath;

            public string GetParentId() => _parentId;

            public void SetParentId(string parentId) => _parentId = parentId;

            public ScanProcessUserContextBase GetUserContext() => _userContext;

            public void SetUserContext(ScanProcessUserContextBase userContext) => _userContext = userContext;

            public string GetCursor() => _cursor;

            public void SetCursor(string cursor) => _cursor = cursor;

            public bool IsTeamFolder() => _isTeamFolder;

            public void SetIsTeamFolder(bool isTeamFolder) => _isTeamFolder = isTeamFolder;

            public bool IsInsideTeamFolder() => _isInsideTeamFolder;

            public void SetIsInsideTeamFolder(bool isInsideTeamFolder) => _isInsideTeamFolder = isInsideTeamFolder;

            public bool IsTeamFolderOwner() => _isTeamFolderOwner;

            public void SetIsTeamFolderOwner(bool isTeamFolderOwner) => _isTeamFolderOwner = isTeamFolderOwner;

            public ItemToScan GetItemToScan() => _itemToScan;

            public void SetItemToScan(ItemToScan itemToScan) => _itemToScan = itemToScan;
        }
    }
}
