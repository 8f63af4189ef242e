/*
 * Scans a Box enterprise one user at a time. For each requested user and start folder it works in
 * parallel: it opens a Box reader as that user, walks the folder tree depth first, and turns each
 * item the user owns into a CSV scan unit, a validation result and counts for that user's HTML
 * report row. Shared totals from the base scanner (counts, sizes, unique id sets) are updated from
 * several threads through Interlocked calls or locks. When permission reporting is on, the
 * enterprise logins are loaded first so that collaborators can be sorted into internal and
 * external. Reports are generated once all users finish, even after errors or cancellation.
 */
using MelveVia.Grpc.Common.Models;
using Box.V2.Models;
using mireza.Common;
using mireza.Migration.Box.Interface;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.Box;
using mireza.Migration.Core.EnvironmentScan.CsvMapping;
using mireza.Migration.Core.EnvironmentScan.Validation;
using mireza.Migration.Report.EnvironmentScan;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace mireza.Migration.Box {
    /// <summary>
    /// Scans the Box Enterprise environment and generates a CSV file with information specific to each object.
    /// </summary>
    public class BoxEnvironmentScanner : EnvironmentScanner<BoxEnvironmentScanUnit, BoxEnvironmentScanUnitCsvMapping>, IEnvironmentScanner {
        /// <summary>
        /// Builds Box readers: one created with empty user names to list enterprise users, and one
        /// per scanned user in ProcessUsers.
        /// </summary>
        private readonly IBoxServiceReaderFactory _boxServiceReaderFactory;
        private readonly Logger _logger = LogManager.GetLogger(nameof(BoxEnvironmentScanner));

        /// <summary>
        /// Logins of enterprise users. It stays empty unless permission reporting is on and the
        /// user fetch succeeds. While it is empty, every collaborator login counts as external in
        /// GetFolderCollaborations.
        /// </summary>
        private List<string> _enterpriseUsers = new List<string>();
        private DateTime _startTime;
        /// <summary>
        /// Root folder name per export user. ScanUser writes it before recursing, and the
        /// report-item builders read it with the indexer, so that write must come first. It is
        /// concurrent because users are scanned on parallel threads.
        /// </summary>
        private ConcurrentDictionary<string, string> _rootFolderNameByExportUserName = new ConcurrentDictionary<string, string>();

        public BoxEnvironmentScanner(Configuration configuration,
            IBoxServiceReaderFactory boxServiceReaderFactory,
            IHtmlFileReportWriter htmlReportWriter) : base(configuration, htmlReportWriter) {
            _boxServiceReaderFactory = boxServiceReaderFactory;
        }

        /// <summary>
        /// Empties both per-scan collections before the base class releases its own resources.
        /// </summary>
        public override void Dispose() {
            if (_rootFolderNameByExportUserName != null)
                _rootFolderNameByExportUserName.Clear();
            if (_enterpriseUsers != null)
                _enterpriseUsers.Clear();

            base.Dispose();
        }

        protected override void InitValidators() {
            // Base validators are registered first and the Box-specific validator is appended
            // after them.
            base.InitValidators();
            _exchangeScanItemValidators.Add(new BoxItemValidator());
        }

        /// <summary>
        /// Process the scan.
        /// </summary>
        public async Task Process(BaseScanEnvironmentOptions options) {
            // Runs the scan with no way to cancel it.
            await Process(options, CancellationToken.None);
        }

        /// <summary>
        /// Process the scan.
        /// </summary>
        public async Task Process(BaseScanEnvironmentOptions options, CancellationToken cancellationToken) {
            // Parallel options are built from MaxThreads and the token before any work starts,
            // because ProcessUsers reads them.
            SetupParallelOptions(options.MaxThreads, cancellationToken);
            this.Options = options;

            // Enterprise users must be loaded before any user is scanned, since the
            // external-collaborator checks compare against that list.
            if (options.ReportOnFilePermissions) {
                var boxService = _boxServiceReaderFactory.Create(_configuration, string.Empty, string.Empty, true);
                GetEnterpriseUsers(boxService);
            }

            // Stored in a field so that every parallel worker and every recursion step can check
            // it.
            _cancellationToken = cancellationToken;
            _outputFolder = options.OutputFolderPath;

            if (!options.ItemsToScan.AnyElements())
            {
                await Task.FromResult(0);
            }

            // Start time is taken just before the user scans begin, after the enterprise-user
            // lookup.
            _startTime = DateTime.Now;
            // Moves the blocking Parallel.ForEach onto the thread pool so this method can be
            // awaited.
            await Task.Run(() => ProcessUsers(options.ItemsToScan), _cancellationToken);
        }

        private void ProcessUsers(List<ItemToScan> itemsToScan) {
            try {
                // Each item is an independent user scan. How many run at once is limited by
                // _scanParallelOptions.
                Parallel.ForEach(itemsToScan, _scanParallelOptions, (itemToScan, pls) => {
                    _cancellationToken.ThrowIfCancellationRequested();

                    try {
                        _logger.Debug("Starting to scan user:" + itemToScan.ExportUserName + " at folder: " + itemToScan.Folder + " at Thread    ");

                        // Each worker gets its own reader acting as that export user. SetUp is
                        // called on it before any Box request.
                        IBoxServiceReader boxService = _boxServiceReaderFactory.Create(_configuration, string.Empty, itemToScan.ExportUserName, true);
                        boxService.SetUp();

                        ScanUser(boxService, itemToScan);

                        // ScanUser catches its own non-cancellation errors, so this event also
                        // fires for users whose scan recorded an error.
                        ItemScanCompletedFire(itemToScan);
                    }
                    catch (OperationCanceledException) {
                        // This is a normal behavior on cancel.
                        throw;
                    }
                    catch (Exception ex) {
                        // A failure for one user is logged and recorded, and the loop goes on with
                        // the remaining users.
                        _logger.Warn(ex, "Cannot process User {0}", itemToScan.ExportUserName);
                        AddError(new ScanError(itemToScan.ExportUserName, $"Cannot process User. {ex.GetMessage()}"));
                    }
                });
            }
            catch (OperationCanceledException) {
                throw;
            }
            catch (Exception ex) {
                _logger.Error(ex, "Internal error processing user.");
                AddError(new ScanError(string.Empty, ex.Message));
            }
            finally {
                // Runs even on cancellation or an internal error, so reports always cover whatever
                // units were saved so far.
                GenerateReports();
            }
        }

        /// <summary>
        /// Scans one user's tree and records its totals. Errors other than cancellation become a
        /// ScanError for that user instead of being thrown.
        /// </summary>
        private void ScanUser(IBoxServiceReader boxService, ItemToScan itemToScan) {
            // 1. Create the context to carry out stats for csv.
            // 2. Retrieve all folders and subfolder in the subtree.
            //      a. For each folder, update the stats context.
            //      b. For each item in folder, update the stats context
            //      c. Generate report row (perform business rules and adjust row values accordingly.

            try {
                // We need to check if this is the whole scan. Base Folders API does not work for this case.
                string folderName = itemToScan.Folder == BASE_FOLDER ? BaseFolderSelector : itemToScan.Folder;
                // Created outside the inner try so the finally below can always write this user's
                // HTML row.
                ScanProcessUserContextBase scanProcessUserContext =
                    new ScanProcessUserContextBase(itemToScan.ExportUserName, itemToScan.ImportUserName, folderName, itemToScan.ImportType);

                try {

                    // Fetches the requested start folder in full; a null result means it could not
                    // be found or read.
                    BoxFolder userFolder = boxService.GetFolderInformationFull(itemToScan.Folder);
                    if (userFolder == null) {
                        AddError(new ScanError {
                            UserId = itemToScan.ExportUserName,
                            Message = $"The User Root Folder {itemToScan.Folder} does not exist. Please check the folder id is valid and that you have access to it."
                        });
                        // Returning here still runs the finally, so the user gets an HTML row
                        // built from the unfilled context.
                        return;
                    }

                    _rootFolderNameByExportUserName[itemToScan.ExportUserName] = userFolder.Name;

                    // If we are not doing the whole scan the path would include the parent folder from base folder. Need to get rid of that part.
                    if (itemToScan.Folder != BASE_FOLDER) {
                        var pathFromScannedFolder = userFolder.BuiltPath.StartsWith(BaseFolderSelector) ? userFolder.BuiltPath.Remove(0, 9) : userFolder.BuiltPath;
                        // Sets the offset that is later subtracted from item depths. Example: if
                        // ExtractUserFolderPathDeep returns 3, the stored value becomes 2. A
                        // result of 0 stays 0, so the value never goes below zero.
                        scanProcessUserContext.FolderToScanPathDeep = ExtractUserFolderPathDeep(pathFromScannedFolder);
                        if (scanProcessUserContext.FolderToScanPathDeep > 0)
                            scanProcessUserContext.FolderToScanPathDeep--; // We subtract one to count the root folder as path deep .
                    }

                    // Recursive with post-order
                    ScanFolder(boxService, userFolder, 0, scanProcessUserContext);

                    // Merges this user's permission count into the global total under the same
                    // lock used while counting roles.
                    lock (_permissionCountLock) {
                        _totalPermissionCount += scanProcessUserContext.TotalPermissionCount;
                    }

                    InitOffice365LimitFlag(scanProcessUserContext.IsOffice365LimitMet);
                }
                finally {
                    // Written whether the scan succeeded, returned early or threw.
                    _htmlReportWriter.WriteSingleUserFileReportRow(scanProcessUserContext);
                }
            }
            catch (OperationCanceledException) {
                throw;
            }
            catch (Exception ex) {
                // Logged as a warning and recorded per user. Cancellation was rethrown above, so
                // it never reaches this point.
                _logger.Warn(ex, Constants.ScanUserErrorMessage, itemToScan.ExportUserName, ex.Message);
                AddError(new ScanError(itemToScan.ExportUserName, $"Cannot process User. {ex.GetMessage()}"));
            }
        }

        /// <summary>
        /// Returns the logins of collaborators that are not in the enterprise list. The comparison
        /// is exact and case-sensitive, and duplicates are kept. Example: collaborators a@x
        /// (enterprise) and b@y give [b@y]. If the call fails, the error is logged and whatever was
        /// collected so far is returned.
        /// </summary>
        private List<string> GetFolderCollaborations(IBoxServiceReader boxService, BoxItem item) {
            var externalCollaborators = new List<string>();
            try {
                var collaborations = boxService.GetCollaborations(item, item.Name);
                if (collaborations != null && collaborations.Entries != null && collaborations.Entries.AnyElements()) {
                    foreach (var collaboration in collaborations.Entries) {
                        if (collaboration.AccessibleBy != null) {
                            var accesibleBy = collaboration.AccessibleBy.Login;
                            if (!_enterpriseUsers.Any(add => string.Equals(add, accesibleBy))) {
                                externalCollaborators.Add(accesibleBy);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException) {
                throw;
            }
            catch (Exception ex) {
                _logger.Warn(ex, "Cannot get externalCollaborations from item with name {0}.", item.Name);
            }

            return externalCollaborators;
        }

        /// <summary>
        /// For each folder: update the folder counters, report the matching child items, report the
        /// folder itself if the user owns it, then recurse into each child whose type is
        /// FileString, with depth plus one.
        /// </summary>
        private void ScanFolder(IBoxServiceReader boxService, BoxFolder boxFolder, long deepFolder, ScanProcessUserContextBase scanProcessUserContext) {
            _cancellationToken.ThrowIfCancellationRequested();

            // This shouldn't happen but can happen because of remote possible errors in .net api.
            if (boxFolder == null)
                return;

            var folderId = boxFolder.Id;
            // A folder counts as the user's only when its owner login exactly matches the export
            // name.
            var ownedByUserExportName = boxFolder.OwnedBy.Login == scanProcessUserContext.ExportName;

            // Stats on all Folders even if they are not from the root folder or not from the user.
            if (folderId != BASE_FOLDER) {
                // The unique set is shared by all users while the total counts every visit. A
                // folder reached by two users adds 2 to the total and 1 to the unique count.
                if (!_totalUniqueDirectories.Contains(folderId)) {
                    _totalUniqueDirectories.Add(folderId);
                    Interlocked.Increment(ref _uniqueFolderCount);
                }

                Interlocked.Increment(ref _totalFolderCount);

                // Count the folders owned by the user.
                if (ownedByUserExportName) {
                    Interlocked.Increment(ref scanProcessUserContext.UserFoldersCount);
                }
            }

            // Items in Folder and Subfolder.
            var items = boxService.ListFolder(folderId);
            // Only items of the two folder types are passed to GenerateBoxFilesReport, which
            // decides per item whether to report it as a file or skip it.
            var sourceLocalFolders = items.Where(x => x.Type == CastedTypes.FolderAlias || x.Type == CastedTypes.FolderBox).ToList();

            // Report for Subfolders on folders.
            if (sourceLocalFolders.AnyElements())
                GenerateBoxFilesReport(boxService, sourceLocalFolders, deepFolder, scanProcessUserContext);

            // The base folder gets no report row of its own; other owned folders are validated and
            // reported after their children.
            if (ownedByUserExportName && folderId != BASE_FOLDER) {
                var folderValidationResult = CreateAndValidateFolderReportItem(boxService, boxFolder, scanProcessUserContext);
                CreateBoxFilesReport(boxService, boxFolder, true, scanProcessUserContext, folderValidationResult);
            }

            // Go deeper and recursive on subfolders.
            foreach (var item in items.Where(x => CastedTypes.FileString.Equals(x.Type))) {
                _cancellationToken.ThrowIfCancellationRequested();

                try {
                    // Each matching child is fetched again in full before recursing, because
                    // ScanFolder reads owner, id and path details from the full folder.
                    BoxFolder boxDirector = boxService.GetFolderInformationFull(item.Id);

                    // Recursive call.
                    ScanFolder(boxService, boxDirector, deepFolder + 1, scanProcessUserContext);
                }
                catch (OperationCanceledException) {
                    throw;
                }
                catch (Exception ex) {
                    // The error is rethrown after logging, so one failing child stops the rest of
                    // this user's tree. ScanUser then records it as that user's error.
                    _logger.Warn(ex, $"Ignoring user errors.");
                    throw;
                }
            }
        }

        /// <summary>
        /// Reports each item the export user owns from the given list. Folder-type items and ".url"
        /// names are counted as skipped. Every owned item runs the document rules and adds to the
        /// file count and size totals.
        /// </summary>
        private void GenerateBoxFilesReport(IBoxServiceReader boxService, List<BoxItem> items, long deepFolder, ScanProcessUserContextBase scanProcessUserContext) {
            // NOTE: THIS METHOD GENERATE A SIGNIFICATIVE BIG AMOUNT OF CALLS TO BOX: 3 for each FOLDER AND FILE.
            foreach (var item in items) {
                _cancellationToken.ThrowIfCancellationRequested();

                // Items owned by anyone else are ignored entirely, with no counting, rules or
                // report row.
                if (item.OwnedBy.Login != scanProcessUserContext.ExportName)
                    continue;

                // Incremented before the skip check, so this total includes items that are later
                // skipped.
                Interlocked.Increment(ref _totalFileCount);

                var extension = item.Name.GetExtensionSafe();
                var mimeType = extension.GetMimeTypeFromExtension();

                // Each owned item is passed through the document rules as a non-folder, with
                // missing dates replaced by their default values.
                CheckDocumentRules(
                    new DocumentFilterModel {
                        Created = item.CreatedAt.GetValueOrDefault(),
                        Extension = extension,
                        IsFolder = false,
                        LastModified = item.ModifiedAt.GetValueOrDefault(),
                        MessageId = GetMessageId(item.Id, scanProcessUserContext.ExportName),
                        MimeType = mimeType,
                        Title = item.Name,
                        UserId = scanProcessUserContext.ExportName
                    });

                // The overall size also includes skipped items; a missing size adds 0.
                lock (_totalFileSizeLock) {
                    _totalFileSize += item.Size.GetValueOrDefault(0);
                }

                // This only take place if the owner is the user. We do not report files or folders owned by different users.
                // Folders are added at the start.
                if ((item.Type != CastedTypes.FolderBox)
                    && !extension.Equals(".url")) {
                    // Validation runs before the unit is built because the unit's constructor
                    // takes the validation result.
                    var fileValidationResult = CreateAndValidateFileReportItem(boxService, item, scanProcessUserContext);
                    CreateBoxFilesReport(boxService, item, false, scanProcessUserContext, fileValidationResult);
                    Interlocked.Increment(ref scanProcessUserContext.UserFilesCount);

                    // Total Unique Files Size, we compute FileSize using file no matter the directory.
                    if (!_totalUniqueFiles.Contains(item.Id)) {
                        // File ids are shared across users, so a file seen in several scans adds
                        // its size to the unique total once.
                        _totalUniqueFiles.Add(item.Id);
                        Interlocked.Increment(ref _uniqueFileCount);

                        lock (_uniqueFileSizeLock) {
                            _totalUniqueFileSize += item.Size.GetValueOrDefault();
                        }
                    }

                    lock (_totalFileSizeLock) {
                        scanProcessUserContext.TotalFileSize += item.Size.GetValueOrDefault();
                    }
                }
                else {
                    // Skipped.
                    Interlocked.Increment(ref _totalSkippedFilesCount);
                    // Skipped items are counted both globally and for this user, and they get no
                    // report row.
                    Interlocked.Increment(ref scanProcessUserContext.TotalSkippedFilesCount);
                }
            }
        }

        /// <summary>
        /// Builds and validates a report item only when the destination is Exchange; otherwise it
        /// returns an empty validation result.
        /// </summary>
        private ScanItemValidationResult CreateAndValidateFileReportItem(IBoxServiceReader boxService, BoxItem item, ScanProcessUserContextBase scanProcessUserContext) {
            if (IsExchangeDestination()) {
                var boxReportItem = new BoxReportItem() {
                    ExportUserName = scanProcessUserContext.ExportName,
                    ImportUserName = scanProcessUserContext.ImportName,
                    ItemName = item.Name,
                    Path = item.BuiltPath,
                    RootFolder = _rootFolderNameByExportUserName[scanProcessUserContext.ExportName],
                    Size = item.Size.GetValueOrDefault(0),
                    IsFolder = false,
                    ImportType = scanProcessUserContext.ImportType
                };

                // External collaborators are looked up only for BoxFile instances that report
                // collaborations, so other item types never trigger the extra Box call.
                if (Options.ReportOnFilePermissions) {
                    var boxFile = item as BoxFile;
                    if (boxFile != null) {
                        if (boxFile.HasCollaborations.GetValueOrDefault(false)) {
                            boxReportItem.ExternalCollaborators = GetFolderCollaborations(boxService, item);
                        }
                    }
                }

                return ValidateReportItem(boxReportItem);
            }

            return new ScanItemValidationResult();
        }

        /// <summary>
        /// Same as the file version, but marks the item as a folder, leaves its size unset and
        /// checks collaborations on any folder that reports them.
        /// </summary>
        private ScanItemValidationResult CreateAndValidateFolderReportItem(IBoxServiceReader boxService, BoxFolder folder, ScanProcessUserContextBase scanProcessUserContext) {
            if (IsExchangeDestination()) {
                var boxReportItem = new BoxReportItem() {
                    ExportUserName = scanProcessUserContext.ExportName,
                    ImportUserName = scanProcessUserContext.ImportName,
                    ItemName = folder.Name,
                    Path = folder.BuiltPath,
                    RootFolder = _rootFolderNameByExportUserName[scanProcessUserContext.ExportName],
                    IsFolder = true,
                    ImportType = scanProcessUserContext.ImportType
                };

                if (Options.ReportOnFilePermissions) {
                    if (folder.HasCollaborations.GetValueOrDefault(false)) {
                        boxReportItem.ExternalCollaborators = GetFolderCollaborations(boxService, folder);
                    }
                }

                return ValidateReportItem(boxReportItem);
            }

            return new ScanItemValidationResult();
        }

        /// <summary>
        /// Builds one CSV unit for an item, optionally counts its collaborator roles, and saves it.
        /// A null item is ignored.
        /// </summary>
        private void CreateBoxFilesReport(IBoxServiceReader boxService, BoxItem item, bool isFolder, ScanProcessUserContextBase scanProcessUserContext, ScanItemValidationResult validationResult) {
            if (item == null)
                return;

            bool hasExternalPermissions = false;
            if (Options.ReportOnFilePermissions) {
                // If this is a file or folder with collaboration we need to know if there is external ones.
                hasExternalPermissions = GetFolderCollaborations(boxService, item).AnyElements();
            }

            string parentId = item.Parent != null ? item.Parent.Id : string.Empty;

            // Files are one level below their folder, so they are measured with the offset plus
            // one while folders use the offset itself.
            BoxEnvironmentScanUnit report = new BoxEnvironmentScanUnit(validationResult) {
                UserId = scanProcessUserContext.ExportName,
                Id = item.Id,
                Name = item.Name,
                Owner = scanProcessUserContext.ExportName,
                Size = item.Size.GetValueOrDefault(0),
                ParentId = string.IsNullOrEmpty(parentId) ? string.Empty : parentId,
                Path = string.IsNullOrEmpty(item.BuiltPath) ? string.Empty : item.BuiltPath,
                MimeType = isFolder ? string.Empty : ExtractMimeTypeFromPath(item.Name),
                IsFolder = isFolder,
                SharedExternally = hasExternalPermissions,
                PathDepth = ExtractPathDeep(item.BuiltPath, isFolder ? scanProcessUserContext.FolderToScanPathDeep : scanProcessUserContext.FolderToScanPathDeep + 1),
            };

            if (hasExternalPermissions) {
                // Box Audit Report: We got external shared file.
                lock (_permissionExternalCountLock) {
                    Interlocked.Increment(ref _totalExternalPermissionCount);
                }
            }

            // Role counting runs only when permission reporting is on and the sharing type is not
            // NoNotification.
            if (Options.ReportOnFilePermissions && _configuration.BoxDocumentSharingType != DocumentEmailSharingType.NoNotification) {
                _logger.Debug("Getting Collaborations for: " + item.Name);
                var collaborations = boxService.GetCollaborations(item, item.Name);
                if (collaborations != null && collaborations.Entries != null) {
                    foreach (BoxCollaboration bc in collaborations.Entries) {
                        // Sets a flag used to check if have to add one to the report item, the the rolle name is expected
                        var valid = true;

                        lock (_permissionCountLock) {
                            // The role is lowercased before it is matched against the role
                            // constants.
                            var role = bc.Role.ToLower();
                            switch (role) {
                                case BoxCollaboration.Roles.Editor: // Can Edit: This only applies to documents, files that are double-clicked to open are affected. The other capabilities can also be done, if you choose to share a whole folder instead of a specific document. The reason is that while collaborators can edit a document they can't move it.
                                    report.Editor++;
                                    break;
                                case BoxCollaboration.Roles.CoOwner:
                                    report.CoOwner++;
                                    break;
                                case BoxCollaboration.Roles.Viewer_Uploader:
                                    report.ViewerUploader++;
                                    break;
                                case BoxCollaboration.Roles.Previewer_Uploader:
                                    report.PreviewerUploader++;
                                    break;
                                case BoxCollaboration.Roles.Viewer: // Can view and select in the UI: A folder with de-selected sub-folders. Collaborator can see and re-select those sub-folders for synch later on.
                                    report.Viewer++;
                                    break;
                                case BoxCollaboration.Roles.Previewer:
                                    report.Previewer++;
                                    break;
                                case BoxCollaboration.Roles.Uploader:
                                    report.Uploader++;
                                    break;
                                default:
                                    valid = false;
                                    break;
                            }

                            // Roles that match none of the known values are left out of both the
                            // per-role counts and the permission total.
                            if (valid) {
                                scanProcessUserContext.TotalPermissionCount++;
                            }
                        }
                    }
                }
            }

            // The unit is saved even when the collaboration lookup returned nothing.
            SaveUnitReport(report);
        }

        /// <summary>
        /// All the users in the box directory.
        /// </summary>
        private void GetEnterpriseUsers(IBoxServiceReader boxService) {
            try {
                _logger.Debug("Getting enterprise users.");
                // Requests users with the arguments 1000 and null; an empty or null result leaves
                // the list empty.
                List<BoxUser> enterpriseUsers = boxService.GetUsers(1000, null);
                if (enterpriseUsers == null || !enterpriseUsers.AnyElements()) {
                    _logger.Warn("No users found.");
                    return;
                }
                // Only non-empty logins are kept, because collaborators are matched on login.
                _enterpriseUsers = enterpriseUsers.Where(eu => !string.IsNullOrEmpty(eu.Login)).Select(eu => eu.Login).ToList();
            }
            catch (OperationCanceledException) {
                throw;
            }
            catch (Exception ex) {
                // Failure here leaves the list empty, so later collaborator checks treat every
                // login as external.
                _logger.Warn(ex, "Cannot establish file permission auditing. Configuration will be used as default.");
            }
        }

        /// <summary>
        /// Cleans a Box path before the base depth calculation: it drops leading slashes and then a
        /// leading base-folder selector, matched without regard to case.
        /// </summary>
        protected override int ExtractPathDeep(string path, int userFolderPathDeep = 0, StringSplitOptions splitOptions = StringSplitOptions.None) {
            // We just need to clean the path in the case of Box. If we are doing a whole scan the path for the base Folder must have an extra '/'.
            if (!string.IsNullOrEmpty(path)) {
                path = path.TrimStart('/');
                if (path.StartsWith(BaseFolderSelector, StringComparison.OrdinalIgnoreCase)) {
                    path = path.Remove(0, 9);
                }
            }

            // StringSplitOptions.None is always passed on; the caller's splitOptions argument is
            // not forwarded.
            return base.ExtractPathDeep(path, userFolderPathDeep, StringSplitOptions.None);
        }
    }
}
