/*
 * Runs the primary side of a multi-server migration service: it takes start requests, parks them
 * in an in-memory queue, and hands them one at a time to the migration balancer whenever the
 * balancer reports spare capacity. A long-running looper drains the queue. A second looper cleans
 * up notifications on a timer. Every queue access goes through the shared sync lock. Most other
 * public methods pass the call to a dependency such as the scan, report, schedule, token or
 * co-existence service. The constructor runs first, then Initialize, which creates the loopers and
 * token sources that Start, the looper and Dispose rely on. GetState and RestoreState let the
 * queued ids survive a restart, and a history export holds the queue back while it runs.
 */
using PoweredBy.MasterService.CoExistence;
using PoweredBy.MasterService.MigrationReadiness;
namespace PoweredBy.MasterService
{
    using MelveVia.Grpc.Common;
    using MelveVia.Grpc.Common.Interfaces;
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;
    using MelveVia.Grpc.Common.OutgoingMessages;
    using MelveVia.Grpc.MessageQueue;
    using mireza.Common;
    using mireza.Common.DI;
    using mireza.Migration.Core;
    using mireza.Migration.Core.OAuth.MicrosoftGraph;
    using mireza.Migration.Report;
    using Microsoft.Extensions.Options;
    using NLog;
    using Newtonsoft.Json;
    using PoweredBy.Common.Models;
    using PoweredBy.Common.Notification;
    using PoweredBy.Common.Utils;
    using PoweredBy.DataAccess.DbManager.Interfaces;
    using PoweredBy.DataAccess.Models;
    using PoweredBy.Domain.ConfigurationManagment;
    using PoweredBy.Domain.CoExistence;
    using PoweredBy.Domain.LargeFileUpload;
    using PoweredBy.Domain.Localization;
    using PoweredBy.Domain.Settings;
    using PoweredBy.MasterService.Dependencies;
    using PoweredBy.MasterService.Events;
    using PoweredBy.MasterService.Utils;
    using PoweredBy.MigrationInterface.Grpc;
    using PoweredBy.MigrationInterface.NServiceBus.DriveReadiness;
    using PoweredBy.MigrationService.Common;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public partial class PrimaryMigrationService : IPrimaryMigrationService, IRestorable
    {
        #region Static Fields
        /// <summary>
        /// Obtain logger instance for current class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(PrimaryMigrationService));

        /// <summary>
        /// Synchronized helper object.
        /// </summary>
        private static readonly object ExportMigrationHistorySync = new object();
        #endregion

        #region Fields

        /// <summary>
        /// In memory queue.
        /// </summary>
        private readonly List<QueueItem> queue = new List<QueueItem>();

        /// <summary>
        /// Synchronized helper object.
        /// </summary>
        private readonly object sync = new object();

        /// <summary>
        /// Common dependencies.
        /// </summary>
        private readonly IMasterServiceDependencies dependencies;

        /// <summary>
        /// Cancellation token used by the looper task in order to stop it gracefully.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Cancellation token used by the notification cleanup task in order to stop it gracefully.
        /// </summary>
        private CancellationTokenSource notificationCleanupCancellationTokenSource;

        /// <summary>
        /// Built in the constructor from the balancer. GetConnectedServers reads the secondaries
        /// from it, its refreshed handler republishes secondary-service updates, and Dispose stops
        /// its refreshing.
        /// </summary>
        private readonly SlaveTracker service;

        /// <summary>
        /// Created in Initialize from this instance, which is an IRestorable, and the persist
        /// interval in minutes. Dispose reaches it through a null-conditional call, so a null here
        /// is tolerated.
        /// </summary>
        private MasterRecovery recovery;

        /// <summary>
        /// Max migration process allowed to execute.
        /// </summary>
        private int maxItems;

        /// <summary>
        /// Outcome of the latest history export. ExportMigrationHistoryFromRedisToSqlite writes it,
        /// CheckExportMigrationHistoryState returns it, and TryStartMigration stops handing out
        /// queued migrations while it equals Started.
        /// </summary>
        private ExportMigrationHistoryFromRedisToSqliteState exportMigrationHistoryFromRedisToSqliteState;

        /// <summary>
        /// Passed, together with the domain and configuration managers, to
        /// MigrationDatabaseHelper.CreateDatabase when CreateDatabase finds no database yet.
        /// </summary>
        private readonly IDomainStatisticsSqlDbManager statisticsSqlDbManager;

        /// <summary>
        /// Only used as an argument to MigrationDatabaseHelper.CreateDatabase.
        /// </summary>
        private readonly IDomainSqlDbManager domainSqlDbManager;
        /// <summary>
        /// StartMigrationReadinessScan and StopMigrationReadinessScan forward their requests here
        /// unchanged.
        /// </summary>
        private readonly IMigrationReadinessScanService migrationReadinessScanService;

        /// <summary>
        /// StartOfficeCoExistenceProcess and StopOfficeCoExistenceProcess forward to it.
        /// </summary>
        private readonly IOfficeCoExistenceService officeCoExistenceService;

        /// <summary>
        /// MicrosoftGraphTokenOAuth2Save stores tokens through it on a background task.
        /// </summary>
        private readonly IMicrosoftGraphTokenProvider microsoftGraphTokenProvider;

        /// <summary>
        /// Read in Initialize for the migration limit and the persist interval, on every looper
        /// pass for the queue scan delay, and by GetPrimaryServiceSettingsDefaults.
        /// </summary>
        private readonly IOptions<ServiceConfig> serviceConfig;
        /// <summary>
        /// Supplies the cleanup interval, in minutes, used by the notification cleanup looper.
        /// </summary>
        private readonly IOptions<NotificationConfiguration> notificationConfiguration;

        /// <summary>
        /// Only passed on to MigrationDatabaseHelper.CreateDatabase.
        /// </summary>
        private readonly IConfigurationDbManager configurationDbManager;
        /// <summary>
        /// Serves UploadLargeFile and is disposed in Dispose through a cast to IDisposable.
        /// </summary>
        private readonly ILargeFileUploadManager largeFileUploadManager;
        private readonly ServiceSettings.IServiceSettingsResolver serviceSettingsResolver;

        /// <summary>
        /// Answers GetSecondaryServiceSettingsDefaults for a given secondary id.
        /// </summary>
        private readonly ServiceSettings.IServiceSettingsDefaultsCache serviceSettingsDefaultsCache;

        /// <summary>
        /// Every dependency is null-checked, and a null throws before any side effect happens. The
        /// tracker and its handler are wired up here, and the co-existence running statuses are
        /// reset at the end.
        /// </summary>
        public PrimaryMigrationService(
            IMasterServiceDependencies dependencies,
            IDomainStatisticsSqlDbManager domainStatisticsSqlDbManager,
            IOfficeCoExistenceUtils officeCoExistenceUtils,
            IMigrationReadinessScanService migrationReadinessScanService,
            IOfficeCoExistenceService officeCoExistenceService,
            IMicrosoftGraphTokenProvider microsoftGraphTokenProvider,
            IDomainSqlDbManager domainSqlDbManager,
            IConfigurationDbManager configurationDbManager,
            ILargeFileUploadManager largeFileUploadManager,
            IOptions<ServiceConfig> serviceConfig,
            IOptions<NotificationConfiguration> notificationConfiguration,
            ServiceSettings.IServiceSettingsResolver serviceSettingsResolver,
            ServiceSettings.IServiceSettingsDefaultsCache serviceSettingsDefaultsCache)
        {
            // officeCoExistenceUtils is checked but not stored; it is used only once, at the end
            // of the constructor.
            mireza.Common.ThrowIf.Argument.IsNull(officeCoExistenceUtils, nameof(officeCoExistenceUtils));
            this.dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            this.statisticsSqlDbManager = domainStatisticsSqlDbManager ?? throw new ArgumentNullException(nameof(domainStatisticsSqlDbManager));
            this.migrationReadinessScanService = migrationReadinessScanService ?? throw new ArgumentNullException(nameof(migrationReadinessScanService));
            this.officeCoExistenceService = officeCoExistenceService ?? throw new ArgumentNullException(nameof(officeCoExistenceService));
            this.microsoftGraphTokenProvider = microsoftGraphTokenProvider ?? throw new ArgumentNullException(nameof(microsoftGraphTokenProvider));
            this.domainSqlDbManager = domainSqlDbManager ?? throw new ArgumentNullException(nameof(domainSqlDbManager));
            this.configurationDbManager = configurationDbManager ?? throw new ArgumentNullException(nameof(configurationDbManager));
            this.largeFileUploadManager = largeFileUploadManager ?? throw new ArgumentNullException(nameof(largeFileUploadManager));

            // The tracker takes the same balancer instance that Start and Stop later talk to.
            this.service = new SlaveTracker(this.dependencies.MigrationBalancer);
            // Each refresh of the tracker raises OnNumberOfConnectedServersChanged, which only
            // republishes the secondary-services event.
            this.service.AddRefreshedHandler(this.OnNumberOfConnectedServersChanged);

            this.serviceConfig = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
            this.notificationConfiguration = notificationConfiguration ?? throw new ArgumentNullException(nameof(notificationConfiguration));
            this.serviceSettingsResolver = serviceSettingsResolver ?? throw new ArgumentNullException(nameof(serviceSettingsResolver));
            this.serviceSettingsDefaultsCache = serviceSettingsDefaultsCache ?? throw new ArgumentNullException(nameof(serviceSettingsDefaultsCache));

            // This runs last, after all argument checks have passed, so a constructor that throws
            // on a null argument leaves the stored running statuses as they were.
            officeCoExistenceUtils.ResetCoExistenceProcessRunningStatuses();
        }
        #endregion

        #region Start/Stop
        /// <summary>
        /// Starts the primary: the balancer, e-mail monitor, scheduler, state recovery, the
        /// queue looper, the notification cleanup and the secondary-services tracker.
        /// </summary>
        public void Initialize()
        {
            // Must run before Start, the looper or Dispose are used: it sets maxItems, creates
            // both cancellation token sources and subscribes to scheduled-migration events.
            var config = this.serviceConfig.Value;
            // Until this line runs, maxItems is 0, and AddMigrationToQueue's comparison against it
            // is met by any running count.
            this.maxItems = config.MaxCompleteMigrations;
            this.dependencies.MigrationBalancer.Initialize(config);
            // The returned task is discarded, so Initialize does not wait for the monitor, and any
            // exception from it stays on that task.
            _ = this.dependencies.EmailNotificationsMonitor.InitializeAsync();
            // Per-service notifications and readiness running statuses are cleared at each
            // start-up, each inside its own SafeActionUtil.Execute call.
            SafeActionUtil.Execute(() => this.dependencies.NotificationManager.DeletePerServiceNotifications());
            SafeActionUtil.Execute(() => this.dependencies.MigrationReadinessRepository.ResetRunningStatuses());
            // The assignment sits inside the action, so if MasterRecovery's constructor throws,
            // recovery keeps its previous value.
            SafeActionUtil.Execute(() => this.recovery = new MasterRecovery(this, this.dependencies, config.PrimaryPersistStateIntervalMinutes));
            // The queue looper starts before scheduled events are subscribed, so a scheduled start
            // that arrives right after subscription finds the looper already running.
            this.StartLooper();
            this.StartNotificationCleanupLooper();
            this.dependencies.ScheduleMigrationManager.Init();
            // Each scheduled event goes through OnScheduleMigration, which either notifies that
            // the configuration is already running or calls Start.
            this.dependencies.MasterEventsManager.OnScheduleMigrationEvent += this.OnScheduleMigration;
            // The first tracker refresh is started and not awaited, so connected secondaries may
            // still be empty when Initialize returns.
            _ = this.service.RefreshAsync();
        }

        /// <summary>
        /// Start processing file migration with given configuration.
        /// </summary>
        /// <param name="request">Request data.</param>
        /// <returns>true | false</returns>
        public bool Start(StartMigrationRequest request)
        {
            // Returns false when the id is already queued, when an environment scan runs for it,
            // or when preparing fails; otherwise it returns true once the entry is queued.
            Logger.Info("Start with id: {0}", request.MigrationId);
            var result = true;
            var alredyscheduled = false;
            // Because of the closing braces that follow, everything up to the end of the else
            // branch runs under this lock, repository read and enqueue included. Two concurrent
            // Start calls with the same id therefore cannot both pass the duplicate check.
            // AddMigrationToQueue takes sync again on the same thread, which a C# lock permits.
            lock (this.sync)
            {
                // Queue entries carry the migration id as their value, so this matches on id only.
                alredyscheduled = this.queue.Any(e => e.GetValue() == request.MigrationId);

            // Only ids that parse as a Guid are checked against the environment scanner. For
            // example, an id of "abc" fails TryParse and skips the scan check.
            var isLocalRunning = Guid.TryParse(request.MigrationId, out var configurationId) &&
                                 this.dependencies.EnvironmentScanService.CheckIfRunning(configurationId);

            // The duplicate check takes precedence: a queued id returns false without any
            // notification, while a scan in progress also publishes a notification.
            if (alredyscheduled)
            {
                result = false;
            }
            else if (isLocalRunning)
            {
                // The notification path reads the start data on its own and logs its failures, so
                // Start returns false either way.
                this.PublishConfigurationAlreadyScanningNotification(request, configurationId);
                result = false;
            }
            else
            {
                // Before even executing preprocessor or start queueing state, set as Preparing
                this.dependencies.OverallMigrationsState.SetAsPreparingDate(request.MigrationId);

                // The state was set to Preparing just before this. If reading the stored data or
                // queueing throws, SetAsError replaces that state, so the migration does not stay
                // in Preparing.
                try
                {
                    var data = this.GetStartMigrationData(request);
                    this.AddMigrationToQueue(data);
                }
                catch (Exception e)
                {
                    // StopReason.None marks this as a preparation failure rather than a user stop.
                    this.dependencies.OverallMigrationsState.SetAsError(
                        request.MigrationId,
                        "An error occurred during Migration Preparation",
                        StopReason.None);

                    Logger.Error(e, $"Failed to launch migration process: {e}");
                    result = false;
                }
            }
            }

            // True means the entry is queued, not that the migration has started; the looper
            // starts it later.
            return result;
        }

        /// <summary>
        /// Restart specific migrate item.
        /// </summary>
        /// <param name="item">Item to restart.</param>
        public void RestartMigrateItem(ItemToMigrate item)
        {
            Logger.Debug("RestartMigrateItem with id: {0}", item.Id);
            // Item restarts go straight to the balancer and do not pass through the queue.
            this.dependencies.MigrationBalancer.RestartMigrateItem(item);
        }

        /// <inheritdoc />
        public void BulkRestartMigrationItems(BulkRestartMigrationItems items)
        {
            Logger.Debug("BulkRestartMigrationItems with [{count}] items", items.UserIds.Count);
            // The log reads items.UserIds.Count before forwarding, so the request and its UserIds
            // must be non-null.
            this.dependencies.MigrationBalancer.BulkRestartMigrationItems(items);
        }

        /// <summary>
        /// Stop specific migrate item.
        /// </summary>
        /// <param name="item">Item to stop.</param>
        public void StopMigrateItem(ItemToMigrate item)
        {
            Logger.Debug("StopMigrateItem with id: {0}", item.Id);
            // Item stops also bypass the queue and the overall state handling done by Stop.
            this.dependencies.MigrationBalancer.StopMigrateItem(item);
        }

        /// <summary>
        /// Stop specific migration.
        /// </summary>
        /// <param name="migrationId">Id of the migration to stop.</param>
        public void Stop(string migrationId)
        {
            Logger.Info("Stop with id: {0}", migrationId);
            QueueItem queueItem;

            // Only the lookup is locked. The removal happens later in StopMigrationProcessInQueue
            // under its own lock.
            lock (this.sync)
            {
                queueItem = this.queue.FirstOrDefault(e => e.GetValue() == migrationId);
            }

            // An empty value from the looked-up entry means the id is not queued, so the stop is
            // sent to the balancer as a running migration.
            if (!string.IsNullOrEmpty(queueItem.GetValue()))
            {
                Logger.Debug("Stop queued migration with id: {0}", migrationId);
                // A queued migration is removed and marked Stopped, and the balancer is not
                // involved.
                this.StopMigrationProcessInQueue(migrationId, queueItem);
            }
            else
            {
                Logger.Debug("Stop running migration with id: {0}", migrationId);
                // StopReason.MigrationProcess tells the balancer this stop came for the whole
                // migration.
                this.dependencies.MigrationBalancer.StopMigration(migrationId, StopReason.MigrationProcess);
            }
        }

        /// <summary>
        /// Get migration process state.
        /// </summary>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>The migration process state.</returns>
        public MigrationProcessState GetMigrationProcessState(string applicationName)
        {
            // The state comes from the shared overall state store, keyed by the application name,
            // which is the configuration id as a string.
            var state = this.dependencies.OverallMigrationsState.GetState(applicationName);
            Logger.Debug("GetMigrationProcessState [{0}] is '{1}'", applicationName, state);
            return state;
        }
        #endregion
        #region Data Requests

        /// <summary>
        /// Returns the list of secondary servers connected to this master.
        /// </summary>
        /// <returns>A list of secondary servers.</returns>
        public List<ActiveSecondaryServiceData> GetConnectedServers()
        {
            Logger.Trace(nameof(this.GetConnectedServers));
            // Answered from the tracker's last refresh rather than by querying the secondaries
            // now.
            return this.service.GetSlaves();
        }

        /// <inheritdoc />
        public SecondaryServiceStateResult GetSecondaryServiceState(string serviceId)
        {
            Logger.Trace($"{nameof(GetSecondaryServiceState)}: {serviceId}");

            // Forwarded to the balancer unchanged.
            return this.dependencies.MigrationBalancer.GetSecondaryServiceState(serviceId);
        }

        /// <inheritdoc />
        public Dictionary<string, MigrationProcessState> GetRunningOverallMigrations()
        {
            Logger.Trace(nameof(GetRunningOverallMigrations));
            // Both this and the internal callers read the same running-migrations map, which the
            // duplicate and busy checks depend on.
            return this.dependencies.OverallMigrationsState.GetRunningMigrations();
        }

        /// <inheritdoc />
        public void CreateDatabase(Guid configurationId, Guid customerId, bool isRequestForDesktop = false)
        {
            Logger.Info($"Requested to create db for configurationId={configurationId}");
            // The configuration lookup and override run synchronously inside
            // SafeActionUtil.Execute. Only the database creation itself is handed to Task.Run, so
            // the caller returns before the database exists.
            SafeActionUtil.Execute(() =>
            {
                var dto = this.dependencies.ConfigurationRepository.GetById(configurationId);
                // An unknown configuration id only logs a warning, and the return leaves the
                // lambda without creating anything.
                if (dto == null)
                {
                    Logger.Warn($"Configuration with id={configurationId} doesn't exist");
                    return;
                }

                // The stored configuration is overridden so it points at this primary's own SQL
                // connection and provider, is named by the configuration id, and is flagged for
                // multi-server and hybrid database use.
                var configuration = ConfigurationUtils.DeserializeConfiguration(dto.Configuration, dto.Id, false);
                configuration.ApplicationName = configurationId.ToString();
                configuration.SqlConnectionString = this.dependencies.ConnectionFactory.ConnectionString;
                configuration.DatabaseProvider = this.dependencies.ConnectionFactory.DatabaseProvider;
                configuration.MultiServerMigration = true;
                configuration.UseHybridDb = true;

                // Creation is skipped when the database already exists, so repeated requests for
                // the same configuration do not create it twice.
                if (!DatabaseCreator.DatabaseExists(configuration))
                {
                    // The task is not awaited, so exceptions thrown during creation stay on that
                    // task and do not reach the caller.
                    Task.Run(() =>
                        MigrationDatabaseHelper.CreateDatabase(
                            this.dependencies.StorageLocationManager,
                            this.statisticsSqlDbManager,
                            this.domainSqlDbManager,
                            this.configurationDbManager,
                            configuration,
                            customerId,
                            isRequestForDesktop));
                }
            });
        }

        /// <inheritdoc />
        public void OAuth2Save(Guid customerId, Guid configurationId, string adminEmail, string json)
        {
            Logger.Info($"OAuth2Save Requested to create db for configurationId={configurationId}");
            // Follows the same load-and-override steps as CreateDatabase, except that
            // MultiServerMigration is not set and the name is taken from dto.Id.
            SafeActionUtil.Execute(() =>
            {
                var dto = this.dependencies.ConfigurationRepository.GetById(configurationId);
                if (dto == null)
                {
                    Logger.Warn($"Configuration with id={configurationId} doesn't exist");
                    return;
                }

                var configuration = ConfigurationUtils.DeserializeConfiguration(dto.Configuration, dto.Id, false);
                configuration.UseHybridDb = true;
                configuration.SqlConnectionString = this.dependencies.ConnectionFactory.ConnectionString;
                configuration.DatabaseProvider = this.dependencies.ConnectionFactory.DatabaseProvider;
                configuration.ApplicationName = dto.Id.ToString();

                // The token JSON is deserialized before the background task starts, so malformed
                // JSON fails inside the synchronous part.
                var tokenData = JsonUtil.JsonDeserialize(json, new BoxOAuthCache());

                // Saving runs on a task that is not awaited; its result and any exception stay on
                // that task.
                Task.Run(() => BoxTokenHelper.OAuth2TokenSave(configuration, adminEmail, tokenData));
            });
        }

        /// <inheritdoc />
        public void MicrosoftGraphTokenOAuth2Save(Guid customerId, Guid configurationId, string tokenIdentifier, string json)
        {
            Logger.Info($"MicrosoftGraphToken Requested to save token for configurationId={configurationId}");
            // Same load-and-override steps as OAuth2Save; the token is stored under
            // tokenIdentifier through the injected provider.
            SafeActionUtil.Execute(() =>
            {
                var dto = this.dependencies.ConfigurationRepository.GetById(configurationId);
                if (dto == null)
                {
                    Logger.Warn($"Configuration with id={configurationId} doesn't exist");
                    return;
                }

                var configuration = ConfigurationUtils.DeserializeConfiguration(dto.Configuration, dto.Id, false);
                configuration.UseHybridDb = true;
                configuration.SqlConnectionString = this.dependencies.ConnectionFactory.ConnectionString;
                configuration.DatabaseProvider = this.dependencies.ConnectionFactory.DatabaseProvider;
                configuration.ApplicationName = dto.Id.ToString();

                var tokenData = JsonUtil.JsonDeserialize(json, new MicrosoftGraphToken());
                // The save is neither awaited nor checked, so a failed save does not reach the
                // caller.
                Task.Run(() => this.microsoftGraphTokenProvider.SaveToken(configuration, tokenIdentifier, tokenData));
            });
        }

        /// <inheritdoc />
        public void MicrosoftGraphDeviceFlowDataSave(Guid configurationId, string json)
        {
            Logger.Info($"Saving device flow data for configurationId='{configurationId}'");
            // Same load-and-override steps again, this time for device-flow data; customerId is
            // not part of this call.
            SafeActionUtil.Execute(() =>
            {
                var dto = this.dependencies.ConfigurationRepository.GetById(configurationId);
                if (dto == null)
                {
                    Logger.Warn($"No configuration with id='{configurationId}'");
                    return;
                }

                var configuration = ConfigurationUtils.DeserializeConfiguration(dto.Configuration, dto.Id, false);
                configuration.UseHybridDb = true;
                configuration.SqlConnectionString = this.dependencies.ConnectionFactory.ConnectionString;
                configuration.DatabaseProvider = this.dependencies.ConnectionFactory.DatabaseProvider;
                configuration.ApplicationName = dto.Id.ToString();

                // Deserialized eagerly, as in the other save methods, before the background save
                // begins.
                var oauthData = JsonUtil.JsonDeserialize(json, new MicrosoftGraphDeviceFlowOAuthCache());

                Task.Run(() => MicrosoftGraphDeviceFlowOAuthHelper.DeviceCodeSave(configuration, oauthData));
            });
        }

        /// <inheritdoc />
        public void ScheduleMigration(Guid configurationId)
        {
            Logger.Info($"ScheduleMigration called for configurationId: {configurationId}");

            // Scheduling is left to the schedule manager. When the schedule fires, its event comes
            // back through OnScheduleMigration.
            this.dependencies.ScheduleMigrationManager.Schedule(configurationId);
        }

        /// <inheritdoc />
        public void CancelScheduleMigation(ScheduleType scheduleType, Guid configurationId)
        {
            Logger.Info($"CancelScheduleMigration called for configurationId: {configurationId}");
            // Forwards to the same Cancel call as CancelScheduleMigration further down.
            this.dependencies.ScheduleMigrationManager.Cancel(scheduleType, configurationId);
        }

        /// <inheritdoc />
        public void GenerateReportProcessingMigration(Guid configurationId, string migrationItemId)
        {
            Logger.Info($"GenerateReportProcessingMigration called for configurationId: {configurationId}");
            // A null or empty item id asks for the whole-migration report. For example, an empty
            // id gives ReportType.Total, and any non-empty id gives SingleIndividual for that
            // item.
            var type = string.IsNullOrEmpty(migrationItemId) ?
                ReportType.Total :
                ReportType.SingleIndividual;

            this.dependencies.ReportManager.GenerateReport(configurationId, migrationItemId, type);
        }
        /// <inheritdoc />
        public void GenerateFailureItemsReport(Guid configurationId, string migrationItemId)
        {
            Logger.Info($"GenerateFailureItemsReport called for configurationId: {configurationId}");
            // The item id is passed through as given; the report manager decides what a null or
            // empty one means.
            this.dependencies.ReportManager.GenerateFailureItemsReport(configurationId, migrationItemId);
        }

        /// <inheritdoc />
        public void ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryRequest command)
        {
            // The export runs on a background task, and the caller learns the outcome only from
            // the published events and CheckExportMigrationHistoryState.
            Task.Run(() =>
            {
                // TryEnter does not block: a second export requested while one holds the lock is
                // answered with an InProgress completion event and nothing else.
                if (Monitor.TryEnter(ExportMigrationHistorySync))
                {
                    try
                    {
                        // The busy check and the switch to Started happen together under sync,
                        // which Start also holds while queueing, so a Start enqueues either before
                        // this check or after Started is set.
                        lock (this.sync)
                        {
                            // Any queued entry or any running migration refuses the export. The
                            // state becomes IsBusy, and the return still runs the finally block,
                            // which publishes IsBusy and releases the export lock.
                            if (this.queue.Count > 0 || this.dependencies.OverallMigrationsState.GetRunningMigrations().Count > 0)
                            {
                                this.exportMigrationHistoryFromRedisToSqliteState = ExportMigrationHistoryFromRedisToSqliteState.IsBusy;
                                return;
                            }

                            this.exportMigrationHistoryFromRedisToSqliteState = ExportMigrationHistoryFromRedisToSqliteState.Started;
                        }

                        // The export runs outside sync, so Start and Stop calls are not held up
                        // while it runs. TryStartMigration stays idle because the state reads
                        // Started.
                        this.dependencies.MigrationHistoryAllocator.ExportMigrationHistoryFromRedisToSqlite(command.ProjectId, command.ImportDomain, command.IdItems);
                        this.exportMigrationHistoryFromRedisToSqliteState = ExportMigrationHistoryFromRedisToSqliteState.Ended;
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, $"Failed to ExportMigrationHistoryFromRedisToSqlite");
                        // On failure the state becomes Faulted, which lets the queue looper start
                        // migrations again.
                        this.exportMigrationHistoryFromRedisToSqliteState = ExportMigrationHistoryFromRedisToSqliteState.Faulted;
                    }
                    finally
                    {
                        // Guid.Empty means no customer should be notified; the completion event is
                        // published in every case.
                        if (command.CustomerId != Guid.Empty)
                        {
                            this.PublishExportRedisMigrationHistoryNotification(command.CustomerId, this.exportMigrationHistoryFromRedisToSqliteState);
                        }

                        this.PublishExportRedisMigrationHistoryCompleted(this.exportMigrationHistoryFromRedisToSqliteState);
                        // The export lock is released last, after the events have been published.
                        Monitor.Exit(ExportMigrationHistorySync);
                    }
                }
                else
                {
                    this.PublishExportRedisMigrationHistoryCompleted(ExportMigrationHistoryFromRedisToSqliteState.InProgress);
                }
            });
        }

        /// <inheritdoc />
        public ExportMigrationHistoryFromRedisToSqliteState CheckExportMigrationHistoryState()
        {
            Logger.Trace($"{nameof(this.CheckExportMigrationHistoryState)}");
            // The field is returned without locking, so a caller may see the previous outcome
            // while an export is starting.
            return this.exportMigrationHistoryFromRedisToSqliteState;
        }

        /// <inheritdoc />
        public MigrationStateInfo GetMigrationProcessStateInfo(string applicationName)
        {
            Logger.Trace($"{nameof(GetMigrationProcessStateInfo)}");

            // Plain state info; GetMigrationProcessStateInfoExtended adds the balancer's
            // volume-cap state to it.
            return this.dependencies.OverallMigrationsState.GetStateInfo(applicationName);
        }

        /// <inheritdoc />
        public void Dispose(bool isShutdown)
        {
            // Both token sources come from Initialize, so Dispose must not be called before it.
            // Cancelling first ends each looper at its next delay, so the queue looper stops
            // handing migrations to the balancer.
            this.cancellationTokenSource.Cancel();
            this.notificationCleanupCancellationTokenSource.Cancel();
            // Every migration still listed as running is marked as an error with a shutdown
            // message, inside SafeActionUtil.Execute.
            SafeActionUtil.Execute(this.Shutdown);

            // The tracker stops refreshing before the balancer it was built from is disposed.
            this.service.StopRefreshing();
            (this.dependencies.MigrationBalancer as IDisposable)?.Dispose();

            // Recovery is disposed last but one. It may be null if its construction in Initialize
            // did not complete.
            this.recovery?.Dispose();
            ((IDisposable)this.largeFileUploadManager)?.Dispose();
        }

        /// <summary>
        /// Part of IRestorable. It saves only the queued migration ids, as a JSON array of strings,
        /// and returns an empty string if serialization fails.
        /// </summary>
        public string GetState()
        {
            try
            {
                lock (this.sync)
                {
                    // Only the values, which are the ids, are written. RestoreState rebuilds each
                    // entry's data from the repository, so a queue of two entries saves a
                    // two-element array.
                    return JsonConvert.SerializeObject(this.queue.Select(e => e.GetValue()).ToList());
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to Get State");
                return string.Empty;
            }
        }

        /// <summary>
        /// Reverses GetState by reading the stored migration data for each id again. Entries are
        /// appended to whatever is already queued, and no overall state is changed.
        /// </summary>
        public void RestoreState(string state)
        {
            try
            {
                // A malformed or null state makes this throw. The catch logs the error, and no
                // entry is added.
                var ids = JsonConvert.DeserializeObject<List<string>>(state);

                lock (this.sync)
                {
                    // If reading or transforming one id throws, the ids before it stay queued and
                    // the rest are skipped, because the catch sits outside the loop.
                    foreach (var id in ids)
                    {
                        var migDataEncr = this.dependencies.MigrationProcessInternalRepository.Get(id).MigrationData;
                        // TransformDataOut produces the key stored with the id, which the looper
                        // later passes with the id to ConfigurationPreprocessor.TransformOut.
                        var data = ConfigurationPreprocessor.TransformDataOut(migDataEncr, id);
                        this.queue.Add(new QueueItem(data, id));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to Restore State");
            }
        }

        /// <inheritdoc />
        public UploadLargeFileStatus UploadLargeFile(UploadLargeFileRequest request)
        {
            Logger.Trace($"{nameof(UploadLargeFile)}");

            // Handled by the large-file upload manager; no queue or state changes happen here.
            return this.largeFileUploadManager.UploadFile(request);
        }
        #endregion

        #region Private/Protected/Internal Method

        /// <summary>
        /// Initializer background looper task to watch over the in memory queue that holds all migrations that were triggered but have not been started yet.
        /// </summary>
        private void StartLooper()
        {
            // This token is checked in Looper's delay and loop condition and cancelled by Dispose.
            this.cancellationTokenSource = new CancellationTokenSource();
            // Looper is an async method, so StartNew returns a task that wraps it, and that outer
            // task is not kept.
            Task.Factory.StartNew(this.Looper, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Initializes background task that periodically cleans up outdated notifications.
        /// </summary>
        private void StartNotificationCleanupLooper()
        {
            // This token source is separate from the queue looper's, so each looper can be
            // cancelled on its own; Dispose cancels both.
            this.notificationCleanupCancellationTokenSource = new CancellationTokenSource();
            // The interval is in minutes and is converted to milliseconds for Task.Delay. For
            // example, 60 minutes gives 3,600,000 ms. Values over about 24.8 days go beyond int.
            var cleanupInterval = TimeSpan.FromMinutes(this.notificationConfiguration.Value.NotificationCleanupInterval);
            Task.Factory.StartNew(async () =>
            {
                do
                {
                    // The cleanup runs once before the first wait, so outdated notifications are
                    // removed right at start-up.
                    this.dependencies.NotificationManager.CleanupOutDateNotifications();
                    // Cancelling during the wait makes Task.Delay throw TaskCanceledException,
                    // which ends the loop's task.
                    await Task.Delay((int)cleanupInterval.TotalMilliseconds, this.notificationCleanupCancellationTokenSource.Token);
                }
                while (!this.notificationCleanupCancellationTokenSource.IsCancellationRequested);
            }, TaskCreationOptions.LongRunning);
        }
        #endregion
        /// <summary>
        /// Each pass tries to drain the queue, then waits MigrationQueueScanInterval. The loop ends
        /// when the token is cancelled, either through the delay throwing or through the loop
        /// condition.
        /// </summary>
        private async Task Looper()
        {
            do
            {
                this.TryStartMigration();
                // The scan interval is read from the options on every pass.
                await Task.Delay(this.serviceConfig.Value.MigrationQueueScanInterval, this.cancellationTokenSource.Token);
            }
            while (!this.cancellationTokenSource.IsCancellationRequested);
        }

        /// <summary>
        /// Tries to start a new migration process
        /// </summary>
        private void TryStartMigration()
        {
            // The outer catch keeps an unexpected exception from escaping into Looper, where it
            // would end the loop's task.
            try
            {
                // Keeps starting queued migrations while the balancer accepts another under
                // maxItems. It reads Count outside the lock and checks it again inside.
                while (this.queue.Count > 0 && this.dependencies.MigrationBalancer.CanStartMigration(this.maxItems))
                {
                    // While a history export is running, queued migrations stay in the queue and
                    // the pass ends.
                    if (this.exportMigrationHistoryFromRedisToSqliteState == ExportMigrationHistoryFromRedisToSqliteState.Started)
                    {
                        Logger.Debug("Won't start migration because export migration history from redis to sqlite is in progress");
                        return;
                    }

                    Logger.Debug("Start a new migration process");
                    // This takes the same sync lock as every other queue access.
                    lock (this.sync)
                    {
                        // Another thread may have emptied the queue since the unlocked count
                        // check, so this is checked again while the lock is held.
                        if (this.queue.Count == 0)
                        {
                            break;
                        }

                        // The queue is first-in, first-out: the head entry is taken. Its key holds
                        // the serialized start data and its value the id, as AddMigrationToQueue
                        // stores them.
                        var item = this.queue[0];
                        // This runs before the inner try, so a transform failure goes to the outer
                        // catch and ends this pass.
                        var data = ConfigurationPreprocessor.TransformOut(item.GetKey(), item.GetValue());

                        try
                        {
                            // The entry is removed before StartMigration is called, so it cannot
                            // be handed out twice.
                            this.queue.Remove(item);
                            Logger.Debug("Call StartMigration for configurationId '{0}'", data.ApplicationName);
                            this.dependencies.MigrationBalancer.StartMigration(data);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, $"Failed to launch migration process: {e.Message}");

                            SafeActionUtil.Execute(() =>
                            {
                                // A failed start marks the migration as Error under its
                                // application name, so it does not stay Queueing.
                                this.dependencies.OverallMigrationsState.SetAsError(data.ApplicationName, "An exception occurred during Migration Start", StopReason.None);
                            });
                        }
                        finally
                        {
                            // The finally removal takes the entry out however StartMigration
                            // ended, so one failing entry cannot block the queue. Removing an
                            // entry already gone just makes List.Remove return false.
                            this.queue.Remove(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, $"TryStartMigration crashed: {e.Message}");
            }
        }

        /// <summary>
        /// Stop a migration process that is on queued state
        /// </summary>
        private void StopMigrationProcessInQueue(string migrationId, QueueItem queueItem)
        {
            // The entry passed in came from the lookup in Stop. If the looper took it in between,
            // Remove does nothing, but the state is still set to Stopped.
            lock (this.sync)
            {
                this.queue.Remove(queueItem);
            }

            // Runs outside the lock once the entry is gone.
            this.dependencies.OverallMigrationsState.SetAsStopped(migrationId);
        }

        private void OnNumberOfConnectedServersChanged(object sender, EventArgs e)
        {
            // Fired by the tracker's refreshed handler, which the constructor registers.
            this.dependencies.EventsPublisher.PublishSecondaryServicesUpdated();
        }

        /// <inheritdoc />
        public MigrationStateInfoExtended GetMigrationProcessStateInfoExtended(string applicationName)
        {
            Logger.Trace($"{nameof(this.GetMigrationProcessStateInfoExtended)}: {applicationName}");

            // Combines the overall state info with the balancer's volume-cap state for the same
            // application name.
            return new MigrationStateInfoExtended
            {
                MigrationStateInfo = this.dependencies.OverallMigrationsState.GetStateInfo(applicationName),
                VolumeCapState = this.dependencies.MigrationBalancer.GetVolumeState(applicationName)
            };

        }

        /// <inheritdoc />
        public void StartEnvironmentScan(EnvironmentScanRequest request)
        {
            // A scan is refused when its configuration is queued or running a migration. Both
            // cases, and any exception, publish a notification and an Error scan-state event.
            try
            {
                bool configurationAlreadyScanning;
                lock (this.sync)
                {
                    // The queue check runs under sync, matching the Guid's string form against
                    // queued migration ids.
                    configurationAlreadyScanning = this.queue.Any(e => e.GetValue() == request.ConfigurationId.ToString());

                    if (configurationAlreadyScanning)
                    {
                        Logger.Debug($"Configuration with id: {request.ConfigurationId} is already scheduled for scanning");
                    }
                }

                if (!configurationAlreadyScanning)
                {
                    // Only checked when the configuration is not queued. Any entry in the
                    // running-migrations map counts, whatever its state.
                    configurationAlreadyScanning = this.dependencies.OverallMigrationsState.GetRunningMigrations().ContainsKey(request.ConfigurationId.ToString());

                    if (configurationAlreadyScanning)
                    {
                        Logger.Debug($"Configuration with id: {request.ConfigurationId} is already running a migration");
                    }
                }

                if (configurationAlreadyScanning)
                {
                    // CreateBuilder receives the customer, user and configuration, and null for
                    // the last argument.
                    this.dependencies.NotificationManager.CreateBuilder(request.CustomerId, request.UserId, request.ConfigurationId, null)
                        .Create(
                            NotificationMessage.Create(NotificationMessageBundleKeys.ConfigurationAlreadyScanningTitle, request.Options.ReportType.GetDescription()),
                            NotificationMessage.Create(NotificationMessageBundleKeys.ConfigurationAlreadyScanningMessage),
                            MetaType.None,
                            NotificationLevel.Success,
                            NotificationType.MigrationProgress)
                        .Publish();

                    // The Error state event tells listeners that this scan did not start.
                    this.dependencies.EnvironmentScanService.PublishScanStateChangedEvent(request.ConfigurationId, EnvironmentScannerStatus.Error);
                }
                else
                {
                    // The request is changed in place: its items list is replaced with an empty
                    // one, and its output folder is set to this customer and configuration's scan
                    // report folder.
                    request.Options.ItemsToScan = new List<ItemToScan>();
                    request.Options.OutputFolderPath = this.dependencies.StorageLocationManager.GetEnvironmentScanReportFolder(request.CustomerId, request.ConfigurationId.ToString());

                    // The call is not awaited, so the result of the scan does not come back
                    // through this method.
                    this.dependencies.EnvironmentScanService.StartScanAsync(request);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error Starting Scan");
                // The catch publishes an Error-type notification and an Error scan state, so a
                // failed start is reported the same way as a refused one.
                this.dependencies.NotificationManager.CreateBuilder(request.CustomerId, request.UserId, request.ConfigurationId, null)
                    .Create(
                        NotificationMessage.Create(NotificationMessageBundleKeys.ConfigurationAlreadyScanningTitle, request.Options.ReportType.GetDescription()),
                        NotificationMessage.Create(NotificationMessageBundleKeys.ConfigurationAlreadyScanningTitle, request.Options.ReportType.GetDescription()),
                        MetaType.None,
                        NotificationLevel.Success,
                        NotificationType.Error)
                    .Publish();

                this.dependencies.EnvironmentScanService.PublishScanStateChangedEvent(request.ConfigurationId, EnvironmentScannerStatus.Error);
            }
        }

        /// <inheritdoc />
        public void StopEnvironmentScan(Guid configurationId)
        {
            // Forwarded unchanged to the environment scan service.
            this.dependencies.EnvironmentScanService.StopScan(configurationId);
        }

        /// <inheritdoc />
        public EnvironmentMigrationScanStatusModel GetEnvironmentScanStatus()
        {
            Logger.Trace($"{nameof(this.GetEnvironmentScanStatus)}");
            // The status comes straight from the scan service, with no queue data added.
            return this.dependencies.EnvironmentScanService.GetStatus();
        }

        /// <inheritdoc />
        public void CancelScheduleMigration(ScheduleType scheduleType, Guid configurationId)
        {
            Logger.Trace($"{nameof(this.CancelScheduleMigration)} ConfigurationId: '{configurationId}'");
            // Same forwarding as CancelScheduleMigation above.
            this.dependencies.ScheduleMigrationManager.Cancel(scheduleType, configurationId);
        }

        /// <summary>
        /// Start Migration Readiness for the given migration.
        /// </summary>
        /// <param name="request">Request data.</param>
        public void StartMigrationReadinessScan(MigrationReadinessScanRequest request)
        {
            Logger.Trace($"{nameof(this.StartMigrationReadinessScan)}");
            // The readiness service is injected in the constructor, unlike the drive readiness
            // service below.
            this.migrationReadinessScanService.Start(request);
        }

        /// <summary>
        /// Stop the migration readiness for the given migration.
        /// </summary>
        /// <param name="request">Request data.</param>
        public void StopMigrationReadinessScan(MigrationReadinessScanRequest request)
        {
            Logger.Trace($"{nameof(this.StopMigrationReadinessScan)}");
            // Forwarded unchanged.
            this.migrationReadinessScanService.Stop(request);
        }

        /// <summary>
        /// The Drive readiness status of the given configuration, as 052's DriveReadinessHandler answered it.
        /// </summary>
        /// <param name="request">Request data.</param>
        public DriveReadinessScanStatus GetDriveReadinessScanStatus(DriveReadinessScanStatusRequest request)
        {
            Logger.Trace($"{nameof(this.GetDriveReadinessScanStatus)}");
            // The drive readiness service is resolved through DIProvider on every call instead of
            // being held in a field.
            return DIProvider.Resolve<IDriveReadinessScanService>().GetStatus(request);
        }

        /// <summary>
        /// Starts the Drive readiness scan of the given configuration, as 052's DriveReadinessHandler handed it on.
        /// </summary>
        /// <param name="command">Command data.</param>
        public void StartDriveReadinessScan(StartDriveReadinessScan command)
        {
            Logger.Trace($"{nameof(this.StartDriveReadinessScan)}");
            // Resolved through DIProvider for each command, like the status call.
            DIProvider.Resolve<IDriveReadinessScanService>().Start(command);
        }

        /// <summary>
        /// Stops the Drive readiness scan of the given configuration, as 052's DriveReadinessHandler handed it on.
        /// </summary>
        /// <param name="command">Command data.</param>
        public void StopDriveReadinessScan(StopDriveReadinessScan command)
        {
            Logger.Trace($"{nameof(this.StopDriveReadinessScan)}");
            // Resolved again for each call; nothing is cached.
            DIProvider.Resolve<IDriveReadinessScanService>().Stop(command);
        }

        /// <inheritdoc />
        public void StartOfficeCoExistenceProcess(StartOfficeCoExistence request)
        {
            Logger.Trace($"{nameof(this.StartOfficeCoExistenceProcess)}");
            // Forwarded without checking the queue or running migrations.
            this.officeCoExistenceService.Start(request);
        }

        /// <inheritdoc />
        public void StopOfficeCoExistenceProcess(StopOfficeCoExistence request)
        {
            Logger.Trace($"{nameof(this.StopOfficeCoExistenceProcess)}");
            // Forwarded unchanged.
            this.officeCoExistenceService.Stop(request);
        }

        /// <summary>
        /// Publishes the completion event for every outcome, including IsBusy and InProgress, which
        /// get no customer notification.
        /// </summary>
        private void PublishExportRedisMigrationHistoryCompleted(ExportMigrationHistoryFromRedisToSqliteState exportMigrationHistoryFromRedisState)
        {
            Logger.Trace($"{nameof(this.PublishExportRedisMigrationHistoryCompleted)}");
            this.dependencies.EventsPublisher.PublishExportRedisMigrationHistoryCompleted(exportMigrationHistoryFromRedisState);
        }

        /// <summary>
        /// Only Ended and Faulted produce a customer notification. Every other state publishes
        /// nothing here, and publishing errors are only logged.
        /// </summary>
        private void PublishExportRedisMigrationHistoryNotification(Guid customerId, ExportMigrationHistoryFromRedisToSqliteState exportMigrationHistoryFromRedisState)
        {
            try
            {
                if (exportMigrationHistoryFromRedisState == ExportMigrationHistoryFromRedisToSqliteState.Ended)
                {
                    // The builder has only the customer set; user, configuration and project are
                    // null.
                    this.dependencies.NotificationManager
                        .CreateBuilder(customerId, null, null, null)
                        .Create(
                            NotificationMessage.Create(NotificationMessageBundleKeys.MigrationHistoryExportTitle),
                            NotificationMessage.Create(NotificationMessageBundleKeys.MigrationHistoryExportMessageSucceeded),
                            MetaType.None,
                            NotificationLevel.Success,
                            NotificationType.Info)
                        .Publish();
                }
                else if (exportMigrationHistoryFromRedisState == ExportMigrationHistoryFromRedisToSqliteState.Faulted)
                {
                    this.dependencies.NotificationManager
                        .CreateBuilder(customerId, null, null, null)
                        .Create(
                            NotificationMessage.Create(NotificationMessageBundleKeys.MigrationHistoryExportTitle),
                            NotificationMessage.Create(NotificationMessageBundleKeys.MigrationHistoryExportMessageFailed),
                            MetaType.None,
                            NotificationLevel.Success,
                            NotificationType.Error)
                        .Publish();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, $"{nameof(this.PublishExportRedisMigrationHistoryNotification)} crashed!");
            }
        }

        /// <summary>
        /// Reads the start data again to get customer, user, project and name for a notification
        /// that the configuration is already scanning. Failures are logged, and Start returns false
        /// either way.
        /// </summary>
        private void PublishConfigurationAlreadyScanningNotification(StartMigrationRequest request, Guid configurationId)
        {
            try
            {
                Logger.Debug($"Configuration with id {request.MigrationId} is already running during environment scan process");
                var data = this.GetStartMigrationData(request);
                this.dependencies.NotificationManager
                    .CreateBuilder(data.CustomerId, data.UserId, configurationId, data.ProjectId)
                    .Create(
                        NotificationMessage.Create(NotificationMessageBundleKeys.MigrationStartAlreadyRunning, data.ConfigurationName),
                        NotificationMessage.Create(NotificationMessageBundleKeys.MigrationStartMessage, data.ConfigurationName),
                        MetaType.None,
                        NotificationLevel.Success,
                        NotificationType.MigrationProgress)
                    .Publish();
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Failed to create message for configuration '{request.MigrationId}'");
            }
        }

        /// <summary>
        /// Handles the scheduled-migration event that Initialize subscribes to, and logs any
        /// failure so that no exception reaches the event raiser.
        /// </summary>
        private void OnScheduleMigration(object sender, ScheduleMigrationEventArgs args)
        {
            try
            {
                Logger.Info("Scheduled migration triggered for configurationId: {0}", args.ConfigurationId);
                var runningMigrations = this.GetRunningOverallMigrations();
                var isRunning = false;
                // A configuration missing from the map counts as not running and is started.
                if (runningMigrations.TryGetValue(args.ConfigurationId.ToString(), out var state))
                {
                    // None, Stopped, Error and Finished count as not running; any other state
                    // blocks the scheduled start and sends a notification.
                    isRunning = state != MigrationProcessState.None
                        && state != MigrationProcessState.Stopped
                        && state != MigrationProcessState.Error
                        && state != MigrationProcessState.Finished;
                }

                if (isRunning)
                {
                    Logger.Debug("Scheduled migration for configurationId '{0}' is already running", args.ConfigurationId);
                    var title = NotificationMessageBundleKeys.ScheduledMigrationAlreadyRunningTitle;
                    var message = NotificationMessageBundleKeys.ScheduledMigrationAlreadyRunningMessage;
                    this.dependencies.NotificationManager
                        .CreateBuilder(args.CustomerId, null, null, null)
                        .Create(
                            NotificationMessage.Create(title),
                            NotificationMessage.Create(message),
                            MetaType.None,
                            NotificationLevel.Success,
                            NotificationType.MigrationProgress)
                        .Publish();
                }
                else
                {
                    // The request carries only the id. Start loads the rest of the data from the
                    // repository and still applies its own duplicate and scan checks.
                    this.Start(new StartMigrationRequest { MigrationId = args.ConfigurationId.ToString() });
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to start scheduled migration");
            }
        }

        /// <summary>
        /// The start data the web stored (encrypted, keyed by migration id) before it sent the
        /// start request.
        /// </summary>
        private StartMigrationData GetStartMigrationData(StartMigrationRequest request)
        {
            // Reads the encrypted stored data by migration id and decrypts it with TransformOut. A
            // missing record or bad data throws to the caller.
            var migDataEncr = this.dependencies.MigrationProcessInternalRepository.Get(request.MigrationId).MigrationData;
            return ConfigurationPreprocessor.TransformOut(migDataEncr, request.MigrationId);
        }

        /// <summary>
        /// Serializes the start data as the queue key, appends it under sync, marks the migration
        /// Queueing, then publishes the start notification.
        /// </summary>
        private void AddMigrationToQueue(StartMigrationData startMigrationData)
        {
            var serializedData = JsonConvert.SerializeObject(startMigrationData);
            Logger.Debug("Queueing migration with applicationName '{0}'", startMigrationData.ApplicationName);
            // True when the number of running migrations not in Idle is at or above maxItems. For
            // example, with maxItems 3 and three non-idle migrations it is true, and
            // PublishMigrationStarted sends the no-free-slot notification.
            var canStartMigration = this.GetRunningOverallMigrations().Count(e => e.Value != MigrationProcessState.Idle) >= this.maxItems;
            lock (this.sync)
            {
                // The key is the serialized data and the value the application name, which is the
                // id that Start, Stop and GetState match on.
                this.queue.Add(new QueueItem(serializedData, startMigrationData.ApplicationName));
                Logger.Debug("GlobalElement added with applicationName '{0}..Size:{1}'", startMigrationData.ApplicationName, this.queue.Count);
            }

            // Queueing is set after the entry is added, replacing the Preparing state that Start
            // set.
            this.dependencies.OverallMigrationsState.SetAsQueueing(startMigrationData.ApplicationName);
            // Publishing runs inside SafeActionUtil.Execute, after the entry is queued and its
            // state set.
            SafeActionUtil.Execute(() => this.PublishMigrationStarted(startMigrationData, canStartMigration));
        }

        /// <summary>
        /// Desktop requests get no notification. Otherwise the message depends on the slot flag
        /// and, when a slot is free, on CheckUsersOnly.
        /// </summary>
        private void PublishMigrationStarted(StartMigrationData startMigrationData, bool canStartMigration)
        {
            if (!startMigrationData.IsRequestForDesktop)
            {
                // Guid.Parse throws if the application name is not a Guid, and the lookup result
                // is used without a null check.
                var configurationId = Guid.Parse(startMigrationData.ApplicationName);
                var dto = this.dependencies.ConfigurationRepository.GetById(configurationId);
                var configurationName = dto.Name;
                if (canStartMigration)
                {
                    // A full balancer produces the no-free-slot message, which carries the
                    // configuration name and the current UTC time.
                    this.dependencies.NotificationManager
                        .CreateBuilder(startMigrationData.CustomerId, startMigrationData.UserId, configurationId, dto.ProjectId)
                        .Create(
                            NotificationMessage.Create(
                                NotificationMessageBundleKeys.MigrationStartNoFreeSlotTitle,
                                configurationName),
                            NotificationMessage.Create(
                                NotificationMessageBundleKeys.MigrationStartNoFreeSlotMessage,
                                configurationName,
                                DateTime.UtcNow),
                            MetaType.None,
                            NotificationLevel.Success,
                            NotificationType.MigrationProgress)
                        .Publish();
                }
                else
                {
                    // Check-users-only runs get their own title and message keys; other runs use
                    // the plain start keys.
                    var title = startMigrationData.CheckUsersOnly
                        ? NotificationMessageBundleKeys.MigrationCheckUserStart
                        : NotificationMessageBundleKeys.MigrationStart;
                    var message = startMigrationData.CheckUsersOnly
                        ? NotificationMessageBundleKeys.MigrationCheckUserStartMessage
                        : NotificationMessageBundleKeys.MigrationStartMessage;
                    // This branch uses MetaType.Standard, while the no-free-slot branch uses
                    // MetaType.None.
                    this.dependencies.NotificationManager
                        .CreateBuilder(startMigrationData.CustomerId, startMigrationData.UserId, configurationId, dto.ProjectId)
                        .Create(
                            NotificationMessage.Create(title),
                            NotificationMessage.Create(message, configurationName),
                            MetaType.Standard,
                            NotificationLevel.Success,
                            NotificationType.MigrationProgress)
                        .Publish();
                }
            }
        }

        /// <inheritdoc />
        public PrimaryServiceSettingsDefaults GetPrimaryServiceSettingsDefaults()
        {
            // Defaults are rebuilt from the service config on each call, and only these seven
            // values are copied into the response.
            var d = ServiceConfigDefaults.BuildPrimaryDefaults(this.serviceConfig.Value);
            return new PrimaryServiceSettingsDefaults
            {
                MaxMigrationProcessesPerService = d.MaxMigrationProcessesPerService,
                ValidateSslCerts = d.ValidateSslCerts,
                AllocateMigrationItemsBusyFirst = d.AllocateMigrationItemsBusyFirst,
                AutoUpgradeOutdatedSecondaryServices = d.AutoUpgradeOutdatedSecondaryServices,
                MaxConcurrentBatches = d.MaxConcurrentBatches,
                RedisLocation = d.RedisLocation,
                RunSecondaryService = d.RunSecondaryService
            };
        }

        /// <inheritdoc />
        public SecondaryServiceSettingsDefaults GetSecondaryServiceSettingsDefaults(string secondaryId) =>
            this.serviceSettingsDefaultsCache.GetSecondary(secondaryId);

        /// <summary>
        /// Marks every migration listed as running as Error with a shutdown reason. Dispose calls
        /// it after both loopers are cancelled.
        /// </summary>
        private void Shutdown()
        {
            Logger.Warn("Shutdown in progress...");
            // The keys are copied with ToList first, so the loop works on a snapshot taken before
            // any state is changed.
            this.dependencies.OverallMigrationsState.GetRunningMigrations().Keys.ToList().ForEach(e =>
                this.dependencies.OverallMigrationsState.SetAsError(e, "Machine shutdown..", StopReason.None));
        }
    }
}
