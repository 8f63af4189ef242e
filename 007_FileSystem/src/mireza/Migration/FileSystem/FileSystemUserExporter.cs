/*
 * Exports one user's documents from one or more file-system roots into the migration pipeline.
 * ProcessAccount first validates the user and the target platform, then ProcessFileSystemFolders
 * handles the top-level folder. When configured, it also fills the AD principal cache in
 * domainAds. It then walks the semicolon-separated roots in two passes: directories first (a pass
 * that can be skipped) and files second. Every item goes through ProcessUserFile, which applies
 * the document filter, hands the item and domainAds to a FileSystemDocumentExporter, and records
 * the outcome in statistics and the item result. GetStream and GetFileStream supply file contents,
 * either whole or as a byte range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using mireza.Migration.Core;

using NLog;
using System.Security.Cryptography;
using mireza.Common;

using Pri.LongPath;

namespace mireza.Migration.FileSystem
{
    public class FileSystemUserExporter : UserExporterBase
    {
        static FileSystemUserExporter()
        {
            UserExporterBase._logger = LogManager.GetLogger("@FileSystemUserExporter.class");
        }

        public FileSystemUserExporter(Configuration configuration) : base(configuration)
        { }

        /// <summary>
        /// Validation runs before any folder work, so a rejected configuration exports nothing. The
        /// ExportFinish status is set only if folder processing returns without throwing.
        /// </summary>
        protected override void ProcessAccount(UserStatistics statistics)
        {
            _logger.Debug("@FileSystemUserExporter.class_name");

            CheckProceedPlatformMigration(_user, statistics);

            ProcessFileSystemFolders(statistics);

            _logger.Debug("@FileSystemUserExporter.migration_completed_for_user" + _user.DisplayName);

            statistics.UpdateStatus("@FileSystemUserExporter.user_import_completed", MigrationState.ExportFinish);
        }

        #region Private Methods

        /// <summary>
        /// Filled by LoadDocumentsAdUsers only when DocumentsResolveAdEmailAddresses is set.
        /// Otherwise it stays unassigned, and that value is what each FileSystemDocumentExporter
        /// receives.
        /// </summary>
        private Dictionary<string, ActiveDirectoryPrincipal> domainAds;

        private bool IsValidFileSourceUser()
        {
            return _user.CanMigrateDocuments() &&
                !string.IsNullOrEmpty(_user.DocumentsPath);
        }

        /// <summary>
        /// The checks read the _user field rather than the user argument; ProcessAccount passes
        /// _user, so the two match. A user with documents disabled is rejected for every listed
        /// target. Any platform not listed is rejected even when documents are enabled.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            if (string.IsNullOrEmpty(_user.DocumentsPath))
            {
                throw new Exception("@FileSystemUserExporter.user_documentsource_missing");
            }

            // The Exchange WS check takes precedence: the switch on MigrationPlatformImport runs
            // only when this is not an Exchange WS import.
            if (_configuration.IsExchangeWsImport())
            {
                if (!_user.ProcessDocuments)
                {
                    throw new Exception("@FileSystemUserExporter.support_users_does_not_support_mailboxes");
                }
            }
            else
            switch(_configuration.MigrationPlatformImport)
            {
                case MigrationPlatformImport.GoogleWorkspaceMigration:
                    if (!_user.ProcessDocuments)
                    {
                        throw new Exception("@FileSystemUserExporter.gw_does_not_support_documents");
                    }
                    break;

                case MigrationPlatformImport.Office365GroupsPublicMigration:
                    if (!_user.ProcessDocuments)
                    {
                        throw new Exception("@FileSystemUserExporter.o365_groups_no_support_documents");
                    }
                    break;

                default:
                    throw new Exception("@FileSystemUserExporter.migration_not_supported_step3");
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The top-level folder is handled first. After that the optional AD load runs, so
        /// domainAds is set before any document exporter is created.
        /// </summary>
        private void ProcessFileSystemFolders(UserStatistics statistics)
        {
            // Top level
            FileUtils.ProcessTopLevelFolder(_configuration, _monitor, statistics, _user, DocumentLocationType.FileSystem, null);

            // Get emails
            if (_configuration.DocumentsResolveAdEmailAddresses)
            {
                statistics.UpdateStatus("Resolving document file system AD logins", MigrationState.ExportAnalyzing);

                // A failed AD load aborts this user's export before any root is scanned. The new
                // exception keeps only the original Message; the inner exception is not attached.
                try
                {
                    LoadDocumentsAdUsers(_configuration.FileSystemActiveDirectoryDomain);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("@FileSystemUserExporter.could_not_load_ad_users {0}", ex.Message));
                }
            }

            statistics.UpdateStatus("@FileSystemUserExporter.checking_file_system_documents", MigrationState.ExportAnalyzing);

            ProcessFileSystemDocuments(statistics, _user.DocumentsPath);
        }


        /// <summary>
        /// folderPaths is a semicolon-separated list. For example, "C:\Docs;;\\srv\share\" yields
        /// two roots, because RemoveEmptyEntries drops the empty entry.
        /// </summary>
        protected void ProcessFileSystemDocuments(UserStatistics statistics, string folderPaths)
        {
            _logger.Debug("@FileSystemUserExporter.evaluating_documents_folders" + folderPaths);

            // Process folders
            if (string.IsNullOrEmpty(folderPaths))
            {
                _logger.Warn("@FileSystemUserExporter.getting_documents_folder_info");

                throw new Exception("@FileSystemUserExporter.user_has_no_documents_source_path_informed");
            }

            string[] sourceFilesPathToProcess = folderPaths.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            // The directory pass is skipped only for a Google Workspace import whose collection
            // type is neither ImportFiles nor All. Every other platform runs it.
            if (_configuration.MigrationPlatformImport != MigrationPlatformImport.GoogleWorkspaceMigration ||
                _configuration.DocumentsCollectionType == DocumentCollectionType.ImportFiles ||
                _configuration.DocumentsCollectionType == DocumentCollectionType.All)
                ProcessUserFoldersFirst(statistics, sourceFilesPathToProcess);

            // Process Physical Files
            if (_monitor != null)
            {
                _monitor.ProcessFolders = false;
            }

            ProcessUserDocumentsFiles(statistics, sourceFilesPathToProcess);
        }


        /// <summary>
        /// Each root is normalized and checked on its own. A missing root becomes a saved folder
        /// error and the loop continues. A folder whose properties can't be read throws instead,
        /// which stops the pass for all remaining roots.
        /// </summary>
        private void ProcessUserFoldersFirst(UserStatistics statistics, IEnumerable<string> sourceFilesPathToProcess)
        {
            // Process Physical Folders

            foreach (var p in sourceFilesPathToProcess)
            {
                var folderPath = p;

                _logger.Debug("@FileSystemUserExporter.processing_folders_step2" + folderPath);

                folderPath = NormalizeFilePath(folderPath);

                if (Pri.LongPath.Directory.Exists(folderPath))
                {
                    var folder = new Pri.LongPath.DirectoryInfo(folderPath);

                    // Validates the root itself with the "ROOT" prefix before its subdirectories
                    // are listed.
                    CheckUserFolderPreConditions(folder, folderPath, true);

                    _logger.Debug("@FileSystemUserExporter.checking_subfolders_by_step2");

                    // Keyed by FullName and recreated for each root. A directory reached twice
                    // under one root is exported once, but one reached under two different roots
                    // is exported under each.
                    var versionList = new HashSet<string>();

                    foreach (var folderPathFound in FileUtils.GetDirectoryPaths(folderPath))
                    {
                        var f = new Pri.LongPath.DirectoryInfo(folderPathFound);

                        CheckUserFolderPreConditions(f, folderPathFound, false);

                        string sourceLocation = f.FullName + "->" + _user.ImportName;

                        // The fingerprint is computed before the duplicate check, so it is also
                        // computed for directories that are then skipped.
                        string fileVersion = FileSecurityHasher.ComputeFingerprint(f, _configuration);

                        if (versionList.Contains(f.FullName))
                        {
                            _logger.Warn("@FileSystemUserExporter.skipping_folder_already_included: " + f.FullName);

                            continue;
                        }

                        versionList.Add(f.FullName);

                        // Directories are passed with isTopDirectory true and migrationOverSize
                        // false, with the root DirectoryInfo as their parent reference.
                        ProcessUserFile(statistics, sourceLocation, f, folder, true, fileVersion, false);
                    }

                    if (_monitor != null)
                    {
                        // In this pass, stored ids are flushed once per root. The file pass
                        // flushes them once per directory instead.
                        _monitor.ProcessStoredIds(statistics, MessageType.Document, null);
                    }
                }
                else
                {
                    _logger.Warn("@FileSystemUserExporter.user_folder_not_found_: " + folderPath);

                    // The error is recorded against the normalized path, while the exception text
                    // carries the path as it was given.
                    ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, folderPath, new DirectoryNotFoundException(string.Format("@FileSystemUserExporter.user_folder_path_not_found {0}", p)));
                }
            }
        }

        /// <summary>
        /// Each property read sits in its own try block, so one failure doesn't hide the others.
        /// All problems are collected, then a single exception listing them is thrown.
        /// LastWriteTime and CreationTime are read only to probe access; their values are
        /// discarded.
        /// </summary>
        private void CheckUserFolderPreConditions(Pri.LongPath.DirectoryInfo folder, string sourceLocation, bool topLevel)
        {
            ErrorReport report;

            // ErrorReport is a struct, so the Add helpers take it by ref. A message then looks
            // like "ROOT folder Name is empty." for a root, or " folder Name is empty." for a
            // subfolder.
            report.Prefix = topLevel ? "ROOT" : "";

            report.Messages = new List<string>();

            if (folder == null)
            {
                report.Messages.Add("No folder structure retrieved");
            }
            else
            {
                try
                {
                    if (string.IsNullOrEmpty(folder.FullName))
                        Add("FullName", ref report);
                }
                catch(Exception ex)
                {
                    Add("FullName", ex, ref report);
                }

                try
                {
                    if (string.IsNullOrEmpty(folder.Name))
                        Add("Name", ref report);
                }
                catch (Exception ex)
                {
                    Add("Name", ex, ref report);
                }

                try
                {
                    var d = folder.LastWriteTime;
                }
                catch (Exception ex)
                {
                    Add("LastWriteTime", ex, ref report);
                }

                try
                {
                    var d = folder.CreationTime;
                }
                catch (Exception ex)
                {
                    Add("CreationTime", ex, ref report);
                }
            }

            if (report.Messages.Any())
            {
                throw new Exception("Error accessing folder (" + sourceLocation + ")." + 
                    Environment.NewLine + 
                    "Check possible system limitations. " + string.Join(Environment.NewLine, report.Messages));
            }
        }

        /// <summary>
        /// Creates a source stream that opens the document's file when it is requested.
        /// </summary>
        public IDisposableSourceStream GetStream()
        {
            // Wrapping GetFileStream in a delegate defers opening the file until the consumer asks
            // for the stream.
            return new SourceStream(new GetSourceStreamDelegate(GetFileStream));        
        }

        /// <summary>
        /// Opens the document's file for reading. When a byte range is given, that range is read into memory and returned.
        /// </summary>
        public Stream GetFileStream(InternalDocument document, long from = 0, long to = 0)
        {
            // StreamLocation is assumed to be the file's path. FileShare.ReadWrite lets the file
            // be read while another process has it open for writing.
            var fileInfo = new Pri.LongPath.FileInfo(document.StreamLocation);

            // When from and to are both zero, the whole file is returned as an open stream, which
            // the caller must dispose.
            if (from == 0 && to == 0)
                return fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            // to is exclusive. For example, from 100 and to 200 allocate 100 bytes and read from
            // offset 100.
            var length = to - from;

            byte[] buffer = new byte[length];

            using (Stream fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // redefine cursor position
                fileStream.Seek(from, SeekOrigin.Begin);
                // do the read
                int totalBytesRead = fileStream.Read(buffer, 0, buffer.Length);

                // A single Read call can return fewer bytes than requested. When the read ends
                // exactly at FileSize, the buffer is trimmed to the bytes read. For example, with
                // FileSize 150, from 100 and to 200, 50 bytes are read, 100 + 50 equals 150, and a
                // 50-byte stream is returned. Otherwise the full-length buffer is returned as is.
                if (from + totalBytesRead == document.FileSize)
                {
                    byte[] readCorrectLength = new byte[totalBytesRead];

                    Array.Copy(buffer, 0, readCorrectLength, 0, totalBytesRead);

                    return new MemoryStream(readCorrectLength);
                }
                else
                {
                    return new MemoryStream(buffer);
                }
            }
        }

        /// <summary>
        /// For each root, every directory is listed and then every file matching
        /// DocumentsFolderExtensions. Files are deduplicated and checked against migration history
        /// before export. rootFolder is built as a FileInfo from the path as given, not the
        /// normalized one.
        /// </summary>
        private void ProcessUserDocumentsFiles(UserStatistics statistics, IEnumerable<string> sourceFilesPathToProcess)
        {
            // Process Physical Files

            foreach (var p in sourceFilesPathToProcess)
            {
                _logger.Debug("@FileSystemUserExporter.processing_files_step3" + p);

                var folderPath = NormalizeFilePath(p);

                if (Pri.LongPath.Directory.Exists(folderPath))
                {
                    var fileVersionList = new HashSet<string>();

                    var folderPathList = FileUtils.GetDirectoryPaths(folderPath);

                    var rootFolder = new Pri.LongPath.FileInfo(p);

                    foreach (var fileInPath in folderPathList)
                    {
                        _logger.Debug("@FileSystemUserExporter.getting_file_list_in {0}: {1}", fileInPath, StringUtil.GetListString(_configuration.DocumentsFolderExtensions));

                        foreach (var filePath in FileUtils.GetFilePaths(fileInPath, _configuration.DocumentsFolderExtensions))
                        {
                            // A listed path can vanish or fail the existence check before it is
                            // processed. Such files are logged and skipped without being counted.
                            if (!Pri.LongPath.File.Exists(filePath))
                            {
                                _logger.Warn("@FileSystemUserExporter.skipping_file" + filePath + "@FileSystemUserExporter.phrase2");

                                continue;
                            }

                            var fileInfo = new Pri.LongPath.FileInfo(filePath);

                            string sourceLocation = fileInfo.FullName + "->" + _user.ImportName;

                            if (fileVersionList.Contains(fileInfo.FullName))
                            {
                                _logger.Warn("@FileSystemUserExporter.skipping_file_already_included_1" + fileInfo.FullName);

                                continue;
                            }

                            // This set lives for the whole root, so a file listed under several of
                            // its directories is exported only once.
                            fileVersionList.Add(fileInfo.FullName);

                            string sourceDocumentVersion = FileSecurityHasher.ComputeFingerprint(fileInfo, _configuration);

                            // The size-based rule is checked first, and history is consulted only
                            // when it doesn't force re-migration. Traced: a file with no history
                            // is exported with migrationRecovery false. A file with history is
                            // re-exported only if ForceRemigration returns true for its version
                            // and length; otherwise it is saved as already migrated and skipped.
                            bool migrationRecovery = FileUtils.ForceRemigrationOverSize(_configuration, sourceLocation, fileInfo.Length);

                            if (!migrationRecovery && MigrationHistoryManager.HadHistoryResult(_configuration, _user.ImportName, sourceLocation, 
                                out string oldCloudTarget))
                            {
                                migrationRecovery = FileUtils.ForceRemigration(_configuration, fileInfo.FullName, oldCloudTarget, sourceDocumentVersion, fileInfo.Length);

                                if (!migrationRecovery)
                                {
                                    _logger.Debug("@FileSystemUserExporter.sourcelocation" + sourceLocation + "@FileSystemUserExporter.already_migrated" );

                                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, sourceLocation, _user.ImportName, MessageType.Document,true, true,
                                        "@FileSystemUserExporter.source_file_already_migrated");

                                    continue;
                                }
                            }

                            _logger.Debug("@FileSystemUserExporter.getting_filesystem_info" + fileInfo.FullName);

                            ProcessUserFile(statistics, sourceLocation, fileInfo, rootFolder, false, sourceDocumentVersion, migrationRecovery);
                        }

                        if (_monitor != null)
                        {
                            _monitor.ProcessStoredIds(statistics, MessageType.Document, null);
                        }
                    }
                }
                else
                {
                    _logger.Warn("@FileSystemUserExporter.user_folder_not_found_: " + p);

                    ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, p, new DirectoryNotFoundException(string.Format("@FileSystemUserExporter.user_folder_path_not_found {0}", p)));
                }
            }
        }
        /// <summary>
        /// Removes a trailing backslash from the path and makes sure its location is available
        /// </summary>
        private string NormalizeFilePath(string path)
        {
            // Trimming all trailing backslashes keeps FullName keys consistent between roots given
            // with and without one; a drive root such as C:\ keeps its backslash.
            if (path.EndsWith(@"\"))
            {
                path = path.TrimEnd('\\');

                if (path.EndsWith(":"))
                    path += @"\";
            }

            // Runs for every root in both passes before Directory.Exists, so each root's
            // availability is ensured twice per user.
            FileUtils.EnsureUncAvailability(path);

            return path;
        }

        /// <summary>
        /// The item result is fetched before filtering so any error can be saved against it. A
        /// document rejected by the filter rules returns without counting anything. The memory
        /// check is inside the try, so low memory counts as an export failure for this item.
        /// </summary>
        private void ProcessUserFile(UserStatistics statistics, string sourceFullName, Pri.LongPath.FileSystemInfo file, Pri.LongPath.FileSystemInfo rootFolder, bool isTopDirectory, string fileVersion, bool migrationOverSize)
        {
            // check if has history
            ItemResultExport itemResult= ItemExporterBase.GetItemResultExport(_configuration, sourceFullName, _user.ImportName, MessageType.Document);

            var document = DocumentFilter.GetDocumentToFilter(sourceFullName, _user.ImportName, isTopDirectory, file.Name, file.CreationTime, file.LastWriteTime);

            if (!DocumentFilter.CheckDocumentRules(_configuration, document))
                return;

            itemResult.Details = string.Format("@FileSystemUserExporter.document_migration_for {0}", file.FullName);
            
            try
            {
                MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, sourceFullName);

                // One exporter is created and disposed per item, and each one receives the
                // domainAds cache.
                using (FileSystemDocumentExporter cpFile = new FileSystemDocumentExporter(_configuration, _user, sourceFullName, domainAds, MessageType.Document))
                {
                    bool imported = cpFile.ExportFile(file, statistics, rootFolder, isTopDirectory, fileVersion, migrationOverSize);

                    // When ExportFile returns false, neither the success nor the failure counter
                    // changes and the item result is not saved.
                    if (imported)
                    {
                        itemResult.Save(true);

                        statistics.DocumentExportSuccess++;

                        _logger.Debug("@FileSystemUserExporter.document_import_success3" + file.FullName);

                        if (_monitor != null)
                        {
                            _monitor.CheckImport(sourceFullName, 0, statistics, MessageType.Document);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                statistics.DocumentExportFailure++;

                ItemExporterBase.SaveItemError(itemResult, _user.ImportName, sourceFullName, MessageType.Document, ex);
            }
        }

        private void LoadDocumentsAdUsers(string adDomain)
        {
            _logger.Debug("@FileSystemUserExporter.loading_user_cache_for: " + adDomain);
            
            // The mutex name includes ApplicationName, so loads are serialized per application
            // name. domainAds is assigned inside the locked delegate, and its Count is then
            // logged.
            MutexLocker.LockAndExecute(() =>
            {
                domainAds = FileUtils.LoadFilesAds(adDomain);
            },
            "@FileSystemUserExporter.mutex_load_ad" + _configuration.ApplicationName, -1);

            _logger.Debug(string.Format("@FileSystemUserExporter.cached_credentials_of{0}@FileSystemUserExporter.phrase6{1}", domainAds.Count, adDomain));
        }

        /// <summary>
        /// Records a property that was readable but empty. Nothing is logged here; the message
        /// appears only in the exception thrown by CheckUserFolderPreConditions.
        /// </summary>
        private static void Add(string property, ref ErrorReport report)
        {
            report.Messages.Add(report.Prefix + " folder " + property + " is empty.");
        }

        /// <summary>
        /// Records a property whose read threw. The exception is logged as a warning, but only the
        /// message text goes into the report, so the thrown folder error carries no exception
        /// details.
        /// </summary>
        private static void Add(string property, Exception ex, ref ErrorReport report)
        {
            string message = "Could not read " + report.Prefix + " folder " + property + ".";

            _logger.Warn(ex, message);

            report.Messages.Add(message);
        }

        /// <summary>
        /// The messages and the "ROOT" or empty prefix are collected by
        /// CheckUserFolderPreConditions and passed by ref to both Add overloads.
        /// </summary>
        private struct ErrorReport
        {
            public List<string> Messages;

            public string Prefix;
        }

        #endregion
    }
}
