/*
 * Scans each requested item's folders recursively and builds one report unit per folder and per
 * file that passes the document filters, while adding counts, sizes and permission tallies both to
 * a per-item context and to a statistics store. Process stores the options, sets up the
 * validators, then runs ScanItem for each item in turn on one background task. ScanItem opens the
 * statistics for that item and walks each root through ScanFolderItem and ScanFolder, which
 * reports the directory, hands its files to ScanFolderFiles and then recurses into subfolders.
 * Both paths end in AddReportUnit, which turns allowed access rules into per-right counters and
 * saves the unit. Errors are logged and recorded through AddError at each level, so a failing
 * subfolder returns without stopping its siblings.
 */
using System; using System.Collections.Concurrent; using System.Collections.Generic; using System.Diagnostics; using System.Globalization; using System.Linq; using System.Reflection; using System.Threading; using System.Threading.Tasks; using MelveVia.Grpc.Common.Models; using MelveVia.Grpc.Common.Models.Enums; using mireza.Common; using mireza.Common.Exceptions; using mireza.Migration.Core; using mireza.Migration.Core.EnvironmentScan; using mireza.Migration.Core.EnvironmentScan.CsvMapping; using mireza.Migration.Core.EnvironmentScan.Report; using mireza.Migration.Core.EnvironmentScan.Validation; using mireza.Migration.Core.Interfaces; using mireza.Migration.Core.Windows; using mireza.Migration.Report.EnvironmentScan; using NLog; using Pri.LongPath; namespace mireza.Migration.FileSystem
{
    public class FileSystemEnvironmentScanner : EnvironmentScanner<FileSystemEnvironmentScanUnit, FileSystemEnvironmentScanUnitCsvMapping>, IEnvironmentScanner
    {
        private readonly Logger _logger = LogManager.GetLogger("FileSystemEnvironmentScanner");
        /// <summary>
        /// Maps an export user name to the name of the last existing root folder scanned for that
        /// user; each later root of the same item overwrites the earlier value.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _exportUserFolderNames = new ConcurrentDictionary<string, string>();
        public FileSystemEnvironmentScanner(Configuration configuration, IHtmlFileReportWriter htmlReportWriter, IDbAccessCreator dbAccessCreator) : base(configuration, htmlReportWriter, dbAccessCreator) { }
        /// <summary>
        /// Options must be non-null and must be stored before scanning, because ScanFolder,
        /// ScanFolderFiles and AddReportUnit read Options.ReportOnFilePermissions. Items run one
        /// after another inside a single Task.Run, so ScanItem calls never overlap even though the
        /// method is async.
        /// </summary>
        public async Task Process(EnvironmentScanProcessOptions options)
        {
            ThrowIf.Argument.IsNull(options, nameof(options));
            Options = options;
            InitValidators();
            await Task.Run(() => {
                foreach (MelveVia.Grpc.Common.Models.ItemToScan itemData in options.ItemsToScan)
                {
                    ScanItem(itemData);
                }
            });
        }
        /// <summary>
        /// Each item gets its own statistics through InitStatisticsDb, keyed by ItemKey. The
        /// finally block saves them whether the scan ends normally or through the general error
        /// path.
        /// </summary>
        private void ScanItem(MelveVia.Grpc.Common.Models.ItemToScan itemData)
        {
            try
            {
                InitStatisticsDb(itemData.ItemKey.ToString());
                // Folder can hold several roots separated by ';'. Empty entries are dropped, so
                // "C:\a;;D:\b" gives two roots.
                string[] folders = itemData.Folder.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // One context is shared by all roots of the item, so its file, folder, size and
                // permission totals add up across roots and feed a single report row.
                ScanProcessUserContextBase context = new ScanProcessUserContextBase(itemData.ExportUserName, itemData.ImportUserName, itemData.Folder, itemData.ImportType);
                for (int i = 0; i < folders.Length; i++)
                {
                    string item = folders[i];
                    // A missing root is recorded with the last AddError argument false, unlike the
                    // general error below, which passes true. The remaining roots are still
                    // scanned.
                    if (!Directory.Exists(item))
                    {
                        AddError(itemData.ExportUserName, "NotFound: Input folder not found: " + item, false);
                        continue;
                    }
                    // DirectoryInfo, Directory, Path and File here are the Pri.LongPath types,
                    // because System.IO is not imported; DriveInfo below is named with System.IO
                    // for the same reason.
                    DirectoryInfo di = new DirectoryInfo(item);
                    _exportUserFolderNames[itemData.ExportUserName] = di.Name;
                    // Set before each root is scanned, so AddReportUnit measures path depths
                    // against the root currently being walked.
                    context.FolderToScanPathDeep = ExtractUserFolderPathDeep(di.FullName);
                    ScanFolderItem(item, itemData, context);
                }
                // A ScanActionNotAllowed status set during scanning is kept; otherwise the item
                // ends as NoData when the context holds zero items, or as Completed.
                if (context.ScanStatus != ScanProcessUserContextBase.ScanProcessStatus.ScanActionNotAllowed)
                {
                    context.ScanStatus = context.IsZeroItems ? ScanProcessUserContextBase.ScanProcessStatus.NoData : ScanProcessUserContextBase.ScanProcessStatus.Completed;
                }
                // Exactly one HTML row is written per item, however many roots it had. If an
                // exception reaches the catch below, no row is written.
                _htmlReportWriter.WriteSingleUserFileReportRow(context);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "FileSystemExportScanProcess: General error");
                AddError(itemData.ExportUserName, "FileSystemExportScanProcess: General error", true);
            }
            finally
            {
                _statistics.Save();
            }
        }
        /// <summary>
        /// Wraps one root scan so that any exception ends only this root and the other roots of the
        /// item still run.
        /// </summary>
        private void ScanFolderItem(string folder, MelveVia.Grpc.Common.Models.ItemToScan itemData, ScanProcessUserContextBase context)
        {
            try
            {
                // The context is shared across roots, so the count is captured here to take the
                // difference after the walk.
                var permissionCountBefore = context.TotalPermissionCount;
                ScanFolder(folder, 0L, context, true);
                // Only the permissions counted under this root are added to the statistics, so
                // earlier roots of the shared context are not added again.
                _statistics.Entity.TotalPermissionCount += context.TotalPermissionCount - permissionCountBefore;
                // Limits are checked after each root against the context totals, which already
                // include all earlier roots of the item.
                CheckMigrationLimits(context);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ScanFolderItem()) error: {Message}", ex.GetFlattenedMessage());
                AddError(itemData.ExportUserName, "General error scanning length path " + folder + ".", false);
            }
        }
        /// <summary>
        /// Reports this folder, then its files, then each subfolder by recursion, depth first.
        /// isRoot is true only for the call made by ScanFolderItem.
        /// </summary>
        private void ScanFolder(string folder, long pathDeep, ScanProcessUserContextBase context, bool isRoot)
        {
            try
            {
                // A subfolder listed by its parent may be gone by the time it is visited; that
                // case is recorded and the walk of this branch stops.
                if (!Directory.Exists(folder))
                {
                    AddError(context.ExportName, "NotFound: Input folder not found: " + folder, false);
                    return;
                }
                WindowsFileUtils.EnsureUncAvailability(folder);
                DirectoryInfo info = new DirectoryInfo(folder);
                // First, report the directory itself
                ScanItemValidationResult validationResult = new ScanItemValidationResult();
                // Exchange-specific validation runs only for an Exchange destination; otherwise
                // the unit carries an empty validation result.
                if (IsExchangeDestination())
                {
                    ReportItemBase newReportRow = new ReportItemBase(EnvironmentScanReportType.ExchangeEnvironmentScan)
                    {
                        ExportUserName = context.ExportName,
                        ImportUserName = context.ImportName,
                        ItemName = info.Name,
                        Path = info.FullName,
                        RootFolder = context.RootFolder,
                        IsFolder = true,
                        ImportType = context.ImportType,
                        MigrateTopFolder = _configuration.DocumentsTopLevelFolder
                    };
                    validationResult = ValidateReportItem(newReportRow);
                }
                // The id is the SHA1 of the lower-cased path with a trailing separator removed, so
                // "D:\Data\" and "d:\data" count as the same unique folder.
                string id = StringUtil.SHA1(folder.ToLower().TrimEnd(Path.DirectorySeparatorChar));
                _statistics.AddUniqueFolder(id);
                // Folder counters grow even when the root case below writes no unit for this
                // folder.
                context.UserFoldersCount++;
                _statistics.Entity.TotalFolderCount++;
                var fileSecurity = default(System.Security.AccessControl.FileSystemSecurity);
                // Without the option, fileSecurity stays null and AddReportUnit records no
                // permission counters.
                if (Options.ReportOnFilePermissions)
                {
                    fileSecurity = InitFileSecurity(folder);
                }
                // This is only the parent's name, not its full path, and it is empty for a drive
                // root.
                string parentPath = info.Parent != null ? info.Parent.Name : string.Empty;
                // Due to long path updates in .Net 4.6.2 we get the drive's Root. i.e. D:\
                // We need to change it to reference the entire drive
                if (isRoot && !FileUtils.IsUncPath(info.FullName) && string.Equals(info.FullName, context.RootFolder, StringComparison.InvariantCultureIgnoreCase))
                {
                    // DriveInfo.Name is the root of the drive, so a unit is written only when the
                    // scanned root is the drive itself, e.g. D:\. A root such as D:\Data that
                    // equals RootFolder gets no folder unit, but its files and subfolders are
                    // still reported.
                    var driveInfo = new System.IO.DriveInfo(info.FullName);
                    if (string.Equals(driveInfo.Name, info.FullName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        AddReportUnit(info.Name, true, parentPath, info.FullName, 0, fileSecurity, context, validationResult);
                    }
                }
                else
                {
                    AddReportUnit(info.Name, true, parentPath, info.FullName, 0, fileSecurity, context, validationResult);
                }
                // Files are reported before subfolders. Because this call sits inside the try, a
                // failure while listing or reading files skips all subfolders of this folder.
                ScanFolderFiles(folder, context);
                string[] subDirs;
                try
                {
                    // Only a permission failure is handled here and it ends this branch; any other
                    // error falls to the outer catch.
                    subDirs = Directory.GetDirectories(folder);
                }
                catch (UnauthorizedAccessException e)
                {
                    string message = string.Format("Directory '{0}' exists, but cannot open it (no sufficient permissions)", folder);
                    _logger.Error(message, e);
                    AddError(context.ExportName, message, false);
                    return;
                }
                // Recursive call to the subfolder:
                if (subDirs.Any())
                {
                    foreach (string subFolder in subDirs)
                    {
                        // Add deep level for this subfolder
                        ScanFolder(subFolder, pathDeep + 1, context, false);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ScanFolder(): error occurred. {Message}", ex.GetFlattenedMessage());
                AddError(context.ExportName, "ScanFolder: General error length path " + folder + ".", false);
            }
        }
        /// <summary>
        /// Unlike ScanFolder, this has no catch of its own, so any exception it raises ends the
        /// enclosing ScanFolder call for that folder.
        /// </summary>
        private void ScanFolderFiles(string folder, ScanProcessUserContextBase context)
        {
            DirectoryInfo directory = new DirectoryInfo(folder);
            foreach (FileInfo file in directory.GetFiles())
            {
                string extension = file.Name.GetExtensionSafe();
                ScanItemValidationResult validationResult;
                var fileSecurity = default(System.Security.AccessControl.FileSystemSecurity);
                string mimeType = extension.GetMimeTypeFromExtension();
                // Create the document filter model
                var filter = new DocumentFilterModel()
                {
                    Created = file.GetFileCreatedDate(),
                    Extension = extension,
                    IsFolder = false,
                    LastModified = file.GetFileLastModifiedDate(),
                    MessageId = GetMessageId(file.FullName, context.ExportName),
                    MimeType = mimeType,
                    Title = file.Name,
                    UserId = context.ExportName
                };
                // Check to see if this file meets the filter rules
                bool passesFilters = CheckDocumentRules(filter);
                // The store's total file count and size include every file, even ones the filters
                // skip, while the context counters below grow only for files that pass.
                _statistics.Entity.TotalFileCount++;
                _statistics.Entity.TotalFileSize += file.Length;
                if (passesFilters)
                {
                    validationResult = new ScanItemValidationResult();
                    if (IsExchangeDestination())
                    {
                        // Exchange validation
                        ReportItemBase newReportRow = new ReportItemBase(EnvironmentScanReportType.ExchangeEnvironmentScan)
                        {
                            ExportUserName = context.ExportName,
                            ImportUserName = context.ImportName,
                            ItemName = file.Name,
                            Path = file.FullName,
                            RootFolder = context.RootFolder,
                            IsFolder = false,
                            Size = file.Length,
                            ImportType = context.ImportType,
                            MigrateTopFolder = _configuration.DocumentsTopLevelFolder
                        };
                        validationResult = ValidateReportItem(newReportRow);
                    }
                    context.UserFilesCount++;
                    // Same id scheme as folders: SHA1 of the lower-cased full path, so paths that
                    // differ only in case count once.
                    string id = StringUtil.SHA1(file.FullName.ToLower().TrimEnd(Path.DirectorySeparatorChar));
                    _statistics.AddUniqueFile(id, file.Length);
                    context.TotalFileSize += file.Length;
                    // Add security
                    fileSecurity = null;
                    if (Options.ReportOnFilePermissions)
                    {
                        fileSecurity = InitFileSecurity(file.FullName);
                    }
                    // just add a file
                    AddReportUnit(file.Name, false, directory.Name, file.FullName, file.Length, fileSecurity, context, validationResult);
                }
                else
                {
                    // A skipped file gets no report unit and no unique-file entry, only these two
                    // counters.
                    _statistics.Entity.TotalSkippedFileCount++;
                    context.TotalSkippedFilesCount++;
                }
            }
        }
        /// <summary>
        /// Any failure is logged as a warning and yields null, which AddReportUnit treats as having
        /// no access rules. ScanFolder also calls this for folder paths.
        /// </summary>
        private System.Security.AccessControl.FileSecurity InitFileSecurity(string fileName)
        {
            try
            {
                return FileSystemFileUtils.GetAccessControl(fileName);
            }
            catch (Exception)
            {
                _logger.Warn(string.Format("Unable to access file's access control information for file: {0}. The request may have been canceled or the user account is lacking permissions. Skipping...", fileName));
                return null;
            }
        }
        private void AddReportUnit(string folderOrFileName, bool isFolder, string parentId, string path, long fileSize, System.Security.AccessControl.FileSystemSecurity security, ScanProcessUserContextBase context, ScanItemValidationResult validationResult)
        {
            System.Security.AccessControl.AuthorizationRuleCollection rulesColl = null;
            if (security == null)
            {
                _logger.Debug(string.Format("Control access is null for file '{0}'", folderOrFileName));
            }
            else
            {
                try
                {
                    // Both explicit and inherited rules are requested, with identities resolved to
                    // NTAccount names.
                    rulesColl = security.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown; any other failure leaves rulesColl null, so the
                    // unit is still saved with zero permission counters.
                    throw;
                }
                catch
                {
                    _logger.Debug($"Could not Get Rules for Reported File or Folder - ", folderOrFileName);
                }
            }
            FileSystemEnvironmentScanUnit unit = new FileSystemEnvironmentScanUnit(validationResult);
            unit.UserId = context.ExportName;
            // Id and Name are both the bare file or folder name, so items with the same name in
            // different folders share an Id.
            unit.Id = folderOrFileName;
            unit.Name = folderOrFileName;
            unit.Owner = context.ExportName;
            unit.Size = fileSize;
            unit.ParentId = parentId;
            unit.Path = path;
            unit.MimeType = isFolder ? string.Empty : ExtractMimeTypeFromPath(folderOrFileName);
            unit.IsFolder = isFolder;
            // Files subtract one level more than folders, so a file gets the same depth as its
            // folder. With a root offset d, folder "D:\a\b" (3 segments) gives 3-d and file
            // "D:\a\b\f.txt" (4 segments) gives 4-(d+1), which is also 3-d.
            unit.PathDepth = ExtractPathDeep(path, isFolder ? context.FolderToScanPathDeep : context.FolderToScanPathDeep + 1);
            // Translate permissions
            if (Options.ReportOnFilePermissions && _configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.NotSet)
            {
                if (rulesColl != null && rulesColl.Count > 0)
                {
                    foreach (System.Security.AccessControl.FileSystemAccessRule rule in rulesColl)
                    {
                        // Deny rules are ignored. Each allow rule adds one to every counter whose
                        // right it fully contains.
                        if (rule.AccessControlType != System.Security.AccessControl.AccessControlType.Deny)
                        {
                            var rights = rule.FileSystemRights;
                            // Each test needs every bit of the right. FullControl contains all
                            // thirteen narrower rights tested below, so a single FullControl rule
                            // raises fourteen counters and adds 14 to TotalPermissionCount.
                            if ((rights & System.Security.AccessControl.FileSystemRights.FullControl) == System.Security.AccessControl.FileSystemRights.FullControl)
                            {
                                unit.FullControl++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.ReadData) == System.Security.AccessControl.FileSystemRights.ReadData)
                            {
                                unit.ListFolderReadData++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.WriteData) == System.Security.AccessControl.FileSystemRights.WriteData)
                            {
                                unit.CreateFilesWriteData++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.AppendData) == System.Security.AccessControl.FileSystemRights.AppendData)
                            {
                                unit.CreateFoldersAppendData++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.ReadExtendedAttributes) == System.Security.AccessControl.FileSystemRights.ReadExtendedAttributes)
                            {
                                unit.ReadExtendedAttributes++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.WriteExtendedAttributes) == System.Security.AccessControl.FileSystemRights.WriteExtendedAttributes)
                            {
                                unit.WriteExtendedAttributes++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.ExecuteFile) == System.Security.AccessControl.FileSystemRights.ExecuteFile)
                            {
                                unit.TraverseFolderExecuteFile++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.DeleteSubdirectoriesAndFiles) == System.Security.AccessControl.FileSystemRights.DeleteSubdirectoriesAndFiles)
                            {
                                unit.DeleteSubdirectoriesAndFiles++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.ReadAttributes) == System.Security.AccessControl.FileSystemRights.ReadAttributes)
                            {
                                unit.ReadAttributes++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.WriteAttributes) == System.Security.AccessControl.FileSystemRights.WriteAttributes)
                            {
                                unit.WriteAttributes++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.Delete) == System.Security.AccessControl.FileSystemRights.Delete)
                            {
                                unit.Remove++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.ReadPermissions) == System.Security.AccessControl.FileSystemRights.ReadPermissions)
                            {
                                unit.ReadPermissions++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.ChangePermissions) == System.Security.AccessControl.FileSystemRights.ChangePermissions)
                            {
                                unit.ChangePermissions++;
                                context.TotalPermissionCount++;
                            }
                            if ((rights & System.Security.AccessControl.FileSystemRights.TakeOwnership) == System.Security.AccessControl.FileSystemRights.TakeOwnership)
                            {
                                unit.TakeOwnership++;
                                context.TotalPermissionCount++;
                            }
                        }
                    }
                }
            }
            // Both the unit and the statistics are saved after every unit, so results written so
            // far persist even if a later step fails.
            SaveUnitReport(unit);
            _statistics.Save();
        }
        /// <summary>
        /// Returns the number of path segments minus userFolderPathDeep. The splitOptions argument
        /// does not change the split, which keeps empty segments.
        /// </summary>
        protected override int ExtractPathDeep(string path, int userFolderPathDeep = 0, StringSplitOptions splitOptions = StringSplitOptions.None)
        {
            int result = 0;
            if (!string.IsNullOrEmpty(path))
            {
                // Remove any trailing slashes
                path = path.TrimStart(Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
                if (!string.IsNullOrEmpty(path))
                {
                    result = path.Split(Path.DirectorySeparatorChar).Length - userFolderPathDeep;
                }
            }
            return result;
        }
        /// <summary>
        /// Explicit interface member that forwards to the CleanUp method of the class.
        /// </summary>
        void IEnvironmentScanner.CleanUp()
        {
            CleanUp();
        }
    }
}
namespace mireza.Migration.FileSystem
{
    /// <summary>
    /// Thrown when the service encounters an exception that it cannot recover from.
    /// </summary>
    public class FileSystemExporterException : Exception
    {
        /// <summary>
        /// Constructs a new instance of a FileSystemExporterException
        /// </summary>
        public FileSystemExporterException()
        {
        }
        /// <summary>
        /// Constructs a new instance of a FileSystemExporterException specifying a message to include in the exception output
        /// </summary>
        /// <param name="message">An exception message</param>
        public FileSystemExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }
        /// <summary>
        /// Constructs a new instance of a FileSystemExporterException specifying a message and a nested exception to include in the exception output
        /// </summary>
        /// <param name="message">An exception message</param>
        /// <param name="innerException">An exception to encapsulte within this one</param>
        public FileSystemExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }
        /// <summary>
        /// Constructs a new instance of a FileSystemExporterException from serialization data and a streaming context
        /// </summary>
        protected FileSystemExporterException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
namespace mireza.Migration.FileSystem
{
    /// <summary>
    /// Static helper for reading access control; the empty public constructor is not needed to call
    /// it.
    /// </summary>
    public class FileSystemFileUtils
    {
        public FileSystemFileUtils()
        {
        }
        /// <summary>
        /// Returns the FileSecurity for the given file path.
        /// </summary>
        public static System.Security.AccessControl.FileSecurity GetAccessControl(string fileName)
        {
            // Reads only the Access, Owner and Group sections, leaving out Audit. File here is the
            // Pri.LongPath type.
            return File.GetAccessControl(fileName, System.Security.AccessControl.AccessControlSections.Access | System.Security.AccessControl.AccessControlSections.Owner | System.Security.AccessControl.AccessControlSections.Group);
        }
    }
}
