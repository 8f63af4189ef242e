/*
 * Exports one user's mail from Google Vault and feeds each mbox file it contains to a mail archive
 * importer. Process runs everything under a named lock: it clears the user's earlier matters,
 * builds export queries, and creates a matter with one export per query. It then polls each export
 * until Vault reports it completed or failed, and hands each completed export with content to
 * ProcessVaultExportFile. That method unzips the mbox entries into encrypted temporary streams,
 * imports them one by one, and records any per-message CSV errors. Afterwards the matters are
 * deleted unless configuration keeps them, and dbAccess is told to send the matters under the
 * combined export/import identifier.
 */
namespace mireza.Migration.Google.Vault
{
    using mireza.Common;
    using mireza.Migration.Core;
    using mireza.Migration.Core.EmailArchive;
    using global::Google.Apis.Vault.v1.Data;
    using ICSharpCode.SharpZipLib.Zip;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    /// <summary>
    ///     Google Vault Export service.
    /// </summary>
    public class GoogleVaultExporter
    {
        private static readonly Logger logger = LogManager.GetLogger("GoogleVaultExporter");

        private readonly Configuration configuration;

        private readonly UserConfiguration userConfiguration;

        private readonly IUserStatistics userStatistics;

        /// <summary>
        /// Must be non-empty; it is combined with exportName to build exportUserEmail, the account
        /// whose mail is searched.
        /// </summary>
        private readonly string domain;

        private readonly IImportMonitor monitor;

        private readonly string exportName;

        private readonly string exportUserEmail;

        /// <summary>
        /// Lock name from GetMutexName, so every exporter with the same application name and export
        /// name uses the same lock.
        /// </summary>
        private readonly string mutexName;

        /// <summary>
        /// The administrator account taken from configuration, used to build the Vault and storage
        /// services in the first constructor; it is not the account being exported.
        /// </summary>
        private readonly string exportUserId;

        /// <summary>
        /// ExportName and ImportName joined by a hyphen, for example "user1" and "user2" give
        /// "user1-user2". It is the key the matter manager stores matters under, the user id for
        /// failure records, and the argument to SendMatters.
        /// </summary>
        private readonly string identifier;

        private readonly IGoogleVaultMatterManager matterManager;

        private readonly IGoogleVaultService vaultService;

        /// <summary>
        /// Only handed to the export file processor that the first constructor builds.
        /// </summary>
        private readonly IGoogleStorageService googleStorageService;

        private readonly IVaultExportSearchQueryBuilder vaultExportSearchQueryBuilder;

        private readonly MelveVia.Grpc.Common.Interfaces.IStorageLocationManager storageLocationManager;

        private readonly IGoogleVaultExportFileProcessor exportFileProcessor;

        private readonly IMailArchiveExporter mailArchiveExporter;

        private readonly IGoogleVaultDbAccess dbAccess;

        private readonly IGoogleVaultItemExportFailureHandler itemFailureHandler;

        /// <summary>
        ///     Initializes a new instance of the <see cref="GoogleVaultExporter"/> class.
        /// </summary>
        /// <param name="configuration">
        ///     App configuration.
        /// </param>
        /// <param name="userConfiguration">
        ///     User configuration.
        /// </param>
        /// <param name="userStatistics">
        ///     User Statistics.
        /// </param>
        /// <param name="domain">
        ///     Google domain being processed.
        /// </param>
        /// <param name="monitor">
        ///     Import monitor.
        /// </param>
        public GoogleVaultExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            string domain,
            IImportMonitor monitor)
        {
            // Monitor is not checked and may be null; it is passed on to MailArchiveExporter as
            // given.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));

            this.configuration = configuration;
            this.userConfiguration = userConfiguration;
            this.userStatistics = userStatistics;
            this.domain = domain;
            this.monitor = monitor;
            this.exportName = userConfiguration.ExportName;
            // The exported account's address comes from the export name and the domain, not from a
            // configured address.
            this.exportUserEmail = EmailAddressUtil.GetEmail(this.exportName, this.domain);
            this.mutexName = GetMutexName(this.configuration, this.exportName);
            this.identifier = userConfiguration.ExportName + "-" + userConfiguration.ImportName;

            // Both services below authenticate as this admin account rather than as the exported
            // user.
            this.exportUserId = configuration.GoogleExportAdminName;
            this.vaultService = new GoogleVaultService(configuration, this.exportUserId, true);
            this.googleStorageService = new GoogleStorageService(configuration, this.exportUserId, true);
            this.vaultExportSearchQueryBuilder = new VaultExportSearchQueryBuilder();
            this.storageLocationManager = new PoweredBy.Common.StorageLocationManager.StorageLocationManager();
            this.dbAccess = new GoogleVaultDbAccess(configuration);
            // The file processor shares the storage service and dbAccess instance created above.
            this.exportFileProcessor = new GoogleVaultExportFileProcessor(
                configuration,
                this.userConfiguration,
                this.googleStorageService,
                this.dbAccess);
            // The matter manager receives identifier as its import user id, so it saves, finds and
            // deletes matters under the same key that SendMatters later uses.
            this.matterManager = new GoogleVaultMatterManager(
                configuration,
                this.identifier,
                this.exportUserEmail,
                this.vaultService,
                this.dbAccess);
            this.mailArchiveExporter = new MailArchiveExporter(
                configuration,
                this.userConfiguration,
                this.userStatistics,
                this.monitor);
            // Failures are recorded against identifier, not against the export user's email.
            this.itemFailureHandler = new GoogleVaultItemExportFailureHandler(
                configuration,
                this.userStatistics,
                this.identifier);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GoogleVaultExporter"/> class.
        /// </summary>
        /// <param name="configuration">
        ///     App configuration.
        /// </param>
        /// <param name="userConfiguration">
        ///     User configuration.
        /// </param>
        /// <param name="userStatistics">
        ///     User Statistics.
        /// </param>
        /// <param name="domain">
        ///     Google domain being processed.
        /// </param>
        /// <param name="monitor">
        ///     Import monitor.
        /// </param>
        /// <param name="vaultService">
        ///     Google vault service.
        /// </param>
        /// <param name="vaultExportSearchQueryBuilder">
        ///     Google vault export search query builder.
        /// </param>
        /// <param name="exportFileProcessor">
        ///     Google vault export file processor.
        /// </param>
        /// <param name="matterManager">
        ///     Google vault matter manager.
        /// </param>
        /// <param name="mailArchiveExporter">
        ///     Google vault mail archive exporter.
        /// </param>
        /// <param name="vaultDbAccess">
        ///     Google vault db access service.
        /// </param>
        /// <param name="itemFailureHandler">
        ///     Google vault items failure handler.
        /// </param>
        public GoogleVaultExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            string domain,
            IImportMonitor monitor,
            IGoogleVaultService vaultService,
            IVaultExportSearchQueryBuilder vaultExportSearchQueryBuilder,
            IGoogleVaultExportFileProcessor exportFileProcessor,
            IGoogleVaultMatterManager matterManager,
            IMailArchiveExporter mailArchiveExporter,
            IGoogleVaultDbAccess vaultDbAccess,
            IGoogleVaultItemExportFailureHandler itemFailureHandler)
        {
            // Same checks as the first constructor, plus every injected collaborator must be
            // non-null; monitor is still unchecked.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));
            ThrowIf.Argument.IsNull(vaultService, nameof(vaultService));
            ThrowIf.Argument.IsNull(vaultExportSearchQueryBuilder, nameof(vaultExportSearchQueryBuilder));
            ThrowIf.Argument.IsNull(exportFileProcessor, nameof(exportFileProcessor));
            ThrowIf.Argument.IsNull(matterManager, nameof(matterManager));
            ThrowIf.Argument.IsNull(mailArchiveExporter, nameof(mailArchiveExporter));
            ThrowIf.Argument.IsNull(vaultDbAccess, nameof(vaultDbAccess));
            ThrowIf.Argument.IsNull(itemFailureHandler, nameof(itemFailureHandler));

            this.configuration = configuration;
            this.userConfiguration = userConfiguration;
            this.userStatistics = userStatistics;
            this.domain = domain;
            this.monitor = monitor;
            // Derived values are computed exactly as in the first constructor, so both
            // constructors give the same lock name, email and identifier for the same inputs.
            this.exportName = this.userConfiguration.ExportName;
            this.exportUserEmail = EmailAddressUtil.GetEmail(this.exportName, this.domain);
            this.mutexName = GetMutexName(this.configuration, this.exportName);
            this.identifier = userConfiguration.ExportName + "-" + userConfiguration.ImportName;

            this.exportUserId = configuration.GoogleExportAdminName;
            this.vaultService = vaultService;
            this.vaultExportSearchQueryBuilder = vaultExportSearchQueryBuilder;
            this.exportFileProcessor = exportFileProcessor;
            this.matterManager = matterManager;
            this.mailArchiveExporter = mailArchiveExporter;
            this.dbAccess = vaultDbAccess;
            this.itemFailureHandler = itemFailureHandler;
        }

        /// <summary>
        ///     Test the vault export service for the user.
        /// </summary>
        internal void TestVaultConnection()
        {
            // Forwards to the Vault service; nothing else in this class depends on it having been
            // called.
            this.vaultService.TestConnection();
        }

        /// <summary>
        ///     Process the migration for the source user.
        /// </summary>
        public void Process()
        {
            // Process is a thin entry point; all work and all exceptions come from
            // ProcessVaultExport.
            this.ProcessVaultExport();
        }

        /// <summary>
        ///     Process the vault export.
        /// </summary>
        private void ProcessVaultExport()
        {
            // optimistic update.
            this.userStatistics.UpdateStatus("Current action: Processing Export", MigrationState.RunningStep);

            // Failures are logged and then rethrown with "throw;", which keeps the original stack
            // trace for the caller.
            try
            {
                // The cleanup, export and SendMatters steps all run inside one call under the lock
                // named by mutexName.
                MutexLocker.LockAndExecute(
                    () =>
                    {
                        // optimistically delete any existing matters for the current export user.
                        this.matterManager.DeleteExistingMattersAndExportsForUser();

                        // The finally below removes the matters created during this run even when
                        // the export throws, unless configuration asks to keep them.
                        try
                        {
                            // When ProcessMail is false nothing is exported, but the cleanup in
                            // the finally and SendMatters still run.
                            if (this.userConfiguration.ProcessMail)
                            {
                                // ProcessVaultExportFile is passed as the callback that
                                // ProcessVaultEmailExport invokes for each completed export that
                                // has content.
                                this.ProcessVaultEmailExport(
                                    this.configuration.EmailFromDate,
                                    this.configuration.EmailToDate,
                                    "mail",
                                    this.configuration.GoogleVaultExportMailSearchTerm,
                                    this.ProcessVaultExportFile);
                            }
                        }
                        finally
                        {
                            // optimistically delete any existing matters for the current export user.
                            if (!this.configuration.GoogleVaultExportPreserveMattersOnCompletion)
                            {
                                // Uses the same cleanup call as before the export; that call logs
                                // and swallows its own errors, so it does not mask an export
                                // exception.
                                this.matterManager.DeleteExistingMattersAndExportsForUser();
                            }
                        }

                        // Reached only when the export and the cleanup both finished without
                        // throwing; an exception skips it.
                        this.dbAccess.SendMatters(this.identifier);
                    },
                    this.mutexName,
                    -1);
            }
            catch (Exception exception)
            {
                logger.Warn($"ProcessVaultExport: {exception}");

                throw;
            }
        }

        /// <summary>
        /// Process the Vault Export.
        /// </summary>
        /// <param name="exportInfo">
        /// The export info.
        /// </param>
        private void ProcessVaultExportFile(ProcessedExportInfo exportInfo)
        {
            // contains all the mbox files.
            List<Stream> uploadedArchives = new List<Stream>();
            // Kept in step with uploadedArchives, so index i names the stream at index i.
            List<string> uploadedArchiveNames = new List<string>();

            try
            {
                // With no archive stream nothing is imported, but HandleCSVErrors below still runs
                // for the export's CSV errors.
                if (exportInfo.ArchiveStream != null)
                {
                    // go to beginning of stream.
                    exportInfo.ArchiveStream.Seek(0, SeekOrigin.Begin);
                    logger.Trace("ProcessVaultExportFile: create ZipFile");
                    // Every mbox entry is copied out to its own temporary stream while the zip is
                    // open, so the imports below no longer depend on the zip once it is disposed.
                    using (ZipFile archive = new ZipFile(exportInfo.ArchiveStream))
                    {
                        // Only entries whose name ends in ".mbox", in any letter case, are taken;
                        // "a.MBOX" is kept and "a.xml" is skipped.
                        foreach (ZipEntry entry in archive)
                        {
                            // Copy the mbox file from the archive to a stream.
                            if (entry.Name.EndsWith(".mbox", StringComparison.OrdinalIgnoreCase))
                            {
                                // unzip to a stream.
                                uploadedArchives.Add(this.UnzipMessageCollections2(exportInfo, archive, entry));
                                // The entry name is used later as the archive name in status text
                                // and in the import call.
                                uploadedArchiveNames.Add(entry.Name);
                            }
                        }
                    }

                    // process each archive stream.
                    for (int i = 0; i < uploadedArchives.Count; i++)
                    {
                        // Streams are imported in zip entry order, one at a time.
                        Stream uploadedArchiveStream = uploadedArchives[i];
                        // Each stream is disposed as soon as its import ends, whether it succeeded
                        // or threw, so its temporary file is released before the next one is read.
                        try
                        {
                            this.ProcessUploadedArchive(exportInfo, uploadedArchiveStream, uploadedArchiveNames[i]);
                        }
                        finally
                        {
                            uploadedArchiveStream.Dispose();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is logged and rethrown; the finally block still disposes the
                // collected streams first.
                logger.Warn(exception, "ProcessVaultExportFile: error " + exception.Message);

                throw;
            }
            finally
            {
                // cleanup any possible remaining streams.
                foreach (Stream o in uploadedArchives)
                {
                    // Also covers streams that were never imported because extraction or an
                    // earlier import failed.
                    o.Dispose();
                }
            }

            // so outside the foreach and try loop
            this.HandleCSVErrors(exportInfo);
        }

        /// <summary>
        /// Unzip message collection.
        /// </summary>
        /// <param name="exportInfo">
        /// The export info.
        /// </param>
        /// <param name="archive">
        /// The archive.
        /// </param>
        /// <param name="entry">
        /// the entry.
        /// </param>
        /// <returns>
        /// The <see cref="Stream"/>.
        /// </returns>
        private Stream UnzipMessageCollections2(ProcessedExportInfo exportInfo, ZipFile archive, ZipEntry entry)
        {
            // The entry is decompressed into a temporary crypto stream, and that stream is
            // returned rewound to its start.
            logger.Trace("UnzipMessageCollections2: " + entry.Name);
            // The zip entry stream is closed when this method returns; the returned stream holds
            // its own copy of the data.
            using (Stream part = archive.GetInputStream(entry))
            {
                // The temporary file name comes from the configured storage context and the
                // application name.
                var tempStream = this.configuration.StorageContext.GetTempFileName(this.configuration.ApplicationName);

                // create a crypto stream.
                ResettableFileCryptoStream unzippedEntryStream = new ResettableFileCryptoStream(
                    tempStream,
                    FileHashType.Encrypted,
                    FileHashType.Encrypted);

                // copy the resource local.
                part.CopyTo(unzippedEntryStream);

                // reset the stream to allow reading.
                unzippedEntryStream.Seek(0, SeekOrigin.Begin);

                // The caller owns this stream and must dispose it; ProcessVaultExportFile does so
                // after each import.
                return unzippedEntryStream;
            }
        }

        /// <summary>
        /// Process the uploaded mbox stream.
        /// </summary>
        /// <param name="exportInfo">
        /// The export info.
        /// </param>
        /// <param name="uploadedArchiveStream">
        /// The uploaded mbox stream.
        /// </param>
        /// <param name="archiveName">
        /// The mbox entry name.
        /// </param>
        private void ProcessUploadedArchive(ProcessedExportInfo exportInfo, Stream uploadedArchiveStream, string archiveName)
        {
            // Each mbox stream is handed to the importer as it is.
            logger.Info("ProcessUploadedArchive: " + archiveName);

            // Status text shows which mbox is being imported, for example "Importing mbox
            // mail-1.mbox".
            this.userStatistics.UpdateStatus("Importing mbox " + archiveName, MigrationState.RunningStep);

            // The third argument is always an empty string here, and HasItemMetaData is taken from
            // the export info for every mbox of the same export.
            this.mailArchiveExporter.ProcessVaultStream(
                uploadedArchiveStream,
                archiveName,
                string.Empty,
                exportInfo.HasItemMetaData);
        }

        /// <summary>
        /// Handle CSV errors.
        /// </summary>
        /// <param name="exportInfo">
        /// The export info.
        /// </param>
        private void HandleCSVErrors(ProcessedExportInfo exportInfo)
        {
            // Runs once per export, after all of its mbox imports; an empty error list does
            // nothing.
            foreach (ExportCSVError exportCSVError in exportInfo.CSVErrors)
            {
                // For id "<a@b>" and description "Missing" this gives "TLO: Message Errors: <a@b>
                // Missing".
                string message = "TLO: Message Errors: " + exportCSVError.RFC822MessageId + " " + exportCSVError
                                     .ErrorDescription;
                logger.Warn(message);

                // HandleFailure rejects an empty id, so an error row without a message id throws
                // here and skips the rows after it.
                this.itemFailureHandler.HandleFailure(
                    exportCSVError.RFC822MessageId,
                    MessageType.Email,
                    message);
            }
        }

        /// <summary>
        /// Process Vault Mail.
        /// </summary>
        /// <param name="startDate">
        /// The start date.
        /// </param>
        /// <param name="endDate">
        /// The end date.
        /// </param>
        /// <param name="corpus">
        /// The corpus.
        /// </param>
        /// <param name="searchTerm">
        /// The search term.
        /// </param>
        /// <param name="vaultExportProcessor">
        /// The vault export processor.
        /// </param>
        private void ProcessVaultEmailExport(
            DateTime startDate,
            DateTime endDate,
            string corpus,
            string searchTerm,
            VaultExportProcessor vaultExportProcessor)
        {
            // The "N" format gives 32 hex digits without hyphens, for example "mail-user1-"
            // followed by 32 hex digits, so repeated runs get distinct matter names.
            string matterIdentifier =
                $"{corpus}-{this.exportName}-{Guid.NewGuid().ToString("N")}"; // make sure there is no collision.

            // build the vault Export request objects.
            var exportQueries = this.vaultExportSearchQueryBuilder.BuildExportSearchQueries(
                this.configuration,
                startDate,
                endDate,
                corpus,
                searchTerm,
                this.exportUserEmail);

            // An empty query list ends the run with an exception; the caller's finally still
            // cleans up the matters.
            if (exportQueries.Any())
            {
                // create the matter.
                this.userStatistics.UpdateStatus("Current action: Creating import jobs (matter) for " + corpus, MigrationState.RunningStep);

                // Creates the Vault matter and one export per query, then saves it through
                // dbAccess. If anything fails, the matter is closed and deleted and the error is
                // rethrown; a null result means Vault returned no matter.
                var matter = this.matterManager.CreateMatter(matterIdentifier, corpus, searchTerm, exportQueries);

                // A null matter skips polling entirely, yet the completion status at the end is
                // still written.
                if (matter != null)
                {
                    // process the export.
                    this.userStatistics.UpdateStatus("Current action: Executing import jobs.", MigrationState.RunningStep);

                    // totalCount and completedCount only feed the status text shown during the
                    // run.
                    List<string> exportIds = matter.GetExportIds();
                    var totalCount = exportIds.Count;
                    var completedCount = 0;

                    // create a queue to hold the jobs.
                    Queue<StatusRecord> pendingQueue = this.GetExportQueue(exportIds);
                    // The queue holds every export id followed by a FINAL marker, and the loop
                    // runs until only the marker is left. Trace with [A, B, FINAL]: A is still
                    // running and goes to the back, giving [B, FINAL, A]; B completes and is
                    // dropped, giving [FINAL, A]; FINAL triggers one sleep and goes back, giving
                    // [A, FINAL]. Once A completes, only FINAL is left and the loop ends.
                    while (pendingQueue.Any(
                               e =>
                                   !e.GetStatusText().Equals("FINAL", StringComparison.Ordinal)))
                    {
                        // Reset for each item; only a completed export that was processed sets it,
                        // so every other item goes back into the queue.
                        bool dequeue = false;
                        StatusRecord currentExportStatus = pendingQueue.Dequeue();

                        if (!currentExportStatus.GetStatusText().Equals("FINAL"))
                        {
                            // This is the time set in GetExportQueue and is never refreshed, so
                            // the one-day limit counts from when the queue was built, not from
                            // each poll.
                            var expiry = currentExportStatus.GetStatusTime();

                            // Check date. If expired throw an exception to break the loop.
                            if (expiry < DateTime.Now.AddDays(-1))
                            {
                                var exception =
                                    $"ProcessVaultEmailExport: Export process has taken more than 1 day {matter.MatterId} Job {currentExportStatus.GetStatusText()}";
                                logger.Warn(exception);
                                throw new Exception(exception);
                            }
                            else
                            {
                                // fetch the report job details from Google.
                                Export exportJob = this.vaultService.GetExport(
                                    matter.MatterId,
                                    currentExportStatus.GetStatusText());

                                // An export id the matter has but Vault cannot return stops the
                                // whole run rather than being skipped.
                                if (exportJob == null)
                                {
                                    var exception =
                                        $"ProcessVaultEmailExport: Unable to find Export {matter.MatterId} Job {currentExportStatus.GetStatusText()}";
                                    logger.Warn(exception);
                                    throw new Exception(exception);
                                }

                                // The job name logged here is also used in the download status
                                // text.
                                logger.Trace(
                                    $"ProcessVaultEmailExport: ExportJob {matter.MatterId} ({exportJob.Name}) {exportJob.Id} Status {exportJob.Status}");

                                // Both status strings are compared case-sensitively; any other
                                // status leaves dequeue false, so the job is polled again on the
                                // next pass.
                                if (exportJob.Status == "failed")
                                {
                                    var exception =
                                        $"ProcessVaultEmailExport: Export {matter.MatterId} Job {currentExportStatus.GetStatusText()} Status {exportJob.Status}";
                                    logger.Warn(exception);
                                    throw new Exception(exception);
                                }
                                else if (exportJob.Status == "completed")
                                {
                                    this.userStatistics.UpdateStatus(
                                        $"Current action: Downloading and processing data from report {exportJob.Name}",
                                        MigrationState.RunningStep);

                                    // get the files from Google.
                                    SemaphoreLocker.LockAndExecute(
                                        () =>
                                            {
                                                // exportInfo stays null when the download returns
                                                // nothing; the branches below treat null the same as
                                                // an export without content.
                                                ProcessedExportInfo exportInfo = null;
                                                try
                                                {
                                                    logger.Trace(
                                                        $"ProcessVaultEmailExport: invoke DownloadFiles-BuildExportInfo {matter.MatterId} Job {currentExportStatus.GetStatusText()}");
                                                    // Downloads the export's files from Google and
                                                    // builds the archive stream, CSV results and CSV
                                                    // errors for this corpus.
                                                    exportInfo = this.exportFileProcessor
                                                                     .DownloadFilesAndBuildExportInfo(
                                                                         corpus,
                                                                         exportJob);
                                                    if (exportInfo != null)
                                                    {
                                                        // Lists the count of each CSV result on its own
                                                        // line, followed by the metadata flag and the number
                                                        // of CSV errors.
                                                        var csvCountsDetail =
                                                            $"----------- CSV Counts --------------{Environment.NewLine}{string.Join(Environment.NewLine, exportInfo.CSVResults.Select(e => e.Count))}{Environment.NewLine} Has MetaData {exportInfo.HasItemMetaData}{Environment.NewLine} Error Count {exportInfo.CSVErrors.Count}";
                                                        logger.Info(
                                                            "ProcessVaultEmailExport: Exported Export " + matter.MatterId + " Job " + currentExportStatus.GetStatusText()
                                                            + "." + Environment.NewLine
                                                            + "-------------------------------------- Export Information -------------------------------------- "
                                                            + csvCountsDetail);
                                                    }
                                                    else
                                                    {
                                                        logger.Info(
                                                            "ProcessVaultEmailExport: No export information returned for Export " + matter.MatterId + " Job " + currentExportStatus.GetStatusText()
                                                            + ".");
                                                    }

                                                    // An export with no content is only logged; it still
                                                    // counts as completed and leaves the queue below.
                                                    if (exportInfo != null && exportInfo.HasContent())
                                                    {
                                                        // This is ProcessVaultExportFile, which imports the
                                                        // mbox files and records CSV errors before
                                                        // returning.
                                                        vaultExportProcessor(exportInfo);
                                                    }
                                                    else
                                                    {
                                                        logger.Warn(
                                                            "ProcessVaultEmailExport: No Export for Export " + matter.MatterId + " Job "
                                                            + currentExportStatus.GetStatusText() + ".");
                                                    }

                                                    // These captured locals are updated inside the
                                                    // lambda; the dequeue flag is read after the locked
                                                    // call to decide on re-queueing.
                                                    ++completedCount;
                                                    dequeue = true;

                                                    this.userStatistics.UpdateStatus(
                                                        $"Current action: {completedCount}/{totalCount} Import jobs completed for {corpus}.",
                                                        MigrationState.RunningStep);
                                                }
                                                catch (Exception e)
                                                {
                                                    // Logged with the matter and job, then rethrown so
                                                    // the polling loop does not mark this export as
                                                    // done.
                                                    logger.Warn(
                                                        $"ProcessVaultEmailExport: Error Export {matter.MatterId} Job {currentExportStatus.GetStatusText()} {e}");
                                                    throw;
                                                }
                                            },
                                        null,
                                        this.configuration.GoogleVaultExportConcurrentDownloadLimit,
                                        "downloadCount",
                                        string.Empty,
                                        -1);
                                }
                            }
                        }
                        else
                        {
                            // Reached once per full pass through the queue, when the FINAL marker
                            // comes up.
                            this.userStatistics.UpdateStatus(
                                $"Current action: Processing report checks for {completedCount}/{totalCount} reports for {corpus}.",
                                MigrationState.RunningStep);

                            // The interval is in minutes: a setting of 5 sleeps 5 × 60 × 1000 =
                            // 300,000 ms before the next pass.
                            Thread.Sleep(this.configuration.GoogleVaultExportPollingInterval * 60 * 1000);
                        }

                        // Items go to the back of the queue, FINAL included, which keeps the
                        // marker at the end of each pass.
                        if (!dequeue)
                        {
                            pendingQueue.Enqueue(currentExportStatus);
                        }
                    }
                }

                // Written after the loop ends, when every export has completed, and also when no
                // matter was created.
                this.userStatistics.UpdateStatus("Current action: Completed all import jobs for " + corpus, MigrationState.RunningStep);
            }
            else
            {
                // The search period produced no export queries, so there is nothing to poll.
                throw new Exception("No email to export. Period defined has no Exports.");
            }
        }

        /// <summary>
        /// Get the export queue.
        /// </summary>
        /// <param name="exportIds">
        /// The export ids.
        /// </param>
        /// <returns>
        /// The <see cref="Queue{T}"/>.
        /// </returns>
        private Queue<StatusRecord> GetExportQueue(List<string> exportIds)
        {
            // Builds one status record per export id, in list order, with the id stored as the
            // status text.
            var queue = new Queue<StatusRecord>();
            exportIds.ForEach(
                (ex) =>
                    {
                        var exportStatus = new StatusRecord();
                        exportStatus.SetStatusText(ex);
                        // This timestamp is the start of the one-day limit checked in
                        // ProcessVaultEmailExport.
                        exportStatus.SetStatusTime(DateTime.Now);
                        queue.Enqueue(exportStatus);
                    });

            // add a final export status to the queue
            var finalStatus = new StatusRecord();
            // The FINAL marker goes last; the polling loop sleeps each time it reaches the marker
            // and stops when the marker is the only item left.
            finalStatus.SetStatusText("FINAL");
            finalStatus.SetStatusTime(DateTime.Now);
            queue.Enqueue(finalStatus);
            return queue;
        }

        /// <summary>
        /// Get the name of the lock guarding the export of a user.
        /// </summary>
        /// <param name="configuration">
        /// The app configuration.
        /// </param>
        /// <param name="exportName">
        /// The export user name.
        /// </param>
        /// <returns>
        /// The lock name.
        /// </returns>
        private static string GetMutexName(Configuration configuration, string exportName)
        {
            // For application "App" and export name "user1" this gives "VaultExport-App-user1".
            return string.Format("VaultExport-{0}-{1}", configuration.ApplicationName, exportName);
        }
    }
}
