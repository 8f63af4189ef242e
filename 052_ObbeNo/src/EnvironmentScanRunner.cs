/*
 * Runs one environment scan for a configuration and keeps its stored report, status events and
 * user notifications up to date. RunAsync records the options and runs RunScanTask on the thread
 * pool. RunScanTask archives the previous report zip, empties the output folder, saves the
 * configuration to a temp file, subscribes to the process monitor's events and then awaits the
 * monitor's Start. While the scan runs, a 5-second background loop and every status change write
 * the monitor's file and mail statistics, plus a progress text, to the repository under one static
 * lock. The monitor's events keep a per-item map of completion flags, and the progress text is
 * counted from it. When the scan ends, RunAsync publishes the final state and a notification, zips
 * the output folder unless the run failed, sends a portal report built from the stored scan entry
 * unless a ConfigurationCheckException occurred, and stops the loop.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using mireza.Common;
using mireza.Common.Mappers;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.Statistics;
using mireza.Migration.Core.Helpers;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Report.EnvironmentScan;
using mireza.Migration.SharePoint.MigrationApi.EnvironmentScan;
using Newtonsoft.Json;
using PoweredBy.Common;
using PoweredBy.Common.Interfaces;
using PoweredBy.Common.Models.EnvironmentScan;
using PoweredBy.Common.Notification;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Platforms;
using PoweredBy.Domain.Utils;
using PoweredBy.Localization;
using PoweredBy.MasterService.EnvironmentScan;
using NLog;
using PoweredBy.Domain.Interfaces;
using System.Collections.Concurrent;
using System.IO;

/// <summary>
/// Client that is responsible for scanning the environment
/// </summary>
internal sealed partial class EnvironmentScanRunner
{
    private static readonly NLog.Logger Logger = LogManager.GetLogger(typeof(EnvironmentScanRunner).FullName);
    /// <summary>
    /// Camel-case settings used only to serialize FileReport and MailReport before they are stored
    /// by UpdateReport.
    /// </summary>
    private static readonly JsonSerializerSettings SerializerSettings = new()
    {
        ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
    };
    /// <summary>
    /// Static, so report writes are serialized across every runner instance in the process, not
    /// just within one scan.
    /// </summary>
    private static readonly object _lock = new();

    private readonly mireza.Migration.Core.Configuration _configuration;
    private readonly IEventsPublisher _eventsPublisher;
    private readonly EnvironmentScanRequest _environmentScanRequest;
    private readonly INotificationManager _notificationManager;
    private readonly IEnvironmentScanRepository _environmentScanRepository;
    private readonly IDataDispatcher _dispatcher;
    private readonly PoweredBy.DataAccess.IConnectionFactory _connectionFactory;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IMappingService _mappingService;
    /// <summary>
    /// Created in the constructor and never replaced; UpdateReport reads its FileReport and
    /// MailReport, and Stop forwards to it.
    /// </summary>
    private readonly IEnvironmentScanProcessMonitor _environmentScanProcessMonitor;

    /// <summary>
    /// Created fresh by each RunAsync and disposed in its finally block; Stop uses it to tell
    /// whether a run has started.
    /// </summary>
    private CancellationTokenSource? _cancellationSource;
    /// <summary>
    /// Controls the periodic report loop started by MonitorLoggerStats; RunAsync cancels it in its
    /// finally block.
    /// </summary>
    private CancellationTokenSource? _monitorLoggerStatsCancellationSource;
    private FileReportDataBase? FileReport { get; set; }
    private EmailStats? MailReport { get; set; }
    /// <summary>
    /// Progress text set by UpdateProcessingItems and stored with every report write as the status
    /// message.
    /// </summary>
    private string? InternalReport { get; set; }
    private BaseScanEnvironmentOptions? Options { get; set; }
    private EnvironmentScannerStatus Status { get; set; }
    /// <summary>
    /// Must be set before DeleteOutputContents runs, because MoveReportToHistoryFolder builds its
    /// copy target from it.
    /// </summary>
    private string _scanReportHistoryDestinationFolder = string.Empty;
    /// <summary>
    /// Maps each fetched item key to whether its scan has completed; the fetch-completed handler
    /// replaces it, OnItemScanCompletedEvent sets flags to true, and RunAsync clears it at the end.
    /// </summary>
    private ConcurrentDictionary<Guid, bool>? _itemsProcessingStatus = new();

    public EnvironmentScanRunner(
        mireza.Migration.Core.Configuration configuration,
        IEnvironmentScanRepository environmentScanRepository,
        EnvironmentScanRequest environmentScannerRequest,
        IEventsPublisher eventsPublisher,
        INotificationManager notificationManager,
        IDataDispatcher dispatcher,
        IConfigurationRepository configurationRepository,
        IMappingService mappingService,
        PoweredBy.DataAccess.IConnectionFactory connectionFactory,
        IEnvironmentStatisticsAggregatorFactory environmentStatisticsAggregatorFactory,
        IEnvironmentScanReportGeneratorFactory environmentScanReportGeneratorFactory,
        IToolsService toolsService,
        IMigrationItemRepository migrationItemRepository
    )
    {
        // Every dependency is checked for null up front, so a misconfigured container fails here
        // and not partway through a scan.
        _environmentScanRepository = environmentScanRepository ?? throw new ArgumentNullException(nameof(environmentScanRepository));
        _environmentScanRequest = environmentScannerRequest ?? throw new ArgumentNullException(nameof(environmentScannerRequest));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        _notificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _mappingService = mappingService ?? throw new ArgumentNullException(nameof(mappingService));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        // These four are only checked here and handed to the process monitor; the runner keeps no
        // reference to them.
        ThrowIf.Argument.IsNull(environmentStatisticsAggregatorFactory);
        ThrowIf.Argument.IsNull(environmentScanReportGeneratorFactory);
        ThrowIf.Argument.IsNull(toolsService);
        ThrowIf.Argument.IsNull(migrationItemRepository);

        _environmentScanProcessMonitor = new EnvironmentScanProcessMonitor(
            environmentStatisticsAggregatorFactory,
            environmentScanReportGeneratorFactory,
            toolsService,
            migrationItemRepository
            );
    }

    /// <summary>
    /// These getters return the latest snapshots; the reports stay null until UpdateReport has run
    /// with the matching scan kind enabled.
    /// </summary>
    public FileReportDataBase? GetFileReport() => FileReport;

    public EmailStats? GetMailReport() => MailReport;

    public string? GetStatusMessage() => InternalReport;

    public BaseScanEnvironmentOptions? GetScanOptions() => Options;

    public EnvironmentScannerStatus GetStatus() => Status;

    /// <summary>
    /// Stops the analyzer process.
    /// </summary>
    public void Stop()
    {
        // Acts only after RunAsync has created the source; setting Canceled also writes the report
        // through UpdateStatus before the monitor is told to stop.
        if (_cancellationSource is not null && !_cancellationSource.IsCancellationRequested)
        {
            UpdateStatus(EnvironmentScannerStatus.Canceled);
            _environmentScanProcessMonitor.Stop();
        }
    }

    /// <summary>
    /// Starts the environment scan
    /// </summary>
    /// <param name="options"></param>
    public async Task RunAsync(BaseScanEnvironmentOptions options)
    {
        // The token passed to Task.Run below only decides whether the scan task is allowed to
        // start.
        _cancellationSource = new CancellationTokenSource();
        CancellationToken token = _cancellationSource.Token;

        // Must be set before any status change, because UpdateReport reads Options.IsFileScan and
        // Options.IsMailScan.
        Options = options;

        // Computes the progress text from the current Status before RunScanTask moves the status
        // to Preparing.
        UpdateProcessingItems();

        Task scanTask = Task.Run(() => RunScanTask(options), token);

        try
        {
            // Awaiting rethrows any exception from RunScanTask, so the catch blocks below decide
            // the final status.
            await scanTask;
            // On success the output folder is zipped before the Completed status and report are
            // written, and the portal report is sent last; its result is discarded.
            Scan(options);
            UpdateStatus(EnvironmentScannerStatus.Completed);
            UpdateProcessingItems();
            PublishEnvironmentScanStateChangedEvent(EnvironmentScannerStatus.Completed);
            SendNotification(NotificationMessages.CompletedScanning, NotificationType.Success);

            _ = await SendReportToClient();
        }
        catch (OperationCanceledException)
        {
            // A canceled scan still zips the output and sends the portal report, just like a
            // completed one, but ends with the ScanningCanceled status.
            Logger.Warn("Logger.ScanCanceled");
            Scan(options);
            UpdateStatus(EnvironmentScannerStatus.ScanningCanceled);
            UpdateProcessingItems();
            PublishEnvironmentScanStateChangedEvent(EnvironmentScannerStatus.ScanningCanceled);
            SendNotification(NotificationMessages.ScanCanceled, NotificationType.Success);

            _ = await SendReportToClient();
        }
        catch (ConfigurationCheckException ex)
        {
            // A configuration check failure skips both zipping and the portal report; only the
            // Failed status, the event and the notification go out.
            Logger.Error(ex, NotificationMessages.FailedScanning);
            UpdateStatus(EnvironmentScannerStatus.Failed);
            UpdateProcessingItems();
            PublishEnvironmentScanStateChangedEvent(EnvironmentScannerStatus.Failed);
            SendNotification(NotificationMessages.FailedScanning, NotificationType.Error);
        }
        catch (Exception ex)
        {
            // Any other failure also skips zipping, but it still sends the portal report and uses
            // the localized failure message for the notification.
            Logger.Error(ex, NotificationMessages.FailedScanning);
            UpdateStatus(EnvironmentScannerStatus.Failed);
            UpdateProcessingItems();
            PublishEnvironmentScanStateChangedEvent(EnvironmentScannerStatus.Failed);
            SendNotification(Localization.EnvironmentScanner_FailedScanning, NotificationType.Error);

            _ = await SendReportToClient();
        }
        finally
        {
            // Runs on every outcome: clearing the item map, disposing this run's source and
            // cancelling the 5-second report loop.
            _itemsProcessingStatus?.Clear();
            _cancellationSource?.Dispose();

            _monitorLoggerStatsCancellationSource?.Cancel();
        }
    }

    /// <summary>
    /// Prepares the scan folders and runs the scan process monitor.
    /// </summary>
    /// <param name="options"></param>
    private async Task RunScanTask(BaseScanEnvironmentOptions options)
    {
        // Folder layout is derived from the configuration; the statistics and data folders below
        // are created under the application name.
        var folderContext = new DbContextInitializeParams(_configuration).FolderContext;
        // The history folder is specific to the customer and configuration, and CreateDirectory
        // leaves an existing folder as it is.
        DirectoryInfo historyFolder = Directory.CreateDirectory(new mireza.Migration.Core.StorageLocationManager.StorageLocationManager().GetEnvironmentScanReportHistoryFolder(_environmentScanRequest.CustomerId, _environmentScanRequest.ConfigurationId.ToString()));
        _scanReportHistoryDestinationFolder = historyFolder.FullName;
        string reportZipPath = options.OutputFolderPath;

        (List<string> FailedEmailUsers, List<string> FailedFileUsers) failedUsers = (new List<string>(), new List<string>());
        // Both lists stay empty unless RetryFailedUsers is set, and then each list is filled only
        // for an enabled scan kind.
        if (options.RetryFailedUsers)
        {
            var retryStatistics = new RetryStatistics(_configuration, new DbAccessCreator());
            failedUsers.FailedEmailUsers = options.IsMailScan ? retryStatistics.GetFailedEmailUsers() : new List<string>();
            failedUsers.FailedFileUsers = options.IsFileScan ? retryStatistics.GetFailedFileUsers() : new List<string>();
        }

        // Runs only after _scanReportHistoryDestinationFolder is set, since the previous zip is
        // copied there before the output folder is emptied.
        SafeActionUtil.Execute(() => DeleteOutputContents(reportZipPath, options));

        Directory.CreateDirectory(folderContext.GetEnvironmentScanStatisticsFolder(_configuration.ApplicationName));
        Directory.CreateDirectory(folderContext.GetEnvironmentScanDataFolder(_configuration.ApplicationName));

        // The loop starts before the first Preparing status, so statistics are written
        // periodically from the start of the scan.
        MonitorLoggerStats();
        UpdateStatus(EnvironmentScannerStatus.Preparing);
        PublishEnvironmentScanStateChangedEvent(Status);

        _notificationManager.CreateBuilder(_environmentScanRequest.CustomerId, _environmentScanRequest.UserId, _environmentScanRequest.ConfigurationId, null)
            .Create(
                NotificationMessage.Create(NotificationMessages.StartedScanning, _environmentScanRequest.Options.ReportType.GetDescription()),
                NotificationMessage.Create(NotificationMessages.StartedScanning, _environmentScanRequest.Options.ReportType.GetDescription()),
                default(MetaType),
                NotificationLevel.Configuration,
                NotificationType.Success,
                null)
            .Publish();

        // The monitor receives this file path, so the connection string and provider from the
        // connection factory are written into the configuration before it is saved.
        string configurationFilePath = folderContext.GetTempFileName(_configuration.ApplicationName);
        _configuration.SqlConnectionString = _connectionFactory.ConnectionString;
        _configuration.DatabaseProvider = _connectionFactory.DatabaseProvider;
        _configuration.Save(configurationFilePath);

        // Handlers are attached before Start so that events raised as soon as the monitor begins
        // are not missed.
        _environmentScanProcessMonitor.ItemScanCompletedEvent += OnItemScanCompletedEvent;
        _environmentScanProcessMonitor.OnFetchScanItemsStartedEvent += (sender, e) =>
        {
            UpdateStatus(EnvironmentScannerStatus.Preparing);
            UpdateProcessingItems();
            PublishEnvironmentScanStateChangedEvent(Status);
        };
        _environmentScanProcessMonitor.OnFetchScanItemsCompletedEvent += (sender, e) =>
        {
            // Every fetched item starts as not processed; ToDictionary throws if two items share
            // an ItemKey.
            _itemsProcessingStatus = new ConcurrentDictionary<Guid, bool>(e.Items.ToDictionary(item => item.ItemKey, item => false));

            // The imported count is stored only when migration items are imported; a failure there
            // is only logged as a warning.
            if (options.ImportMigrationItems)
            {
                UpdateItemsCount(e.ImportedItemsCount);
            }

            // The status moves to Running only after the item map exists, so the progress text
            // counts against the fetched items.
            UpdateStatus(EnvironmentScannerStatus.Running);
            PublishEnvironmentScanStateChangedEvent(Status);
        };

        // Completes when the monitor's Start completes; RunAsync then runs its end-of-scan steps.
        await _environmentScanProcessMonitor.Start(_environmentScanRequest, _configuration, configurationFilePath, failedUsers);
    }

    /// <summary>
    /// Compresses the scan output folder.
    /// </summary>
    /// <param name="options"></param>
    private void Scan(BaseScanEnvironmentOptions options)
    {
        // Zips the files of the output folder; errors are logged inside CleanupLogFolder and not
        // rethrown.
        Logger.Trace("Start always on file");
        CleanupLogFolder(options.OutputFolderPath);
    }

    /// <summary>
    /// Sends a notification to the service.
    /// </summary>
    /// <param name="message"><see cref="string"/> notification message.</param>
    /// <param name="notificationType"><see cref="NotificationType"/> notification type</param>
    private void SendNotification(string message, NotificationType notificationType)
    {
        // Notification failures are logged and swallowed, so they cannot turn a completed or
        // canceled scan into a failed one.
        try
        {
            _notificationManager.CreateBuilder(_environmentScanRequest.CustomerId, _environmentScanRequest.UserId, _environmentScanRequest.ConfigurationId, null)
                .Create(
                    NotificationMessage.Create(message, _environmentScanRequest.Options.ReportType.GetDescription()),
                    NotificationMessage.Create(message, _environmentScanRequest.Options.ReportType.GetDescription()),
                    default(MetaType),
                    NotificationLevel.Configuration,
                    notificationType,
                    null)
                .Publish();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, Localization.MasterServer_NotifyClient);
        }
    }

    /// <summary>
    /// Updates the global scanner status.
    /// </summary>
    /// <param name="status">New <see cref="EnvironmentScannerStatus"/> status of the scanner.</param>
    private void UpdateStatus(EnvironmentScannerStatus status)
    {
        // Every status change also writes the report, so the stored status and statistics move
        // together.
        Status = status;
        UpdateReport();
    }

    /// <summary>
    /// Save into DB the number of successfully imported items.
    /// </summary>
    /// <param name="importedItemsCount">"Number of successfully imported items."</param>
    private void UpdateItemsCount(int importedItemsCount)
    {
        try
        {
            // The timestamp is taken in UTC at the time of the write, and the count comes from the
            // monitor's fetch-completed event.
            _environmentScanRepository.UpdateImportItemsState(_environmentScanRequest.ConfigurationId, DateTime.UtcNow, importedItemsCount);
        }
        catch(Exception ex)
        {
            Logger.Warn(ex, Localization.Logger_UpdateImportItemsCount);
        }
    }

    /// <summary>
    /// Updates the loggers statistics that have been cumulated up to the current moment during scanning process.
    /// </summary>
    private void UpdateReport()
    {
        // If the periodic loop or another status change is already writing, this call saves
        // after that write finishes.
        lock (_lock)
        {
            try
            {
                // A disabled scan kind is stored as an empty string rather than as serialized
                // null.
                string jsonFileReport = string.Empty;
                string jsonToReport = string.Empty;

                if (_environmentScanProcessMonitor is not null)
                {
                    // Options has no null check here, so it must be set, as RunAsync does, before
                    // any status change or loop pass.
                    if (Options.IsFileScan)
                    {
                        FileReport = _environmentScanProcessMonitor.FileReport;
                        jsonFileReport = JsonConvert.SerializeObject(FileReport, SerializerSettings);
                    }

                    if (Options.IsMailScan)
                    {
                        MailReport = _environmentScanProcessMonitor.MailReport;
                        jsonToReport = JsonConvert.SerializeObject(MailReport, SerializerSettings);
                    }
                }

                // Stores the current status, both JSON reports and the progress text together
                // under the configuration and report type.
                _environmentScanRepository.UpdateScanReport(
                    _environmentScanRequest.ConfigurationId,
                    _environmentScanRequest.Options.ReportType,
                    Status,
                    jsonFileReport,
                    jsonToReport,
                    InternalReport
                    );

                Logger.Debug("Report updated successfully with a status {Status}", Status.ToString());
            }
            catch (Exception ex)
            {
                // Logging without rethrowing keeps the periodic loop and the status transitions
                // going when a single write fails.
                Logger.Error(ex, "Failed to update environment scan report.");
            }
        }
    }

    /// <summary>
    /// Publish status change to RabbitMQ.
    /// </summary>
    private void PublishEnvironmentScanStateChangedEvent(EnvironmentScannerStatus status)
    {
        try
        {
            // Project and connection details come from the configuration's short info; a null
            // SourceConnectionId is sent as its type's default.
            var customerEntry = _configurationRepository.GetShortInfo(_environmentScanRequest.ConfigurationId);
            var result = new EnvironmentScanStateChangedEvent()
            {
                ConfigurationId = _environmentScanRequest.ConfigurationId,
                State = status,
                DomainScanEnvironment = customerEntry.DomainScanEnvironment,
                ProjectId = customerEntry.ProjectId,
                SourceConnectionId = customerEntry.SourceConnectionId.GetValueOrDefault()
            };

            _eventsPublisher.PublishEnvironmentScanStateChanged(result);
        }
        catch (Exception ex)
        {
            // Failures are logged only, so the scan outcome does not depend on the message bus
            // being reachable.
            Logger.Error(ex, "Failed to publish status change to rabbitMQ.");
        }
    }

    /// <summary>
    /// Monitors the statistics.
    /// </summary>
    private void MonitorLoggerStats()
    {
        // Each run replaces the source; a scan lasting 60 seconds gets about 12 periodic writes on
        // top of the writes from status changes.
        _monitorLoggerStatsCancellationSource = new CancellationTokenSource();
        Task.Run(async () =>
        {
            while (!_monitorLoggerStatsCancellationSource.IsCancellationRequested)
            {
                UpdateReport();
                // Cancellation during the delay throws inside this unawaited task, which ends the
                // loop without affecting RunAsync.
                await Task.Delay(TimeSpan.FromSeconds(5), _monitorLoggerStatsCancellationSource.Token);
            }
        }, _monitorLoggerStatsCancellationSource.Token);
    }

    /// <summary>
    /// Marks a successfully processed item in the list.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnItemScanCompletedEvent(object? sender, ItemScanCompletedEventArgs e)
    {
        Logger.Trace("The {ScanType} process has successfully processed item with name {Name} and key {Key}.", e.Name, e.ItemKey);
        // TryUpdate changes only an existing key whose flag is still false, so repeated
        // completions or unknown keys leave the counts unchanged.
        _ = _itemsProcessingStatus?.TryUpdate(e.ItemKey, newValue: true, comparisonValue: false);

        // Only the progress text is refreshed here; it reaches the repository with the next report
        // write.
        UpdateProcessingItems();
    }

    /// <summary>
    /// Updates list of processing items.
    /// </summary>
    private void UpdateProcessingItems()
    {
        // Preparing shows a fixed fetching message, and Running with an empty map shows a fixed
        // message; every other case shows counts such as "3 of 10 items processed.".
        if (Status is EnvironmentScannerStatus.Preparing)
        {
            InternalReport = "Fetching items to scan.";
        }
        else if (Status is EnvironmentScannerStatus.Running && _itemsProcessingStatus?.Count == 0)
        {
            InternalReport = "Scanning have not started during process cancel.";
        }
        else
        {
            InternalReport = GetEnvironmentImportProgress();
        }
        Logger.Trace("Items processing report: {@InternalReport}", InternalReport);
    }

    /// <summary>
    /// Compresses the files of the log folder.
    /// </summary>
    /// <param name="logFolderPath"></param>
    private void CleanupLogFolder(string logFolderPath)
    {
        try
        {
            // If the folder is missing, a Debug message is logged and GetFiles then throws, which
            // the catch logs as an error; only top-level files are zipped.
            DirectoryInfo info = new DirectoryInfo(logFolderPath);

            if (!info.Exists)
            {
                Logger.Debug("Could not find the log folder {@Folder}", logFolderPath);
            }

            FileInfo[] files = info.GetFiles();
            ZipUtils.ZipFiles(EnvironmentScanHelper.GetEnvScanZipFullPathname(info.FullName), files, true, 5, false);

            Logger.Debug("Finished compressing the log folder {@Folder}", logFolderPath);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to cleanup data or log folder with exception {@Folder}", logFolderPath);
        }
    }

    /// <summary>
    /// Moves the previous report to the history folder and cleans up the output folder.
    /// </summary>
    /// <param name="reportZipPath"></param>
    /// <param name="options"></param>
    private void DeleteOutputContents(string reportZipPath, BaseScanEnvironmentOptions options)
    {
        Logger.Debug("Copying the previous scan report to the history folder.");
        // The old report zip is copied to history before anything is deleted, because it sits
        // inside the output folder that is emptied next.
        string reportZipFullPath = EnvironmentScanHelper.GetEnvScanZipFullPathname(reportZipPath);
        MoveReportToHistoryFolder(reportZipFullPath);

        Logger.Debug("Cleaning up the export folder.");
        DirectoryInfo imageDir = new DirectoryInfo(options.OutputFolderPath);
        // Every file and subdirectory is removed, and subdirectories are deleted recursively with
        // their contents.
        foreach (FileInfo file in imageDir.GetFiles())
        {
            file.Delete();
        }

        foreach (DirectoryInfo subDirectory in imageDir.GetDirectories())
        {
            subDirectory.Delete(true);
        }

        DeleteLogFilesIfExists(imageDir);
    }

    /// <summary>
    /// Delete log files from catalog if exists
    /// </summary>
    /// <param name="info"></param>
    private static void DeleteLogFilesIfExists(DirectoryInfo info)
    {

        // The log folder is looked for beside the output folder, in its parent, not inside it.
        var logFolder = Path.Combine(info.Parent.FullName, "log");
        if (SafeFileUtils.Exists(logFolder))
        {
            SafeFileUtils.RemoveFileSafe(logFolder);
        }

    }

    /// <summary>
    /// Copies a file report data to the scan report history.
    /// </summary>
    /// <param name="path"></param>
    private void MoveReportToHistoryFolder(string path)
    {
        var file = new FileInfo(path);

        if (!file.Exists)
        {
            return;
        }

        // The name carries the old zip's last-write UTC time in yyyyMMdd_HH_mm_ss form, so two
        // zips written in the same second overwrite each other.
        string fileReportDestinationPath = Path.Combine(_scanReportHistoryDestinationFolder, $"environmentScan.report_{file.LastWriteTimeUtc.ToString("yyyyMMdd_HH_mm_ss")}.zip");

        try
        {
            File.Copy(path, fileReportDestinationPath, overwrite: true);

            var directoryInfo = new DirectoryInfo(_scanReportHistoryDestinationFolder);

            var fileReportDestinationPathFiles = directoryInfo.GetFiles("environmentScan.report_*.zip");

            // Keeps the ten newest copies by creation time; with 13 files present, the 3 oldest
            // are deleted.
            if (fileReportDestinationPathFiles.Length > 10)
            {
                var files = fileReportDestinationPathFiles.OrderBy(x => x.CreationTimeUtc).Take(fileReportDestinationPathFiles.Length - 10);

                foreach (var fileToDelete in files)
                {
                    fileToDelete.Delete();
                }
            }
        }
        catch (IOException ex)
        {
            // Only IOException is caught here; other exceptions propagate to the caller.
            Logger.Error(ex, "Failed copy scan report history file with exception: {@FileReportDestinationPath}", fileReportDestinationPath);
        }
    }

    /// <summary>
    /// Retrieves scan report from the moment.
    /// </summary>
    /// <returns></returns>
    private EnvironmentScanPortalData? GetEnvironmentScanReport()
    {
        try
        {
            Logger.Debug("Getting environment scan report.");

            // ApplicationName must be a GUID, because it is used as the project id; otherwise the
            // ArgumentException is caught below and null is returned.
            if (!Guid.TryParse(_configuration.ApplicationName, out Guid projectId))
            {
                throw new ArgumentException(Localization.Logger_SendScanReport);
            }

            var environmentScanEntry = _environmentScanRepository.GetScanReport(projectId, Options.ReportType);

            // No stored entry for this project and report type means there is nothing to send, and
            // SendReportToClient then returns false.
            if (environmentScanEntry is null)
            {
                Logger.Debug("No scan report report found.");
                return null;
            }

            string licenseKey = _configurationRepository.GetProjectLicenseKey(projectId);

            var result = new EnvironmentScanPortalData
            {
                LicenseKey = licenseKey
            };

            // One source platform drives both the file report deserialization and the ReportType
            // value written to each section.
            var sourcePlatform = PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(_configuration.MigrationPlatform);

            // The scan source option decides which sections are filled; any other value sends only
            // the license key.
            switch (Options.ScanSourceOption)
            {
                case ScanSourceOption.All:
                    SetFileScanReportProperties(result, environmentScanEntry, sourcePlatform);
                    SetMailScanReportProperties(result, environmentScanEntry, sourcePlatform);
                    break;
                case ScanSourceOption.FileScanningOnly:
                    SetFileScanReportProperties(result, environmentScanEntry, sourcePlatform);
                    break;
                case ScanSourceOption.MailScanOnly:
                    SetMailScanReportProperties(result, environmentScanEntry, sourcePlatform);
                    break;
                default:
                    break;
            }

            return result;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to get environment scan report.");
            return null;
        }
    }

    /// <summary>
    /// Send scan report to portal.
    /// </summary>
    /// <returns></returns>
    private async Task<bool> SendReportToClient()
    {
        try
        {
            // Returns false when there is no report or when an exception occurs; otherwise it
            // returns the dispatcher's result.
            EnvironmentScanPortalData? result = GetEnvironmentScanReport();

            if (result is null)
            {
                Logger.Debug("Skipping sending environment scan report notification, because report is empty.");
                return false;
            }

            return await _dispatcher.SendAsync(result, Constants.Urls.Portal.ENVIRONMENT_SCAN_URL, true);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Failed sending environment scan report to portal.");
            return false;
        }
    }

    /// <summary>
    /// Sets file scan report properties
    /// </summary>
    /// <param name="result"></param>
    /// <param name="environmentScanEntry"></param>
    /// <param name="sourcePlatform"></param>
    private void SetFileScanReportProperties(EnvironmentScanPortalData result, EnvironmentScanEntry environmentScanEntry, SourcePlatform sourcePlatform)
    {
        Logger.Debug("Setting file scan report properties.");
        // The stored JSON is deserialized according to the source platform and then mapped to the
        // portal shape.
        var filereport = EnvironmentScanUtil.DeserializeFileScanReportExplicit<FileReportDataBase>(sourcePlatform, environmentScanEntry?.FileReport);
        result.FileScanReport = _mappingService.Map<FileReportDataBase, EnvironmentScanFileScanPortalData>(filereport);

        SetReportProperties(result.FileScanReport, environmentScanEntry, sourcePlatform);
    }

    /// <summary>
    /// Sets email scan report properties
    /// </summary>
    /// <param name="result"></param>
    /// <param name="environmentScanEntry"></param>
    /// <param name="sourcePlatform"></param>
    private void SetMailScanReportProperties(EnvironmentScanPortalData result, EnvironmentScanEntry environmentScanEntry, SourcePlatform sourcePlatform)
    {
        Logger.Debug("Setting mail scan report properties.");
        // Mail statistics are deserialized from the stored JSON and mapped the same way as the
        // file report.
        var mailstats = EnvironmentScanUtil.DeserializeMailScanReportExplicit(environmentScanEntry?.MailReport);
        result.MailScanReport = _mappingService.Map<EmailStats, EnvironmentScanMailScanPortalData>(mailstats);

        SetReportProperties(result.MailScanReport, environmentScanEntry, sourcePlatform);
    }

    /// <summary>
    /// Sets common properties for all report types
    /// </summary>
    /// <param name="result"></param>
    /// <param name="environmentScanEntry"></param>
    /// <param name="sourcePlatform"></param>
    private void SetReportProperties(EnvironmentScanCommonPortalData result, EnvironmentScanEntry environmentScanEntry, SourcePlatform sourcePlatform)
    {
        Logger.Debug("Setting common report properties.");

        // ReportType holds the source platform name, not the scan's report type, and status and
        // dates come from the stored entry rather than live state.
        result.ReportType = sourcePlatform.ToString();
        result.ExportDomain = _configuration.ExportDomain;
        result.Status = environmentScanEntry.Status.ToString();
        // A missing start time becomes the default DateTime, while a missing end time stays null.
        result.ScanStartDate = environmentScanEntry?.Start.GetValueOrDefault();
        result.ScanEndDate = environmentScanEntry?.End;
    }

    private string GetEnvironmentImportProgress()
    {
        // Counts the true flags against all keys; with 10 fetched items and 3 completed, this
        // yields "3 of 10 items processed.".
        return $"{_itemsProcessingStatus?.Values.Count(x => x)} of {_itemsProcessingStatus?.Count} items processed.";
    }
}
