/*
 * Exports one user's Google Takeout data from a cloud storage bucket into the migration pipeline.
 * Inside a MutexLocker keyed by user, it lists the objects under the user's bucket prefix and
 * turns each into a manifest item with a local temporary path, then downloads and processes the
 * items. Mail items (.mbox objects, or mail entries inside zip archives) go to the mail archive
 * exporter. When documents are migrated, the single "-0.zip" archive is opened first to build the
 * folder tree, either from Takeout/manifest.json or from the zip's own paths, and the remaining
 * unprocessed items follow. The open archive, folder id map and root folder are kept in fields
 * shared between these steps and with the GetZipStream callback that the import monitor later uses
 * to read document content.
 */
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.EmailArchive;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Google.CloudStorage;
using ICSharpCode.SharpZipLib.Zip;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace mireza.Migration.Google.Takeout
{
    /// <summary>
    /// One instance serves one user for one Process run; its mutable fields are filled during that
    /// run and read again by the stream callbacks handed to the import monitor.
    /// </summary>
    public class GoogleTakeoutExporter : IDisposable
    {
        public const string MIGRATION = "Migration";
        public const string ORPHANED_FILES_PATH = "OrphanedItems";
        private static readonly NLog.Logger _log = NLog.LogManager.GetLogger(nameof(GoogleTakeoutExporter));

        private readonly Configuration _configuration;
        private readonly UserConfiguration _userConfiguration;
        private readonly IUserStatistics _userStatistics;
        /// <summary>
        /// Per-user subfolder of the temporary storage root; every manifest item's LocalFileName is
        /// built under it.
        /// </summary>
        private readonly string _tempFileLocation;
        private readonly IImportMonitor _allCompletedEvent;
        /// <summary>
        /// Named mutex used by ProcessUser so that exports for the same application and export name
        /// do not overlap; the Global\ prefix puts it in the machine-wide namespace on Windows.
        /// </summary>
        private readonly string _mutexName;
        private readonly string _userEmail;
        private readonly string _defaultDocumentCategory;
        private readonly string _adminEmail;
        private readonly IGoogleStorageService _googleStorageService;
        private readonly IMailArchiveExporter _mailArchiveExporter;
        private readonly IGoogleTakeoutDocumentExporterFactory _googleTakeoutDocumentExporterFactory;
        private readonly IGoogleTakeoutExportFileProcessorCommon _googleTakeoutExportFileProcessorCommon;
        private readonly string _user;
        private readonly string _domain;

        private bool _disposed;
        /// <summary>
        /// Set only when documents are processed; otherwise it stays null and null is what the
        /// document exporters receive.
        /// </summary>
        private InternalDocument _folderOfRootDocument;
        /// <summary>
        /// Starts as null and is replaced by the result of each ProcessFolders call, which also
        /// receives the current map, so folders created for later archives can build on those of
        /// earlier ones.
        /// </summary>
        private Dictionary<string, string> _folderIdMap;
        private List<GoogleTakeoutUserBucketFilesManifestItem> _googleTakeoutManifestItems;
        /// <summary>
        /// Assigned by the using statements that open each archive; mail import, parallel document
        /// export and numeric GetZipStream requests all read entries from whatever archive this
        /// currently holds.
        /// </summary>
        private ZipFile _currentZipFile;
        /// <summary>
        /// Becomes false once the first archive has no Takeout/manifest.json; later archives then
        /// derive their folders from zip entry paths instead.
        /// </summary>
        private bool _foldersFile = true;

        /// <summary>
        /// Builds the concrete storage, mail and document collaborators itself and picks the
        /// temporary folder; a configured location is used as the root, otherwise a Temp folder at
        /// the root of the system drive.
        /// </summary>
        public GoogleTakeoutExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            string domain,
            IImportMonitor monitor)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));

            _configuration = configuration;
            _userConfiguration = userConfiguration;
            _userStatistics = userStatistics;
            _domain = domain;
            _allCompletedEvent = monitor;
            // The export name is the user key: with the domain it forms the bucket email, and it
            // also names the mutex.
            _user = userConfiguration.ExportName;
            _userEmail = EmailAddressUtil.GetEmail(_user, _domain);
            _mutexName = CreateMutexName(_configuration, _user);
            _defaultDocumentCategory = userConfiguration.ExportName + AsUserEmailHelper.UriEncodedValueForNonAllowedChars("export_as") + userConfiguration.ImportName;
            _adminEmail = _configuration.GoogleCloudStorageServiceAccountEmailExport;
            // The storage service signs in with the service account email configured for export.
            _googleStorageService = new GoogleStorageService(_configuration, _adminEmail, true, userConfiguration.ExportName);
            _mailArchiveExporter = new MailArchiveExporter(_configuration, _userConfiguration, _userStatistics, _allCompletedEvent);
            _googleTakeoutDocumentExporterFactory = new GoogleTakeoutDocumentExporterFactory(_configuration, _userConfiguration);
            _googleTakeoutExportFileProcessorCommon = new GoogleTakeoutExportFileProcessorCommon(configuration,_userConfiguration, _googleStorageService);

            if (!string.IsNullOrEmpty(configuration.GoogleTakeoutTemporaryLocalStorageExport))
            {
                _tempFileLocation = GetUserTemporaryStoragePath(_configuration.GoogleTakeoutTemporaryLocalStorageExport);
            }
            else
            {
                // For example, a system folder of C:\Windows\System32 gives the root C:\ and so
                // C:\Temp.
                string temp = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), @"Temp");
                if (!Directory.Exists(temp)) { Directory.CreateDirectory(temp); }
                _tempFileLocation = GetUserTemporaryStoragePath(temp);
                // The chosen per-user path is written back into the shared configuration, so later
                // readers of this setting see the folder that includes the user subfolder.
                _configuration.GoogleTakeoutTemporaryLocalStorageExport = _tempFileLocation;
            }
        }

        /// <summary>
        /// DI Constructor for unit testing purposes.
        /// </summary>
        public GoogleTakeoutExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            string domain,
            IImportMonitor monitor,
            IMailArchiveExporter mailArchiveExporter,
            IGoogleTakeoutDocumentExporterFactory documentExporterFactory,
            IGoogleTakeoutExportFileProcessorCommon exportFileProcessorCommon)
        {
            // Unlike the other constructor, this one takes its admin email from
            // GoogleExportAdminName and neither creates the storage service nor picks a temporary
            // folder, so those two fields keep their default null.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));
            ThrowIf.Argument.IsNull(mailArchiveExporter, nameof(mailArchiveExporter));
            ThrowIf.Argument.IsNull(documentExporterFactory, nameof(documentExporterFactory));
            ThrowIf.Argument.IsNull(exportFileProcessorCommon, nameof(exportFileProcessorCommon));

            _configuration = configuration;
            _userConfiguration = userConfiguration;
            _userStatistics = userStatistics;
            _domain = domain;
            _allCompletedEvent = monitor;
            _mailArchiveExporter = mailArchiveExporter;
            _googleTakeoutDocumentExporterFactory = documentExporterFactory;
            _googleTakeoutExportFileProcessorCommon = exportFileProcessorCommon;
            _user = _userConfiguration.ExportName;
            _userEmail = EmailAddressUtil.GetEmail(_user, _domain);
            _mutexName = CreateMutexName(_configuration, _user);
            _defaultDocumentCategory = userConfiguration.ExportName + AsUserEmailHelper.UriEncodedValueForNonAllowedChars("export_as") + userConfiguration.ImportName;
            _adminEmail = _configuration.GoogleExportAdminName;
        }

        /// <summary>
        /// Standard dispose pattern; only the mail archive exporter is released, and _disposed
        /// makes repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _mailArchiveExporter?.Dispose();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// The subfolder is named after the import side, not the export side: for Mbox users it is
        /// the email built from ImportName and the import domain, otherwise ImportName itself,
        /// passed through SanitiseUserId, and it is created when missing.
        /// </summary>
        private string GetUserTemporaryStoragePath(string location)
        {
            string userEmail = _userConfiguration.ObjectType == UserType.Mbox
                ? AsUserEmailHelper.ImportExportAsEmailAddress(_userConfiguration.ImportName, _configuration.ImportDomain)
                : _userConfiguration.ImportName;
            location = Path.Combine(location, StringUtil.SanitiseUserId(userEmail));

            if (!Directory.Exists(location)) { Directory.CreateDirectory(location); }
            return location;
        }

        /// <summary>
        /// Receives the export name from both constructors; with ApplicationName "App" and user
        /// "user1" the result is Global\App-user1.
        /// </summary>
        private string CreateMutexName(Configuration configuration, string userEMail)
        {
            return String.Format("Global\\{0}-{1}", configuration.ApplicationName, userEMail);
        }

        /// <summary>
        /// Only public entry point for running the export; GetStream, GetTakeoutFileStream and
        /// GetZipStream are callbacks used while it runs.
        /// </summary>
        public void Process()
        {
            ProcessUser();
        }

        /// <summary>
        /// PostExportComplete is reached only when listing and extraction both finish without
        /// throwing; any failure is logged and rethrown as GoogleExporterException carrying only
        /// the original message text.
        /// </summary>
        private void ProcessUser()
        {
            try
            {
                MutexLocker.LockAndExecute(() =>
                {
                    // A fresh cloud service is created and initialised for each run before any
                    // listing or download uses it.
                    GoogleCloudStorageService cloudService = new GoogleCloudStorageService(_configuration, true, null);
                    cloudService.Init();

                    DownloadGoogleTakeoutManifestFiles(cloudService);
                    ExtractExportFiles(cloudService);
                    _allCompletedEvent?.PostExportComplete(_userStatistics);
                }, _mutexName);
            }
            catch (Exception x)
            {
                _log.Error(x, "Exception processing user {0}", x.Message);
                throw new GoogleExporterException(x.Message);
            }
        }

        /// <summary>
        /// Object prefix of the form "&lt;bucket prefix&gt;/&lt;user email&gt;", which ListObjects
        /// uses to select this user's files.
        /// </summary>
        private string GetBucketBaseObject()
        {
            return $"{_configuration.GoogleTakeoutBucketPrefixExport}/{_userEmail }";
        }
        /// <summary>
        /// Lists the objects in the user's bucket and builds the manifest items from them
        /// </summary>
        private void DownloadGoogleTakeoutManifestFiles(GoogleCloudStorageService cloudService)
        {
            // An empty or null listing returns before the list is created, leaving
            // _googleTakeoutManifestItems null, which ExtractExportFiles treats as nothing to do.
            const string message = "Parsing Manifest";
            _log.Info(message);
            _userStatistics.UpdateStatus(message);

            IEnumerable<InternalCloudStorageObject> objectInBucket = cloudService.ListObjects(GetBucketBaseObject());
            if (objectInBucket == null || !objectInBucket.Any())
            {
                _log.Warn("No objects present in bucket {0}", GetBucketBaseObject());
                return;
            }

            _googleTakeoutManifestItems = new List<GoogleTakeoutUserBucketFilesManifestItem>();
            foreach (InternalCloudStorageObject item in objectInBucket)
            {

                // The zip test ignores case but the first-archive test does not; for an id ending
                // in "archive-0.zip" both flags are true and the local path is
                // "<temp>/archive-0.zip", built from the id's last segment.
                var googleTakeoutManifestItem = new GoogleTakeoutUserBucketFilesManifestItem
                {
                    FileName = item.Id,
                    ContentHash = item.GetHash(),
                    IsZipFile = item.Id.EndsWith(".zip", StringComparison.OrdinalIgnoreCase),
                    SourceURL = item.Url,
                    LocalFileName = Path.Combine(_tempFileLocation, StripOffApplicationName(item.Id)),
                    IsFirstZipFile = item.Id.EndsWith("-0.zip"),
                    IsProcessed = false
                };

                // Both branches add the item; the only difference is that .mbox objects
                // (case-sensitive suffix) get the Mail tag when mail is being migrated, which
                // later routes them to the mail exporter.
                if (item.Id.EndsWith(".mbox") && _userConfiguration.ProcessMail)
                {
                    googleTakeoutManifestItem.TypeContents.Add(GoogleTakeoutMigrationType.Mail);
                    _googleTakeoutManifestItems.Add(googleTakeoutManifestItem);
                }
                else
                {
                    _googleTakeoutManifestItems.Add(googleTakeoutManifestItem);
                }
            }

            _log.Trace("Finished parsing manifest {0} results into bucket {1} with prefix {2}",
                _googleTakeoutManifestItems == null ? 0 : _googleTakeoutManifestItems.Count,
                _configuration.GoogleCloudStorageBucketNameExport,
                _configuration.GoogleTakeoutBucketPrefixExport);
        }

        /// <summary>
        /// Returns the last non-empty "/" segment: "a/b/c.zip" gives "c.zip" and "a/b/" gives "b";
        /// an id made only of slashes has no segments and is returned unchanged.
        /// </summary>
        private string StripOffApplicationName(string Id)
        {
            if (!Id.Contains("/"))
            {
                return Id;
            }
            string[] parts = Id.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0)
            {
                return parts[parts.Length - 1];
            }
            else
            {
                return Id;
            }
        }

        /// <summary>
        /// Query the Cloud Storage instance for the manifest.json and extracts it from the Takeout Archive and read its content
        /// </summary>

        private void ExtractExportFiles(GoogleCloudStorageService cloudService)
        {
            // Order matters: standalone mail files first, then the folder tree from the first
            // archive, then every item still not processed. Items whose download yields no stream
            // keep IsProcessed false and are attempted again in the final loop.
            if (_googleTakeoutManifestItems == null)
            {
                _log.Info("No items to process for {userEmail}", _userEmail);
                return;
            }

            if (_userConfiguration.ProcessMail)
            {
                // We need to process the full files for any mbox type files for the user.
                foreach (GoogleTakeoutUserBucketFilesManifestItem item in _googleTakeoutManifestItems.Where(in_ => (in_.TypeContents.Contains(GoogleTakeoutMigrationType.Mail) && in_.IsZipFile == false)))
                {
                    DownloadTakeoutFile(item);
                }
            }

            if (_userConfiguration.ProcessDocuments)
            {
                _folderOfRootDocument = FolderUtils.ProcessTopLevelFolder(
                                        _configuration,
                                        _allCompletedEvent,
                                        _userStatistics,
                                        _userConfiguration,
                                        DocumentLocationType.OneDriveDocuments);

                // Exactly one "-0.zip" object must exist when documents are migrated; none or two
                // or more abort the export before any folder is created.
                int count = _googleTakeoutManifestItems.Count(in_ => in_.IsFirstZipFile == true);
                if (count == 0)
                {
                    throw new GoogleExporterException("No files found on TakeOut");
                }
                if (count > 1)
                {
                    throw new GoogleExporterException("Multiple instances of files found on TakeOut");
                }

                // read the manifest.json file (folders)
                GoogleTakeoutUserBucketFilesManifestItem manifestItem = _googleTakeoutManifestItems.First(in_ => in_.IsFirstZipFile == true);
                ProcessFoldersOnly(manifestItem, cloudService);
                // The first archive is marked processed by ProcessFoldersOnly, so the final loop
                // skips it; its local copy is removed here.
                CleanUpDownloadedFile(manifestItem);
            }
            // The Where is evaluated lazily, so an item marked processed earlier in this method is
            // not seen again.
            foreach (var googleTakeoutManifestItem in _googleTakeoutManifestItems.Where(in_ => in_.IsProcessed == false))
            {
                // Size is taken from the bucket's object metadata before downloading; when the
                // lookup returns null the item's Size is left as it was.
                InternalCloudStorageObject ret = cloudService.GetCloudStorageObject(googleTakeoutManifestItem.FileName);
                if (ret != null)
                {
                    googleTakeoutManifestItem.Size = ret.Length;
                }

                DownloadTakeoutFile(googleTakeoutManifestItem);
                // Only local copies of zip archives are removed here; standalone mail files are
                // removed by ProcessMailInZipArchive's finally block.
                if (googleTakeoutManifestItem.IsZipFile)
                {
                    CleanUpDownloadedFile(googleTakeoutManifestItem);
                }
            }
        }


        /// <summary>
        /// Downloads the specified file locally
        /// </summary>
        private void ProcessFoldersOnly(GoogleTakeoutUserBucketFilesManifestItem manifestItem, GoogleCloudStorageService cloudServiceInit)
        {
            // Unlike DownloadTakeoutFile, which silently skips a missing stream, a missing or
            // unreadable stream for the first archive is fatal because no folder tree could be
            // built.
            TakeoutEncryptedExportFile exportFile = _googleTakeoutExportFileProcessorCommon.DownloadTakeoutExportFile(manifestItem);
            if (exportFile.Stream == null || !exportFile.Stream.CanRead)
            {
                throw new GoogleExporterException("Could not read from Google Takeout Stream, unable to continue");
            }

            const string message = "Analyzing zip archive...";
            _log.Info(message);
            _userStatistics.UpdateStatus(message);
            using (_currentZipFile = new ZipFile(exportFile.Stream))
            {
                // The entry name must match exactly; any other location of manifest.json counts as
                // no manifest.
                ZipEntry manifest = _currentZipFile.GetEntry("Takeout/manifest.json");
                if (manifest == null)
                {
                    // Uses the root document's file name, or "orphaned-files" when there is no
                    // root document, and stores it in the shared configuration under
                    // OrphanedItemsFolder.
                    string orphanedFolder = _folderOfRootDocument?.FileName ?? "orphaned-files";
                    _foldersFile = false;
                    _log.Debug("Unable to find manifest.json in current zip archive, processing as orphaned files", orphanedFolder);

                    _configuration.OrphanedItemsFolder = orphanedFolder;
                }
                else
                {
                    _log.Debug("Processing manifest..");
                }

                IEnumerable<string> rootFolders;
                if (_foldersFile)
                {
                    // The manifest entry is extracted through a stream whose backing file is
                    // marked for deletion; the using block disposes it once the folder list is
                    // parsed.
                    using (TakeoutEncryptedExportFile previewStream = _googleTakeoutExportFileProcessorCommon.GetEncryptedExtractedZipStream(_currentZipFile, manifest, BackingFileOperation.Delete))
                    {
                        rootFolders = GoogleTakeoutManifestHelper.GetAllFolders(GoogleTakeoutManifestHelper.ParseTakeoutManifest(previewStream.Stream));
                    }
                }
                else
                {
                    rootFolders = ZipHelper.GetFolderPaths(_currentZipFile);
                }

                if (rootFolders != null && rootFolders.Any())
                {
                    // The folder change time is the manifest entry's zip timestamp, or UtcNow when
                    // there is no manifest; later archives processed by DownloadTakeoutFile pass
                    // DateTime.Now instead.
                    var lastModified = manifest == null ? DateTime.UtcNow : manifest.DateTime;
                    ProcessFoldersInZipArchive(rootFolders, lastModified);
                }

                if (_userConfiguration.ProcessMail && ZipHelper.ContainsSpecialEntry(_currentZipFile))
                {
                    ProcessMailInZipArchive();
                }

                // Documents are exported while the archive is still open, because every entry is
                // read through _currentZipFile.
                if (ZipHelper.ContainsFolderEntry(_currentZipFile))
                {
                    ExportTakeoutDocuments();
                }
            }

            // Reached only when no step threw; an exception leaves the item unprocessed and
            // propagates up to ProcessUser.
            manifestItem.IsProcessed = true;
        }

        /// <summary>
        /// Zip archives and Mail-tagged items are downloaded and opened; any other object is
        /// treated as a single document file when documents are migrated, and otherwise nothing
        /// happens and it stays unprocessed.
        /// </summary>
        private void DownloadTakeoutFile(GoogleTakeoutUserBucketFilesManifestItem manifestItem)
        {
            string message = $"Processing archive file '{manifestItem.FileName}'...";
            _log.Info(message);
            _userStatistics.UpdateStatus(message);

            if (manifestItem.IsZipFile || manifestItem.ContainsGoogleTakeoutMigrationType(GoogleTakeoutMigrationType.Mail))
            {
                // A null download result or null stream is skipped without error, leaving the item
                // unprocessed.
                TakeoutEncryptedExportFile exportFile = _googleTakeoutExportFileProcessorCommon.DownloadTakeoutExportFile(manifestItem);
                if (exportFile?.Stream != null)
                {
                    DownloadTakeoutFile(exportFile, manifestItem);
                }
            }
            else if (_userConfiguration.ProcessDocuments)
            {
                // The monitor is told not to create folders and to fetch content through
                // GetStream, so a document's stream is resolved later by GetZipStream.
                if (_allCompletedEvent != null)
                {
                    _allCompletedEvent.ProcessFolders = false;
                    _allCompletedEvent.SourceStreamGetter = GetStream;
                }
                ProcessZipEntryUserDocument(manifestItem);
                _allCompletedEvent?.ProcessStoredIds(_userStatistics, MessageType.Document, null);
            }
        }

        /// <summary>
        /// 1. Downloads the Zip archive locally,
        /// 2. Extracts the contents
        /// </summary>
        private void DownloadTakeoutFile(TakeoutEncryptedExportFile exportFile, GoogleTakeoutUserBucketFilesManifestItem manifestItem)
        {
            // Starts from the item's Mail tag; for archives it is recomputed from whether the zip
            // really holds a mail entry.
            bool isMigrationOn = manifestItem.ContainsGoogleTakeoutMigrationType(GoogleTakeoutMigrationType.Mail);
            //Guard for CrytoStream containing no valid stream 
            if (exportFile.Stream == null)
            {
                _log.Info("No {0} migration", manifestItem.FileName);
                return;
            }

            string message = $"Downloading zip file '{manifestItem.FileName}'.";
            _log.Info(message);
            _userStatistics.UpdateStatus(message);

            // A standalone mail file is streamed whole to the mail exporter, and its local file is
            // removed afterwards.
            if ((_userConfiguration.ProcessMail & isMigrationOn) && !manifestItem.IsZipFile)
            {
                ProcessMailInZipArchive(exportFile, manifestItem.LocalFileName);
            }

            if (manifestItem.IsZipFile)
            {
                _log.Debug("Opening Takeout archive and processing entries");

                // Each archive replaces the shared _currentZipFile, so numeric GetZipStream
                // requests made during this block resolve against this archive.
                using (_currentZipFile = new ZipFile(exportFile.Stream))
                {
                    if (_userConfiguration.ProcessMail)
                    {
                        isMigrationOn = ZipHelper.ContainsSpecialEntry(_currentZipFile);
                        if (isMigrationOn)
                        {
                            ProcessMailInZipArchive();
                        }
                    }

                    if (_userConfiguration.ProcessDocuments && ZipHelper.ContainsFolderEntry(_currentZipFile))
                    {
                        // When the first archive lacked a manifest, each later archive creates its
                        // own folders from its entry paths; the id map carries over through
                        // _folderIdMap.
                        if (!_foldersFile)
                        {
                            IEnumerable<string> rootfolders = ZipHelper.GetFolderPaths(_currentZipFile);
                            if (rootfolders != null && rootfolders.Any())
                            {
                                ProcessFoldersInZipArchive(rootfolders, DateTime.Now);
                            }
                        }
                        ExportTakeoutDocuments();
                    }
                }
            }
            // The download stream is flushed and closed after processing, for the mail path as
            // well as the zip path.
            if (exportFile.Stream != null && exportFile.Stream.CanRead)
            {
                exportFile.Stream.Flush();
                exportFile.Stream.Close();
            }

            manifestItem.IsProcessed = true;
        }

        /// <summary>
        /// Imports the mail archive entries of the current zip file.
        /// </summary>
        private void ProcessMailInZipArchive()
        {
            // Requires _currentZipFile to be open; each entry is checked with IsSpecialEntry and
            // its input stream is disposed right after the mail exporter has read it.
            try
            {
                foreach (ZipEntry entry in _currentZipFile)
                {
                    //check zip itself to see if it really contains a valid item, don't trust list of items
                    if (ZipHelper.IsSpecialEntry(entry))
                    {
                        string message = $"Processing mail file '{entry.Name}'...";
                        _log.Info(message);
                        _userStatistics.UpdateStatus(message);

                        using (System.IO.Stream zipStream = _currentZipFile.GetInputStream(entry))
                        {
                            _mailArchiveExporter.ProcessStream(zipStream, entry.Name, string.Empty);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                _log.Error(x, "Error on ProcessMailInZipArchive: {0}", x.Message);
                // Throw exception to inform the upper layers not to delete the file from bucket
                throw;
            }
        }

        /// <summary>
        /// The local file is removed in the finally block whether import succeeds or fails; a null
        /// stream is reported as GoogleTakeoutExportException and rethrown like any other error.
        /// </summary>
        private void ProcessMailInZipArchive(TakeoutEncryptedExportFile exportFile, string downloadedFile)
        {
            try
            {
                if (exportFile.Stream == null)
                {
                    throw new GoogleTakeoutExportException("Cloud stream returned null for processing, file id= " + exportFile.Name);
                }
                _mailArchiveExporter.ProcessStream(exportFile.Stream, exportFile.Name, string.Empty);
            }
            catch (Exception x)
            {
                _log.Error(x, "Error on ProcessMailInZipArchive: {0}", x.Message);
                // Throw exception to inform the upper layers not to delete the file from bucket
                throw;
            }
            finally
            {
                SafeFileUtils.RemoveFileSafe(downloadedFile);
            }
        }
        /// <summary>
        /// Unzip and upload all google docs and media to google drive.
        /// </summary>
        private void ExportTakeoutDocuments()
        {
            // Up to 10 entries are exported at once; encrypted entries and entries that are not
            // folder entries are skipped. ProcessStoredIds runs only after every entry is done,
            // and an exception from the loop body arrives wrapped in an AggregateException.
            try
            {
                if (_allCompletedEvent != null)
                {
                    _allCompletedEvent.ProcessFolders = false;
                    _allCompletedEvent.SourceStreamGetter = GetStream;
                }
                var po = new ParallelOptions
                {
                    MaxDegreeOfParallelism = 10
                };
                Parallel.ForEach(_currentZipFile.OfType<ZipEntry>(), po, entry =>
                {
                    if (!entry.IsCrypted && ZipHelper.IsFolderEntry(entry))
                    {
                        ProcessZipEntryUserDocument(entry);
                    }
                });

                _allCompletedEvent?.ProcessStoredIds(_userStatistics, MessageType.Document, null);
            }
            catch (Exception x)
            {
                _log.Error(x, "Error on ExportTakeoutDocuments: {0}", x.Message);
                throw;
            }
        }

        /// <summary>
        /// Handles a standalone bucket file, using its LocalFileName as the path. The inner catch
        /// counts and records the failure but swallows it unless it is a thread join timeout or
        /// wraps a FailMigrationException; the outer catch logs and rethrows whatever escapes.
        /// </summary>
        private void ProcessZipEntryUserDocument(GoogleTakeoutUserBucketFilesManifestItem manifestItem)
        {
            try
            {
                _log.Info(@"Processing document file {0}", manifestItem.LocalFileName);
                _userStatistics.UpdateStatus($@"Processing file {{{manifestItem.LocalFileName}}} for migration..");
                string folderPath = ZipHelper.StripEntryPrefix(manifestItem.LocalFileName);

                if (PlatformHelper.DocumentForwardSlashNotSupported(_configuration))
                {
                    // When the platform flag is set, "Docs/Reports" becomes "Docs-Reports"; an
                    // empty path is left as it is.
                    folderPath = string.IsNullOrEmpty(folderPath) ? folderPath : folderPath.Replace('/', '-');
                }

                // The object path is the folder path plus the import name; a folder path of
                // "Drive/a.txt" with import name "target" gives "Drive/a.txt/target".
                string objFilePath = $"{folderPath}/{_userConfiguration.ImportName}";
                var itemResult = ItemExporterBase.GetItemResultExport(_configuration,
                    objFilePath,
                    _userConfiguration.ImportName,
                    MessageType.Document);
                itemResult.Details = String.Format("Google Drive file: {{{0}}}, processing stage = DownloadEncryptedZipEntryStream", manifestItem.LocalFileName);
                try
                {
                    // The memory check sits inside the inner try, so when it fails the file counts
                    // as a failed document rather than stopping the run, unless the exception is
                    // one of the two rethrown kinds.
                    MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _log, objFilePath);
                    using (IGoogleTakeoutDocumentExporter documentExporter = _googleTakeoutDocumentExporterFactory.CreateExporter(objFilePath))
                    {
                        if (!documentExporter.ProcessDocument(_userStatistics, objFilePath, manifestItem, _folderOfRootDocument))
                        {
                            // A false result returns without marking the item processed and
                            // without notifying the monitor through CheckImport.
                            return;
                        }
                        manifestItem.IsProcessed = true;
                        _log.Debug("Finished processing file {0}", manifestItem.LocalFileName);
                    }

                    _allCompletedEvent?.CheckImport(objFilePath, 0L, _userStatistics, MessageType.Document);
                }
                catch (Exception ex)
                {
                    _userStatistics.DocumentExportFailure++;
                    ItemExporterBase.SaveItemError(itemResult, objFilePath, MessageType.Document, ex, null);
                    // Throw a fatal exception that will stop currently running threads
                    if (ex is ThreadJoinTimeoutIsOverException)
                    {
                        throw;
                    }
                    if (ex.InnerException is FailMigrationException)
                    {
                        throw;
                    }
                }
            }
            catch (Exception x)
            {
                _log.Error(x, "Error in unzip stream :{0}", x.Message);
                throw;
            }
        }

        /// <summary>
        /// Same flow as the manifest item overload, but the exporter reads the entry from the open
        /// archive and nothing is marked processed. There is no outer catch, so only the two fatal
        /// exception kinds leave this method and stop the parallel loop in ExportTakeoutDocuments.
        /// </summary>
        private void ProcessZipEntryUserDocument(ZipEntry entry)
        {
            _log.Info(@"Processing document file {0}", entry.Name);
            _userStatistics.UpdateStatus($@"Processing file {{{entry.Name}}} for migration..");
            string folderPath = ZipHelper.StripEntryPrefix(entry.Name);

            if (PlatformHelper.DocumentForwardSlashNotSupported(_configuration))
            {
                folderPath = string.IsNullOrEmpty(folderPath) ? folderPath : folderPath.Replace('/', '-');
            }

            string objFilePath = $"{folderPath}/{_userConfiguration.ImportName}";
            var itemResult = ItemExporterBase.GetItemResultExport(_configuration,
                objFilePath,
                _userConfiguration.ImportName,
                MessageType.Document);
            itemResult.Details = String.Format("Google Drive file: {{{0}}}, processing stage = DownloadEncryptedZipEntryStream", entry.Name);
            try
            {
                MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _log, objFilePath);
                using (IGoogleTakeoutDocumentExporter documentExporter = _googleTakeoutDocumentExporterFactory.CreateExporter(objFilePath))
                {
                    if (!documentExporter.ProcessDocument(_userStatistics, objFilePath, _currentZipFile, entry, _folderOfRootDocument))
                    {
                        return;
                    }

                    _log.Debug("Finished processing file {0}", entry.Name);
                }

                _allCompletedEvent?.CheckImport(objFilePath, 0L, _userStatistics, MessageType.Document);
            }
            catch (Exception ex)
            {
                _userStatistics.DocumentExportFailure++;
                ItemExporterBase.SaveItemError(itemResult, objFilePath, MessageType.Document, ex, null);
                // Throw a fatal exception that will stop currently running threads
                if (ex is ThreadJoinTimeoutIsOverException)
                {
                    throw;
                }
                if (ex.InnerException is FailMigrationException)
                {
                    throw;
                }
            }
        }


        /// <summary>
        /// The exporter is created with an empty object path because it only builds folders; the
        /// existing id map goes in and the returned map replaces it.
        /// </summary>
        private void ProcessFoldersInZipArchive(IEnumerable<string> foldersInArchive, DateTime lastChange)
        {
            using (IGoogleTakeoutDocumentExporter documentExporter = _googleTakeoutDocumentExporterFactory.CreateExporter(string.Empty))
            {
                _folderIdMap = documentExporter.ProcessFolders(_userStatistics, foldersInArchive, _allCompletedEvent, lastChange, _folderOfRootDocument, _folderIdMap);
            }
        }

        /// <summary>
        /// Cleanup failures are logged and never thrown, so a file that cannot be deleted does not
        /// abort the export.
        /// </summary>
        private void CleanUpDownloadedFile(GoogleTakeoutUserBucketFilesManifestItem manifestItem)
        {
            try
            {
                if (manifestItem == null || string.IsNullOrEmpty(manifestItem.LocalFileName)) { return; }
                if (SafeFileUtils.Exists(manifestItem.LocalFileName))
                {
                    SafeFileUtils.RemoveFileSafe(manifestItem.LocalFileName);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error Deleting File: {0}", manifestItem.LocalFileName);
            }
        }

        /// <summary>
        /// Returns a source stream that reads documents through GetZipStream.
        /// </summary>
        public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
        {
            // The options argument is not used; every source stream reads its content through
            // GetZipStream.
            return new SourceStream(GetZipStream);
        }


        /// <summary>
        /// Downloads the takeout file of the document and opens a stream on it
        /// that deletes the downloaded file when disposed
        /// </summary>
        public ResettableCryptoStream GetTakeoutFileStream(InternalDocument document)
        {
            // Builds a one-off manifest item whose object name and URL are the document's
            // StreamLocation and whose local file sits in the user's temporary folder. The caller
            // owns the returned stream, and null is returned when no stream could be opened.
            _log.Trace("Get stream for mail archive item:{0}", document.FileName);
            var manifestItem = new GoogleTakeoutUserBucketFilesManifestItem
            {
                FileName = document.StreamLocation,
                ContentHash = document.Hash,
                IsZipFile = false,
                SourceURL = document.StreamLocation,
                LocalFileName = Path.Combine(_tempFileLocation, document.FileName),
                IsFirstZipFile = false,
                IsProcessed = false
            };
            TakeoutEncryptedExportFile temp = _googleTakeoutExportFileProcessorCommon.DownloadTakeoutExportFile(manifestItem, true);
            TakeoutEncryptedExportFile backingFileHolderForDelete = _googleTakeoutExportFileProcessorCommon.OpenCryptoStreamThatDeletesOnDispose(temp);
            if (backingFileHolderForDelete.Stream != null)
            {
                return backingFileHolderForDelete.Stream;
            }

            _log.Warn("Unable to get stream on downloaded file , check if the file exists at {0}", backingFileHolderForDelete.BackingFilePath);
            return null;
        }

        /// <summary>
        /// Used when the Migration type is a mailbox, the documents being imported
        /// happen to be a zip archive
        /// </summary>
        public ResettableCryptoStream GetZipStream(InternalDocument document, long from = 0, long to = 0)
        {
            // A numeric StreamLocation is taken as an entry index into the open archive; anything
            // else is fetched as a separate bucket file.
            _log.Trace("get stream - url:{0}", document.FileName);
            ThrowIf.Argument.IsNull(document, nameof(document));

            /** For Google Takeout, the methods currently provide a position value corresponding
                *  to the index position  - not the zip entry byte start / stop positions
                *
                *  Replacing that behavior needs to account for resume behavior conseratins, so
                *  just going with the "1" argument value position behaviors for the time being
                */
            bool requestIsValid = true;
            if (!int.TryParse(document.StreamLocation, out int index))
            {
                requestIsValid = false;
            }

            if (!requestIsValid)
            {
                _log.Trace("get stream from takeout file system for mail archive item:{0}", document.FileName);
                return GetTakeoutFileStream(document);
            }

            _log.Trace("get stream from zip archive - url:{0}", document.FileName);

            // Index requests only work while an archive is open in this instance; they cannot be
            // served from a new process.
            if (_currentZipFile == null)
            {
                throw new GoogleTakeoutExportException("Non Durable Persistence, no zip for this user loaded. Restart");
            }

            // Valid indexes run from 0 to Count - 1; with 5 entries, index 5 or -1 throws.
            if (index < 0 || _currentZipFile.Count <= index)
            {
                throw new GoogleTakeoutExportException("Numeric exception on zip archive items, invalid requrest!");
            }

            ZipEntry entry = _currentZipFile[index];
            // The entry is extracted to a backing file marked for deletion and only its stream is
            // returned to the caller.
            return _googleTakeoutExportFileProcessorCommon.GetEncryptedExtractedZipStream(_currentZipFile, entry, BackingFileOperation.Delete).Stream;
        }
    }
}
