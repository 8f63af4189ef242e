/*
 * Exports one user's chat, mail and Drive data through Google Vault and feeds the downloaded
 * archives into the migration pipeline. Process takes a named mutex and runs CoreProcessMailboxes,
 * which clears old matters for the user and then, for each enabled kind, builds a search term and
 * calls CoreExportProvider. CoreExportProvider creates a matter, polls the export until it
 * completes, and then, on a background task under a download semaphore, builds the export info and
 * calls the kind's handler. The mail handler downloads and decrypts each archive, unzips it to
 * temporary files and hands each one to the file processor. The Drive handler keeps the open
 * archive in m_currentZipFile so the monitor can pull document content back through GetStream and
 * GetZipStream while the archive's entries are handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using global::Google.Apis.Vault.v1.Data;

using MelveVia.Grpc.Common;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.EmailArchive;
using mireza.Migration.Core.Interfaces;

using NLog;

using Newtonsoft.Json;

using ICSharpCode.SharpZipLib.Zip;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Create one instance per user; Dispose releases only the mail archive exporter, and the
    /// shared services built in the constructor are not disposed here.
    /// </summary>
    public class GoogleVaultExporter : IDisposable
    {
        private static readonly Logger s_log = LogManager.GetLogger("GoogleVaultExporter");

        /// <summary>
        /// Turns the configured polling interval, in minutes, into the milliseconds Thread.Sleep
        /// takes; an interval of 5 gives 5 * 60000 = 300000 ms.
        /// </summary>
        private const int MINS_TO_MILLISECONDS = 60 * 1000;

        private readonly Configuration m_configuration;
        private readonly UserConfiguration m_userConfiguration;
        private readonly IUserStatistics m_userStatistics;
        private readonly IImportMonitor m_monitor;

        private readonly string m_user;
        private readonly string m_email;
        /// <summary>
        /// Mutex name from ApplicationName followed by the export name, so two runs for the same
        /// user under the same application name execute one after the other.
        /// </summary>
        private readonly string m_lockName;
        /// <summary>
        /// ExportName, the separator and ImportName; it scopes the request manager's matters, the
        /// download semaphore call and the SendMatters report.
        /// </summary>
        private readonly string m_matterName;

        private readonly IGoogleVaultRequestManager m_requestManager;
        private readonly IGoogleVaultService m_vaultService;
        private readonly IVaultExportSearchQueryBuilder m_vaultExportSearchQueryBuilder;
        private readonly IMailArchiveExporter m_mailArchiveExporter;
        private readonly IGoogleVaultDocumentExporterFactory m_documentExporterFactory;
        private readonly IGoogleVaultDbAccess m_vaultDbAccess;
        private readonly IGoogleVaultItemExportFailureHandler m_itemFailureHandler;
        private readonly IGoogleVaultExportFileProcessorFactory m_exportFileProcessorFactory;
        private readonly IGoogleVaultExportFileProcessorCommon m_exportFileProcessorCommon;
        /// <summary>
        /// Set by CompleteExportDrive for each Drive archive and read by GetZipStream when the
        /// monitor pulls content; it stays null until the first Drive archive is opened, so
        /// GetZipStream throws before then.
        /// </summary>
        private ZipFile m_currentZipFile = null;
        /// <summary>
        /// Process waits on this manager's timers after the mailbox work ends and the user mutex is
        /// released.
        /// </summary>
        private readonly IVaultSemaphoreManager m_vaultSemaphoreManager;
        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="userConfiguration"></param>
        /// <param name="userStatistics"></param>
        /// <param name="domain"></param>
        /// <param name="monitor"></param>
        public GoogleVaultExporter(Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            string domain,
            IImportMonitor monitor)
        {
            // The monitor is not checked and may be null; every use below goes through ?. or a
            // null test.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));

            m_configuration = configuration;
            m_userConfiguration = userConfiguration;
            m_userStatistics = userStatistics;
            m_monitor = monitor;
            m_user = userConfiguration.ExportName;
            // The account address is used as the Vault search target and in the export info's
            // success and content checks.
            m_email = EmailAddressUtil.GetEmail(m_user, domain);
            m_lockName = GetApplicationName(m_configuration, m_user);
            // With export name "src" and import name "dst" this gives "src", the separator, then
            // "dst"; the second constructor must build the same value so matter cleanup finds the
            // same matters.
            m_matterName = $"{userConfiguration.ExportName}{Configuration.EMAIL_SEPARATOR}{userConfiguration.ImportName}";

            string exportAdminName = m_configuration.GoogleExportAdminName;
            // The Vault service and the storage service both act as the configured export admin,
            // so searches and archive downloads use the same identity.
            m_vaultService = new GoogleVaultService(m_configuration, exportAdminName, true);
            GoogleStorageService googleStorageService = new GoogleStorageService(m_configuration, exportAdminName, true);

            m_vaultExportSearchQueryBuilder = new VaultExportSearchQueryBuilder();
            m_vaultDbAccess = new GoogleVaultDbAccess(m_configuration);

            m_vaultSemaphoreManager = VaultSemaphoreManagerFactory.GetVaultSemaphoreManager(configuration);

            // The request manager receives the matter name and account address, which lets it
            // create, poll and delete matters for this user alone.
            m_requestManager = new GoogleVaultRequestManager(m_configuration, m_matterName, m_email, m_vaultService, m_vaultDbAccess, m_vaultSemaphoreManager);
            m_mailArchiveExporter = new MailArchiveExporter(m_configuration, m_userConfiguration, m_userStatistics, m_monitor);
            m_documentExporterFactory = new GoogleVaultDocumentExporterFactory(m_configuration, m_userConfiguration);
            m_itemFailureHandler = new GoogleVaultItemExportFailureHandler(m_configuration, m_userStatistics, userConfiguration.ImportName);

            // The common file processor owns the download, decryption and zip extraction helpers;
            // the factory below wraps this same instance, so every processor it hands out shares
            // them.
            m_exportFileProcessorCommon = new GoogleVaultExportFileProcessorCommon(m_configuration, m_userConfiguration, googleStorageService, m_vaultDbAccess);
            m_exportFileProcessorFactory = new GoogleVaultExportFileProcessorFactory(m_exportFileProcessorCommon);
        }



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="userConfiguration"></param>
        /// <param name="userStatistics"></param>
        /// <param name="domain"></param>
        /// <param name="monitor"></param>
        /// <param name="vaultService"></param>
        /// <param name="vaultExportSearchQueryBuilder"></param>
        /// <param name="requestManager"></param>
        /// <param name="mailArchiveExporter"></param>
        /// <param name="documentExporterFactory"></param>
        /// <param name="vaultDbAccess"></param>
        /// <param name="itemFailureHandler"></param>
        /// <param name="exportFileProcessorFactory"></param>
        /// <param name="exportFileProcessorCommon"></param>
        public GoogleVaultExporter(Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            string domain,
            IImportMonitor monitor,
            IGoogleVaultService vaultService,
            IVaultExportSearchQueryBuilder vaultExportSearchQueryBuilder,
            IGoogleVaultRequestManager requestManager,
            IMailArchiveExporter mailArchiveExporter,
            IGoogleVaultDocumentExporterFactory documentExporterFactory,
            IGoogleVaultDbAccess vaultDbAccess,
            IGoogleVaultItemExportFailureHandler itemFailureHandler,
            IGoogleVaultExportFileProcessorFactory exportFileProcessorFactory,
            IGoogleVaultExportFileProcessorCommon exportFileProcessorCommon)
        {
            // Every injected dependency is required here except the monitor, which stays optional
            // as in the first constructor.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));
            ThrowIf.Argument.IsNull(vaultService, nameof(vaultService));
            ThrowIf.Argument.IsNull(vaultExportSearchQueryBuilder, nameof(vaultExportSearchQueryBuilder));
            ThrowIf.Argument.IsNull(requestManager, nameof(requestManager));
            ThrowIf.Argument.IsNull(mailArchiveExporter, nameof(mailArchiveExporter));
            ThrowIf.Argument.IsNull(documentExporterFactory, nameof(documentExporterFactory));
            ThrowIf.Argument.IsNull(vaultDbAccess, nameof(vaultDbAccess));
            ThrowIf.Argument.IsNull(itemFailureHandler, nameof(itemFailureHandler));
            ThrowIf.Argument.IsNull(exportFileProcessorFactory, nameof(exportFileProcessorFactory));
            ThrowIf.Argument.IsNull(exportFileProcessorCommon, nameof(exportFileProcessorCommon));

            m_configuration = configuration;
            m_userConfiguration = userConfiguration;
            m_userStatistics = userStatistics;
            m_monitor = monitor;
            // The semaphore manager is not injectable; both constructors obtain it from the
            // factory by configuration.
            m_vaultSemaphoreManager = VaultSemaphoreManagerFactory.GetVaultSemaphoreManager(configuration);
            m_vaultService = vaultService;
            m_vaultExportSearchQueryBuilder = vaultExportSearchQueryBuilder;
            m_requestManager = requestManager;
            m_mailArchiveExporter = mailArchiveExporter;
            m_documentExporterFactory = documentExporterFactory;
            m_vaultDbAccess = vaultDbAccess;
            m_itemFailureHandler = itemFailureHandler;
            m_exportFileProcessorFactory = exportFileProcessorFactory;
            m_exportFileProcessorCommon = exportFileProcessorCommon;

            // These derived names repeat the first constructor's formulas exactly, so lock, matter
            // and account names do not depend on which constructor built the object.
            m_user = m_userConfiguration.ExportName;
            m_email = EmailAddressUtil.GetEmail(m_user, domain);
            m_lockName = GetApplicationName(m_configuration, m_user);
            m_matterName = $"{userConfiguration.ExportName}{Configuration.EMAIL_SEPARATOR}{userConfiguration.ImportName}";

        }

        /// <summary>
        /// Main process entry point
        /// </summary>
        public void Process()
        {
            // Runs the whole export under the user mutex; any failure arrives here as
            // GoogleExporterException.
            ProcessMailboxes();

            // Blocks until the semaphore manager's timers finish, after the mutex is already
            // released.
            m_vaultSemaphoreManager.WaitOnTimersCompleting();
        }

        /// <summary>
        /// Dispose implementation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // No finalizer is declared in this class, so this call only tells the runtime to skip
            // one that a derived class might add.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Managed objects are released only on the Dispose() path; a call with disposing
                // false just sets the flag.
                if (disposing)
                {
                    // Free any other managed objects here.
                    m_mailArchiveExporter?.Dispose();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Tests connection with the existing connections
        /// </summary>
        internal void VerifyConnection()
        {
            // Lets callers check access to Vault before starting Process.
            m_vaultService.TestConnection();
        }

        /// <summary>
        /// Process mailbox lock wrapper
        /// </summary>
        private void ProcessMailboxes()
        {
            try
            {
                // Everything in CoreProcessMailboxes runs while holding the mutex named
                // m_lockName, so a second run for the same user waits.
                MutexLocker.LockAndExecute(new Action(CoreProcessMailboxes), m_lockName);
            }
            catch (Exception tex)
            {
                // Any failure, from the lock or the export, is logged and rethrown as
                // GoogleExporterException carrying only the message, so callers see one exception
                // type whatever the cause.
                s_log.Warn(tex, "Unable to process user: {0}", tex.Message);
                throw new GoogleExporterException(tex.Message);
            }
        }

        #region ExportFiles

        /// <summary>
        /// Handles mail and chat archives: each archive is downloaded, decrypted and fully
        /// extracted before its messages are processed, and any error stops the whole export;
        /// message errors are logged only after every archive succeeds.
        /// </summary>
        private void CompleteExportEmail(IGoogleVaultExportFileProcessor googleVaultExportFileProcessor,
            ProcessedExportInfo exportInfo,
            bool isChat)
        {
            string messageTypeName = MessageIdHelper.GetMessageTypeName(isChat);
            s_log.Info("CompleteExportEmail {0} {1} ArchiveFiles: {2}", messageTypeName, exportInfo.Name, exportInfo.ArchiveFiles.Count);

            int zipFileNum = 1;
            // Largest archives go first, and a file with no size counts as 0, so sizes 10, none
            // and 50 are handled in the order 50, 10, none.
            foreach (VaultArchiveFileModel entry in exportInfo.ArchiveFiles.OrderByDescending(x => x.File.Size.GetValueOrDefault(0)))
            {
                try
                {
                    // Get EncryptedFile from Google Storage Bucket
                    using (VaultEncryptedExportFile vaultEncryptedExportFile = m_exportFileProcessorCommon.DownloadVaultExportFile(entry.Export, entry.File))
                    {
                        // The decrypting stream deletes its backing file when disposed, and it is
                        // disposed before the downloaded file that encloses it.
                        using (var cryptoStream = m_exportFileProcessorCommon.OpenCryptoStreamThatDeletesOnDispose(vaultEncryptedExportFile))
                        {
                            // A null stream means the archive could not be opened; it is logged
                            // and skipped without failing the export.
                            if (cryptoStream.Stream != null)
                            {
                                // Now extract the files using the Zip
                                List<VaultEncryptedExportFile> extractedVaultEncryptedFiles = new List<VaultEncryptedExportFile>();

                                try
                                {
                                    // process temp file for messages
                                    s_log.Debug("ProcessMailboxes zipFile {0} File Length {1}; files in zip resent.", zipFileNum, cryptoStream.Stream.Length);
                                    // The zip is closed at the end of this block, before any
                                    // message is processed, so each extracted entry must live on
                                    // its own backing file.
                                    using (var zipFile = new ZipFile(cryptoStream.Stream))
                                    {
                                        s_log.Debug("ProcessMailboxes zipFile.Count {0}", zipFile.Count);

                                        foreach (ZipEntry zipEntry in zipFile)
                                        {
                                            s_log.Debug("ProcessMailboxes Extracting {0}", zipEntry.Name);

                                            // The extractor returns null for entries it does not
                                            // extract, and those entries are logged and left out
                                            // of processing.
                                            var extractedVaultFile = googleVaultExportFileProcessor.ExtractMailContentZipStream(zipFile, zipEntry, BackingFileOperation.Delete);

                                            if (extractedVaultFile != null)
                                                extractedVaultEncryptedFiles.Add(extractedVaultFile);
                                            else
                                                s_log.Warn("ProcessMailboxes Extracting {0} ... BEOF Item, skipping", zipEntry.Name);
                                        }
                                    }

                                    int extractedVaultFileNum = 1;
                                    // Extracted files are processed in zip order, and a processing
                                    // failure stops the rest of this archive because the exception
                                    // leaves the loop.
                                    foreach (VaultEncryptedExportFile extractedVaultEncryptedFile in extractedVaultEncryptedFiles)
                                    {
                                        try
                                        {
                                            s_log.Debug("ProcessMailboxes Process{0} {1} {2}", messageTypeName, extractedVaultFileNum, extractedVaultEncryptedFile.BackingFilePath);

                                            googleVaultExportFileProcessor.ProcessMailContentZipStream(
                                                m_userStatistics,
                                                m_mailArchiveExporter,
                                                exportInfo,
                                                extractedVaultEncryptedFile,
                                                isChat);

                                            s_log.Debug("ProcessMailboxes Process{0} {1} {2}... Done", messageTypeName, extractedVaultFileNum, extractedVaultEncryptedFile.BackingFilePath);
                                        }
                                        finally
                                        {
                                            // this will delete the entry from the backing file cache and the backing file onDispose()
                                            extractedVaultEncryptedFile.Dispose();
                                        }
                                        ++extractedVaultFileNum;
                                    }
                                    s_log.Debug("ProcessMailboxes zipFile {0} -- Done {1}.", zipFileNum);
                                    ++zipFileNum;
                                }
                                catch (Exception tex)
                                {
                                    s_log.Warn(tex, "CompleteExport {0}", tex.Message);

                                    // Rethrowing keeps the original exception, so IO failures
                                    // still reach the IOException handler below and other failures
                                    // go straight to the caller.
                                    throw;
                                }
                                finally
                                {
                                    // Cleanup the extracted zip files
                                    foreach (VaultEncryptedExportFile extractedVaultEncryptedFile in extractedVaultEncryptedFiles)
                                    {   // this will delete the entry from the backing file cache and the backing file onDispose()
                                        extractedVaultEncryptedFile.Dispose();
                                    }
                                }
                            }
                            else
                            {
                                // A skipped archive is only logged, and the loop continues with
                                // the next archive.
                                s_log.Warn("Unable to get stream for ZIP file {0}.", vaultEncryptedExportFile.BackingFilePath);
                            }
                        }
                    }
                }
                // Just handle IO errors here, so we can log the file details, and throw the exception to fail the migration!
                catch (IOException ioEx)
                {
                    // An IOException from download, decryption, extraction or processing is
                    // replaced by a new IOException naming the storage object and its size; the
                    // new exception has no inner exception, so the original stack trace survives
                    // only in the log.
                    string err = $"Failed CompleteExportEmail() downloading file from ExportCloudStorageObject '{entry.File.ObjectName}' {entry.File.Size} Error: {ioEx.Message}";
                    s_log.Error(ioEx, err);
                    throw new IOException(err);
                }
            }
            // Reached only when every archive finished without an exception.
            HandleMail(exportInfo);
        }
        /// <summary>
        /// Handles Drive archives by making each archive the current zip and exporting its
        /// unencrypted entries as documents. The isChat argument is not read; it only matches the
        /// callback signature CoreExportProvider takes.
        /// </summary>
        private void CompleteExportDrive(IGoogleVaultExportFileProcessor googleVaultExportFileProcessor, ProcessedExportInfo exportInfo, bool isChat)
        {
            try
            {
                if (m_monitor != null)
                {
                    // From here on the monitor reads document content through GetStream, which
                    // reads from m_currentZipFile, so this must be set before any archive is
                    // opened.
                    m_monitor.SourceStreamGetter = GetStream;
                    m_monitor.ProcessFolders = false;
                }

                foreach (VaultArchiveFileModel entry in exportInfo.ArchiveFiles.OrderByDescending(x => x.File.Size.GetValueOrDefault(0)))
                {
                    try
                    {
                        // Download entry and decrypt it if it's not already decrypted
                        using (VaultEncryptedExportFile vaultEncryptedExportFile = m_exportFileProcessorCommon.DownloadVaultExportFile(entry.Export, entry.File))
                        {
                            using (var cryptoStream = m_exportFileProcessorCommon.OpenCryptoStreamThatDeletesOnDispose(vaultEncryptedExportFile))
                            {
                                if (cryptoStream.Stream != null)
                                {
                                    s_log.Debug($"CompleteExportDrive: GetStream");
                                    // Each archive replaces the previous one in m_currentZipFile,
                                    // so the monitor queue has to be drained for this archive
                                    // before the loop moves on.
                                    m_currentZipFile = new ZipFile(cryptoStream.Stream);

                                    foreach (ZipEntry zipEntry in m_currentZipFile)
                                    {
                                        // Encrypted entries are skipped with no log and no failure
                                        // record.
                                        if (!zipEntry.IsCrypted)
                                        {
                                            HandleEmbeddedDocumentFile(zipEntry);
                                        }

                                    }

                                    // Runs inside the using blocks, so the stream behind
                                    // m_currentZipFile is still open while the monitor pulls
                                    // queued documents from it.
                                    m_monitor?.ProcessStoredIds(m_userStatistics, MessageType.All);
                                }
                                else
                                {
                                    // The archive is logged and skipped, and the export goes on
                                    // with the next archive.
                                    s_log.Warn("Unable to get stream for ZIP file {0}.", cryptoStream.BackingFilePath);
                                }
                            }
                        }
                    }
                    catch (IOException ioEx)
                    {
                        // Same rewrap as the mail path: the new IOException names the object and
                        // size but has no inner exception.
                        string err = $"Failed CompleteExportDrive() downloading file from ExportCloudStorageObject '{entry.File.ObjectName}' {entry.File.Size} Error: {ioEx.Message}";
                        s_log.Error(ioEx, err);
                        throw new IOException(err);
                    }
                    catch (Exception genEx)
                    {
                        // Other failures are logged here and again by the outer handler, then
                        // rethrown unchanged.
                        s_log.Error(genEx);
                        throw;
                    }
                }
            }
            catch (Exception tex)
            {
                s_log.Warn(tex, "CompleteExport {0}", tex.Message);

                throw;
            }

            // Runs only when every archive was handled without an exception, because both handlers
            // above rethrow.
            HandleDriveErrors(exportInfo);
        }

        /// <summary>
        /// Mail errors are only logged as JSON; unlike Drive errors, no per-item failure is
        /// recorded.
        /// </summary>
        private void HandleMail(ProcessedExportInfo exportInfo)
        {
            if (exportInfo.MessageErrors != null)
            {
                string s = JsonConvert.SerializeObject(exportInfo.MessageErrors);
                s_log.Warn("Unable to handle the Following mail: \r\n {0}", s);
            }
        }

        /// <summary>
        /// Exports one zip entry as a document and records its result. A true result from
        /// ProcessDocument saves success and notifies the monitor; a false result records neither
        /// success nor failure. A thrown exception counts as a failure and is swallowed, so one bad
        /// document does not stop the archive, except in the two cases rethrown at the end.
        /// </summary>
        private void HandleEmbeddedDocumentFile(ZipEntry zipEntry)
        {
            s_log.Info($"HandleEmbeddedDocumentFile: {zipEntry.Name}");
            m_userStatistics.UpdateStatus($"HandleEmbeddedDocumentFile: {zipEntry.Name}", MigrationState.InProgress);
            // The item name is the entry name, the separator and the import name, which is also
            // the key the monitor is given on success.
            string fullFileName = $"{zipEntry.Name}{Configuration.EMAIL_SEPARATOR}{m_userConfiguration.ImportName }";
            ItemResultExport storageItemResult = ItemExporterBase.GetItemResultExport(
                this.m_configuration, fullFileName, m_userConfiguration.ImportName, MessageType.All);

            // Details are set before the try block, so a saved error record also names the
            // extracted file.
            storageItemResult.Details = string.Format("File extract: {0}", zipEntry.Name);

            try
            {
                // The memory check is inside the try block, so a failed check is counted and saved
                // as a failure of this document.
                MemoryUtils.CheckMemoryAvailableToPerformOperation(m_configuration, s_log, fullFileName);

                using (IGoogleVaultDocumentExporter archivedEmailSummariser = m_documentExporterFactory.CreateExporter(fullFileName))
                {
                    if (archivedEmailSummariser.ProcessDocument(zipEntry, m_userStatistics))
                    {
                        // The result is saved only when ProcessDocument returns true.
                        storageItemResult.Save(true);

                        m_userStatistics.DocumentExportSuccess++;

                        // Size 0 is passed for every document.
                        m_monitor?.CheckImport(fullFileName, 0, m_userStatistics, MessageType.All);

                        s_log.Debug($"HandleEmbeddedDocumentFile: {zipEntry.Name} DONE!");
                    }
                }
            }
            catch (Exception exItem)
            {
                m_userStatistics.DocumentExportFailure++;

                ItemExporterBase.SaveItemError(storageItemResult, fullFileName, MessageType.All, exItem);

                // A thread join timeout stops the whole export rather than just this document.
                if (exItem is ThreadJoinTimeoutIsOverException)
                    throw;

                // A FailMigrationException is rethrown only when it is the inner exception; one
                // thrown directly is swallowed like any other document failure.
                if (exItem.InnerException is Common.Exceptions.FailMigrationException)
                    throw;
            }
        }

        /// <summary>
        /// A null or empty error list does nothing. Errors without a document id are only logged,
        /// and the others are also recorded as item failures through the failure handler.
        /// </summary>
        private void HandleDriveErrors(ProcessedExportInfo exportInfo)
        {
            if (exportInfo.DriveErrors?.Count > 0)
            {
                foreach (DriveCSVError driveError in exportInfo.DriveErrors)
                {
                    if (string.IsNullOrWhiteSpace(driveError.DocumentId))
                    {
                        s_log.Warn($"Metadata Error. No Id is available. \nMetadata - Error \nEntry: {driveError.ErrorDescription}");
                    }
                    else
                    {
                        string documentError = $"Metadata - Error \nDocument Id: {driveError.DocumentId}\nEntry: {driveError.ErrorDescription}";
                        s_log.Warn(documentError);

                        m_itemFailureHandler.
                            HandleFailure(driveError.DocumentId, MessageType.All, documentError);
                    }
                }
            }
        }

        #endregion ExportFiles

        /// <summary>
        /// Runs one Vault export from query to processed files. A null query throws; a null matter
        /// or an empty export id returns without error. The export is polled until COMPLETED, and
        /// the method throws on INTERRUPTED, a missing export, or a wait longer than a day.
        /// Completed exports are processed on a task that the finally block waits on, so the method
        /// still returns only when processing ends.
        /// </summary>
        private void CoreExportProvider(
            IGoogleVaultExportFileProcessor googleVaultExportFileProcessor,
            DateTime fromDate,
            DateTime toDate,
            string searchTermMessageType,
            string searchTerm,
            VaultMigrationType vaultMigrationType,
            Action<IGoogleVaultExportFileProcessor, ProcessedExportInfo, bool> processFiles
            )
        {
            Task task = null;
            // The export name is unique per call: type, user and a 32-digit hex GUID, such as
            // "Drive - src_" followed by the digits; it also names the matter.
            string exportName = $"{searchTermMessageType} - {m_user}_{Guid.NewGuid().ToString("n")}";

            s_log.Trace("CoreExportProvider Lock: {0}", exportName);

            try
            {
                VaultExportSearchQuery exportQuery =
                    m_vaultExportSearchQueryBuilder.BuildExportSearchQuery(m_configuration,
                           fromDate, toDate,
                           searchTermMessageType,
                           searchTerm,
                           m_email);

                if (exportQuery != null)
                {
                    InternalMatter matter = null;
                    // Taken before the matter is created, so the duration logged at the end covers
                    // matter creation, polling, waiting for the semaphore and processing.
                    DateTime startTime = DateTime.UtcNow;
                    string exportId = null;

                    m_userStatistics.UpdateStatus($"Calling CreateMatter {searchTermMessageType}", MigrationState.InProgress);
                    matter = m_requestManager.CreateMatter(exportName, exportQuery);

                    if (matter != null)
                    {
                        m_userStatistics.UpdateStatus($"Called CreateMatter --> Now wait on Export {searchTermMessageType}...", MigrationState.InProgress);
                        exportId = matter.GetExportId();

                        s_log.Debug("CoreExportProvider - MatterId: {0} ExportId {1} for {2}", matter.MatterId, exportId, searchTermMessageType);

                        if (!String.IsNullOrEmpty(exportId))
                        {

                            // Loop until API returns the Export has completed (all data has been uploaded and encrypted, and is now avail in API)
                            bool exportIsAvailable = false;
                            // The one-day limit uses local time; an export started at 09:00 fails
                            // at the first check after 09:00 on the next day.
                            DateTime downloadStartTime = DateTime.Now;
                            while (!exportIsAvailable)
                            {
                                // Checked before each poll, so the timeout can be seen up to one
                                // polling interval after the day has passed.
                                if (downloadStartTime < DateTime.Now.AddDays(-1))
                                {
                                    string err = $"CoreExportProvider - MatterId:{matter.MatterId} Took372 Too long ExportId {exportId}";
                                    s_log.Warn(err);
                                    throw new GoogleExporterException(err);
                                }

                                global::Google.Apis.Vault.v1.Data.Export export = m_requestManager.GetExport(matter.MatterId, exportId);
                                if (export == null)
                                {
                                    string err = $"CoreExportProvider - No export returned for MatterId:{matter.MatterId} ExportId {exportId}";
                                    s_log.Warn(err);
                                    throw new GoogleExporterException(err);
                                }

                                s_log.Info("Exported: {0} Total: {1} MatterId:{2} Name: {3} Id: {4} Status: {5}",
                                    export.Stats?.ExportedArtifactCount ?? 0,
                                    export.Stats?.TotalArtifactCount ?? 0,
                                    matter.MatterId,
                                    export.Name,
                                    export.Id,
                                    export.Status);

                                // Status strings are compared exactly; any other status falls
                                // through to the sleep branch and is polled again.
                                if (export.Status == "INTERRUPTED")
                                {
                                    string err = $"CoreExportProvider - MatterId:{matter.MatterId} ExportId {exportId} has been interrupted, Export:{export.Status}";
                                    s_log.Warn(err);
                                    throw new GoogleExporterException(err);
                                }

                                if (export.Status == "COMPLETED")
                                {
                                    exportIsAvailable = true;

                                    // Download exported information to CSV and other associated files from cloud service
                                    task = Task.Factory.StartNew(() =>
                                    {
                                        // The lock name depends only on the service account, so
                                        // all exporters sharing that account together stay within
                                        // the configured number of concurrent downloads.
                                        String lockName = "CompleteExport" + StringUtil.SHA1(m_configuration.ExportGoogleServiceAccountEmail);

                                        SemaphoreLocker.LockAndExecute(lockName, m_configuration.GoogleVaultExportConcurrentDownloadLimit, () =>
                                        {
                                            m_userStatistics.UpdateStatus($"GetExport {export.Name} ... {searchTermMessageType}", MigrationState.InProgress);

                                            ProcessedExportInfo exportInfo = null;
                                            try
                                            {
                                                s_log.Debug("CoreExportProvider - BuildExportInfo - Matter:{0}, Export: {1}", matter.MatterId, exportId);
                                                exportInfo = m_exportFileProcessorCommon.BuildExportInfo(searchTermMessageType, export, googleVaultExportFileProcessor);

                                                // A null export info is logged and processing is
                                                // skipped, without an error.
                                                if (exportInfo != null)
                                                {
                                                    string exportSummary = string.Format("ArchiveFiles:\tValid={0}\tSuccess={1}\tMetaData={2}\tError={3}",
                                                            exportInfo.ArchiveFiles.Count,
                                                            exportInfo.SuccessCount(m_email),
                                                            exportInfo.HasItemMetaData,
                                                            exportInfo.ErrorCount());

                                                    s_log.Info("CoreExportProvider - Matter:{0}, Export: {1} - Processing...\n\t{2}", matter.MatterId, exportId, exportSummary);

                                                    // With no content for this account the callback is
                                                    // skipped with a warning.
                                                    if (exportInfo.HasContent(m_email))
                                                    {
                                                        // isChat is true only for the chat migration type.
                                                        processFiles?.Invoke(googleVaultExportFileProcessor, exportInfo, vaultMigrationType == VaultMigrationType.Chat);
                                                    }
                                                    else
                                                    {
                                                        s_log.Warn("CoreExportProvider - Matter:{0}, Export: {1} No data to process", matter.MatterId, exportId);
                                                    }
                                                }
                                                else
                                                {
                                                    s_log.Info("CoreExportProvider - BuildExportInfo returned NULL...{0}, Export: {1}", matter.MatterId, exportId);
                                                }

                                                DateTime endTime = DateTime.UtcNow;

                                                s_log.Info("Export {0} ... took {1}\ndownloadStartTime: {2} UTC\nendTime: {3} UTC",
                                                    export.Name, endTime - startTime, startTime, endTime);

                                                m_userStatistics.UpdateStatus($"GetExport {export.Name} END {searchTermMessageType}", MigrationState.InProgress);
                                            }
                                            catch (Exception tex)
                                            {
                                                s_log.Warn(tex,
                                                    "Unable to get export details {0} ExportId {1}.\n\n{2}",
                                                    matter.MatterId, exportId, tex.Message);

                                                // The rethrown exception leaves the semaphore call
                                                // and faults the task, which surfaces at task.Wait
                                                // in the finally block.
                                                throw;
                                            }
                                        }, m_matterName, -1);
                                    });
                                    // Leaves the polling loop; the finally block then blocks until
                                    // the started task ends.
                                    return;
                                }
                                else
                                {
                                    m_userStatistics.UpdateStatus($"GetExport Waiting {searchTermMessageType} ... sleeping. . . . . ..", MigrationState.InProgress);
                                    // A polling interval of 2 minutes sleeps 120000 ms between
                                    // status checks.
                                    Thread.Sleep(m_configuration.GoogleVaultExportPollingInterval * MINS_TO_MILLISECONDS);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The finally block still runs here, with no task to wait on.
                    throw new GoogleExporterException("Unable to create export query");
                }
            }
            finally
            {
                s_log.Trace("CoreExportProvider Release: {0}", exportName);

                // Wait rethrows a failure inside the task as an AggregateException; when the
                // method failed before starting the task, task is null and nothing is waited on.
                task?.Wait();
            }
        }

        /// <summary>
        /// Core method that controls the retrieval and processing of files
        /// </summary>
        private void CoreProcessMailboxes()
        {
            // Leftover matters for this user are removed first, so this run starts with none of
            // its own in Vault.
            m_requestManager.DeleteExistingMattersAndExportsForUser();

            try
            {
                // Chat runs only when both mail processing and chat migration are enabled; it
                // passes "Mail" as the search type but marks the run as chat.
                if (m_userConfiguration.ProcessMail && m_configuration.GoogleExportMigrateChats)
                {
                    // Create the search term based on the provided parameter specifications
                    StringBuilder chatSearchTerm = new StringBuilder(m_configuration.GoogleVaultExportChatSearchTerm);
                    // A non-empty configured term gets " AND " appended, and an empty one becomes
                    // "Chat".
                    if (chatSearchTerm.Length != 0)
                    {
                        chatSearchTerm.Append(" AND ");
                    }
                    else
                    {
                        chatSearchTerm.Append("Chat");
                    }
                    if (m_configuration.IsDeprovisioningArchive)
                    {
                        // With a configured term "label:x" the result is "label:x AND " followed
                        // by the fixed quoted term; with no configured term it is "Chat AND "
                        // followed by it. Without deprovisioning the first case is passed on as
                        // "label:x AND ".
                        chatSearchTerm.Append(chatSearchTerm.ToString().EndsWith(" AND ") ? "'MelveVia'" : " AND 'MelveVia'");
                    }

                    var googleVaultExportFileProcessor = m_exportFileProcessorFactory.GetExportFileProcessor();

                    CoreExportProvider(googleVaultExportFileProcessor,
                        m_configuration.ChatMessagesFromDate,
                        m_configuration.ChatMessagesToDate,
                        "Mail",
                        chatSearchTerm.ToString(),
                        VaultMigrationType.Chat,
                        CompleteExportEmail);
                }

                // Mail uses the same term rules as chat, with "Mail" as the default and the email
                // date range.
                if (m_userConfiguration.ProcessMail)
                {
                    // Create the search term based on the provided parameter specifications
                    StringBuilder mailSearchTerm = new StringBuilder(m_configuration.GoogleVaultExportMailSearchTerm);
                    if (mailSearchTerm.Length != 0)
                    {
                        mailSearchTerm.Append(" AND ");
                    }
                    else
                    {
                        mailSearchTerm.Append("Mail");
                    }
                    if (m_configuration.IsDeprovisioningArchive)
                    {
                        mailSearchTerm.Append(mailSearchTerm.ToString().EndsWith(" AND ") ? "'MelveVia'" : " AND 'MelveVia'");
                    }

                    var googleVaultExportFileProcessor = m_exportFileProcessorFactory.GetExportFileProcessor();

                    CoreExportProvider(googleVaultExportFileProcessor,
                        m_configuration.EmailFromDate,
                        m_configuration.EmailToDate,
                        "Mail",
                        mailSearchTerm.ToString(),
                        VaultMigrationType.Mail,
                        CompleteExportEmail);
                }

                // Drive starts by processing the root folder and draining the monitor queue before
                // the Vault export of Drive files.
                if (m_userConfiguration.ProcessDocuments)
                {
                    // Process the top-level (root) folder.  This contains such things as My Docs and personal folders.
                    mireza.Migration.Core.FolderUtils.ProcessTopLevelFolder(m_configuration, m_monitor, m_userStatistics, m_userConfiguration, DocumentLocationType.MyDocuments);

                    // Exports entries in the monitoring queue
                    m_monitor?.ProcessStoredIds(m_userStatistics, MessageType.All);

                    // Create the search term based on the provided parameter specifications
                    StringBuilder driveSearchTerm = new StringBuilder(m_configuration.GoogleVaultExportDriveSearchTerm);
                    if (driveSearchTerm.Length != 0)
                    {
                        driveSearchTerm.Append(" AND ");
                    }
                    else
                    {
                        driveSearchTerm.Append("Drive");
                    }
                    // The Drive block tests IsDeprovisioningMode, while the chat and mail blocks
                    // test IsDeprovisioningArchive.
                    if (m_configuration.IsDeprovisioningMode)
                    {
                        driveSearchTerm.Append(driveSearchTerm.ToString().EndsWith(" AND ") ? "'MelveVia'" : " AND 'MelveVia'");
                    }

                    // Each export kind gets its own processor from the factory.
                    var googleVaultExportFileProcessor = m_exportFileProcessorFactory.GetExportFileProcessor();

                    CoreExportProvider(googleVaultExportFileProcessor,
                        m_configuration.DocumentsFromDate,
                        m_configuration.DocumentsToDate,
                        "Drive",
                        driveSearchTerm.ToString(),
                        VaultMigrationType.Drive,
                        CompleteExportDrive);
                }
            }
            finally
            {
                // Runs whether or not a kind failed, so matters are removed unless the
                // configuration asks to keep them.
                if (!m_configuration.GoogleVaultExportPreserveMattersOnCompletion)
                {
                    s_log.Info($"Delete Matters on completion ProcessMailboxes(): {m_matterName}");
                    m_requestManager.DeleteExistingMattersAndExportsForUser();
                }
            }

            // Reached only when every export kind finished without an exception, because failures
            // leave through the finally block above.
            m_vaultDbAccess.SendMatters(m_matterName);
        }

        /// <summary>
        /// Returns the lock name for the specified parameters
        /// </summary>
        /// <param name="configuration">The configuration to get the lock name for.</param>
        /// <param name="user">the user to get the lock name for</param>
        /// <returns>A lockapplicationName: project name + user</returns>
        private static string GetApplicationName(Configuration configuration, string user)
        {
            // The two values are joined with no separator: "App" and "src" give "Appsrc".
            return string.Format("{0}{1}", configuration.ApplicationName, user);
        }

        /// <summary>
        /// Returns the vault stream from which to process
        /// </summary>
        /// <param name="options"></param>
        /// <returns>Returns the stream from which to process vault requests</returns>
        public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
        {
            // The options are ignored; the monitor receives a source stream that reads document
            // content through GetZipStream.
            return new SourceStream(new GetSourceStreamDelegate(GetZipStream));
        }

        /// <summary>
        /// Gets the zip stream.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <returns>The zip document stream based on the internal document.</returns>
        /// <exception cref="GoogleVaultExportException">Zip file has not been initialized</exception>
        public ResettableCryptoStream GetZipStream(InternalDocument document, long from = 0, long to = 0)
        {
            // Returns the decrypted content of one entry of the current Drive archive. The from
            // and to arguments are not read.
            ThrowIf.Argument.IsNull(document, nameof(document));

            s_log.Trace("GetZipStream {0}", document.FileName);

            // No current zifile
            if (m_currentZipFile == null)
            {
                throw new GoogleVaultExportException("Zip file has not been initialized");
            }

            int fileIndex;
            // StreamLocation holds the entry index inside the current archive; "3" selects entry
            // index 3.
            if (!int.TryParse(document.StreamLocation, out fileIndex))
            {
                throw new GoogleVaultExportException($"Unable to parse file index {document.StreamLocation} for {document.Id} {document.FileName}");
            }

            if (m_currentZipFile.Count < fileIndex)
            {
                throw new GoogleVaultExportException($"Zip does not contain file at index { document.StreamLocation }");
            }

            // The extracted entry is written to a backing file that is deleted when the returned
            // stream is disposed.
            return m_exportFileProcessorCommon.GetEncryptedExtractedZipStream(m_currentZipFile, m_currentZipFile[fileIndex], BackingFileOperation.Delete).Stream;
        }
    }
}
