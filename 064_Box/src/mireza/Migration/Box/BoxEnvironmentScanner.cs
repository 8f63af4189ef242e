/*
 * Scans one user's Box folder tree and records, for each folder and file the user owns, a scan
 * unit, validation results, permission counts and running statistics. Process stores the options,
 * loads internal user logins when permission reporting is on, sets up validators, then awaits
 * ProcessItem on a worker task. ProcessItem opens the statistics store for the item and creates a
 * reader for the export user. ScanUserFolder then recurses through ScanFolder and ScanFiles and
 * writes one report row. The internal login list and the per-user root folder names are filled
 * before the recursion reads them, and statistics are saved after every unit and once more at the
 * end.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Box.Interface;
using mireza.Migration.Box.Models;
using mireza.Migration.Core.EnvironmentScan.Validation;
using mireza.Migration.Report.EnvironmentScan;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static mireza.Migration.Core.Constants;
using static mireza.Migration.Core.EnvironmentScan.ScanProcessUserContextBase;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.Box;
using mireza.Migration.Core.EnvironmentScan.CsvMapping;
using mireza.Migration.Core.EnvironmentScan.Statistics.File;
using mireza.Common;
using mireza.Migration.Core.EnvironmentScan.Report;
using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Box
{
    public class BoxEnvironmentScanner : EnvironmentScanner<BoxEnvironmentScanUnit, BoxEnvironmentScanUnitCsvMapping>, IEnvironmentScanner
    {
        /// <summary>
        /// Creates service readers. Process creates one with no user name only to list users, and
        /// ProcessItem creates one per scanned item for the export user.
        /// </summary>
        private readonly IBoxServiceReaderFactory _boxServiceReaderFactory;
        private readonly Logger _logger = LogManager.GetLogger("BoxEnvironmentScanner");
        /// <summary>
        /// Starts empty and is replaced only by a successful LoadInternalUsers. While it stays
        /// empty, every collaborator login is treated as external.
        /// </summary>
        private List<string> _internalUserLogins = new List<string>();
        /// <summary>
        /// Maps an export user name to the name of the folder its scan started from. ScanUserFolder
        /// fills it before ScanFolder runs, because ValidateFile and ValidateFolder read it with
        /// the indexer, which throws for a missing key.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _rootFolderNames = new ConcurrentDictionary<string, string>();

        #region Initialization

        public BoxEnvironmentScanner(Configuration configuration, IBoxServiceReaderFactory boxServiceReaderFactory, IHtmlFileReportWriter htmlReportWriter, IDbAccessCreator dbAccessCreator)
               : base(configuration, htmlReportWriter, dbAccessCreator)
        {
            _boxServiceReaderFactory = boxServiceReaderFactory;
        }

        /// <summary>
        /// Keeps the base validators and adds the Box item validator. Process calls this on every
        /// run before any item is scanned.
        /// </summary>
        protected override void InitValidators()
        {
            base.InitValidators();
            _exchangeScanItemValidators.Add(new BoxItemValidator());
        }

        #endregion Initialization

        #region Private functions
        /// <summary>
        /// Options must be set here before any scanning, since the validation and unit-saving steps
        /// read Options.ReportOnFilePermissions.
        /// </summary>
        public async Task Process(EnvironmentScanProcessOptions options)
        {
            Options = options;
            if (options.ReportOnFilePermissions)
            {
                // This reader is passed empty strings for both names and is used only to enumerate
                // users.
                var service = _boxServiceReaderFactory.Create(_configuration, string.Empty, string.Empty);
                LoadInternalUsers(service);
            }
            InitValidators();
            // The scan runs on a thread-pool task and is awaited, so Process completes only after
            // ProcessItem's final statistics save.
            await Task.Run(() => ProcessItem(options.ItemToScan));
        }
        /// <summary>
        /// The inner catch reports the failure together with the item. The outer catch handles
        /// failures thrown while that report is made. The finally saves statistics whichever path
        /// is taken.
        /// </summary>
        private void ProcessItem(MelveVia.Grpc.Common.Models.ItemToScan itemToScan)
        {
            try
            {
                try
                {
                    _logger.Debug(Constants.Status.UserScanStarted, itemToScan.ExportUserName, itemToScan.Folder);
                    // The statistics store is keyed by the item's key as a string.
                    InitStatisticsDb(itemToScan.ItemKey.ToString());

                    IBoxServiceReader service = _boxServiceReaderFactory.Create(_configuration, string.Empty, itemToScan.ExportUserName);
                    // SetUp runs before any folder read on this reader.
                    service.SetUp();

                    ScanUserFolder(service, itemToScan);
                }
                catch (Exception ex)
                {
                    HandleGlobalException(ex, itemToScan);
                }
            }
            catch (Exception except)
            {
                HandleGlobalException(except);
            }
            finally
            {
                _statistics.Save();
            }
        }
        /// <summary>
        /// Wraps a whole user scan. Inner failures mark the context Failed and rethrow, the finally
        /// writes the report row, and the outer catch logs and records a user-level error instead
        /// of propagating it.
        /// </summary>
        private void ScanUserFolder(IBoxServiceReader service, ItemToScan itemToScan)
        {
            try
            {
                // The root folder id is shown in the report under the root path name rather than
                // as an id.
                var itemName = itemToScan.Folder == Env.RootFolderId ? Core.Env.BoxRootPath : itemToScan.Folder;

                ScanProcessUserContextBase scanProcessContext = new ScanProcessUserContextBase(itemToScan.ExportUserName, itemToScan.ImportUserName, itemName, itemToScan.ImportType);

                try
                {
                    var folderInformation = service.GetFolderInformationFull(itemToScan.Folder);

                    // Returns early with an error. The finally below still writes a report row,
                    // with status NoData or Completed, because the status was never set to Failed.
                    if (folderInformation == null)
                    {
                        AddError(itemToScan.ExportUserName, "empty folder information for folder: " + itemToScan.Folder + StringResolver.Resolve(-1449159825), true);
                        return;
                    }

                    // Stored before the recursion because every validation call looks this name up
                    // by export user.
                    _rootFolderNames[itemToScan.ExportUserName] = folderInformation.Name;
                    if (itemToScan.Folder != Env.RootFolderId)
                    {
                        // Strips the root path prefix, which is compared case-sensitively here.
                        // For example, the root path followed by "/A/B" becomes "/A/B".
                        var folderPath = folderInformation.BuiltPath.StartsWith(Core.Env.BoxRootPath) ? folderInformation.BuiltPath.Remove(0, Core.Env.BoxRootPath.Length) : folderInformation.BuiltPath;

                        scanProcessContext.FolderToScanPathDeep = ExtractUserFolderPathDeep(folderPath);

                        // The depth is lowered by one only when it is positive, so this step never
                        // produces a negative depth. It stays unchanged when scanning starts at
                        // the root folder.
                        if (scanProcessContext.FolderToScanPathDeep > 0)
                        {
                            scanProcessContext.FolderToScanPathDeep--;
                        }
                    }

                    ScanFolder(service, folderInformation, scanProcessContext);

                    // Adds the permissions counted by SaveScanUnit during this user's scan to the
                    // global total.
                    _statistics.Entity.TotalPermissionCount += scanProcessContext.TotalPermissionCount;

                    CheckMigrationLimits(scanProcessContext);
                }
                catch (Exception exception)
                {
                    // Marking the context Failed before rethrowing keeps the finally from
                    // overwriting the status with Completed or NoData.
                    scanProcessContext.ScanStatus = ScanProcessStatus.Failed;
                    throw exception;
                }
                finally
                {
                    // ScanFolder can also set Failed without throwing, so the status is recomputed
                    // only when no failure was recorded.
                    if (scanProcessContext.ScanStatus != ScanProcessStatus.Failed)
                        scanProcessContext.ScanStatus = scanProcessContext.IsZeroItems ? ScanProcessStatus.NoData : ScanProcessStatus.Completed;
                    _htmlReportWriter.WriteSingleUserFileReportRow(scanProcessContext);
                }
            }
            catch (Exception except)
            {
                _logger.Warn(except, Constants.Status.UserExportFolderWarningMsg, itemToScan.ExportUserName, except.GetFlattenedMessage());
                AddError(itemToScan.ExportUserName, Constants.Status.UserExportFolderErrorMessage, true);
            }
        }
        /// <summary>
        /// Returns the collaborator logins that are not in the internal login list, using an
        /// ordinal, case-sensitive match. For example, with internal logins ["a@x"] and
        /// collaborators a@x and b@y, the result is ["b@y"]. Entries with no AccessibleBy are
        /// skipped. On failure the error is logged and the logins gathered so far are returned.
        /// </summary>
        private List<string> GetExternalCollaborators(IBoxServiceReader service, BoxItem boxItem)
        {
            List<string> externalCollaborators = new List<string>();

            try
            {
                var collaborations = service.GetCollaborations(boxItem, boxItem.Name);
                if (collaborations?.Entries != null && ListExtensions.HasItems(collaborations.Entries))
                {
                    foreach (var itemCollaboration in collaborations.Entries)
                    {
                        if (itemCollaboration.AccessibleBy != null)
                        {
                            var userContact = itemCollaboration.AccessibleBy.Login;
                            bool isInSideCollaboration = _internalUserLogins.Any(a => string.Equals(a, userContact));
                            if (!isInSideCollaboration)
                            {
                                externalCollaborators.Add(userContact);
                            }
                        }
                    }
                }
            }
            catch (Exception except)
            {
                _logger.Warn(except, Constants.Status.ERROR_GETTING_ITEM_EXTERNAL_COLLABORATIONS, boxItem.Name);
            }
            return externalCollaborators;
        }
        /// <summary>
        /// Walks the tree depth-first. Files in a folder are scanned first, then the folder's own
        /// unit is saved, then each subfolder is fetched and recursed into. The root folder is
        /// never counted or saved as a unit.
        /// </summary>
        private void ScanFolder(IBoxServiceReader service, BoxFolder boxFolder, ScanProcessUserContextBase scanProcessUserContext)
        {
            string itemId;
            var folderName = string.Empty;
            try
            {
                if (boxFolder == null)
                {
                    return;
                }
                else
                {
                    folderName = boxFolder.Name;
                    itemId = boxFolder.Id;
                    // Ownership decides whether the folder adds to the user's folder count and
                    // whether it gets a scan unit. The global folder statistics below count every
                    // non-root folder whoever owns it.
                    bool ownedBy = boxFolder.OwnedBy.Login == scanProcessUserContext.ExportName;
                    if (itemId != Env.RootFolderId)
                    {
                        _statistics.AddUniqueFolder(itemId);
                        _statistics.Entity.TotalFolderCount++;
                        if (ownedBy)
                        {
                            scanProcessUserContext.UserFoldersCount++;
                        }
                    }

                    // One listing serves both passes. Files and web links go to ScanFiles, and
                    // items of folder type are recursed into.
                    var boxItems = service.ListFolder(itemId);
                    var files = boxItems.Where(x => x.Type == Constants.Box.FileType || x.Type == Constants.Box.WebLinkType).ToList();
                    if (ListExtensions.HasItems(files))
                    {
                        ScanFiles(service, files, scanProcessUserContext);
                    }

                    if (ownedBy && itemId != Env.RootFolderId)
                    {
                        ScanItemValidationResult validationResult = ValidateFolder(service, boxFolder, scanProcessUserContext);
                        SaveScanUnit(service, boxFolder, true, scanProcessUserContext, validationResult);
                    }

                    var folders = boxItems.Where(x => Constants.Box.FolderType.Equals(x.Type));
                    string destinationFolderName;
                    BoxFolder folder;
                    foreach (var item in folders)
                    {
                        destinationFolderName = string.Empty;
                        try
                        {
                            // Full information is fetched for each subfolder, and that object is
                            // what is recursed into and later saved.
                            folder = service.GetFolderInformationFull(item.Id);
                            destinationFolderName = folder.Name;
                            ScanFolder(service, folder, scanProcessUserContext);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception exception)
                        {
                            _logger.Error(exception, Constants.Status.PROCESSING_ERROR, exception.GetFlattenedMessage());
                            AddError(scanProcessUserContext.ExportName, Constants.Status.PROCESSING_ERROR_FILE_FOLDER + destinationFolderName + Constants.Status.ERROR_SUFFIX, false);
                        }
                    }
                }
            }
            catch (Exception except)
            {
                // A failure in this folder's own listing or processing marks the whole user scan
                // Failed but does not throw. ScanUserFolder's finally keeps that status.
                _logger.Error(except, Constants.Status.REPORT_FOLDER_ERROR, except.GetFlattenedMessage());
                AddError(scanProcessUserContext.ExportName, Constants.Status.PROCESSING_ERROR_FILE_FOLDER + folderName + Constants.Status.ERROR_SUFFIX, false);
                scanProcessUserContext.ScanStatus = ScanProcessStatus.Failed;
            }
        }
        /// <summary>
        /// Only items owned by the export user are counted. Web links and notes-extension files
        /// still count toward the file total, the total size and the document rule checks, but are
        /// counted as skipped instead of being validated and saved. For example, three owned items
        /// (a .docx, a web link and a notes file) add 3 to TotalFileCount, 2 to
        /// TotalSkippedFileCount and 1 to UserFilesCount.
        /// </summary>
        private void ScanFiles(IBoxServiceReader service, List<BoxItem> boxItems, ScanProcessUserContextBase scanProcessUserContext)
        {
            string extension;
            string mimeType;
            foreach (var boxItem in boxItems)
            {
                if (boxItem.OwnedBy.Login != scanProcessUserContext.ExportName)
                {
                    continue;
                }
                if (boxItem.OwnedBy.Login == scanProcessUserContext.ExportName)
                {
                    _statistics.Entity.TotalFileCount++;
                    extension = StringUtil.GetExtensionSafe(boxItem.Name);
                    mimeType = StringUtil.GetMimeTypeFromExtension(extension);

                    // Missing created or modified times become default DateTime values here,
                    // whereas the report and unit models fall back to the epoch time.
                    var documentFilterModel = new DocumentFilterModel()
                    {
                        Created = boxItem.CreatedAt.GetValueOrDefault(),
                        Extension = extension,
                        IsFolder = false,
                        LastModified = boxItem.ModifiedAt.GetValueOrDefault(),
                        MessageId = GetMessageId(boxItem.Id, scanProcessUserContext.ExportName),
                        MimeType = mimeType,
                        Title = boxItem.Name,
                        UserId = scanProcessUserContext.ExportName
                    };

                    CheckDocumentRules(documentFilterModel);

                    // A missing size counts as zero here and in every later size total.
                    _statistics.Entity.TotalFileSize += (long)(boxItem.Size ?? 0);

                    if (boxItem.Type != Constants.Box.WebLinkType && !extension.Equals(Env.NotesExtension))
                    {
                        ScanItemValidationResult validationResult = ValidateFile(service, boxItem, scanProcessUserContext);
                        SaveScanUnit(service, boxItem, false, scanProcessUserContext, validationResult);

                        scanProcessUserContext.UserFilesCount++;

                        // The item id is passed along with its size, so the statistics can track
                        // the file as unique by id.
                        _statistics.AddUniqueFile(boxItem.Id, (long)(boxItem.Size ?? 0));

                        scanProcessUserContext.TotalFileSize += (long)(boxItem.Size ?? 0);
                    }
                    else
                    {
                        _statistics.Entity.TotalSkippedFileCount++;
                        scanProcessUserContext.TotalSkippedFilesCount++;
                    }
                }
            }
        }
        /// <summary>
        /// Builds a report item and validates it only when IsExchangeDestination returns true.
        /// Otherwise an empty result is returned. External collaborators are looked up only for
        /// BoxFile instances whose HasCollaborations is true, and null counts as false.
        /// </summary>
        private ScanItemValidationResult ValidateFile(IBoxServiceReader service, BoxItem boxItem, ScanProcessUserContextBase scanProcessUserContext)
        {
            if (IsExchangeDestination())
            {
                var reportModel = new BoxReportItem
                {
                    ExportUserName = scanProcessUserContext.ExportName,
                    ImportUserName = scanProcessUserContext.ImportName,
                    ItemName = boxItem.Name,
                    Path = boxItem.BuiltPath,
                    RootFolder = _rootFolderNames[scanProcessUserContext.ExportName],
                    IsFolder = false,
                    ImportType = scanProcessUserContext.ImportType,
                    Size = boxItem.Size ?? 0,
                    Created = boxItem.CreatedAt ?? DateTimeUtility.EpochTime,
                    Updated = boxItem.ModifiedAt ?? DateTimeUtility.EpochTime,
                };

                if (Options.ReportOnFilePermissions)
                {
                    if (boxItem is BoxFile boxFile)
                    {
                        if (boxFile.HasCollaborations ?? false)
                        {
                            reportModel.ExternalCollaborators = GetExternalCollaborators(service, boxItem);
                        }
                    }
                }

                return ValidateReportItem(reportModel);
            }
            return new ScanItemValidationResult();
        }
        /// <summary>
        /// Mirrors ValidateFile for folders, but leaves Size unset. It checks HasCollaborations on
        /// the folder itself, with no type test.
        /// </summary>
        private ScanItemValidationResult ValidateFolder(IBoxServiceReader service, BoxFolder boxFolder, ScanProcessUserContextBase scanProcessUserContext)
        {
            if (IsExchangeDestination())
            {
                var reportModel = new BoxReportItem
                {
                    ExportUserName = scanProcessUserContext.ExportName,
                    ImportUserName = scanProcessUserContext.ImportName,
                    ItemName = boxFolder.Name,
                    Path = boxFolder.BuiltPath,
                    RootFolder = _rootFolderNames[scanProcessUserContext.ExportName],
                    IsFolder = true,
                    ImportType = scanProcessUserContext.ImportType,
                    Created = boxFolder.CreatedAt ?? DateTimeUtility.EpochTime,
                    Updated = boxFolder.ModifiedAt ?? DateTimeUtility.EpochTime,
                };

                if (Options.ReportOnFilePermissions)
                {
                    if (boxFolder.HasCollaborations ?? false)
                    {
                        reportModel.ExternalCollaborators = GetExternalCollaborators(service, boxFolder);
                    }
                }

                return ValidateReportItem(reportModel);
            }
            return new ScanItemValidationResult();
        }
        /// <summary>
        /// Builds and saves one scan unit. SharedExternally is true when at least one collaborator
        /// is external. Each matched collaboration role adds one to the unit's count for that role
        /// and one to the user's permission total.
        /// </summary>
        private void SaveScanUnit(IBoxServiceReader service, BoxItem boxItem, bool isFolder, ScanProcessUserContextBase scanProcessUserContext, ScanItemValidationResult validationResult)
        {
            if (boxItem == null)
            {
                return;
            }

            bool sharedExternally = false;
            if (Options.ReportOnFilePermissions)
            {
                // Collaborators are read here separately from the validation step, and only when
                // permission reporting is on. Otherwise the item is never marked as shared
                // externally.
                sharedExternally = ListExtensions.HasItems(GetExternalCollaborators(service, boxItem));
            }

            string parentId = boxItem.Parent != null ? boxItem.Parent.Id : string.Empty;

            var unit = new BoxEnvironmentScanUnit(validationResult)
            {
                UserId = scanProcessUserContext.ExportName,
                Id = boxItem.Id,
                Name = boxItem.Name,
                Owner = scanProcessUserContext.ExportName,
                Size = boxItem.Size ?? 0,
                ParentId = string.IsNullOrEmpty(parentId) ? string.Empty : parentId,
                Path = string.IsNullOrEmpty(boxItem.BuiltPath) ? string.Empty : boxItem.BuiltPath,
                MimeType = isFolder ? string.Empty : ExtractMimeTypeFromPath(boxItem.Name),
                IsFolder = isFolder,
                SharedExternally = sharedExternally,
                PathDepth = ExtractPathDeep(boxItem.BuiltPath, isFolder ? scanProcessUserContext.FolderToScanPathDeep : scanProcessUserContext.FolderToScanPathDeep + 1),
                DateCreated = boxItem.CreatedAt ?? DateTimeUtility.EpochTime,
                DateModified = boxItem.ModifiedAt ?? DateTimeUtility.EpochTime
            };

            // Counts the item once, however many external collaborators it has.
            if (sharedExternally)
            {
                _statistics.Entity.TotalExternalPermissionCount++;
            }

            if (Options.ReportOnFilePermissions)
            {
                // Role counting is skipped entirely when the sharing type is NONE, so
                // TotalPermissionCount stays unchanged for this item.
                if (_configuration.BoxDocumentSharingType != DocumentEmailSharingType.NONE)
                {
                    _logger.Debug(Constants.Status.COLLECT_PERMISSION_BOX_GETTING_COLLABORATORS, boxItem.Name);

                    var collaborations = service.GetCollaborations(boxItem, boxItem.Name);
                    if (collaborations?.Entries != null)
                    {
                        foreach (var collaboration in collaborations.Entries)
                        {
                            bool hasPermission = true;
                            // Roles are lowercased before matching. For example, one collaboration
                            // matching the editor constant, one matching the viewer constant and
                            // one matching nothing give Editor 1 and Viewer 1, and add 2 to
                            // TotalPermissionCount.
                            switch (collaboration.Role.ToLower())
                            {
                                case Constants.Status.ROLE_EDITOR:
                                    unit.Editor++;
                                    break;

                                case Constants.Status.ROLE_CO_OWNER:
                                    unit.CoOwner++;
                                    break;

                                case Constants.Status.ROLE_VIEWER_UPLOADER:
                                    unit.ViewerUploader++;
                                    break;

                                case Constants.Status.ROLE_PREVIEWER_UPLOADER:
                                    unit.PreviewerUploader++;
                                    break;

                                case Constants.Status.ROLE_VIEWER:
                                    unit.Viewer++;
                                    break;

                                case Constants.Status.ROLE_PREVIEWER:
                                    unit.Previewer++;
                                    break;

                                case Constants.Status.ROLE_UPLOADER:
                                    unit.Uploader++;
                                    break;

                                default:
                                    hasPermission = false;
                                    break;
                            }

                            if (hasPermission)
                                scanProcessUserContext.TotalPermissionCount++;
                        }
                    }
                }
            }

            SaveUnitReport(unit);

            // Saving after each unit keeps the statistics store current while the scan is still
            // running.
            _statistics.Save();
        }

        /// <summary>
        /// Replaces the internal login list with every non-empty login returned by GetUsers(1000).
        /// When the result is null or empty, or a non-cancellation error occurs, the list keeps its
        /// previous contents. Cancellation propagates.
        /// </summary>
        private void LoadInternalUsers(IBoxServiceReader bollServiceReader)
        {
            try
            {
                _logger.Debug(Constants.Status.BoxServiceGettingUsersMsg);

                var allUsers = bollServiceReader.GetUsers(1000);

                if (allUsers == null || !ListExtensions.HasItems(allUsers))
                {
                    _logger.Warn(Constants.Status.NO_USERS_FOUND);
                    return;
                }

                _internalUserLogins = allUsers.Where(u => !string.IsNullOrEmpty(u.Login)).Select(user => user.Login).ToList();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception except)
            {
                _logger.Warn(except, Constants.Status.USER_ENUMERATION_EXCEPTION);
            }
        }
        #endregion Private functions

        #region Protected functions
        /// <summary>
        /// Normalizes a Box path before the base depth count. Leading slashes are trimmed and the
        /// root path prefix is removed, ignoring case. For example, "/" followed by the root path
        /// and "/A/b.txt" becomes "/A/b.txt".
        /// </summary>
        protected override int ExtractPathDeep(string path, int userFolderPathDeep = default, StringSplitOptions splitOptions = StringSplitOptions.None)
        {
            if (!string.IsNullOrEmpty(path))
            {
                path = path.TrimStart('/');
                if (path.StartsWith(Env.BoxRootPath, StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Remove(0, Env.BoxRootPath.Length);
                }
            }
            // Whatever split options the caller passes, the base method receives
            // StringSplitOptions.None.
            return base.ExtractPathDeep(path, userFolderPathDeep, StringSplitOptions.None);
        }
        #endregion Protected functions

        /// <summary>
        /// Explicit interface implementation that forwards to the base class CleanUp.
        /// </summary>
        void IEnvironmentScanner.CleanUp()
        {
            CleanUp();
        }
    }
}
