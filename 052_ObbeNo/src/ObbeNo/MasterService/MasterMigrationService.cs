/*
 * Coordinates migrations on the master side. A start request is checked against the in-memory
 * queue and the environment-scan service, then queued as serialized StartMigrationData, and a
 * background loop hands queued items in order to the migration balancer while the balancer reports
 * capacity. All queue access goes through one lock. The queue's configuration ids are what
 * GetState saves and what RestoreState reloads, for the recovery object built in the constructor.
 * Initialize must run after construction to start the balancer, the queue scanner and the
 * notification-cleanup loop; Dispose cancels those loops and marks running migrations as errors.
 * Other members forward token saves, database creation, reports, scheduling and environment scans
 * to dependencies, and a one-at-a-time history export pauses queue processing while it runs.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Report;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common.Extensions;
using PoweredBy.Common.Models;
using PoweredBy.Common.Notification;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.DbManager.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.MasterService.Dependencies;
using PoweredBy.MasterService.Events;
using PoweredBy.MasterService.Utils;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Models;
using PoweredBy.MigrationInterface.NServiceBus;
using System.Threading;
using System.Threading.Tasks;
using mireza.Common;
using PoweredBy.MigrationService.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.CoExistence;
using PoweredBy.Domain.ConfigurationManagment;

namespace PoweredBy.MasterService
{
    /// <summary>
    /// Implements both the master service contract and IRestorable, so the same instance is what
    /// MasterRecovery receives in the constructor and what Dispose, GetState and RestoreState act
    /// on.
    /// </summary>
    public class MasterMigrationService : IMasterMigrationService, IRestorable
    {
        /// <summary>
        /// The logger is named after the namespace rather than the class, so its output is grouped
        /// with the rest of the namespace's logging.
        /// </summary>
        private static readonly NLog.Logger log = LogManager.GetLogger(typeof(MasterMigrationService).Namespace);

        /// <summary>
        /// The lock is static, so it is shared by every instance in the process. At most one
        /// history export can run at a time; a second request is answered with AlreadyRunning
        /// instead of waiting.
        /// </summary>
        private static readonly object lockExportMigrationHistoryFromRedisToSqlite = new object();
        /// <summary>
        /// Items are started in insertion order: ProcessMigrationsFromQueue always takes index 0.
        /// Each item holds the migration data JSON and the configuration id used for lookups.
        /// </summary>
        private readonly List<QueueItem> _migrationQueue = new List<QueueItem>();
        /// <summary>
        /// Guards every read and write of _migrationQueue, including the membership checks in
        /// Start, Stop and StartEnvironmentScan and the export's check for an empty queue.
        /// </summary>
        private readonly object _migrationQueueLock = new object();
        private readonly IMasterServiceDependencies _masterServiceDependencies;
        /// <summary>
        /// This source and the one below are only created in Initialize. Dispose cancels both, so
        /// Dispose relies on Initialize having run first.
        /// </summary>
        private CancellationTokenSource _migrationQueueScanCancellationSource;
        private CancellationTokenSource _notificationCleanupCancellationSource;
        private readonly ServiceBusConfiguration _serviceBusConfiguration;
        private readonly MasterMigrationScanner _migrationScanner;
        private MasterRecovery _masterRecovery;
        /// <summary>
        /// Written by the export task and read without a lock by ProcessMigrationsFromQueue and
        /// CheckExportMigrationHistoryState. Until the first export it holds the enum's default
        /// value.
        /// </summary>
        private ExportMigrationHistoryFromRedisToSqliteState _exportMigrationHistoryFromRedisToSqliteState;
        private readonly IDomainStatisticsSqlDbManager _domainStatisticsSqlDbManager;
        /// <summary>
        /// The order of steps matters: the dependencies, scanner and configuration are assigned
        /// before MasterRecovery receives `this`, so the recovery object sees a usable queue and
        /// settings. Stale per-service notifications and running flags left by a previous process
        /// are reset here.
        /// </summary>
        public MasterMigrationService(
            IMasterServiceDependencies dependencies,
            IDomainStatisticsSqlDbManager domainStatisticsSqlDbManager,
            IOfficeCoExistenceUtils officeCoExistenceUtils)
        {
            // officeCoExistenceUtils is only used in this constructor, to reset co-existence
            // running statuses, and is not kept in a field.
            if (officeCoExistenceUtils == null)
            {
                throw new ArgumentNullException(nameof(officeCoExistenceUtils));
            }
            this._masterServiceDependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            this._domainStatisticsSqlDbManager = domainStatisticsSqlDbManager ?? throw new ArgumentNullException(nameof(domainStatisticsSqlDbManager));
            this._migrationScanner = new MasterMigrationScanner(this._masterServiceDependencies.MigrationBalancer);
            // Each time the scanner stops balancing, a slaves-updated event is published to
            // listeners.
            this._migrationScanner.MigrationBalancingStopped += migrationScanner_MigrationBalancingStopped;
            this._serviceBusConfiguration = ServiceBusConfiguration.GetConfiguration();

            SafeActionUtil.Execute(() =>
            {
                //Cleanup existing per service notifications
                this._masterServiceDependencies.NotificationManager.DeletePerServiceNotifications();
            });

            // MasterPersistStateIntervalMinutes from the service bus configuration sets how often
            // the recovery object works. If creation fails inside SafeActionUtil.Execute,
            // _masterRecovery stays unassigned.
            SafeActionUtil.Execute(() =>
                // initiliase master recovery which saves master state every x minutes
                this._masterRecovery = new MasterRecovery(this, this._masterServiceDependencies, this._serviceBusConfiguration.MasterPersistStateIntervalMinutes));

            // Unlike the neighbouring resets, this call is not wrapped in SafeActionUtil.Execute,
            // so an exception here propagates out of the constructor.
            officeCoExistenceUtils.ResetCoExistenceProcessRunningStatuses();

            SafeActionUtil.Execute(() =>
            {
                // set migration data & slave statuses
                this._masterServiceDependencies.MigrationReadinessRepository.ResetRunningStatuses();
            });
        }

        #region IMasterMigrationService interface
        /// <summary>
        /// Initialize Master
        /// </summary>
        public void Initialize()
        {
            // The balancer is initialised with the service bus configuration first, before the
            // queue scanner that calls CanStartMigration and StartMigration on it begins.
            this._masterServiceDependencies.MigrationBalancer.Initialize(this._serviceBusConfiguration);
            // The returned task is discarded, so Initialize does not wait for the email monitor
            // and does not observe its failures.
            _ = this._masterServiceDependencies.EmailNotificationsMonitor.InitializeAsync();
            InitializeMigrationQueueScanner();
            InitializeNotificationCleaup();

            this._masterServiceDependencies.ScheduleMigrationManager.Init();

            // From here on, each scheduled-migration event either starts the configuration or, if
            // it is already active, notifies the customer.
            this._masterServiceDependencies.MasterEventsManager.OnScheduleMigrationEvent += EventsManager_OnScheduleMigrationEvent;

            // fire-and-forget
            this._migrationScanner.InitializeScanning().NoWaiting();
        }

        /// <summary>
        /// A configuration counts as active when it has an entry in the running migrations whose
        /// state is anything other than None, Stopped, Completed or Error. For example, Queued
        /// counts as active and Completed does not. Exceptions are logged and swallowed, so they
        /// never reach the event's raiser.
        /// </summary>
        private void EventsManager_OnScheduleMigrationEvent(object sender, ScheduleMigrationEventArgs e)
        {
            try
            {
                log.Info("received OnScheduleMigrationEvent for {0}", e.ConfigurationId);

                var migrationStates = GetRunningOverallMigrations();
                var isMigrationRunning = false;
                if (migrationStates.TryGetValue(e.ConfigurationId.ToString(), out var state))
                {
                    isMigrationRunning = state != MigrationProcessState.None
                        && state != MigrationProcessState.Stopped
                        && state != MigrationProcessState.Completed
                        && state != MigrationProcessState.Error;
                }

                if (isMigrationRunning)
                {
                    log.Debug("OnScheduleMigration skipping starting migration as migration is already running, {0}", e.ConfigurationId);
                    var title = "Sync migration could not be started";
                    var message = "Sync migration was already running. Next Sync migration already scheduled next.";
                    this._masterServiceDependencies.NotificationManager
                        .CreateBuilder(e.CustomerId, null, null, null)
                        .Create(
                            NotificationMessage.Create(title),
                            NotificationMessage.Create(message),
                            MetaType.None,
                            NotificationLevel.Information,
                            NotificationType.Info)
                        .Publish();
                }
                else
                {
                    // Start applies its own checks for an already-queued item or a running
                    // environment scan, so it may still decline and return false.
                    Start(new StartMigrationRequest
                    {
                        MigrationId = e.ConfigurationId.ToString()
                    });
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error Remove migration Queue Item");
            }
        }

        /// <summary>
        /// Queues a migration to be started
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool Start(StartMigrationRequest request)
        {
            // Returns true only when the migration was transformed and queued. It returns false
            // when the id is already queued, when the environment-scan service reports it running,
            // or when the transform or queueing throws.
            log.Info($"Start() method in Master Service was called for {request.MigrationId}");

            // return result of adding migration to queue/set migration as Queued
            var result = true;

            // set variables used to determine if migration is Queued
            var isMigrationQueued = false;
            var isMigrationRunning = false;

            // The queue lock is held only for the membership test. Another Start for the same id
            // between this check and the add below could queue it twice.
            lock (this._migrationQueueLock)
            {
                // configurationId keeps Guid.Empty when MigrationId is not a Guid. In that case
                // the scan check is skipped and the migration is not treated as running.
                isMigrationQueued = this._migrationQueue.Any(e => e.GetConfigurationId() == request.MigrationId);
            }

            // check if migration is running
            if (Guid.TryParse(request.MigrationId, out Guid configurationId)
                && this._masterServiceDependencies.EnvironmentScanService.CheckIfRunning(configurationId))
            {
                isMigrationRunning = true;
            }

            // if migration is already Queued, return false
            if (isMigrationQueued)
            {
                // An already-queued id returns false without any notification or state change.
                result = false;
            }
            // otherwise, check if migration is running. If it is, create notification
            // that migration Sync is next and return
            else if (isMigrationRunning)
            {
                // When the environment-scan service reports the configuration running, the user is
                // notified that the next sync is scheduled, and nothing is queued.
                CreateNextSyncScheduledNotification(request, configurationId);
                result = false;
            }
            else
            {
                // if neither, set as PreparingData before creating migration data & passing to migration preprocessor for queuing
                this._masterServiceDependencies.OverallMigrationsState.SetAsPreparingDate(request.MigrationId);

                // TransformOutStartMigrationRequestData has already marked the migration as
                // errored before rethrowing. This catch then sets the error again with the
                // FailedToStartMigration resource text, so that text is what remains.
                try
                {
                    // serialize request data & create migration and add it to queue
                    StartMigrationData migrationData = TransformOutStartMigrationRequestData(request);
                    AddMigrationToQueue(migrationData);
                }
                catch (Exception ex)
                {
                    // update migration to failed with error message
                    this._masterServiceDependencies.OverallMigrationsState.SetAsError(request.MigrationId, Resources.MasterMigrationService_FailedToStartMigration, StopReason.None);
                    log.Error(ex, string.Format(Resources.MasterMigrationService_Start_Error_AtStart___ex___0, ex));
                    result = false;
                }

            }

            return result;
        }

        /// <summary>
        /// The request is transformed only to get the customer, user, project and configuration
        /// name for the notification. A transform failure therefore sets the migration's overall
        /// state to Error, even though it may be running, before the exception is logged here.
        /// </summary>
        private void CreateNextSyncScheduledNotification(StartMigrationRequest migrationRequest, Guid configurationId)
        {
            try
            {
                log.Debug($"CreateNextSyncScheduledNotification() called, {migrationRequest.MigrationId}");

                // serialize request data
                StartMigrationData migrationData = TransformOutStartMigrationRequestData(migrationRequest);

                // The same resource text with the configuration name is used for both the title
                // and the body.
                this._masterServiceDependencies.NotificationManager.CreateBuilder(migrationData.CustomerId, migrationData.UserId, configurationId, migrationData.ProjectId)
                    .Create(
                        NotificationMessage.Create(Resources.MasterMigrationService_Sync_is_already_running__next_Sync_scheduled, migrationData.ConfigurationName),
                        NotificationMessage.Create(Resources.MasterMigrationService_Sync_is_already_running__next_Sync_scheduled, migrationData.ConfigurationName),
                        MetaType.None,
                        NotificationLevel.Information,
                        NotificationType.Info)
                    .Publish();
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error Remove migration Queue Item");
            }
        }

        /// <summary>
        /// This method and the two after it pass straight through to the migration balancer. Their
        /// log lines read item.Id or items.UserIds before the call.
        /// </summary>
        public void RestartMigrateItem(ItemToMigrate item)
        {
            log.Debug($"RestartMigrateItem() for item id: {item.Id}");

            this._masterServiceDependencies.MigrationBalancer.RestartMigrateItem(item);
        }

        public void BulkRestartMigrationItems(BulkRestartMigrationItems items)
        {
            log.Debug($"BulkRestartMigrationItems() for item userIds: {items.UserIds.Count}");

            this._masterServiceDependencies.MigrationBalancer.BulkRestartMigrationItems(items);
        }

        public void StopMigrateItem(ItemToMigrate item)
        {
            log.Debug($"StopMigrateItem() for item id: {item.Id}");

            this._masterServiceDependencies.MigrationBalancer.StopMigrateItem(item);
        }

        /// <summary>
        /// The request is stored as JSON. ProcessMigrationsFromQueue later turns that JSON back
        /// into start data with ConfigurationPreprocessor.TransformOut, when the item is dequeued.
        /// </summary>
        private void AddMigrationToQueue(StartMigrationData e)
        {
            var migrationData = JsonConvert.SerializeObject(e);

            log.Debug($"Adding migrationId to _migrationQueue: {e.ApplicationName}");

            // Computed before this item is added: it counts running entries whose state is not
            // Queued. With MaxCompleteMigrations = 3 and three such entries, the flag is true and
            // the "exceeded daily limit" notification is chosen instead of "waiting for a slave
            // server".
            var isRequestForDesktop = GetRunningOverallMigrations().Count(state => state.Value != MigrationProcessState.Queued) >= _serviceBusConfiguration.MaxCompleteMigrations;

            lock (this._migrationQueueLock)
            {
                this._migrationQueue.Add(new QueueItem(migrationData, e.ApplicationName));
                log.Debug($"After adding {e.ApplicationName} to queue, _migrationQueue.Count: {this._migrationQueue.Count}");
            }
            // The state moves from PreparingData, set in Start, to queueing only after the item is
            // in the list.
            this._masterServiceDependencies.OverallMigrationsState.SetAsQueueing(e.ApplicationName);

            // The notification is the last step, after queueing and the state change, and runs
            // through SafeActionUtil.Execute like the other side steps here.
            SafeActionUtil.Execute(() => CreateMigrationPaused(e, isRequestForDesktop));
        }

        /// <summary>
        /// Only requests with IsRequestForDesktop false produce a notification. The
        /// isRequestForDesktop parameter is the capacity flag from AddMigrationToQueue and is
        /// unrelated to the request's property of the same name.
        /// </summary>
        private void CreateMigrationPaused(StartMigrationData request, bool isRequestForDesktop)
        {
            if (!request.IsRequestForDesktop)
            {
                // ApplicationName carries the configuration id as a string. It is parsed with
                // Guid.Parse, which throws if the string is not a Guid.
                var configurationId = Guid.Parse(request.ApplicationName);
                var configuration = _masterServiceDependencies.ConfigurationRepository.GetById(configurationId);
                var projectName = configuration.Name;
                if (isRequestForDesktop)
                {
                    this._masterServiceDependencies.NotificationManager.CreateBuilder(request.CustomerId, request.UserId, configurationId, configuration.ProjectId)
                        .Create(
                            NotificationMessage.Create(Resources.MasterMigrationService_Migration_Exceeded_Daily_Limit, projectName),
                            NotificationMessage.Create(Resources.MasterMigrationService_Migration_LabelText, projectName, DateTime.UtcNow),
                            MetaType.None,
                            NotificationLevel.Information,
                            NotificationType.Warning)
                        .Publish();
                }
                else
                {
                    // CheckUsersOnly requests get the user-mapping wording; other requests get the
                    // migration-processing wording.
                    var title = request.CheckUsersOnly ? Resources.MasterMigrationService_User_Mapping_processing_paused : Resources.MasterMigrationService_Migration_processing_paused;
                    var message = request.CheckUsersOnly ? Resources.MasterMigrationService_Waiting_for_available_slave_server_for_user_mapping : Resources.MasterMigrationService_Waiting_for_available_slave_server;
                    this._masterServiceDependencies.NotificationManager.CreateBuilder(request.CustomerId, request.UserId, configurationId, configuration.ProjectId)
                        .Create(
                            NotificationMessage.Create(title),
                            NotificationMessage.Create(message, projectName),
                            MetaType.Standard,
                            NotificationLevel.Information,
                            NotificationType.Warning)
                        .Publish();
                }
            }
        }

        // method for stopping a migration while it is running
        public void Stop(string migrationId)
        {
            // A queued migration is removed and marked Stopped locally. Anything else goes to the
            // balancer as a user-initiated stop.
            log.Info($"Stop({migrationId}) called");
            QueueItem queueItem;
            lock (this._migrationQueueLock)
            {
                // The lookup uses the queue lock, but removal happens later under a separate lock
                // acquisition in RemoveMigrationFromQueueAndSetAsStopped.
                queueItem = _migrationQueue.FirstOrDefault(e => e.GetConfigurationId() == migrationId);
            }

            // if migration exists in queue, remove it and update its OverallState to stopped

            if (!string.IsNullOrEmpty(queueItem.GetConfigurationId()))
            {
                log.Debug($"Migration id {migrationId} found in _migrationQueue, removing");

                RemoveMigrationFromQueueAndSetAsStopped(migrationId, queueItem);
            }
            // if it doesn't exist, it's either stopped in list (can't be stopped) or in migratingList
            else
            {
                log.Debug($"Migration id {migrationId} not found in _migrationQueue, calling migration balancer StopMigration()");

                // call migrationBalancer.StopMigration() & pass StopReason - user initiated
                this._masterServiceDependencies.MigrationBalancer.StopMigration(migrationId, StopReason.UserInitiated);
            }
        }

        /// <summary>
        /// Get Migration State
        /// </summary>
        /// <returns></returns>
        public MigrationProcessState GetMigrationProcessState(string applicationName)
        {
            // Reads straight from the shared overall-migrations state; nothing here looks at the
            // queue.
            var migrationState = this._masterServiceDependencies.OverallMigrationsState.GetState(applicationName);
            log.Debug($"GetMigrationProcessState() called for {applicationName}, returning MigrationProcessState - {migrationState}");
            return migrationState;
        }

        /// <summary>
        /// Get the active slaves
        /// </summary>
        /// <returns></returns>
        public List<ActiveSecondaryServiceData> GetConnectedServers()
        {
            log.Debug("GetConnectedServers() called");
            // Connected slave data comes from the scanner built in the constructor, not from the
            // balancer directly.
            return this._migrationScanner.GetConnectedSlavesData();
        }

        /// <summary>
        /// Get the running migrations
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, MigrationProcessState> GetRunningOverallMigrations()
        {
            // Start, AddMigrationToQueue, the schedule handler and StartEnvironmentScan all decide
            // queue or busy status from this dictionary, which is keyed by configuration id
            // string.
            return this._masterServiceDependencies.OverallMigrationsState.GetRunningMigrations();
        }

        /// <summary>
        /// Returns before the database exists. When the configuration is found and DatabaseExists
        /// is false, creation starts on a thread-pool task that is not awaited, so the caller sees
        /// neither its completion nor its errors.
        /// </summary>
        public void CreateDatabase(Guid configurationId, Guid customerId, bool isRequestForDesktop = false)
        {
            log.Info("CreateDatabase called for configurationId {0}", configurationId);
            SafeActionUtil.Execute(() =>
            {
                var configuration = this._masterServiceDependencies.ConfigurationRepository.GetById(configurationId);
                if (configuration == null)
                {
                    log.Warn("configuration not found for configurationId {0}", configurationId);
                    return;
                }

                var config = ConfigurationUtils.DeserializeConfiguration(configuration.Configuration, configuration.Id, false);
                // The application name is forced to the configuration id string before the
                // existence check, so both the check and the creation use that name.
                config.ApplicationName = configurationId.ToString();

                if (!DatabaseCreator.DatabaseExists(config))
                {
                    Task.Run(() => MigrationDatabaseHelper.CreateDatabase(
                        this._masterServiceDependencies.StorageLocationManager,
                        this._domainStatisticsSqlDbManager,
                        config,
                        customerId,
                        isRequestForDesktop));
                }
            });
        }


        /// <summary>
        /// Save Oauth cache to File database
        /// </summary>
        /// <returns></returns>
        public void OAuth2Save(Guid customerId, Guid configurationId, string adminEmail, string json)
        {
            // The same preparation runs in the two methods below: load the configuration, warn and
            // stop if it is missing, deserialize it, switch it to the hybrid database with the
            // master's SQL connection string, and name it by id. Only the token type and the
            // helper differ. customerId is only part of the signature here.
            log.Info("OAuth2Save called for configurationId {0}", configurationId);
            SafeActionUtil.Execute(() =>
            {
                var configuration = this._masterServiceDependencies.ConfigurationRepository
                    .GetById(configurationId);
                if (configuration == null)
                {
                    log.Warn("configuration not found for configurationId {0}", configurationId);
                    return;
                }
                var config = ConfigurationUtils.DeserializeConfiguration(configuration.Configuration, configuration.Id, false);
                config.UseHybridDb = true;
                config.SqlConnectionString = this._masterServiceDependencies.ConnectionFactory.ConnectionString;
                config.ApplicationName = configuration.Id.ToString();

                // The JSON is parsed into a BoxOAuthCache, with a fresh instance passed alongside
                // it. The save then runs on an unawaited task.
                var cache = mireza.Common.JsonUtil.JsonDeserialize<BoxOAuthCache>(json, new BoxOAuthCache());
                Task.Run(() => BoxTokenHelper.OAuth2TokenSave(config, adminEmail, cache));
            });
        }

        /// <summary>
        /// Save Oauth cache to File database
        /// </summary>
        /// <returns></returns>
        public void MicrosoftGraphTokenOAuth2Save(Guid customerId, Guid configurationId, string tokenIdentifier, string json)
        {
            log.Info("MicrosoftGraphTokenOAuth2Save called for configurationId {0}", configurationId);
            SafeActionUtil.Execute(() =>
            {
                var configuration = this._masterServiceDependencies.ConfigurationRepository
                    .GetById(configurationId);
                if (configuration == null)
                {
                    log.Warn("configuration not found for configurationId {0}", configurationId);
                    return;
                }
                var config = ConfigurationUtils.DeserializeConfiguration(configuration.Configuration, configuration.Id, false);
                config.UseHybridDb = true;
                config.SqlConnectionString = this._masterServiceDependencies.ConnectionFactory.ConnectionString;
                config.ApplicationName = configuration.Id.ToString();

                // The Microsoft Graph token is saved under tokenIdentifier on a separate unawaited
                // task, so this method returns before the save finishes.
                var cache = mireza.Common.JsonUtil.JsonDeserialize<MicrosoftGraphToken>(json, new MicrosoftGraphToken());
                Task.Run(() => MicrosoftGraphTokenHelper.OAuth2TokenSave(config, tokenIdentifier, cache));
            });
        }

        /// <summary>
        /// Save DeviceFlow data to FileBasedConfgiuration database.
        /// </summary>
        /// <param name="configurationId">The Id of the configuration</param>
        /// <param name="json">The OauthToken previously created by using DeviceFlow</param>
        public void MicrosoftGraphDeviceFlowDataSave(Guid configurationId, string json)
        {
            // Device-flow data goes through the same configuration preparation as the token saves,
            // and then to MicrosoftGraphDeviceFlowOAuthHelper.DeviceCodeSave on an unawaited task.
            log.Info("MicrosoftGraphDeviceFlowDataSave called for configurationId {0}", configurationId);
            SafeActionUtil.Execute(() =>
            {
                var configuration = _masterServiceDependencies.ConfigurationRepository
                    .GetById(configurationId);
                if (configuration == null)
                {
                    log.Warn("configuration not found for configurationId {0}", configurationId);
                    return;
                }
                var config = ConfigurationUtils.DeserializeConfiguration(configuration.Configuration, configuration.Id, false);
                config.UseHybridDb = true;
                config.SqlConnectionString = _masterServiceDependencies.ConnectionFactory.ConnectionString;
                config.ApplicationName = configuration.Id.ToString();

                var cache = mireza.Common.JsonUtil.JsonDeserialize<MicrosoftGraphDeviceFlowOAuthCache>(json, new MicrosoftGraphDeviceFlowOAuthCache());
                Task.Run(() => MicrosoftGraphDeviceFlowOAuthHelper.DeviceCodeSave(config, cache));
            });
        }

        /// <summary>
        /// Scheduling goes entirely to ScheduleMigrationManager. The migration later starts through
        /// the schedule event handled in EventsManager_OnScheduleMigrationEvent.
        /// </summary>
        public void ScheduleMigration(Guid configurationId)
        {
            log.Info("ScheduleMigration called for configurationId {0}", configurationId);
            this._masterServiceDependencies.ScheduleMigrationManager.Schedule(configurationId);
        }

        public void CancelScheduleMigation(ScheduleType scheduleType, Guid configurationId)
        {
            log.Info("CancelScheduleMigation called for configurationId {0}", configurationId);
            this._masterServiceDependencies.ScheduleMigrationManager.Cancel(scheduleType, configurationId);
        }

        public void GenerateReportProcessingMigration(Guid configurationId, string migrationItemId)
        {
            log.Info("GenerateReport called for configurationId {0}", configurationId);

            // A null or empty item id asks for a summary report; any other id asks for a detailed
            // report of that item.
            var reportType = string.IsNullOrEmpty(migrationItemId) ? ReportType.MigrationSummary : ReportType.MigrationDetailed;
            this._masterServiceDependencies.ReportManager.GenerateReport(configurationId, migrationItemId, reportType);
        }

        /// <summary>
        /// Returns at once; the work runs on a thread-pool task. Monitor.TryEnter does not block,
        /// so if another export holds the static lock, AlreadyRunning is published and nothing else
        /// happens.
        /// </summary>
        public void ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryCommand command)
        {
            var cmd = command;
            Task.Run(() =>
            {
                if (System.Threading.Monitor.TryEnter(lockExportMigrationHistoryFromRedisToSqlite))
                {
                    try
                    {
                        // The check and the switch to Running happen under the queue lock, so no
                        // item can be queued between the empty-queue test and the state change. An
                        // export with queued items or running migrations is refused with Cancel.
                        lock (this._migrationQueueLock)
                        {
                            bool migrationHasRunning = this._masterServiceDependencies.OverallMigrationsState.GetRunningMigrations().Count > 0;
                            if (this._migrationQueue.Count > 0 || migrationHasRunning)
                            {
                                this._exportMigrationHistoryFromRedisToSqliteState = ExportMigrationHistoryFromRedisToSqliteState.Cancel;
                                // Returning from inside the try still runs the finally block:
                                // Cancel is published and the static lock is released.
                                return;
                            }
                            this._exportMigrationHistoryFromRedisToSqliteState = ExportMigrationHistoryFromRedisToSqliteState.Running;
                        }
                        // While the state is Running, ProcessMigrationsFromQueue returns without
                        // starting queued items.
                        this._masterServiceDependencies.MigrationHistoryAllocator.ExportMigrationHistoryFromRedisToSqlite(cmd.ProjectId, cmd.ImportDomain, cmd.IdItems);
                        this._exportMigrationHistoryFromRedisToSqliteState = ExportMigrationHistoryFromRedisToSqliteState.Completed;
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, "ExportMigrationHistoryFromRedisToSqlite");
                        this._exportMigrationHistoryFromRedisToSqliteState = ExportMigrationHistoryFromRedisToSqliteState.Error;
                    }
                    finally
                    {
                        // A customer notification is only attempted when a customer id was
                        // supplied. The completion event is published every time, with the final
                        // state.
                        if (cmd.CustomerId.HasValue)
                        {
                            this.NotifyExportMigrationHistoryFromRedisToSqliteCompleted(cmd.CustomerId.GetValueOrDefault(), this._exportMigrationHistoryFromRedisToSqliteState);
                        }
                        this.PublishExportRedisMigrationHistoryCompleted(this._exportMigrationHistoryFromRedisToSqliteState);
                        // The static lock is released last, after both notifications, so a new
                        // export cannot start while this one is still reporting.
                        System.Threading.Monitor.Exit(lockExportMigrationHistoryFromRedisToSqlite);
                    }
                }
                else
                {
                    this.PublishExportRedisMigrationHistoryCompleted(ExportMigrationHistoryFromRedisToSqliteState.AlreadyRunning);
                }
            });
        }

        public ExportMigrationHistoryFromRedisToSqliteState CheckExportMigrationHistoryState()
        {
            // Returns the state last written by an export, or the enum's default if no export has
            // run. Running the read on another task does not synchronise it with the exporting
            // task.
            return Task.Run(() => this._exportMigrationHistoryFromRedisToSqliteState).Result;
        }

        private void PublishExportRedisMigrationHistoryCompleted(ExportMigrationHistoryFromRedisToSqliteState e)
        {
            this._masterServiceDependencies.EventsPublisher.PublishExportRedisMigrationHistoryCompleted(e);
        }

        /// <summary>
        /// Only Completed and Error produce a customer notification; Cancel and the other states
        /// publish nothing here. Failures are logged and do not reach the export's finally block.
        /// </summary>
        private void NotifyExportMigrationHistoryFromRedisToSqliteCompleted(Guid customerId, ExportMigrationHistoryFromRedisToSqliteState e)
        {
            try
            {
                if (e == ExportMigrationHistoryFromRedisToSqliteState.Completed)
                {
                    this._masterServiceDependencies.NotificationManager
                        .CreateBuilder(customerId, null, null, null)
                        .Create(
                        NotificationMessage.Create(Resources.MasterMigrationService_ExportMigrationHistory),
                        NotificationMessage.Create(Resources.MasterMigrationService_ExportMigrationHistoryFinishSuccess),
                        MetaType.None, NotificationLevel.Information, NotificationType.Info)
                        .Publish();
                }
                else
                if (e == ExportMigrationHistoryFromRedisToSqliteState.Error)
                {
                    this._masterServiceDependencies.NotificationManager.CreateBuilder(customerId, null, null, null)
                        .Create(
                        NotificationMessage.Create(Resources.MasterMigrationService_ExportMigrationHistory),
                        NotificationMessage.Create(Resources.MasterMigrationService_ExportMigrationHistoryFinishError),
                        MetaType.None, NotificationLevel.Information, NotificationType.Error)
                        .Publish();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error NotifyExportMigrationHistoryFromRedisToSqliteCompleted");
            }
        }

        #endregion

        #region IMasterMigrationEvents interface

        public MigrationStateInfo GetMigrationProcessStateInfo(string applicationName)
        {
            log.Debug("GetMigrationProcessStateInfo called");
            // Reads the state info from the overall-migrations state only, without the balancer's
            // volume data that the extended variant adds.
            return this._masterServiceDependencies.OverallMigrationsState.GetStateInfo(applicationName);
        }

        #endregion

        #region IRestorable interface
        /// <summary>
        /// Cancelling both sources ends the waits in the queue-scan and cleanup loops, so they
        /// stop. isShutdown is not read here.
        /// </summary>
        public void Dispose(bool isShutdown)
        {
            this._migrationQueueScanCancellationSource.Cancel();
            this._notificationCleanupCancellationSource.Cancel();

            SafeActionUtil.Execute(() =>
            {
                log.Warn("Master is being disposed. The running migrations are set as error.");
                // set the running migrations as error.
                this._masterServiceDependencies.OverallMigrationsState.GetRunningMigrations().Keys.ToList().ForEach(configurationId =>
                {
                    this._masterServiceDependencies.OverallMigrationsState.SetAsError(configurationId, "Service stopped", StopReason.None);
                });
            });

            this._migrationScanner.Dispose();

            // The balancer is disposed only when its runtime type implements IDisposable.
            if (this._masterServiceDependencies.MigrationBalancer is IDisposable migrationBalancer)
            {
                migrationBalancer.Dispose();
            }

            // The recovery object is disposed last, after the queue scanner has been cancelled and
            // the running migrations have been marked as errors.
            this._masterRecovery.Dispose();
        }

        public string GetState()
        {
            try
            {
                lock (this._migrationQueueLock)
                {
                    // Only configuration ids are saved, for example a queue of two items becomes a
                    // JSON array of two id strings. On failure an empty string is returned instead
                    // of throwing.
                    return JsonConvert.SerializeObject(this._migrationQueue.Select(e => e.GetConfigurationId()).ToList());
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "GetState() failed");
                return string.Empty;
            }
        }

        /// <summary>
        /// Queued items are rebuilt in the saved order from the repository's stored migration data,
        /// using TransformDataOut. The saved JSON is not used for this. Any exception is logged and
        /// stops the restore; items added before the failure stay queued.
        /// </summary>
        public void RestoreState(string state)
        {
            try
            {
                var migrationQueue = JsonConvert.DeserializeObject<List<string>>(state);
                lock (this._migrationQueueLock)
                {
                    foreach (var applicationName in migrationQueue)
                    {
                        var getNewMigrationData = PoweredBy.Domain.ConfigurationManagment.ConfigurationPreprocessor.TransformDataOut(this._masterServiceDependencies.MigrationProcessInternalRepository.Get(applicationName).MigrationData, applicationName);
                        this._migrationQueue.Add(new QueueItem(getNewMigrationData, applicationName));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "RestoreState() failed");
            }
        }
        #endregion

        #region Private Methods

        // transforms request & returns StartMigrationData
        private StartMigrationData TransformOutStartMigrationRequestData(StartMigrationRequest request)
        {
            log.Debug("TransformOutStartMigrationRequestData called with MigrationId: {0}", request.MigrationId);

            // return data using deserialized configuration from new configuration service
            try
            {
                // The repository record for the id supplies MigrationData, which
                // ConfigurationPreprocessor.TransformOut turns into the start data.
                StartMigrationData startMigrationData = PoweredBy.Domain.ConfigurationManagment.ConfigurationPreprocessor.TransformOut(this._masterServiceDependencies.MigrationProcessInternalRepository.Get(request.MigrationId).MigrationData, request.MigrationId);
                log.Debug($"TransformOutStartMigrationRequestData returned for migrationId {request.MigrationId}");
                return startMigrationData;
            }
            catch (Exception ex)
            {
                log.Error(ex, "TransformOutStartMigrationRequestData failed for migrationId {0}, exception: {1}", request.MigrationId, ex.Message);
                // The migration is marked as errored before the exception is rethrown, so every
                // caller's own catch runs after this state is already recorded.
                this._masterServiceDependencies.OverallMigrationsState.SetAsError(request.MigrationId, $"TransformOutStartMigrationRequestData failed for {request.MigrationId}", StopReason.None);
                throw;
            }
        }

        #endregion


        /// <summary>
        /// The first queue pass runs immediately, and each following pass waits
        /// MigrationQueueScanInterval after the previous one finishes. Cancelling the source makes
        /// Task.Delay throw, which ends the loop. That exception stays inside the discarded task.
        /// </summary>
        private void InitializeMigrationQueueScanner()
        {
            // Cancellation token source to stop scanning, if required
            this._migrationQueueScanCancellationSource = new CancellationTokenSource();

            // Launch scanner task within new thread using Task object
            _ = Task.Factory.StartNew(async () =>
            {
                while (!this._migrationQueueScanCancellationSource.IsCancellationRequested)
                {
                    this.ProcessMigrationsFromQueue();

                    await Task.Delay(this._serviceBusConfiguration.MigrationQueueScanInterval,
                        this._migrationQueueScanCancellationSource.Token);
                }
            }, TaskCreationOptions.LongRunning);
        }

        private void InitializeNotificationCleaup()
        {
            this._notificationCleanupCancellationSource = new CancellationTokenSource();

            // The configured interval in minutes becomes milliseconds for Task.Delay; for example
            // 30 minutes becomes 1,800,000. A cleanup runs immediately, then once after each wait.
            int notificationCleaupInterval = (int)TimeSpan
                .FromMinutes(NotificationConfiguration.GetConfiguration().NotificationCleanupInterval)
                .TotalMilliseconds;

            _ = Task.Factory.StartNew(async () =>
            {
                while (!this._notificationCleanupCancellationSource.IsCancellationRequested)
                {
                    this._masterServiceDependencies.NotificationManager.CleanupOutDateNotifications();
                    await Task.Delay(notificationCleaupInterval,
                        this._notificationCleanupCancellationSource.Token);
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Starts queued items in order for as long as the balancer accepts more under
        /// MaxCompleteMigrations. Any exception is logged here, so the scanner loop keeps running.
        /// </summary>
        private void ProcessMigrationsFromQueue()
        {
            try
            {
                while (this._migrationQueue.Count > 0 && this._masterServiceDependencies.MigrationBalancer.CanStartMigration(this._serviceBusConfiguration.MaxCompleteMigrations))
                {
                    // Queued items are left in place while a history export is running and are
                    // picked up on a later scan.
                    if (this._exportMigrationHistoryFromRedisToSqliteState == ExportMigrationHistoryFromRedisToSqliteState.Running)
                    {
                        log.Debug("ProcessMigrationsFromQueue Cancel because ExportMigrationHistoryFromRedisToSqliteState.Running");
                        return;
                    }
                    log.Debug("Starting Process migration from queue() called");

                    // This takes _migrationQueueLock, the same lock Start, Stop, GetState and
                    // RestoreState use.
                    lock (this._migrationQueueLock)
                    {
                        var queueItem = this._migrationQueue[0];
                        // The transform runs before the inner try. If it throws, the outer catch
                        // logs it and the item stays at the head of the queue.
                        var requestData = PoweredBy.Domain.ConfigurationManagment.ConfigurationPreprocessor.TransformOut(queueItem.GetMigrationData(), queueItem.GetConfigurationId());
                        try
                        {
                            // The item is removed before the balancer call. The finally block
                            // removes it again, so a failed start does not leave it queued.
                            this._migrationQueue.Remove(queueItem);

                            log.Debug($"MasterMigrationService.ProcessMigrationsFromQueue() calls migrationBalancer.StartMigration() for {requestData.ApplicationName}");
                            this._masterServiceDependencies.MigrationBalancer.StartMigration(requestData);
                        }
                        catch (Exception ex)
                        {
                            // A failed start marks the migration as errored with
                            // FailedToStartMigration. The loop then goes on to the next item.
                            log.Error(ex, $"exception: {ex.Message}");

                            // update migration to failed with error message
                            SafeActionUtil.Execute(() => this._masterServiceDependencies.OverallMigrationsState
                                .SetAsError(requestData.ApplicationName, Resources.MasterMigrationService_FailedToStartMigration, StopReason.None));
                        }
                        finally
                        {
                            this._migrationQueue.Remove(queueItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, $"Process migration from queue() failed, exception: {ex.Message}");
            }
        }

        /// <summary>
        /// The removal is under the queue lock, but the Stopped state is set after the lock is
        /// released.
        /// </summary>
        private void RemoveMigrationFromQueueAndSetAsStopped(string applicationName, QueueItem queueItem)
        {
            lock (this._migrationQueueLock)
            {
                this._migrationQueue.Remove(queueItem);
            }

            // update migration process state in overall migrations state
            this._masterServiceDependencies.OverallMigrationsState.SetAsStopped(applicationName);
        }

        #region event methods
        private void migrationScanner_MigrationBalancingStopped(object sender, EventArgs e)
        {
            // Listeners are told the slave list may have changed whenever the scanner stops
            // balancing.
            this._masterServiceDependencies.EventsPublisher.PublishSlavesUpdated();
        }
        public MigrationStateInfoExtended GetMigrationProcessStateInfoExtended(string applicationName)
        {
            log.Trace("GetMigrationProcessStateInfoExtended called for {0}", applicationName);
            // The extended info combines the shared state info with the balancer's volume-cap
            // state for the same application name.
            return new MigrationStateInfoExtended
            {
                MigrationStateInfo = this._masterServiceDependencies.OverallMigrationsState.GetStateInfo(applicationName),
                VolumeCapState = this._masterServiceDependencies.MigrationBalancer.GetVolumeState(applicationName)
            };
        }

        #region Environment Scan
        /// <summary>
        /// A scan is refused while the configuration is queued or has any entry in the running
        /// migrations. Refusals, empty item lists and failures each publish a Completed scan
        /// status, so a waiting caller always sees an end state.
        /// </summary>
        public void StartEnvironmentScan(MelveVia.Grpc.Common.Models.EnvironmentScanRequest request)
        {
            try
            {
                var isMigrationQueued = false;

                lock (this._migrationQueueLock)
                {
                    isMigrationQueued = this._migrationQueue.Any(e => e.GetConfigurationId() == request.ConfigurationId.ToString());
                    if (isMigrationQueued)
                    {
                        log.Debug($"StartEnvironmentScan() environment router scan, migration {request.ConfigurationId} is queued");
                    }
                }
                if (!isMigrationQueued)
                {
                    var migrationStates = GetRunningOverallMigrations();
                    // Any entry counts here, whatever its state, unlike the state filter in the
                    // schedule handler.
                    isMigrationQueued = migrationStates.ContainsKey(request.ConfigurationId.ToString());
                    if (isMigrationQueued)
                    {
                        log.Debug("StartEnvironmentScan() environment router scan, migration {0} is running", request.ConfigurationId);
                    }
                }

                if (isMigrationQueued)
                {
                    this._masterServiceDependencies.NotificationManager
                        .CreateBuilder(request.CustomerId, request.UserId, request.ConfigurationId, null)
                        .Create(
                        NotificationMessage.Create(Resources.MasterMigrationService_ReportCreation_NotCreated_Title, request.Options.ReportType.GetDescription()),
                        NotificationMessage.Create(Resources.MasterMigrationService_ReportCreation_NotAvailable_Title),
                        MetaType.None,
                        NotificationLevel.Information,
                        NotificationType.Info)
                        .Publish();

                    // notify
                    this._masterServiceDependencies.EnvironmentScanService.PublishScanStateChangedEvent(
                        request.ConfigurationId, EnvironmentScannerStatus.Completed);
                }
                else
                {

                    // prepare
                    request.Options.ItemsToScan = new List<ItemToScan>();
                    // The caller's request object is changed in place: its item list is replaced
                    // and its output folder is set to the configuration's environment-scan report
                    // folder.
                    request.Options.OutputFolderPath =
                        this._masterServiceDependencies.StorageLocationManager.GetEnvironmentScanReportFolder(request.CustomerId,
                            request.ConfigurationId.ToString());


                    // With ScanType None every item of the configuration is taken; otherwise only
                    // items with Migrate set. The query is lazy and runs at the ToList below.
                    var items = this._masterServiceDependencies.MigrationItemRepository
                        .GetByConfigurationId(request.ConfigurationId)
                        .Where(migrationItem =>
                            request.Options.ScanType == EnvironmentScanType.None ||
                            migrationItem.Migrate);

                    // A trial scan takes only the first two matching items.
                    var scanItems = request.Options.IsTrial
                        ? items.Take(2).ToList()
                        : items.ToList();

                    EnvironmentScanReportType reportType = request
                        .Options.ReportType;

                    foreach (var scanItem in scanItems)
                    {
                        // get iem
                        // check type
                        // check email format
                        // set folder
                        string exportName = scanItem.ExportName;
                        string folder = scanItem.DocumentsPath;

                        switch (reportType)
                        {
                            case EnvironmentScanReportType.Mail:
                                // For mail reports, export names that are not valid emails get the
                                // export domain appended, except for public-folder users. For
                                // example, "user1" with ExportDomainName D becomes "user1@D".
                                if (scanItem.ExportType != UserType.PublicFolder &&
                                                        !exportName.IsValidEmail())
                                {
                                    exportName = string.Format("{0}@{1}",
                                        exportName,
                                        request.ExportDomainName);
                                }

                                break;
                            case EnvironmentScanReportType.OneDrive:
                                // OneDrive reports qualify every non-email export name, with no
                                // user-type exception.
                                if (!exportName.IsValidEmail())
                                {
                                    exportName = string.Format("{0}@{1}",
                                        exportName,
                                        request.ExportDomainName);
                                }

                                break;
                        }

                        // Defaults apply only when the item has no documents path: "inbox" for
                        // mail, empty for public folders, and "/" for OneDrive, Box and Google
                        // Drive. Other report types keep the empty folder.
                        if (string.IsNullOrEmpty(folder))
                        {
                            switch (reportType)
                            {
                                case EnvironmentScanReportType.Mail:
                                    folder = "inbox";
                                    break;
                                case EnvironmentScanReportType.PublicFolder:
                                    folder = string.Empty;
                                    break;
                                case EnvironmentScanReportType.OneDrive:
                                case EnvironmentScanReportType.BoxFolders:
                                case EnvironmentScanReportType.BoxFoldersSharedLink:
                                case EnvironmentScanReportType.GoogleDrive:
                                    folder = "/";
                                    break;
                            }
                        }

                        // An item is scanned if this is a mail scan, if the report is for public
                        // folders, or if it ended up with a folder. Otherwise it is skipped, for
                        // example an item of another report type with no documents path.
                        if (request.Options.IsMailScan ||
                            reportType == EnvironmentScanReportType.PublicFolder ||
                            !string.IsNullOrEmpty(folder))
                        {
                            var itemToScan = new ItemToScan
                            {
                                ExportUserName = exportName,
                                ImportUserName = scanItem.ImportName,
                                Folder = folder,
                                ImportType = scanItem.ImportType.ToString(),
                                ExportType = scanItem.ExportType.ToString(),
                                ArchivePath = scanItem.ArchivePath,
                                Password = scanItem.Password,

                                ScanEmails = scanItem.Mail,
                                ScanCalendar = scanItem.Calendar,
                                ScanTasks = scanItem.Tasks,
                                ScanContacts = scanItem.Contacts,
                                ScanNotes = scanItem.Notes
                            };
                            request.Options.ItemsToScan.Add(itemToScan);
                        }
                    }

                    // When filtering leaves nothing, the scan is not started. The user gets an
                    // informational notice, and the status is still published as Completed.
                    if (!request.Options.ItemsToScan.HasAny())
                    {
                        log.Warn("StartEnvironmentScan() No Items To Scan in Configuration");
                        this._masterServiceDependencies.NotificationManager
                            .CreateBuilder(request.CustomerId, request.UserId, request.ConfigurationId, null)
                            .Create(
                            NotificationMessage.Create(Resources.MasterMigrationService_ReportCreation_NoItemsToScan_Title, reportType.GetDescription()),
                            NotificationMessage.Create(Resources.MasterMigrationService_ReportCreation_NoItemsToScan_Title, reportType.GetDescription()),
                            MetaType.None, NotificationLevel.Information,
                            NotificationType.Info)
                            .Publish();

                        // notify
                        this._masterServiceDependencies.EnvironmentScanService.PublishScanStateChangedEvent(
                            request.ConfigurationId, EnvironmentScannerStatus.Completed);
                    }
                    else
                    {
                        // The scan is started without awaiting its result, so this method returns
                        // while the scan service runs it.
                        this._masterServiceDependencies.EnvironmentScanService.StartScanAsync(request);
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch sends an error notification and a Completed status. It reads request
                // fields again, so these calls need the request and its Options.
                log.Error(ex, "StartEnvironmentScan failed");
                this._masterServiceDependencies.NotificationManager
                    .CreateBuilder(request.CustomerId, request.UserId, request.ConfigurationId, null)
                    .Create(
                    NotificationMessage.Create(Resources.MasterMigrationService_ReportCreation_NotCreated_Title, request.Options.ReportType.GetDescription()),
                    NotificationMessage.Create(Resources.MasterMigrationService_ReportCreation_NotCreated_Title, request.Options.ReportType.GetDescription()),
                    MetaType.None, NotificationLevel.Information, NotificationType.Error)
                    .Publish();

                // notify
                this._masterServiceDependencies.EnvironmentScanService.PublishScanStateChangedEvent(
                    request.ConfigurationId, EnvironmentScannerStatus.Completed);
            }
        }


        public void StopEnvironmentScan(Guid configurationId)
        {
            // Stopping is passed straight to the environment-scan service for this configuration;
            // the queue and migration states are not touched.
            this._masterServiceDependencies.EnvironmentScanService.StopScan(configurationId);
        }

        public EnvironmentMigrationScanStatusModel GetEnvironmentScanStatus()
        {
            // Returns the environment-scan service's overall status as it is.
            return this._masterServiceDependencies.EnvironmentScanService.GetStatus();
        }

        #endregion
        #endregion
    }
}
