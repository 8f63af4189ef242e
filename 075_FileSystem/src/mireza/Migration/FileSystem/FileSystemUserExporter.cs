using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Windows;
using System;
using System.Collections.Generic;
using System.IO;

namespace mireza.Migration.FileSystem
{
    using mireza.Common;
    using mireza.Common.DI;
    using mireza.Common.Exceptions;
    using NLog;
    using Pri.LongPath;
    using File = System.IO.File;

    public class FileSystemUserExporter : UserExporterBase
    {
        private Dictionary<string, ActiveDirectoryPrincipal> ark;

        static FileSystemUserExporter()
        {
            _logger = LogManager.GetLogger($"SharedDriveExporter.{nameof(FileSystemUserExporter)}");
        }

        public FileSystemUserExporter(Configuration configuration) : base(configuration)
        {
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            // The import monitor reads document content through this exporter.
            if (_monitor != null)
            {
                _monitor.SourceStreamGetter = GetStream;
            }

            this.TryExportDocuments(statistics);
        }

        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            this.ProcessFailedItemsNotSupported();
        }

        private bool IsMigrating()
        {
            return _user.CanMigrateDocuments() && !string.IsNullOrEmpty(_user.DocumentsPath);
        }

        /// <summary>
        /// The path is required for every platform. Exchange WS, no platform and cloud storage
        /// imports also need ProcessDocuments set; any other platform is rejected.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            if (string.IsNullOrEmpty(_user.DocumentsPath))
            {
                throw new ConfigurationException($"No path given for shared drive.");
            }

            if (_configuration.IsExchangeWsImport())
            {
                if (!_user.ProcessDocuments)
                {
                    throw new ConfigurationException("Workload.Documents — User is not marked to migrate OneDrive. Skipping account.");
                }
            }
            else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.None ||
                     _configuration.IsCloudStorageImport())
            {
                if (!_user.ProcessDocuments)
                {
                    throw new ConfigurationException("Workload.Documents — User is not marked to migrate File System. Skipping account.");
                }
            }
            else
            {
                throw new ConfigurationException($"{_configuration.MigrationPlatformImport.GetDescription()} is not supported");
            }
        }

        private void TryExportDocuments(UserStatistics statistics)
        {
            // The top-level folder is set up before identities are loaded and before any document
            // is exported.
            FolderUtils.ProcessTopLevelFolder(_configuration, _monitor, statistics, _user, DocumentLocationType.FileSystem, null);

            try
            {
                // The principals loaded here are passed to every DocumentExporter, so this must
                // run before any file is processed.
                this.EnsureIdentities(statistics);
            }
            catch (Exception ex)
            {
                // The message text is kept, but the original exception is not attached as an inner
                // exception.
                throw new FileSystemExporterException(string.Format($"{Resource.IDS_IDENTITIES}: {{0}}", ex.Message));
            }

            statistics.UpdateStatus($"{Resource.IDS_SYNCHRONIZE_DOCUMENT}.", MigrationState.InProgress);

            this.ProcessFileSystemDocuments(statistics, _user.DocumentsPath);
        }

        /// <param name="folderPaths">Semicolon separated paths to network locations. E.g. \\server\f$\users\TestUser</param>
        protected void ProcessFileSystemDocuments(UserStatistics statistics, string folderPaths)
        {
            // Split with RemoveEmptyEntries, so stray or doubled semicolons do not produce empty
            // paths.
            _logger.Debug(Resource.IDS_ANALYZING_ROOT_FOLDERS, folderPaths);

            if (string.IsNullOrEmpty(folderPaths))
            {
                _logger.Warn(Resource.IDS_ANALYZING_ROOT_FOLDERS);
                throw new ConfigurationException("No folder path for file system.");
            }

            string[] paths = folderPaths.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            // Folders are only created as items when a platform import is set or the collection
            // type includes folders. Files are always processed afterwards, so folders come before
            // the files inside them.
            if (_configuration.MigrationPlatformImport != MigrationPlatformImport.None || 
                _configuration.DocumentsCollectionType == DocumentCollectionType.All || 
                _configuration.DocumentsCollectionType == DocumentCollectionType.AllFolders)
            {
                // Processes all folders
                this.ProcessFolders(statistics, paths);
            }

            // Monitor folder processing is switched off before the file pass, so the monitor
            // handles that pass as files only.
            if (_monitor != null)
            {
                _monitor.ProcessFolders = false;
            }

            // Process only files in specified doc folders.
            this.ProcessFiles(statistics, paths);
        }

        /// <summary>
        /// Each property that the file system may fail to read is touched once, and every failure
        /// is collected. They are thrown together as one exception, so a single folder reports all
        /// of its problems at once.
        /// </summary>
        private void ValidateFolder(FileSystemInfo folder, string displayPath, bool isRootFolder)
        {
            string rootOrFolder = isRootFolder ? "rootDirectory" : "folder";

            List<string> exceptionMessages = new List<string>();

            if (folder == null)
            {
                exceptionMessages.Add($"{nameof(folder)} is null.");
            }
            else
            {
                // FullName and Name may throw an exception if already removed
                try
                {
                    if (string.IsNullOrEmpty(folder.FullName))
                    {
                        ValidateFolder_AddMessage($"{rootOrFolder}.{nameof(folder.FullName)} is null or empty.", ref exceptionMessages);
                    }
                }
                catch (Exception fex)
                {
                    ValidateFolder_AddMessage($"{rootOrFolder}.{nameof(folder.FullName)}", fex, ref exceptionMessages);
                }

                try
                {
                    if (string.IsNullOrEmpty(folder.Name))
                    {
                        ValidateFolder_AddMessage($"{rootOrFolder}.{nameof(folder.Name)} is null or empty.", ref exceptionMessages);
                    }
                }
                catch (Exception fex)
                {
                    ValidateFolder_AddMessage($"{rootOrFolder}.{nameof(folder.Name)}", fex, ref exceptionMessages);
                }

                try
                {
                    // The value is discarded; the read only checks that the property can be
                    // fetched.
                    _ = folder.LastWriteTime;
                }
                catch (Exception fex)
                {
                    ValidateFolder_AddMessage($"{rootOrFolder}.{nameof(folder.LastWriteTime)}", fex, ref exceptionMessages);
                }

                try
                {
                    _ = folder.CreationTime;
                }
                catch (Exception fex)
                {
                    ValidateFolder_AddMessage($"{rootOrFolder}.{nameof(folder.CreationTime)}", fex, ref exceptionMessages);
                }
            }

            // Any message, including a plain warning with no exception, makes validation fail. The
            // exception is caught in ProcessFolders for a subfolder, which is then skipped; for a
            // root it ends the user's export.
            if (exceptionMessages.IsAny())
            {
                throw new FileSystemExporterException($"Issues while validating '{displayPath}':" + Environment.NewLine +
                                                      "Messages: " + Environment.NewLine +
                                                      string.Join(Environment.NewLine, exceptionMessages));
            }
        }

        private void ProcessFolders(UserStatistics statistics, IEnumerable<string> docFolders)
        {
            foreach (string docFolder in docFolders)
            {
                string pathToProcess = docFolder;

                _logger.Debug($"Processing document folder {Resource.HIGHLIGHT_START}{{path}}{Resource.HIGHLIGHT_END}.", pathToProcess);

                pathToProcess = EnsureValidDirectoryPath(pathToProcess);

                if (Directory.Exists(pathToProcess))
                {
                    HashSet<string> alreadyProcessed = new HashSet<string>();

                    DirectoryInfo rootDirectory = new DirectoryInfo(pathToProcess);

                    ValidateFolder(rootDirectory, pathToProcess, true);

                    _logger.Debug($"Processing root folder.");

                    // Each root gets its own duplicate set, so a path reached from two configured
                    // roots is exported twice.
                    foreach (string directoryPath in FolderUtils.GetDirectoryPaths(pathToProcess))
                    {
                        DirectoryInfo folder = new DirectoryInfo(directoryPath);

                        try
                        {
                            ValidateFolder(folder, directoryPath, false);
                        }
                        catch (FileSystemExporterException vex)
                        {
                            _logger.Warn(vex, vex.Message);
                            ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, directoryPath, vex);
                            continue;
                        }

                        string importName = $"{folder.FullName}{MigrationConstants.UNC_SEPARATOR}{_user.ImportName}";
                        string key = FileMetadataReader.GetFileMigrationKey(folder, _configuration);


                        // The key and import name are built before this duplicate check. Only the
                        // full name decides whether an item is skipped.
                        if (alreadyProcessed.Contains(folder.FullName))
                        {
                            _logger.Warn(Resource.IDS_ITEM_ALREADY_PROCESSED, folder.FullName);
                            continue;
                        }

                        alreadyProcessed.Add(folder.FullName);
                        this.ProcessFile(statistics, importName, folder, rootDirectory, true, key, false);
                    }

                    if (_monitor != null)
                    {
                        _monitor.ProcessStoredIds(statistics, MessageType.Document);
                    }
                }
                else
                {
                    _logger.Warn(Resource.IDS_IMPORT_SKIP_PATH, pathToProcess);
                    // A missing root is saved as a folder error and the loop goes on to the next
                    // path instead of failing the whole user.
                    ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, pathToProcess, new DirectoryNotFoundException(string.Format(Resource.IDS_IMPORT_FOLDER_NOT_FOUND, docFolder)));
                }
            }
        }

        public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
        {
            return new SourceStream(this.GetFileStream);
        }

        public Stream GetFileStream(InternalDocument document, long from = 0, long to = 0)
        {
            FileInfo fileInfo = new FileInfo(document.StreamLocation);

            if (from == 0 && to == 0)
            {
                // The open stream is returned to the caller, who must dispose it.
                // FileShare.ReadWrite lets the file be read while another process has it open for
                // writing.
                return fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }

            // When from and to are both zero the whole file is returned as an open stream;
            // otherwise the buffer holds to minus from bytes, so to must not be below from. For
            // example, from 100 and to 612 give a 512-byte buffer.
            var buffer = new byte[to - from];

            using (FileStream fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Part or whole file.
                fileStream.Seek(from, SeekOrigin.Begin);
                // Reads repeat until the buffer is full or the end of the file is reached.
                int read = 0;
                int count;
                while (read < buffer.Length && (count = fileStream.Read(buffer, read, buffer.Length - read)) > 0)
                {
                    read += count;
                }

                // A chunk ending exactly at the file size is trimmed to the bytes read.
                if ((from + read) == document.FileSize)
                {
                    // On the last chunk return only the bytes actually read.
                    var newBuffer = new byte[read];
                    Array.Copy(buffer, 0, newBuffer, 0, read);

                    return new MemoryStream(newBuffer);
                }
                else
                {
                    return new MemoryStream(buffer);
                }
            }
        }

        private void ProcessFiles(UserStatistics statistics, IEnumerable<string> docFolders)
        {
            foreach (string docFolder in docFolders)
            {
                _logger.Debug(Resource.IDS_ANALYZING_ROOT_FOLDERS, docFolder);

                string pathToProcess = EnsureValidDirectoryPath(docFolder);

                if (Directory.Exists(pathToProcess))
                {
                    HashSet<string> processed = new HashSet<string>();
                    List<string> directories = FolderUtils.GetDirectoryPaths(pathToProcess);

                    // The root is built from the raw docFolder, not the trimmed path, so it may
                    // keep a trailing separator.
                    DirectoryInfo directory = new DirectoryInfo(docFolder);

                    foreach (string currentDirectory in directories)
                    {
                        _logger.Debug(Resource.IDS_ANALYZING_FOLDER_FOR_FILES, currentDirectory, _configuration.DocumentsFolderExtensions.GetListString());

                        foreach (string filePath in FileUtils.GetFilePaths(currentDirectory, _configuration.DocumentsFolderExtensions))
                        {
                            // A file can disappear between listing and processing. It is then
                            // logged and skipped, and no error is recorded for it.
                            if (!File.Exists(filePath))
                            {
                                _logger.Warn(Resource.NO_FILE_FOR_FULLPATH, filePath);
                                continue;
                            }

                            FileInfo file = new FileInfo(filePath);

                            string importName = $"{file.FullName}{MigrationConstants.UNC_SEPARATOR}{_user.ImportName}";

                            if (processed.Contains(file.FullName))
                            {
                                _logger.Warn(Resource.IDS_ITEM_ALREADY_PROCESSED, file.FullName);
                                continue;
                            }

                            processed.Add(file.FullName);

                            var key = FileMetadataReader.GetFileMigrationKey(file, _configuration);
                            // The size rule is checked first, so a large file can be sent again
                            // even when history holds a success for it.
                            bool forceRemigrationOnSize = FileUtils.ForceRemigrationOverSize(_configuration, importName, file.Length);
                            string previousResultKey = string.Empty;

                            // The history lookup is skipped when a size rule already forces
                            // remigration. A previous result only stops the export if
                            // ForceRemigration also returns false.
                            if (!forceRemigrationOnSize && DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _user.ImportName, importName, out previousResultKey))
                            {
                                forceRemigrationOnSize = FileUtils.ForceRemigration(
                                    _configuration,
                                    file.FullName,
                                    previousResultKey,
                                    key,
                                    file.Length,
                                    false,
                                    false,
                                    false
                                    );
                                if (!forceRemigrationOnSize)
                                {
                                    _logger.Debug("Document {importName} already processed as success or successfullyCompleted ", importName);
                                    // Items that were already migrated are recorded as such and
                                    // are not exported again.
                                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, importName, _user.ImportName, MessageType.Document);
                                    continue;
                                }
                            }

                            _logger.Debug(Resource.EXPORT_DOCUMENT_FROM, file.FullName);
                            this.ProcessFile(statistics, importName, file, directory, false, key, forceRemigrationOnSize);
                        }
                    }

                    if (_monitor != null)
                    {
                        _monitor.ProcessStoredIds(statistics, MessageType.Document);
                    }
                }
                else
                {
                    _logger.Warn(Resource.IDS_IMPORT_SKIP_PATH, docFolder);
                    ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, docFolder, new DirectoryNotFoundException(string.Format(Resource.IDS_IMPORT_FOLDER_NOT_FOUND, docFolder)));
                }
            }
        }

        private string EnsureValidDirectoryPath(string dirPath)
        {
            // Only one kind of separator is trimmed, and every trailing one is removed; a drive
            // root such as C:\ keeps its separator.
            if (dirPath.EndsWith(Path.DirectorySeparatorChar) && dirPath != Path.GetPathRoot(dirPath))
            {
                dirPath = dirPath.TrimEnd(Path.DirectorySeparatorChar);
            }

            WindowsFileUtils.EnsureUncAvailability(dirPath);
            return dirPath;
        }

        /// <summary>
        /// Here key is the import name and uniqueId is the migration key. A filtered-out item
        /// returns without saving any result.
        /// </summary>
        private void ProcessFile(UserStatistics statistics, string key, FileSystemInfo fileInfo, FileSystemInfo rootDirectory, bool isFolder, string uniqueId, bool forceRemigration)
        {
            ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(_configuration, key, _user.ImportName, MessageType.Document);

            // Filter-out or skip
            var documentFilter = DocumentFilter.GetDocumentToFilter(key, _user.ImportName, isFolder, fileInfo.Name, FileMetadataReader.GetCreationTime(fileInfo), FileMetadataReader.GetLastWriteTime(fileInfo));
            if (!DocumentFilter.CheckDocumentRules(_configuration, documentFilter))
            {
                return;
            }

            itemResult.Details = string.Format(Resource.IDS_FILE_PATH, fileInfo.FullName);

            try
            {
                MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, key);

                using (DocumentExporter documentExporter = new DocumentExporter(_configuration, _user, key, this.ark, MessageType.Document))
                {
                    if (documentExporter.ExportFile(fileInfo, statistics, rootDirectory, isFolder, uniqueId, forceRemigration))
                    {
                        itemResult.Save(true, true);
                        statistics.DocumentExportSuccess++;
                        _logger.Debug(Resource.EXPORT_COMPLETED_FOR_ITEM, fileInfo.FullName);

                        if (_monitor != null)
                        {
                            _monitor.CheckImport(key, 0, statistics, MessageType.Document);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is counted and saved. Only a thread-join timeout or an inner
                // FailMigrationException stops the run; other errors move on to the next item.
                statistics.DocumentExportFailure++;

                ItemExporterBase.SaveItemError(itemResult, key, MessageType.Document, ex);

                if (ex is ThreadJoinTimeoutIsOverException)
                {
                    throw;
                }

                // Only the direct inner exception is checked, not deeper ones.
                if (ex?.InnerException is FailMigrationException)
                {
                    throw;
                }
            }
        }

        private void EnsureIdentities(IUserStatistics statistics)
        {
            _logger.Debug($"Retrieving Active Directory principals...");

            // Enforce single-threaded execution of ActiveDirectoryPrincipal.GetPrincipals
            MutexLocker.LockAndExecute(
                () => this.ark = ActiveDirectoryPrincipal.GetPrincipals(_configuration),
                $"Global\\EnsureIdentities_{_configuration.ApplicationName}", // A case with different applications on one machine.
                -1);

            _logger.Debug($"Returned principals count: {{ResultCount}}", this.ark.Count);
        }

        private static void ValidateFolder_AddMessage(string message, ref List<string> exceptionMessages)
        {
            exceptionMessages.Add("(WARN) " + message + " Skipping to next item.");
        }

        private static void ValidateFolder_AddMessage(string message, Exception exceptionLogged, ref List<string> exceptionMessages)
        {
            string fullMessage = "(WARN1) " + message + " Skipping to next item.";
            _logger.Warn(exceptionLogged, fullMessage);
            exceptionMessages.Add(fullMessage);
        }
    }
}
