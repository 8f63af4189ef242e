/*
 * Runs an environment scan by starting one external scanner process per item and polling those
 * processes until none is left, then writing the email and/or file reports. Start imports
 * migration items through the tools service, deletes old .db files and builds the item map from
 * the repository, optionally narrowed to previously failed users. It then starts a background loop
 * that refreshes the summary statistics every ten seconds, and calls Tick once a second. Tick
 * reaps exited processes, raises a completion event for each, and starts new processes while
 * MaxThreads and free RAM allow. Stop kills running processes and cancels the shared token, and
 * the polling loop ends once Tick has reaped them.
 */
namespace PoweredBy.MasterService.EnvironmentScan
{
    using MelveVia.Grpc.Common.Interfaces;
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;
    using mireza.Common;
    using mireza.Migration.Core;
    using mireza.Migration.Core.EnvironmentScan;
    using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
    using mireza.Migration.Core.EnvironmentScan.Statistics;
    using mireza.Migration.Core.Interfaces;
    using Newtonsoft.Json;
    using NLog;
    using PoweredBy.Common.Extensions;
    using PoweredBy.Common.Utils;
    using PoweredBy.DataAccess.Models;
    using PoweredBy.DataAccess.Repositories.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The three public events use hand-written accessors over private delegate fields, so the
    /// class can raise them through those fields.
    /// </summary>
    public class EnvironmentScanProcessMonitor : IEnvironmentScanProcessMonitor
    {
        /// <summary>
        /// Environment scan process monitor.
        /// </summary>
        /// <param name="statisticsAggregatorFactory">Statistics аggregator factory.</param>
        /// <param name="environmentScanReportGeneratorFactory">Environment scan report generator factory.</param>
        /// <param name="toolsService">Tools Service.</param>
        /// <param name="migrationItemRepository">Migration item repository.</param>
        public EnvironmentScanProcessMonitor(IEnvironmentStatisticsAggregatorFactory statisticsAggregatorFactory, IEnvironmentScanReportGeneratorFactory environmentScanReportGeneratorFactory, IToolsService toolsService, IMigrationItemRepository migrationItemRepository)
        {
            // Every dependency is required; a null argument throws ArgumentNullException before
            // any field is set.
            _statisticsAggregatorFactory = statisticsAggregatorFactory ?? throw new ArgumentNullException(nameof(statisticsAggregatorFactory));
            _environmentScanReportGeneratorFactory = environmentScanReportGeneratorFactory ?? throw new ArgumentNullException(nameof(environmentScanReportGeneratorFactory));
            _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
            _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        }

        private static readonly Logger _logger = LogManager.GetLogger("FileLogger");

        /// <summary>
        /// Maps an item key to its running scanner process. StartNextScan adds entries and Tick
        /// removes them after the process exits, so Count is the number of busy slots checked
        /// against MaxThreads.
        /// </summary>
        private readonly Dictionary<Guid, Process> _processesMap = new Dictionary<Guid, Process>();

        /// <summary>
        /// Items that are waiting or running. Start replaces the map, and Tick removes an entry
        /// only when its process has been reaped, so an empty map means every item has been
        /// handled.
        /// </summary>
        private Dictionary<Guid, ItemToScan> _modelsMap = new Dictionary<Guid, ItemToScan>();

        /// <summary>
        /// Keys already handed to a process. Tick leaves these out when it picks the next items, so
        /// an item that is still running is not started a second time.
        /// </summary>
        private readonly List<Guid> _removedModels = new List<Guid>();

        /// <summary>
        /// Both snapshots start as empty objects, so FileReport and MailReport return a value
        /// before the first collection; CollectCalculatedReport later replaces them under
        /// _lockReport.
        /// </summary>
        private FileReportDataBase _fileReport = new FileReportDataBase();

        private EmailStats _mailReport = new EmailStats();

        /// <summary>
        /// Static, so every instance of the monitor shares this lock; it guards the process map,
        /// the item map and the started-keys list between Tick and Stop.
        /// </summary>
        private static readonly object _lockQueue = new object();

        private static readonly object _lockReport = new object();

        private EnvironmentScanRequest _request;

        private string _configurationPath;

        private Configuration _configuration;

        private IEnvironmentStatisticsAggregator _environmentStatisticsAggregator;

        private readonly IEnvironmentStatisticsAggregatorFactory _statisticsAggregatorFactory;

        private readonly IEnvironmentScanReportGeneratorFactory _environmentScanReportGeneratorFactory;

        private readonly IToolsService _toolsService;

        private readonly IMigrationItemRepository _migrationItemRepository;

        /// <summary>
        /// Backing delegates for the public events; RaiseItemScanCompletedEvent passes
        /// _itemScanCompletedEvent by reference to raise it.
        /// </summary>
        private EventHandler<ItemScanCompletedEventArgs> _itemScanCompletedEvent;

        private EventHandler<EventArgs> _onFetchScanItemsStartedEvent;

        private EventHandler<OnFetchScanItemsCompletedEventArgs> _onFetchScanItemsCompletedEvent;

        public event EventHandler<ItemScanCompletedEventArgs> ItemScanCompletedEvent
        {
            // Lock-free subscribe: read the current delegate, build the combined one, and store it
            // only if the field still holds what was read; otherwise retry, so a concurrent
            // subscribe is never lost.
            add
            {
                EventHandler<ItemScanCompletedEventArgs> handler;
                EventHandler<ItemScanCompletedEventArgs> oldHandler;
                do
                {
                    oldHandler = _itemScanCompletedEvent;
                    handler = (EventHandler<ItemScanCompletedEventArgs>)Delegate.Combine(oldHandler, value);
                } while (Interlocked.CompareExchange(ref _itemScanCompletedEvent, handler, oldHandler) != oldHandler);
            }

            // Same compare-exchange retry as add, using Delegate.Remove.
            remove
            {
                EventHandler<ItemScanCompletedEventArgs> handler;
                EventHandler<ItemScanCompletedEventArgs> oldHandler;
                do
                {
                    oldHandler = _itemScanCompletedEvent;
                    handler = (EventHandler<ItemScanCompletedEventArgs>)Delegate.Remove(oldHandler, value);
                } while (Interlocked.CompareExchange(ref _itemScanCompletedEvent, handler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// Same lock-free add/remove pattern as ItemScanCompletedEvent.
        /// </summary>
        public event EventHandler<EventArgs> OnFetchScanItemsStartedEvent
        {
            add
            {
                EventHandler<EventArgs> handler;
                EventHandler<EventArgs> oldHandler;
                do
                {
                    oldHandler = _onFetchScanItemsStartedEvent;
                    handler = (EventHandler<EventArgs>)Delegate.Combine(oldHandler, value);
                } while (Interlocked.CompareExchange(ref _onFetchScanItemsStartedEvent, handler, oldHandler) != oldHandler);
            }

            remove
            {
                EventHandler<EventArgs> handler;
                EventHandler<EventArgs> oldHandler;
                do
                {
                    oldHandler = _onFetchScanItemsStartedEvent;
                    handler = (EventHandler<EventArgs>)Delegate.Remove(oldHandler, value);
                } while (Interlocked.CompareExchange(ref _onFetchScanItemsStartedEvent, handler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// Same lock-free add/remove pattern as ItemScanCompletedEvent.
        /// </summary>
        public event EventHandler<OnFetchScanItemsCompletedEventArgs> OnFetchScanItemsCompletedEvent
        {
            add
            {
                EventHandler<OnFetchScanItemsCompletedEventArgs> handler;
                EventHandler<OnFetchScanItemsCompletedEventArgs> oldHandler;
                do
                {
                    oldHandler = _onFetchScanItemsCompletedEvent;
                    handler = (EventHandler<OnFetchScanItemsCompletedEventArgs>)Delegate.Combine(oldHandler, value);
                } while (Interlocked.CompareExchange(ref _onFetchScanItemsCompletedEvent, handler, oldHandler) != oldHandler);
            }

            remove
            {
                EventHandler<OnFetchScanItemsCompletedEventArgs> handler;
                EventHandler<OnFetchScanItemsCompletedEventArgs> oldHandler;
                do
                {
                    oldHandler = _onFetchScanItemsCompletedEvent;
                    handler = (EventHandler<OnFetchScanItemsCompletedEventArgs>)Delegate.Remove(oldHandler, value);
                } while (Interlocked.CompareExchange(ref _onFetchScanItemsCompletedEvent, handler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// Executable started for each item; also appears in the trace messages.
        /// </summary>
        public const string ENVIRONMENT_SCAN_PROCESS_NAME = "EnvironmentScanProcess.exe";

        private CancellationTokenSource _cancelTokenSource;

        /// <summary>
        /// Set by Tick once the scan is finished; Start's polling loop keeps running until it
        /// becomes true.
        /// </summary>
        private volatile bool _estimationCompleted = false;

        /// <summary>
        /// Start environment scan.
        /// </summary>
        /// <param name="request">Environment Scan Request.</param>
        /// <param name="configuration">Configuration.</param>
        /// <param name="configurationPath">Configuration file path.</param>
        /// <param name="failedUsers">List of failed users.</param>
        /// <returns>A <see cref="Task"/> object would like to Start environment scan.</returns>
        public async Task Start(EnvironmentScanRequest request, Configuration configuration, string configurationPath, (List<string> failedSources, List<string> failedDests) failedUsers)
        {
            // State is stored and the token created first, because ImportMigrationItems already
            // checks _cancelTokenSource and every later step reads these fields.
            this._request = request;
            this._configuration = configuration;
            this._configurationPath = configurationPath;
            this._cancelTokenSource = new CancellationTokenSource();

            // The import has to finish before FetchScanItems reads the repository; if the import
            // cannot start, EnvironmentScanException ends Start here.
            await this.ImportMigrationItems(request);

            // A failure here is rethrown, so the scan never starts on top of stale data.
            ClearEnvironmentScanDataFolder(configuration);

            _onFetchScanItemsStartedEvent?.Invoke(this, EventArgs.Empty);
            // totalCount stays 0 unless the scan is domain-level and imports migration items.
            var itemsToScan = FetchScanItems(out int totalCount);

            if (_request.Options.RetryFailedUsers)
            {
                // Only items whose export user name is in one of the failed lists remain, with the
                // failed part switched on.
                itemsToScan = FilterFailedUsers(itemsToScan, failedUsers);
            }

            this._modelsMap = itemsToScan;
            // The report's CSV lists the scan units of these users (EnvironmentScanReportGenerator
            // reads the export user names from the options' items).
            this._request.Options.ItemsToScan = itemsToScan.Values.ToList();
            _onFetchScanItemsCompletedEvent?.Invoke(this, new OnFetchScanItemsCompletedEventArgs(itemsToScan.Values, totalCount));

            // The aggregator must exist before the first Tick, because Tick's completion step
            // calls CollectCalculatedReport, which reads it.
            this.StartStatisticsAggregatorTask();

            // One Tick per second; a single Tick can block for 15 seconds when RAM is short. An
            // exception from Tick cancels the token and leaves Start.
            while (this._estimationCompleted == false)
            {
                this.Tick();
                await Task.Delay(1000);
            }

            // Also reached after Stop, in which case the report covers only the items scanned so
            // far.
            this.GenerateReport();
        }

        /// <summary>
        /// Clean up data folder from previous scan.
        /// </summary>
        /// <param name="e">Configuration.</param>
        private void ClearEnvironmentScanDataFolder(Configuration e)
        {
            try
            {
                // Only *.db files directly in this folder are deleted; other files and subfolders
                // stay.
                string eFolder = e.StorageContext.GetEnvironmentScanDataFolder(e.ApplicationName);
                if (Directory.Exists(eFolder))
                {
                    SafeFileUtils.RemoveFileSafe(Directory.GetFiles(eFolder, "*.db"));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cannot clean up data folder from previous scan.");
                throw;
            }
        }

        /// <summary>
        /// Start process.
        /// </summary>
        /// <param name="e">Item to scan.</param>
        private void StartNextScan(ItemToScan e)
        {
            try
            {
                _logger.Trace($"Run environment scan process for user {e.ExportUserName} {ENVIRONMENT_SCAN_PROCESS_NAME} ");

                lock (_lockQueue)
                {
                    // All per-run settings travel to the child as one JSON object stored under the
                    // key "Options"; the child gets no other input from this method.
                    var processArgs = new ScannerProcessArguments()
                    {
                        ConfigurationPath = this._configurationPath,
                        Options = new EnvironmentScanProcessOptions()
                        {
                            ConfigurationId = this._request.ConfigurationId,
                            CustomerId = this._request.CustomerId,
                            ItemToScan = e,
                            OutputFolderPath = _request.Options.OutputFolderPath,
                            ReportOnFilePermissions = _request.Options.ReportOnFilePermissions,
                            ReportType = _request.Options.ReportType,
                            ScanSourceOption = _request.Options.ScanSourceOption,
                            RetryFailedUsers = _request.Options.RetryFailedUsers,
                            ShowAdditionalInformation = _request.Options.ShowAdditionalInformation
                        }
                    };

                    var args = new Dictionary<string, string> { ["Options"] = JsonConvert.SerializeObject(processArgs) };

                    var process = ProcessUtils.CreateProcessWithEnvironmentVariables(ENVIRONMENT_SCAN_PROCESS_NAME, args);

                    // Recording the key here makes the process count toward MaxThreads and keeps
                    // Tick from choosing this item again.
                    this._processesMap[e.ItemKey] = process;
                    this._removedModels.Add(e.ItemKey);

                    process.Start();
                    // The priority is set after Start because a Process has no OS process to
                    // adjust before then; below-normal priority keeps scanners from competing with
                    // the service.
                    process.PriorityClass = ProcessPriorityClass.BelowNormal;
                }

                _logger.Trace($"Completed environment scan process starting for user {e.ExportUserName} {ENVIRONMENT_SCAN_PROCESS_NAME} ");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cannot start environment scan process for user {user}", e.ExportUserName);
                // Rethrown to Tick, which cancels the whole scan.
                throw;
            }
        }

        /// <summary>
        /// Tick.
        /// </summary>
        private void Tick()
        {
            try
            {
                lock (_lockQueue)
                {
                    // The exited keys are copied to a list first so the dictionary can be modified
                    // inside the loop.
                    foreach (var processedModel in this._processesMap.Where(m => m.Value.HasExited).Select(m => m.Key).ToList())
                    {
                        // Exit code 1, 255 or any negative code is only logged; the item is still
                        // reported as completed and removed, so it is not run again in this scan.
                        if (this._processesMap[processedModel].ExitCode == 1 || this._processesMap[processedModel].ExitCode < 0 || this._processesMap[processedModel].ExitCode == 255)
                        {
                            _logger.Error($"Environment scan user {processedModel} was failed.");
                        }

                        // Handlers run while _lockQueue is held, so they should not call Stop from
                        // another thread and wait for it.
                        this.RaiseItemScanCompletedEvent(this._modelsMap[processedModel]);
                        this._processesMap.Remove(processedModel);
                        this._removedModels.Remove(processedModel);
                        this._modelsMap.Remove(processedModel);
                    }
                }

                // Items neither running nor finished. The list is built outside the lock, from
                // maps that only this method and Stop change.
                List<Guid> unprocessedModels = this._modelsMap.Select(m => m.Key).Where(m => !this._removedModels.Contains(m)).ToList();

                // Upper bound on scanner processes running at once.
                var maxThreads = this._request.Options.MaxThreads;

                // RAM is read once per Tick, and every start in this Tick is checked against that
                // same value.
                var ramInfo = GetRamInfo();

                int processedPerTick = 0;

                if (ramInfo.success)
                {
                    _logger.Trace("Available RAM (MB): {ramInfo}", ramInfo.MBAmount);
                }

                foreach (var model in unprocessedModels)
                {
                    // Stops starting processes when no items are left, all slots are busy, or the
                    // scan was cancelled.
                    if (this._modelsMap.Count <= 0 || this._processesMap.Count >= maxThreads || this._cancelTokenSource.IsCancellationRequested)
                    {
                        break;
                    }

                    // The need grows 50 MB for each process already started in this Tick. With 560
                    // MB free: the first needs more than 500 and starts, the second needs more
                    // than 550 and starts, the third needs more than 600, so Tick waits and stops.
                    var neededRamMb = 500UL + ((ulong)processedPerTick * 50UL);
                    // When RAM cannot be read, only MaxThreads limits how many processes start.
                    if (!ramInfo.success)
                    {
                        _logger.Info("An exception has occurred when getting RAM info");
                        StartNextScan(this._modelsMap[model]);
                        processedPerTick++;
                        continue;
                    }

                    if (ramInfo.MBAmount > neededRamMb)
                    {
                        StartNextScan(this._modelsMap[model]);
                        processedPerTick++;
                    }
                    else
                    {
                        _logger.Info("Limited free RAM ({available:d}MB < {required:d}MB) to start next scan process", ramInfo.MBAmount, neededRamMb);
                        // This blocks the Tick itself for 15 seconds; the remaining items wait for
                        // a later Tick.
                        Task.Delay(TimeSpan.FromSeconds(15)).Wait(); // Need to give some time for process to release memory
                        break;
                    }
                }

                // The scan is finished only when nothing is running and nothing is waiting, or
                // nothing is running after the scan was stopped. The
                // totals are collected once more here so that FileReport and MailReport show the
                // last state before the report is written.
                if ((this._processesMap.Count == 0) && (this._modelsMap.Count == 0 || this._cancelTokenSource.IsCancellationRequested))
                {
                    _logger.Trace($"Environment scan process is completed. Process animation button has to be disabled.");
                    this._estimationCompleted = true;
                    this.CollectCalculatedReport();
                }
            }
            catch (Exception e)
            {
                // Cancelling stops the statistics loop and further starts before the exception
                // leaves Start's loop.
                _cancelTokenSource.Cancel();
                _logger.Error(e, "Tick exception.");
                throw;
            }
        }

        /// <summary>
        /// Stop.
        /// </summary>
        public void Stop()
        {
            lock (_lockQueue)
            {
                // Killed processes stay in the map until Tick sees them as exited. Cancellation
                // then satisfies the completion check, so Start's loop ends and the report is
                // written.
                foreach (var keys in this._processesMap.Keys)
                {
                    if (!this._processesMap[keys].HasExited)
                    {
                        this._processesMap[keys].Kill();
                    }
                }

                // Cancelling stops the statistics loop, any import still running and the start of
                // further scan processes.
                this._cancelTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Raise item scan completed event.
        /// </summary>
        /// <param name="e">Scanned item.</param>
        private void RaiseItemScanCompletedEvent(ItemToScan e)
        {
            // Listeners receive only the item key and the export user name, not the exit code.
            var arg = new ItemScanCompletedEventArgs
            {
                ItemKey = e.ItemKey,
                Name = e.ExportUserName
            };

            EventsExtensions.Raise(arg, this, ref this._itemScanCompletedEvent);
        }

        private void StartStatisticsAggregatorTask()
        {
            // Built from the current configuration, report type and scan source; Clear then drops
            // any totals from an earlier scan.
            this._environmentStatisticsAggregator = this._statisticsAggregatorFactory.CreateStatisticsAgregator(
                this._configuration,
                this._request.Options.ReportType,
                this._request.Options.ScanSourceOption);

            this._environmentStatisticsAggregator.Clear();

            // Not awaited. Each pass waits 10 seconds and then refreshes the snapshots. Once the
            // token is cancelled, the delay throws and the loop ends without affecting Start.
            Task.Run(async () =>
            {
                while (!this._cancelTokenSource.IsCancellationRequested)
                {
                    await Task.Delay(10000, this._cancelTokenSource.Token);
                    this.CollectCalculatedReport();
                }
            }, this._cancelTokenSource.Token);
        }

        private void CollectCalculatedReport()
        {
            try
            {
                // Only the snapshot references are swapped under the lock; the FileReport and
                // MailReport getters read them without locking.
                lock (_lockReport)
                {
                    // A scan can be both a file scan and a mail scan, so both snapshots may be
                    // refreshed.
                    if (this._request.Options.IsFileScan)
                    {
                        this._fileReport = this._environmentStatisticsAggregator.GetSummaryFileReport();
                    }

                    if (this._request.Options.IsMailScan)
                    {
                        this._mailReport = this._environmentStatisticsAggregator.GetSummaryEmailReport();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so the ten-second loop and Tick's final
                // collection keep going.
                _logger.Error(ex, "CalculateReport exception.");
            }
        }

        public FileReportDataBase FileReport => _fileReport;
        public EmailStats MailReport => _mailReport;

        private void GenerateReport()
        {
            try
            {
                _logger.Info("GenerateReport");
                var stopWatch = Stopwatch.StartNew();

                // Uses the same aggregator that fed the snapshots, so the written reports match
                // the last totals.
                var reportGenerator = this._environmentScanReportGeneratorFactory.CreateScanReportGenerator(
                    this._environmentStatisticsAggregator,
                    this._configuration,
                    this._request.Options);

                // When both kinds are requested, the email report is written before the file
                // report; an exception from either is rethrown to Start.
                if (this._request.Options.IsMailScan)
                {
                    reportGenerator.GenerateEmailReport(this._request.Options);
                }

                if (this._request.Options.IsFileScan)
                {
                    reportGenerator.GenerateFileReport(this._request.Options);
                }

                stopWatch.Stop();

                _logger.Info($"Report generation finished in {stopWatch.Elapsed.TotalSeconds} seconds");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ReadScanResults exception.");
                throw;
            }
        }

        private async Task ImportMigrationItems(EnvironmentScanRequest request)
        {
            // Overwrite is set, and the configuration id as a string serves as the application
            // name; the same string identifies the import in the state checks and the cancel call.
            var importResult = this._toolsService.RunImportMigrationItems(new ImportMigrationItemsFromSourceRequest
            {
                ApplicationName = request.ConfigurationId.ToString(),
                ConfigurationId = request.ConfigurationId,
                CustomerId = request.CustomerId,
                UserId = request.UserId,
                Overwrite = true,
            });

            if (!importResult.Success)
            {
                throw new EnvironmentScanException("Cannot import migration items.");
            }

            var importState = importResult.Value;

            // Polls once a second until the state leaves RunningState. A cancel request is passed
            // to the tools service on each pass, but the loop still waits for the state to change.
            while (importState == ImportMigrationItemsState.RunningState)
            {
                await Task.Delay(1000);

                importState = this._toolsService.CheckImportMigrationState(request.ConfigurationId.ToString()).Value;

                if (this._cancelTokenSource.IsCancellationRequested)
                {
                    this._toolsService.CancelImportMigrationItems(request.ConfigurationId.ToString());
                }
            }
        }

        private Dictionary<Guid, ItemToScan> FetchScanItems(out int totalItemsCount)
        {
            totalItemsCount = 0;

            var result = new Dictionary<Guid, ItemToScan>();

            // The total count comes from the repository summary only for domain-level scans that
            // import items.
            if (this._request.Options.DomainLevelScan && this._request.Options.ImportMigrationItems)
            {
                var stats = this._migrationItemRepository.GetSummaryInfo(this._request.ConfigurationId);
                totalItemsCount = stats.TotalCount;
            }

            // ModifyAndApprove scans take every item; any other scan type only takes items marked
            // Migrate. Nothing is read until ToList below.
            var filteredItems = this._migrationItemRepository.GetByConfigurationId(this._request.ConfigurationId)
                .Where(x => this._request.Options.ScanType == EnvironmentScanType.ModifyAndApprove || x.Migrate);


            // The item's ExportType is compared as an int against the list; a null or empty list
            // means no type filter.
            if (this._request.Options.DomainLevelScan && !this._request.Options.EntityTypesToScan.IsNullOrEmpty())
            {
                filteredItems = filteredItems.Where(x => this._request.Options.EntityTypesToScan.Contains((int)x.ExportType));
            }

            // A trial scan takes only the first two items that pass the filters.
            IEnumerable<MigrationItem> itemsToScan = this._request.Options.IsTrial
                ? filteredItems.Take(2).ToList()
                : filteredItems.ToList();

            foreach (var item in itemsToScan)
            {
                string exportUserName = item.ExportName;
                string folder = item.DocumentsPath;

                // Email reports append "@" and the export domain to non-mailbox names that are not
                // valid emails; document reports do so for any name that is not a valid email.
                // Other report types keep the name unchanged.
                switch (this._request.Options.ReportType)
                {
                    case EnvironmentScanReportType.Email when item.ExportType != UserType.Mailbox && !StringUtil.IsValidEmail(exportUserName):
                        exportUserName = $"{exportUserName}@{this._request.ExportDomainName}";
                        break;
                    case EnvironmentScanReportType.Document when !StringUtil.IsValidEmail(exportUserName):
                        exportUserName = $"{exportUserName}@{this._request.ExportDomainName}";
                        break;
                }

                // An item without a documents path gets a default folder for its report type;
                // FilePermissions and any type not listed keep an empty folder.
                if (string.IsNullOrEmpty(folder))
                {
                    switch (this._request.Options.ReportType)
                    {
                        case EnvironmentScanReportType.Email:
                            folder = Constants.DEFAULT_SCAN_EMAIL_FOLDER;
                            break;
                        case EnvironmentScanReportType.Document:
                            folder = Constants.DEFAULT_SCAN_DOCUMENTS_FOLDER;
                            break;
                        case EnvironmentScanReportType.FilePermissions:
                            folder = string.Empty;
                            break;
                        case EnvironmentScanReportType.FileServer:
                        case EnvironmentScanReportType.FileServerPermissions:
                        case EnvironmentScanReportType.FileServerAll:
                            folder = Constants.DEFAULT_SCAN_STORAGE_FOLDER;
                            break;
                    }
                }

                // Mail scans and FilePermissions reports keep every item; other reports drop items
                // that still have no folder.
                if (this._request.Options.IsMailScan ||
                    this._request.Options.ReportType == EnvironmentScanReportType.FilePermissions ||
                    !string.IsNullOrEmpty(folder))
                {
                    var itemToScan = new ItemToScan()
                    {
                        ExportUserName = exportUserName,
                        ImportUserName = item.ImportName,
                        Folder = folder,
                        ImportType = item.ImportType.ToString(),
                        ExportType = item.ExportType.ToString(),
                        ArchivePath = item.ArchivePath,
                        Password = item.Password,
                        ScanEmails = item.Mail,
                        ScanCalendar = item.Calendar,
                        ScanTasks = item.Tasks,
                        ScanContacts = item.Contacts,
                        ScanNotes = item.Notes
                    };


                    // Keyed by the item's own ItemKey; a later item with the same key replaces the
                    // earlier one.
                    result[itemToScan.ItemKey] = itemToScan;
                }
            }

            return result;
        }

        private Dictionary<Guid, ItemToScan> FilterFailedUsers(Dictionary<Guid, ItemToScan> items, (List<string> enableEmails, List<string> enableFiles) failedUsers)
        {
            new RetryStatistics(this._configuration, new DbAccessCreator());

            var retryItems = items.Select(o => o.Value).ToList();

            // Keeps an item only if its export user name exactly equals an entry in either list;
            // the comparison is case-sensitive.
            retryItems.RemoveAll(item => !failedUsers.enableEmails.Union(failedUsers.enableFiles).Any(user => user == item.ExportUserName));

            foreach (var retryItem in retryItems)
            {
                // The tuple is matched by position, so the first list (failedSources in Start)
                // switches on email scanning and the second switches on file scanning; flags
                // already set are left as they are.
                if (failedUsers.enableEmails.Contains(retryItem.ExportUserName))
                {
                    retryItem.ScanEmails = true;
                }

                if (failedUsers.enableFiles.Contains(retryItem.ExportUserName))
                {
                    retryItem.ScanFiles = true;
                }
            }

            // The keys come from the input dictionary, so they are unique and ToDictionary cannot
            // hit a duplicate.
            return retryItems.ToDictionary(o => o.ItemKey, o => o);
        }

        private static (ulong MBAmount, bool success) GetRamInfo()
        {
            (ulong MBAmount, bool success) ramInfo = (0UL, false);

            try
            {
                ulong availableRam = MemoryInfo.GetAvailableRAM();
                // Bytes are divided by 1024 × 1024 and truncated, so 2147483648 bytes gives 2048
                // MB.
                ramInfo.MBAmount = availableRam / 1048576UL;
                ramInfo.success = true;
            }
            catch (Exception ex)
            {
                // On failure the result stays (0, false), so Tick starts scans without a RAM
                // check.
                _logger.Warn("Cannot get available RAM info: {exception}", ex);
            }

            return ramInfo;
        }
    }
}
