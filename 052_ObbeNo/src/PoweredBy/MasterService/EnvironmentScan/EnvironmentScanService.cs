/*
 * Runs environment scans one runner at a time, keeping each active runner in an in-memory map
 * keyed by configuration id. StartScanAsync loads and prepares the configuration and writes a
 * start record to the scan repository. It rejects the request if any runner is already registered;
 * otherwise it registers a new runner and awaits it. FinishScan then removes the runner, saves its
 * status and reports, may store a size estimate on the project, and publishes a state-changed
 * event. Any exception on the way is recorded as Failed. StopScan, CheckIfRunning and GetStatus
 * only read the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Security.Principal;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Common.Mappers;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.Statistics;
using mireza.Migration.Core.Interfaces;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common;
using PoweredBy.Common.Interfaces;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.DataAccess.Repositories.Interfaces;
using MelveVia.Grpc.Common.Models.Events;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Grpc.Common.Models.EnvironmentScan;
using PoweredBy.MigrationInterface;


namespace PoweredBy.MasterService.EnvironmentScan
{
    public class EnvironmentScanService : IEnvironmentScanService
    {
        /// <summary>
        /// An entry exists only while a scan is in progress: it is added just before RunAsync and
        /// removed by FinishScan, or by the catch around RunAsync when it throws. Its count is also
        /// used as the "busy" check for every configuration.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, EnvironmentScanRunner> _environmentScanLogics = new ConcurrentDictionary<Guid, EnvironmentScanRunner>();
        private static readonly Logger ScanningLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Camel-case settings used for all JSON written to the scan repository: the options at
        /// start, and the file and email reports on update.
        /// </summary>
        private readonly JsonSerializerSettings _newtonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        private readonly IConfigurationRepository _configurationRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly IEnvironmentScanRepository _environmentScanRepository;
        private readonly IConfigurationHelper _configurationHelper;
        private readonly IEventsPublisher _eventsPublisher;
        private readonly INotificationManager _notificationManager;
        private readonly IDataDispatcher _dataDispatcher;
        private readonly IMappingService _mapper;
        private readonly IConnectionFactory _connectionFactory;
        private readonly IEnvironmentStatisticsAggregatorFactory _statisticsAggregatorFactory;
        private readonly IEnvironmentScanReportGeneratorFactory _environmentScanReportGeneratorFactory;
        private readonly IToolsService _toolsService;
        private readonly IMigrationItemRepository _migrationItemRepository;

        /// <summary>
        /// Every dependency is required, and a null argument throws ArgumentNullException. Most of
        /// them are only forwarded to each new EnvironmentScanRunner.
        /// </summary>
        public EnvironmentScanService(IEnvironmentScanRepository environmentScanRepository,
            IConfigurationRepository configurationRepository,
            IProjectRepository projectRepository,
            IConfigurationHelper configurationHelper,
            IEventsPublisher eventsPublisher,
            INotificationManager notificationManager,
            IDataDispatcher dataDispatcher,
            IMappingService mapper,
            IConnectionFactory connectionFactory,
            IEnvironmentStatisticsAggregatorFactory statisticsAggregatorFactory,
            IEnvironmentScanReportGeneratorFactory environmentScanReportGeneratorFactory,
            IToolsService toolsService,
            IMigrationItemRepository migrationItemRepository)
        {
            _environmentScanRepository = environmentScanRepository ?? throw new ArgumentNullException(nameof(environmentScanRepository));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _configurationHelper = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));
            _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
            _notificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
            _dataDispatcher = dataDispatcher ?? throw new ArgumentNullException(nameof(dataDispatcher));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _statisticsAggregatorFactory = statisticsAggregatorFactory ?? throw new ArgumentNullException(nameof(statisticsAggregatorFactory));
            _environmentScanReportGeneratorFactory = environmentScanReportGeneratorFactory ?? throw new ArgumentNullException(nameof(environmentScanReportGeneratorFactory));
            _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
            _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        }

        public async Task StartScanAsync(EnvironmentScanRequest request)
        {
            try
            {
                // A failure while loading or preparing the configuration falls into the outer
                // catch, so the scan is recorded and published as Failed.
                var configurationEntry = _configurationRepository.GetById(request.ConfigurationId);

                var configuration = _configurationHelper.PrepareConfigurationToMigrate(
                    configurationEntry.Configuration,
                    request.ConfigurationId,
                    request.CustomerId,
                    false);

                // Logging the initial Options to database
                var environmentScanLogData = new EnvironmentScanState
                {
                    ConfigurationId = request.ConfigurationId,
                    Options = request.Options,
                    ReportType = request.Options.ReportType
                };
                // The start record is written before the busy check, so a request that is rejected
                // below still leaves a start record for its configuration.
                StartEnvironmentScanInDbWithLogging(environmentScanLogData, true);

                // Any registered runner blocks a new scan, even one for a different configuration.
                if (_environmentScanLogics.Count > 0)
                {
                    ScanningLogger.Warn("Another scan is working at the moment.");

                    _notificationManager
                        .CreateBuilder(customerId: request.CustomerId, userId: request.UserId, configurationId: request.ConfigurationId, projectId: null)
                        .Create(NotificationMessage.Create(LocalizationStrings.AnotherScanIsRunning),
                            NotificationMessage.Create(LocalizationStrings.AnotherScanIsRunning), MetaType.None,
                            NotificationLevel.Info,
                            NotificationType.Both)
                        .Publish();

                    // The rejected request gets a Failed event and returns normally, so the outer
                    // catch does not run for it.
                    PublishScanStateChangedEvent(request.ConfigurationId, EnvironmentScannerStatus.Failed);
                    return;
                }

                // The runner gets the prepared configuration, the original request and most of the
                // service's dependencies; the service itself only reads its results afterwards.
                var collector = new EnvironmentScanRunner(configuration,
                    _environmentScanRepository,
                    request,
                    _eventsPublisher,
                    _notificationManager,
                    _dataDispatcher,
                    _configurationRepository,
                    _mapper,
                    _connectionFactory,
                    _statisticsAggregatorFactory,
                    _environmentScanReportGeneratorFactory,
                    _toolsService,
                    _migrationItemRepository
                );

                // TryAdd fails only if this configuration id is already in the map. The exception
                // goes to the outer catch and is recorded as Failed.
                if (!_environmentScanLogics.TryAdd(request.ConfigurationId, collector))
                    throw new EnvironmentScanException("SCAN_DB_CONCURRENT_000");

                // FinishScan runs only when RunAsync returns normally; if it throws, the runner is
                // removed from the map and the catch below records Failed.
                try
                {
                    // The runner stays registered for the whole await, which is what lets StopScan
                    // and CheckIfRunning find it.
                    await collector.RunAsync(request.Options);
                }
                catch
                {
                    // The entry is removed before rethrowing, so a failed run does not leave the
                    // busy check blocked for later scans.
                    _environmentScanLogics.TryRemove(request.ConfigurationId, out _);
                    throw;
                }

                FinishScan(request.ConfigurationId);
            }
            catch (Exception e)
            {
                // Covers failures from preparation, the TryAdd conflict, the run itself and
                // FinishScan, and stores Failed with no reports.
                ScanningLogger.Error(e, $"{nameof(EnvironmentScanService)}.{nameof(StartScanAsync)} - failed.");

                // Logging the Failed status to database
                var environmentScanLogData = new EnvironmentScanState
                {
                    ConfigurationId = request.ConfigurationId,
                    Options = request.Options,
                    ReportType = request.Options.ReportType,
                    Status = EnvironmentScannerStatus.Failed
                };

                // With no reports set, Newtonsoft serializes the null file and email results as
                // the JSON text "null".
                StartEnvironmentScanInDbWithLogging(environmentScanLogData, false);

                PublishScanStateChangedEvent(request.ConfigurationId, EnvironmentScannerStatus.Failed);
            }
        }

        /// <summary>
        /// Takes the runner out of the map first. Its options, status, reports and status message
        /// are then read once it has finished and persisted in two steps: the scan record, then the
        /// optional project estimate.
        /// </summary>
        private void FinishScan(Guid configurationId)
        {
            if (!_environmentScanLogics.TryRemove(configurationId, out var collector))
            {
                // Nothing is saved or published when the runner is already gone.
                ScanningLogger.Warn($"Scanner not found:{configurationId}");
                return;
            }

            ScanningLogger.Debug($"Remove scanner:{configurationId}");

            // A snapshot of the runner's final state, reused for both the scan record update and
            // the estimate calculation.
            var environmentScanLogData = new EnvironmentScanState
            {
                ConfigurationId = configurationId,
                Options = collector.GetScanOptions(),
                ReportType = collector.GetScanOptions().ReportType,
                Status = collector.GetStatus(),
                FileScanResult = collector.GetFileReport(),
                EmailScanResult = collector.GetMailReport(),
                StatusMessage = collector.GetStatusMessage()
            };

            //Save states and data to database
            StartEnvironmentScanInDbWithLogging(environmentScanLogData, false);

            //Save data for the scan report
            SaveFinalScanReportToDb(configurationId, environmentScanLogData);

            PublishScanStateChangedEvent(configurationId, collector.GetStatus());
        }

        /// <summary>
        /// Runs only when the scan options ask for the scan data to be used as an estimate. It adds
        /// the sizes of the enabled scan kinds, converts bytes to GiB rounded to two decimals, and
        /// stores the result on the configuration's project.
        /// </summary>
        private void SaveFinalScanReportToDb(Guid configurationId, EnvironmentScanState scanState)
        {
            if (scanState.Options.UseScanDataForEstimate)
            {
                var configuration = _configurationRepository.GetById(configurationId);

                // The byte total includes only the scan kinds enabled in the options. For example,
                // mail 1,073,741,824 plus files 536,870,912 gives 1,610,612,736 bytes.
                long totalSizeBytes = 0;
                if (scanState.Options.IsMailScan)
                {
                    totalSizeBytes += scanState.EmailScanResult.TotalSizeBytes;
                }

                if (scanState.Options.IsFileScan)
                {
                    totalSizeBytes += scanState.FileScanResult.TotalFileSize;
                }

                double totalSize = 0;

                if (totalSizeBytes > 0)
                {
                    // Divides by 1024³. The example total of 1,610,612,736 bytes becomes 1.5.
                    totalSize = Math.Round(totalSizeBytes / Math.Pow(1024, 3), 2);
                }

                // When neither kind contributed, or the sum is zero, the estimate is still
                // written, as 0.
                _projectRepository.SetEstimate(configuration.ProjectId, totalSize);
            }
        }

        /// <summary>
        /// Only signals the running runner; does nothing for an unknown id. The entry is removed
        /// later, when RunAsync returns inside StartScanAsync.
        /// </summary>
        public void StopScan(Guid configurationId)
        {
            if (_environmentScanLogics.TryGetValue(configurationId, out var collector))
            {
                collector.Stop();
            }
        }

        /// <summary>
        /// True only between the TryAdd in StartScanAsync and the removal after the run ends.
        /// </summary>
        public bool CheckIfRunning(Guid configurationId)
        {
            return _environmentScanLogics.ContainsKey(configurationId);
        }

        /// <summary>
        /// Reports the status of whichever runner the map's key enumeration yields first. With an
        /// empty map, an empty model is returned.
        /// </summary>
        public EnvironmentMigrationScanStatusModel GetStatus()
        {
            try
            {
                var environmentMigrationScanStatusModel = new EnvironmentMigrationScanStatusModel();

                var firstKey = _environmentScanLogics.Keys.FirstOrDefault();

                // Count and TryGetValue guard against the map being emptied after the key was
                // read. In that case, firstKey is the default Guid, the lookup fails, and the
                // empty model is returned.
                if (_environmentScanLogics.Count > 0 &&
                    _environmentScanLogics.TryGetValue(firstKey, out var collector))
                {
                    environmentMigrationScanStatusModel.Status = collector.GetStatus();
                    environmentMigrationScanStatusModel.ConfigurationId = firstKey;
                }

                return environmentMigrationScanStatusModel;
            }
            catch (Exception e)
            {
                ScanningLogger.Error(e, $"{nameof(EnvironmentScanService)}.{nameof(GetStatus)} - failed.");
                return new EnvironmentMigrationScanStatusModel();
            }
        }

        /// <summary>
        /// When start is true, only the options are serialized and a new scan record is started.
        /// Otherwise the file and email reports are serialized and the existing record is updated
        /// with the status and message.
        /// </summary>
        private void StartEnvironmentScanInDbWithLogging(EnvironmentScanState scanDataOnStart, bool start)
        {
            if (start)
            {
                var environmentScanLogData = JsonConvert.SerializeObject(scanDataOnStart.Options, _newtonSerializerSettings);
                _environmentScanRepository.StartScan(scanDataOnStart.ConfigurationId, scanDataOnStart.ReportType, environmentScanLogData, scanDataOnStart.StatusMessage);
                return;
            }

            var scanReportData = JsonConvert.SerializeObject(scanDataOnStart.FileScanResult, _newtonSerializerSettings);
            var scanReportEmailData = JsonConvert.SerializeObject(scanDataOnStart.EmailScanResult, _newtonSerializerSettings);
            _environmentScanRepository.UpdateScanReport(scanDataOnStart.ConfigurationId, scanDataOnStart.ReportType, scanDataOnStart.Status, scanReportData, scanReportEmailData, scanDataOnStart.StatusMessage);
        }

        /// <summary>
        /// Fills the event from the configuration's short info. A missing source connection id is
        /// sent as the Guid default value.
        /// </summary>
        public void PublishScanStateChangedEvent(Guid configurationId, EnvironmentScannerStatus status)
        {
            var shortInfo = _configurationRepository.GetShortInfo(configurationId);

            var evt = new EnvironmentScanStateChangedEvent
            {
                ConfigurationId = configurationId,
                State = status,
                DomainScanEnvironment = shortInfo.DomainScanEnvironment,
                ProjectId = shortInfo.ProjectId,
                SourceConnectionId = shortInfo.SourceConnectionId.GetValueOrDefault()
            };

            _eventsPublisher.PublishEnvironmentScanStateChanged(evt);
        }

        /// <summary>
        /// Narrows the request to the users whose earlier scan failed and turns on the matching
        /// scan kind for each of them. Example: failed email users {a} and failed file users {b},
        /// with items a, b and c, leaves a with ScanEmails and b with ScanFiles, and removes c.
        /// </summary>
        private void RetryOptions(Configuration prepareConfigurationToMigrate, ref EnvironmentScanRequest request)
        {
            var retryStatistics = new RetryStatistics(prepareConfigurationToMigrate, new DbAccessCreator());
            // Failed users are looked up only for the scan kinds enabled in the options; a
            // disabled kind contributes an empty list.
            List<string> failedEmailUsers = request.Options.IsMailScan ? retryStatistics.GetFailedEmailUsers() : new List<string>();
            List<string> failedFileUsers = request.Options.IsFileScan ? retryStatistics.GetFailedFileUsers() : new List<string>();

            // Keeps an item only if its ExportUserName appears in either failed list. An empty
            // union removes every item.
            request.Options.ItemsToScan.RemoveAll(x => !failedEmailUsers.Union(failedFileUsers).Any(y => y == x.ExportUserName));

            // Flags are only ever set to true here; flags that were already set on an item are
            // left as they are.
            foreach (var itemToScan in request.Options.ItemsToScan)
            {
                if (failedEmailUsers.Contains(itemToScan.ExportUserName))
                {
                    itemToScan.ScanEmails = true;
                }

                if (failedFileUsers.Contains(itemToScan.ExportUserName))
                {
                    itemToScan.ScanFiles = true;
                }
            }
        }

        /// <summary>
        /// Carries one scan's data between the service and the scan repository. At start, only the
        /// configuration, options and report type are filled in.
        /// </summary>
        internal sealed class EnvironmentScanState
        {
            public EnvironmentScannerStatus Status { get; set; }
            public EnvironmentScanReportType ReportType { get; set; }
            public Guid ConfigurationId { get; set; }
            public BaseScanEnvironmentOptions Options { get; set; }
            public FileReportDataBase FileScanResult { get; set; }
            public EmailStats EmailScanResult { get; set; }
            public string StatusMessage { get; set; }
        }
    }
}
