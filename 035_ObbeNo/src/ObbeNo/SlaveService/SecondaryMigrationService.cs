/*
 * Runs this machine's side of migrations by keeping one CloudTraceSyncService worker per migration
 * id in processWorkers. A worker is created when the first item of its migration arrives and is
 * removed when the migration is stopped, completed or disposed. Item starts run on their own
 * thread: under the write lock, stored migration data becomes a Configuration, process controller
 * and statistics synchronizer, then the item goes to the controller. Removing a worker stops its
 * sync and, for centralised logging, uses the watcher settings saved at start to send trace files
 * to cloud storage. A synchronization failure blocks new starts for ten minutes and stops every
 * worker.
 */
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Common.Configs;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.TotalStats;
using mireza.Migration.MigrationProcess.Controllers;
using mireza.Migration.MigrationProcess.Interfaces;
using Microsoft.Extensions.Options;
using MoreLinq;
using Newtonsoft.Json;
using NLog;
using NLog.Config;
using PoweredBy.Common.Models;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Models;
using PoweredBy.MigrationService.Common;
using PoweredBy.MigrationService.Common.Dependencies;
using PoweredBy.MigrationService.Common.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ServiceConfig = PoweredBy.MigrationInterface.Grpc.ServiceConfig;

namespace PoweredBy.SlaveService
{
    /// <summary>
    /// Secondary Migration Service.
    /// </summary>
    public class SecondaryMigrationService : ISecondaryMigrationService, ISecondaryService
    {
        #region Members
        /// <summary>
        /// Interval of the temporary stop, in minutes.
        /// </summary>
        private const int FileSeparationTransferAndDeletionIntervalInMinutes = 10;

        /// <summary>
        /// Count of files to keep in the configuration folder.
        /// </summary>
        private const int FilesCountToKeepInFolder = 5;

        /// <summary>
        /// The reader writer lock.
        /// </summary>
        private readonly ReaderWriterLockSlim readerWriterLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// The migration process internal repository.
        /// </summary>
        private readonly IMigrationProcessInternalRepository migrationProcessInternalRepository;

        /// <summary>
        /// The common dependencies.
        /// </summary>
        private readonly ICommonDependencies commonDependencies;

        /// <summary>
        /// Интерфейс для выполнения операций с политикой повторения.
        /// </summary>
        private readonly IRetryExecuter retryExecuter;

        /// <summary>
        /// The events publisher.
        /// </summary>
        private readonly IEventsPublisher eventsPublisher;

        /// <summary>
        /// The configuration file manager.
        /// </summary>
        private readonly IConfigurationFilesManager configurationFileManager;
        /// <summary>
        /// The configuration repository.
        /// </summary>
        private readonly IConfigurationRepository configurationRepository;
        /// <summary>
        /// The cloud storage files dispatcher.
        /// </summary>
        private readonly ICloudStorageFilesDispatcher cloudStorageFilesDispatcher;
        /// <summary>
        /// The features configuration.
        /// </summary>
        private readonly IFeaturesConfiguration featuresConfiguration;
        /// <summary>
        /// The total statistics factory.
        /// </summary>
        private readonly ITotalStatisticsFactory totalStatisticsFactory;
        /// <summary>
        /// The statistics manager.
        /// </summary>
        private readonly IStatisticsManager statisticsManager;

        /// <summary>
        /// The service config.
        /// </summary>
        private readonly IOptions<ServiceConfig> serviceConfig;

        /// <summary>
        /// The archive statistic migration repository.
        /// </summary>
        private readonly IArchiveStatisticMigrationRepository archiveStatisticMigrationRepository;

        /// <summary>
        /// Live workers keyed by migration process id; one worker serves every item of its
        /// migration. Entries are added only in DoStartItemMigration and removed only through
        /// StopWorker. Stop, StopMigrateItem, RestartMigrateItem and KillMigrationItemProcess test
        /// for a key and then index it while holding readerWriterLock as writer.
        /// </summary>
        private readonly ConcurrentDictionary<string, CloudTraceSyncService> processWorkers = new ConcurrentDictionary<string, CloudTraceSyncService>();

        /// <summary>
        /// The cloud trace files watcher settings by migration.
        /// </summary>
        private readonly ConcurrentDictionary<string, CloudStorageTraceFilesWatcherSettings> cloudTraceFilesWatcherSettings = new ConcurrentDictionary<string, CloudStorageTraceFilesWatcherSettings>();

        /// <summary>
        /// The trace file watcher lock.
        /// </summary>
        private readonly object traceFileWatcherLock = new object();

        /// <summary>
        /// The dispose.
        /// </summary>
        private bool dispose;

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The run primary service.
        /// </summary>
        private readonly bool runPrimaryService;

        /// <summary>
        /// Machine name.
        /// </summary>
        private readonly string machineName;

        /// <summary>
        /// Configuration preprocessor.
        /// </summary>
        private readonly IConfigurationHelper configurationPreprocessor;

        /// <summary>
        /// Pending operation state.
        /// </summary>
        private readonly SecondaryServicePendingState pendingOpState;

        /// <summary>
        /// Count of migrations in progress.
        /// </summary>
        private int countMigrationsInProgress;
        #endregion Members

        /// <summary>
        /// Initializes a new instance of the <see cref="SecondaryMigrationService"/> class.
        /// </summary>
        /// <param name="migrationProcessInternalRepository">
        /// Репозиторий задач для миграций.
        /// </param>
        /// <param name="dependencies">
        /// Облачные зависимости.
        /// </param>
        /// <param name="retryExecuter">
        /// Интерфейс для выполнения операций с политикой повторения.
        /// </param>
        /// <param name="eventsPublisher">
        /// The events Publisher.
        /// </param>
        /// <param name="configurationFileManager">
        /// The configuration File Manager.
        /// </param>
        /// <param name="configurationHelper">
        /// Configuration helper.
        /// </param>
        /// <param name="configurationRepository">
        /// The configuration Repository.
        /// </param>
        /// <param name="cloudStorageFilesDispatcher">
        /// The cloud Storage Files Dispatcher.
        /// </param>
        /// <param name="featuresConfiguration">
        /// The features Configuration.
        /// </param>
        /// <param name="totalStatisticsFactory">
        /// The total Statistics Factory.
        /// </param>
        /// <param name="statisticsManager">
        /// The statistics Manager.
        /// </param>
        /// <param name="serviceConfig">
        /// The service Configuration.
        /// </param>
        /// <param name="archiveStatisticMigrationRepository">
        /// The archive statistic migration repository.
        /// </param>
        public SecondaryMigrationService(IMigrationProcessInternalRepository migrationProcessInternalRepository, 
            ICommonDependencies dependencies, IRetryExecuter retryExecuter, IEventsPublisher eventsPublisher, 
            IConfigurationFilesManager configurationFileManager, IConfigurationHelper configurationHelper,
            IConfigurationRepository configurationRepository, ICloudStorageFilesDispatcher cloudStorageFilesDispatcher,
            IFeaturesConfiguration featuresConfiguration, ITotalStatisticsFactory totalStatisticsFactory,
            IStatisticsManager statisticsManager, IOptions<ServiceConfig> serviceConfig,
            IArchiveStatisticMigrationRepository archiveStatisticMigrationRepository)
        {
            // Инициализация объекта для выполнения операций с политикой повторения
            this.retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter));

            // Инициализация репозитория задач для миграций
            this.migrationProcessInternalRepository = migrationProcessInternalRepository ?? throw new ArgumentNullException(nameof(migrationProcessInternalRepository));
            
            // Инициализация облачных зависимостей
            this.commonDependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            
            // Инициализация транслятора событий
            this.eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
            
            // Инициализация менеджера файлов конфигураций
            this.configurationFileManager = configurationFileManager ?? throw new ArgumentNullException(nameof(configurationFileManager));
            
            // Initialize configuration preprocessor.
            this.configurationPreprocessor = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));
            
            // Инициализация репозитория конфигураций
            this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            
            // Инициализация отправителя файлов трассировки
            this.cloudStorageFilesDispatcher = cloudStorageFilesDispatcher ?? throw new ArgumentNullException(nameof(cloudStorageFilesDispatcher));
            
            // Инициализация конфигуратора функционала
            this.featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
            
            // Инициализация конфигуратора сервиса
            this.serviceConfig = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
            
            // Инициализация рeпозитория для хранения статистики архивирования
            this.archiveStatisticMigrationRepository = archiveStatisticMigrationRepository ?? throw new ArgumentNullException(nameof(archiveStatisticMigrationRepository));

            // Флаг запуска основного сервиса.
            this.runPrimaryService = this.serviceConfig.Value.RunPrimaryService;

            // Get machine name.
            this.machineName = Environment.MachineName;

            // Pendind operation state.
            this.pendingOpState = new SecondaryServicePendingState();

            // Инициализация фабрики итоговых статистик
            this.totalStatisticsFactory = totalStatisticsFactory ?? throw new ArgumentNullException(nameof(totalStatisticsFactory));
            
            // Инициализация менеджера статистик
            this.statisticsManager = statisticsManager ?? throw new ArgumentNullException(nameof(statisticsManager));
        }

        #region Public methods

        /// <summary>
        /// Stop migrate by Migration process Id.
        /// </summary>
        /// <param name="migrationId">
        /// Migration process identifier.
        /// </param>
        /// <param name="stopReason">
        /// The stop Reason.
        /// </param>
        public void Stop(string migrationId, StopReason stopReason = StopReason.Complete)
        {
            // The write lock keeps these steps from overlapping worker creation in
            // DoStartItemMigration and the other write-locked paths. The lock is created with
            // NoRecursion, so nothing called inside may try to take it again on the same thread.
            using (var writeLocker = new WriteLocker(this.readerWriterLock))
            {
                // An unknown or already removed migration is ignored: no items are stopped and no
                // stopped event is published.
                if (!this.processWorkers.ContainsKey(migrationId))
                {
                    return;
                }

                // NOTE: Copy processing items to local variable BEFORE doing anything that might reset the processing items.
                var currentlyProcessingItems = this.processWorkers[migrationId].GetProcessController().CurrentlyProcessingItems;
                // StopAll(false) halts every item of the controller. The list captured just above,
                // not the controller's state after the stop, drives the final user-data sync and
                // the per-item events below.
                this.processWorkers[migrationId].GetProcessController().StopAll(false);
                // Only an interruption for retry skips the final sync. Every other reason,
                // including the default Complete, flushes each captured item's final statistics
                // while the worker still exists.
                if (stopReason != StopReason.InterruptedForRetry)
                {
                    currentlyProcessingItems.ForEach(item => this.processWorkers[migrationId].GetStatisticsSynchronizer().SynchronizeFinalUserData(item.Id));
                }

                // This must follow the sync above, which indexes processWorkers[migrationId]; once
                // StopWorker has removed the entry, that indexer would throw KeyNotFoundException.
                this.StopWorker(migrationId, false, stopReason);
                // Each captured item is reported as NoResult in parallel after the worker is gone.
                // Parallel.ForEach blocks until all are sent, so with two items in progress, two
                // state-changed events precede the migration-stopped event below.
                Parallel.ForEach(currentlyProcessingItems, item => this.PublishMigrationState(migrationId, item.Id));
                // Sent once per stop that found a worker, still inside the write lock and after
                // all per-item events.
                this.eventsPublisher.PublishSecondaryServiceMigrationStopped(migrationId);
            }
        }

        /// <summary>
        /// Send message migration state changed.
        /// </summary>
        /// <param name="migrationId">
        /// Migration process identifier.
        /// </param>
        /// <param name="resultId">
        /// Migration result identifier.
        /// </param>
        private void PublishMigrationState(string migrationId, string resultId)
        {
            // Every item reported this way gets NoResult and false as its last argument, whatever
            // its real progress was.
            this.eventsPublisher.PublishStateChanged(migrationId, resultId, ResultStatus.NoResult, false);
        }

        /// <summary>
        /// Set migration completed state.
        /// </summary>
        /// <param name="migrationId">
        /// Migration process Id.
        /// </param>
        public void MigrationCompleted(string migrationId)
        {
            using (var writeLocker = new WriteLocker(this.readerWriterLock))
            {
                if (this.processWorkers.ContainsKey(migrationId))
                {
                    // Unlike Stop, completion does not stop the controller's items first, sync
                    // final user data or publish item or migration events; it only removes the
                    // worker and handles its logs.
                    this.StopWorker(migrationId, false);
                }
            }
        }

        /// <summary>
        /// Stop and remove worker.
        /// </summary>
        /// <param name="migrationId">
        /// Migration process identifier.
        /// </param>
        /// <param name="resetAutoShutdownFlag">
        /// Flag to reset auto shutdown.
        /// </param>
        /// <param name="stopReason">
        /// The stop Reason.
        /// </param>
        private void StopWorker(string migrationId, bool resetAutoShutdownFlag, StopReason stopReason = StopReason.Complete)
        {
            // Set only after this call has removed the worker and raised the counter, so the
            // finally block never lowers a count this call did not raise.
            bool decrementCounter = false;

            try
            {
                logger.Trace(Resources.TryingRemoveWorker, migrationId);
                CloudTraceSyncService processWorker;
                // TryRemove makes teardown happen once. If two callers stop the same migration
                // together, only the one that gets the worker stops it and dispatches its logs,
                // and the other does nothing.
                if (this.processWorkers.TryRemove(migrationId, out processWorker))
                {
                    // The counter tracks workers being torn down, not running migrations. A
                    // positive value makes GetPendingOperation report OperationsInProgress while
                    // the stop and the log upload are still running.
                    Interlocked.Increment(ref this.countMigrationsInProgress);
                    logger.Trace(Resources.MigrationCounterIncrement, this.countMigrationsInProgress);

                    decrementCounter = true;
                    // resetAutoShutdownFlag can be true only when Dispose passes its isShutdown
                    // value through. Stop, MigrationCompleted and ProcessItemRequested always pass
                    // false.
                    processWorker.StopSync(resetAutoShutdownFlag, migrationId, stopReason);

                    // The watcher settings are removed first because that step both sends the
                    // split trace files and yields the start date stored when
                    // ProcessCentralisedLoggingDescription began the cloud trace. Without stored
                    // settings the date stays null and the service log dispatch receives
                    // DateTime.MinValue.
                    if (processWorker.GetConfiguration().CentralisedLogging)
                    {
                        DateTime? migrationStartDate;
                        this.RemoveLogDescriptionAndReturnMigrationStartDate(
                            migrationId, out migrationStartDate);
                        this.DispatchMigrationLogs(
                            processWorker.GetConfiguration(), migrationStartDate);
                    }

                    logger.Trace(Resources.WorkerRemoved, migrationId);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so loops over many workers in
                // ProcessItemRequested and Dispose go on stopping the rest. The counter is still
                // lowered in finally.
                logger.Error(ex, Resources.ExceptionDisposingMigration);
            }
            finally
            {
                if (decrementCounter)
                {
                    Interlocked.Decrement(ref this.countMigrationsInProgress);
                    logger.Trace(Resources.MigrationCounterDecrement, this.countMigrationsInProgress);
                }
            }
        }

        /// <summary>
        /// Update progress state by migration process Id.
        /// </summary>
        /// <param name="migrationId">
        /// Migration process Id.
        /// </param>
        /// <returns>
        /// The amount of items in progress, <see cref="Task{Int32}"/>.
        /// </returns>
        public Task<int> GetCurrentlyProccessedItemsCountAsync(string migrationId = null)
        {
            // Runs the locked count on a thread-pool thread. A null or empty id counts over all
            // migrations.
            return Task.Run(() => this.GetCurrentlyProccessedItemsCount(migrationId));
        }

        /// <summary>
        /// Get currently proccessed items count.
        /// </summary>
        /// <param name="migrationId">
        /// The migration Id.
        /// </param>
        /// <returns>
        /// The GetCurrentlyProccessedItemsCount <see cref="int"/>.
        /// </returns>
        public int GetCurrentlyProccessedItemsCount(string migrationId = null)
        {
            int totalItemsInProgress = 0;
            // The read lock lets counts run alongside each other while keeping out the
            // write-locked creation and stop paths.
            using (var readLocker = new ReadLocker(this.readerWriterLock))
            {
                // A null or empty id sums over all workers: two migrations processing 3 and 2
                // items give 5. An id with no worker leaves the result at 0.
                if (string.IsNullOrEmpty(migrationId))
                {
                    totalItemsInProgress = this.processWorkers.Values.Sum(pw => pw.GetProcessController().CurrentlyProcessingItemsCount);
                }
                else if (this.processWorkers.TryGetValue(migrationId, out var processWorker))
                {
                    totalItemsInProgress = processWorker.GetProcessController().CurrentlyProcessingItemsCount;
                }
            }

            return totalItemsInProgress;
        }

        /// <summary>
        /// Start migrate item by item info.
        /// </summary>
        /// <param name="item">
        /// The item to migrate.
        /// </param>
        public void StartItemMigration(ItemToMigrate item)
        {
            // While temporarily stopped after a synchronization failure, new items are dropped
            // with a warning rather than queued, and the caller gets no error.
            if (this.TemporaryStopped)
            {
                logger.Warn(Resources.ServiceIsWaitingForRestartNotInitializeItemMigration);
                return;
            }

            // A dedicated thread lets the caller return at once. Creating the first worker of a
            // migration loads data, writes configuration files and clears statistics, which can
            // take time.
            var thread = new Thread(this.DoStartItemMigration);
            thread.Start(item);
        }

        /// <summary>
        /// Monitor the item migration.
        /// </summary>
        /// <param name="it">
        /// The <see cref="ItemToMigrate"/>.
        /// </param>
        private void DoStartItemMigration(object it)
        {
            var item = it as ItemToMigrate;
            // A missing item or missing migration id ends the thread silently, and no failure
            // event is published.
            if (item?.MigrationProcessId == null)
            {
                return;
            }

            try
            {
                // Creation runs under the write lock, so two items of a new migration that start
                // at the same time build only one worker. The second thread sees the key and goes
                // straight to starting its item.
                using (var writeLocker = new WriteLocker(this.readerWriterLock))
                {
                    if (!this.processWorkers.ContainsKey(item.MigrationProcessId))
                    {
                        // Load process settings.
                        Configuration configuration;
                        // Throws when the stored migration data is missing. The catch below then
                        // publishes an error message and a Failed state for this item, and no
                        // worker is added.
                        var controllerSettings = this.LoadProcessControllerSettings(item.MigrationProcessId, out configuration);

                        var connectionStr = this.commonDependencies.ConnectionFactory.BuildConnectionStringForDatabase(item.MigrationProcessId);

                        var domainName = configuration.ImportDomain;
                        // With no import domain, the collector is keyed by the migration id alone;
                        // otherwise it is keyed by id and domain. Guid.Parse throws for an id that
                        // is not a GUID, and that also lands in the catch below.
                        var statsSynchronizer = new StatisticsSynchronizer(
                                                    string.IsNullOrWhiteSpace(domainName)
                                                        ? this.totalStatisticsFactory.GetCollector(Guid.Parse(item.MigrationProcessId))
                                                        : this.totalStatisticsFactory.GetCollector(
                                                            Guid.Parse(item.MigrationProcessId),
                                                            domainName),
                                                    configuration,
                                                    this.machineName);

                        // The worker shares the service-wide dispatcher and repositories. Only the
                        // configuration, the controller and the statistics synchronizer belong to
                        // this migration.
                        var processWorker = new CloudTraceSyncService(
                            configuration,
                            controllerSettings,
                            statsSynchronizer,
                            this.commonDependencies.StorageLocationManager,
                            this.cloudStorageFilesDispatcher, 
                            this.configurationRepository, 
                            this.migrationProcessInternalRepository, 
                            this.configurationPreprocessor,
                            10000);

                        // Subscribes ProcessItemRequested to this worker's failed-synchronization
                        // notification. A failure in any one migration therefore pauses the whole
                        // service and stops every worker.
                        processWorker.AddSynchronizeFailed(this.ProcessItemRequested);

                        // Adds happen only here and under this write lock, so the key checked
                        // above is still free.
                        this.processWorkers.TryAdd(item.MigrationProcessId, processWorker);
                    }
                }

                // Looked up again after the lock is released. The worker may be new or reused, and
                // it may already have been removed by a concurrent stop, in which case only an
                // error is logged and the item is not started.
                if (this.processWorkers.TryGetValue(item.MigrationProcessId, out var worker))
                {
                    // This must run before any stop of the migration for its trace files to be
                    // sent, since StopWorker reads the watcher settings registered here.
                    this.ProcessCentralisedLoggingDescription(item.MigrationProcessId, worker);
                    // Saves this user as InProgress on this machine before the controller starts
                    // the item.
                    this.SaveUserStatistics(worker.GetConfiguration(), item.Id);

                    // ParallelMigrationType.None is always used for a first start, unlike restart
                    // and stop, which take the item's own type.
                    worker
                        .GetProcessController()
                        .StartMigrateItem(item.Id, item.PreMigrationStepFail, ParallelMigrationType.None, item.RetryFailedItemsMode);

                    logger.Info(Resources.ItemStartedMigration, item.Id);
                }
                else
                {
                    logger.Error(Resources.ProcessWorkerPerformItemStartException, item.MigrationProcessId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, Resources.PerformItemStartException);

                // The request is rebuilt as a command and serialized into the error event, so the
                // receiver gets the item exactly as it was requested.
                var command = new StartItemMigrationCommand { Item = item };
                // After Dispose no events are published and the failure is only logged.
                if (!this.dispose)
                {
                    // Отправляем сообщение об ошибке.
                    this.eventsPublisher.PublishErrorMessage(new ErrorMessageEvent
                    {
                        ExceptionMessage = ex.Message,
                        ExceptionStackTrace = ex.StackTrace,
                        ExceptionType = ex.GetType().AssemblyQualifiedName,
                        TypeMessage = command.GetType().AssemblyQualifiedName,
                        SerializedMessage = JsonConvert.SerializeObject(command)
                    });
                    
                    SafeActionUtil.Execute(() =>
                    {
                        if (item != null
                            && !string.IsNullOrEmpty(item.MigrationProcessId)
                            && !string.IsNullOrEmpty(item.Id))
                        {
                            // Marks the item Failed with true as the last argument. This differs
                            // from the NoResult and false sent for items cut off by a stop.
                            this.eventsPublisher.PublishStateChanged(
                                item.MigrationProcessId,
                                item.Id,
                                ResultStatus.Failed,
                                true);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Stops the service temporarily when synchronization has failed.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void ProcessItemRequested(object sender, EventArgs e)
        {
            try
            {
                // Only the first failure in a pause acts; later notifications return until
                // ResetTemporaryStopped clears the flag.
                if (this.TemporaryStopped)
                {
                    return;
                }

                // Ten minutes, taken from FileSeparationTransferAndDeletionIntervalInMinutes; the
                // warning logs it as 600000 milliseconds.
                var temporaryStopInterval = TimeSpan.FromMinutes(FileSeparationTransferAndDeletionIntervalInMinutes);
                logger.Warn(Resources.BecauseMigLogLimitStopProcessFilesStep, temporaryStopInterval.TotalMilliseconds);
                // The flag is raised before the workers are stopped, so StartItemMigration and
                // RestartMigrateItem refuse new work during the teardown.
                this.SetTemporaryStopped(true);
                // The continuation clears the flag after the delay whatever happened meanwhile. No
                // worker is recreated here; a migration gets a worker again only when a later item
                // start arrives.
                Task.Delay(temporaryStopInterval).ContinueWith(this.ResetTemporaryStopped);

                // Keys are copied to a list first because StopWorker removes entries while the
                // loop runs.
                if (this.processWorkers.Count > 0)
                {
                    // Close all current migrations.
                    this.processWorkers
                        .Select(x => x.Key).ToList()
                            .ForEach(id => this.StopWorker(id, false));
                }
            }
            catch (SynchronizeException exc)
            {
                // A SynchronizeException is logged as a warning and anything else as an error.
                // Neither one is rethrown to the worker that raised the notification.
                logger.Warn(exc, Resources.SynchronizingError);
            }
            catch (Exception exc)
            {
                logger.Error(exc, Resources.FailedToStopBySizeFilesFromStorage);
            }
        }

        #region Centralised logging support
        /// <summary>
        /// Make additional actions if centralised logging checked.
        /// </summary>
        /// <param name="migrationId">
        /// Migration process Id.
        /// </param>
        /// <param name="worker">
        /// <see cref="CloudTraceSyncService"/> object.
        /// </param>
        private void ProcessCentralisedLoggingDescription(string migrationId, CloudTraceSyncService worker)
        {
            // In order to achive that we do not process centr logging when worker reused.
            if (!worker.GetConfiguration().CentralisedLogging 
                || this.cloudTraceFilesWatcherSettings.ContainsKey(migrationId))
            {
                // Runs once per migration. A reused worker already has settings, and a migration
                // without centralised logging never gets any; StopWorker skips log handling for
                // that migration as well.
                return;
            }

            // Double check: the lookup above avoids the lock in the common case, and the check
            // inside the lock keeps two threads from both starting the cloud trace.
            lock (this.traceFileWatcherLock)
            {
                if (this.cloudTraceFilesWatcherSettings.ContainsKey(migrationId))
                {
                    return;
                }

                var cloudTraceFileSettings = worker.StartCloudTrace();
                // A null result stores nothing, so the next item of this migration calls
                // StartCloudTrace again.
                if (cloudTraceFileSettings != null)
                {
                    this.cloudTraceFilesWatcherSettings.TryAdd(
                        migrationId, cloudTraceFileSettings);
                }
            }
        }

        /// <summary>
        /// Save user statistics without increasing user counter.
        /// </summary>
        /// <param name="configuration">
        /// The <see cref="Configuration"/>.
        /// </param>
        /// <param name="userId">
        /// The user identifier.
        /// </param>
        private void SaveUserStatistics(
            Configuration configuration, string userId)
        {
            var dataAccess = 
                DbAccessFactory.Create(
                    configuration, typeof(UserStatistics), null, true);
            var userStatistics = new UserStatistics
            {
                UserId = userId,
                SlaveId = this.machineName
            };

            // IsCounterUpdated comes from a fresh UserStatistics, so the saved value is that
            // type's default. The state is InProgress, and this machine is recorded as slave both
            // on the object and in the parameters.
            var parameters = new Dictionary<string, object>
            {
                { Consts.FIELD_IS_COUNTER_UPDATED, userStatistics.IsCounterUpdated.ToString() },
                { Consts.FIELD_MIGRATION_STATE, MigrationState.InProgress.ToString() },
                { Consts.FIELD_SLAVE_ID, this.machineName }
            };

            dataAccess.SaveSingleObject(userStatistics, parameters);
        }
        #endregion Centralised logging support

        /// <summary>
        /// Invoke item migration stop.
        /// </summary>
        /// <param name="item">
        /// The item to migrate.
        /// </param>
        public void StopMigrateItem(ItemToMigrate item)
        {
            try
            {
                using (var writeLocker = new WriteLocker(this.readerWriterLock))
                {
                    // A request for a migration with no worker is ignored without logging.
                    if (this.processWorkers.ContainsKey(item.MigrationProcessId))
                    {
                        this.processWorkers[item.MigrationProcessId].GetProcessController().StopMigrateItem(item.Id, item.ParallelMigrationType);
                        // Final user data is synced right after the controller stops the item, so
                        // the stored statistics show the stopped state. Indexing again relies on
                        // the write lock keeping the entry present.
                        this.processWorkers[item.MigrationProcessId].GetStatisticsSynchronizer().SynchronizeFinalUserData(item.Id);

                        logger.Info(Resources.ItemStoppedMigration, item.Id, item.ParallelMigrationType);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; unlike RestartMigrateItem, no Failed state is published.
                logger.Error(ex, Resources.ExceptionDisposingMigrationItem);
            }
        }

        /// <summary>
        /// Invoke item migration start.
        /// </summary>
        /// <param name="item">
        /// The item to migrate.
        /// </param>
        public void RestartMigrateItem(ItemToMigrate item)
        {
            try
            {
                // Same temporary-stop gate as StartItemMigration: during the pause, restarts are
                // dropped with a warning.
                if (this.TemporaryStopped)
                {
                    logger.Warn(Resources.ServiceIsWaitingForRestartNotRestartItemMigration);
                    return;
                }

                using (var writeLocker = new WriteLocker(this.readerWriterLock))
                {
                    // A restart needs an existing worker; without one the request is dropped,
                    // because only DoStartItemMigration creates workers.
                    if (this.processWorkers.ContainsKey(item.MigrationProcessId))
                    {
                        this.processWorkers[item.MigrationProcessId].GetProcessController().RestartMigrateItem(
                            item.Id,
                            this.machineName,
                            item.EnableTrace,
                            item.ParallelMigrationType,
                            item.RetryFailedItemsMode);

                        logger.Info(Resources.ItemRestartedMigration, item.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, Resources.ExceptionRestartingItemMigration);
                // On failure the item is reported as Failed unless the service is being disposed.
                SafeActionUtil.Execute(() =>
                {
                    if (!this.dispose)
                    {
                        this.eventsPublisher.PublishStateChanged(
                            item.MigrationProcessId,
                            item.Id,
                            ResultStatus.Failed,
                            true);
                    }
                });
            }
        }

        /// <summary>
        /// Dispose all migrations.
        /// </summary>
        /// <param name="isShutdown">
        /// The is Shutdown.
        /// </param>
        public void Dispose(bool isShutdown)
        {
            // Only the first call acts. The same flag also blocks event publishing in
            // DoStartItemMigration, RestartMigrateItem and UpdateUsers.
            if (this.dispose)
            {
                return;
            }

            this.dispose = true;

            if (this.processWorkers.Count > 0)
            {
                // Workers are stopped in parallel and isShutdown becomes StopWorker's
                // resetAutoShutdownFlag. StopWorker logs its own failures, so one failed stop does
                // not keep the others from running.
                Parallel.ForEach(
                    this.processWorkers.Select(a => a.Key),
                    id => SafeActionUtil.Execute(
                        () => this.StopWorker(id, isShutdown)));
            }
        }

        /// <summary>
        /// Calculates the total number of active migration's workers
        /// </summary>
        /// <returns>
        /// The number of active workers
        /// </returns>
        public int GetTotalActiveMigrationWorkers()
        {
            // Sums ActiveProcessWorkers over every item of every migration: two items with 4 and 3
            // active process workers give 7. No lock is taken for this count.
            return this.processWorkers.Values.Sum(
                pw => pw.GetProcessController().CurrentlyProcessingItems.Sum(item => item.ActiveProcessWorkers));
        }

        /// <summary>
        /// Возвращет настройки для контроллера.
        /// </summary>
        /// <param name="migrationProcessId">
        /// The migration process Id.
        /// </param>
        /// <param name="configuration">
        /// <see cref="Configuration"/>.
        /// </param>
        /// <returns>
        /// <see cref="IProcessController"/>.
        /// </returns>
        private IProcessController LoadProcessControllerSettings(string migrationProcessId, out Configuration configuration)
        {
            logger.Debug(Resources.RunningMigrationLoadData);
            var migrationData = this.migrationProcessInternalRepository.Get(migrationProcessId);

            // Both the record and its MigrationData payload are required; if either is missing,
            // the method throws and worker creation is aborted.
            if (migrationData == null || migrationData.MigrationData == null)
            {
                logger.Warn(Resources.FailedLoadMigrationDataFromDatabase);

                throw new Exception(Resources.FailedLoadMigrationDataFromDatabase);
            }

            logger.Debug(Resources.MigrationDataSuccessfullyLoaded);
            // Converts the stored payload for this migration id into StartMigrationData. Its
            // customer id, configuration name and CheckUsersOnly flag feed the controller built at
            // the end.
            var startMigrationData = ConfigurationPreprocessor.TransformOut(
                migrationData.MigrationData, migrationProcessId);

            logger.Debug(Resources.CreatingApplicationConfigurationData);
            // This also writes the configuration file to disk, and its path becomes the holder's
            // label passed to the controller.
            ConfigurationHolder configurationHolder =
                this.CreateApplicationConfiguration(
                    startMigrationData, this.runPrimaryService);
            Configuration ourConfiguration = configurationHolder.GetConfiguration();
            configuration = ourConfiguration;
                
            logger.Debug(Resources.ApplicationConfigurationDataCreated);
            // Clear Statistics.
            SafeActionUtil.Execute(()
                => this.statisticsManager.Clear(ourConfiguration));

            // Only when this process does not also run the primary service are migration
            // statistics cleared and the trace archived. The statistics manager clear above runs
            // in both cases.
            if (!this.runPrimaryService)
            {
                SafeActionUtil.Execute(() =>
                {
                    logger.Debug(Resources.ClearingMigrationStats);
                    ThreadControllerBase.ClearStatistics(
                        ourConfiguration, this.statisticsManager);

                    logger.Debug(Resources.ArchivingTraceOnServer);
                    // Archive trace files.
                    MigrationTraceTarget.ArchiveTrace(ourConfiguration);
                });
            }

            logger.Debug(Resources.ProcessingLogLevels);

            // Setup log level.
            foreach (LoggingRule rule in NLog.LogManager.Configuration.LoggingRules)
            {
                // Only the rules whose logger pattern matches one of these two resource values are
                // adjusted by the migration configuration; all other rules stay as configured.
                if (rule.LoggerNamePattern == Resources.SystemNetHttp 
                    || rule.LoggerNamePattern == Resources.SystemNetSocketsSocket)
                {
                    ourConfiguration.ApplyLoggingLevel(rule);
                }
            }

            // NLog's configuration is process-wide, so the levels set here affect every migration.
            // Reconfiguring existing loggers makes loggers already created pick up the changed
            // rules.
            NLog.LogManager.ReconfigExistingLoggers();

            // The callback binds migrationProcessId, so user updates from the controller reach
            // UpdateUsers for this migration. MigrationStartDate comes from the stored record, not
            // from the converted data.
            return new ProcessController(
                this.featuresConfiguration,
                ourConfiguration,
                this.statisticsManager,
                startMigrationData.CheckUsersOnly,
                configurationHolder.IsEnabled(),
                configurationHolder.GetLabel(),
                this.serviceConfig,
                (userIds, isProcessed, isRetry, resultStatus)
                    => this.UpdateUsers(migrationProcessId, userIds, isProcessed, isRetry, resultStatus),
                this.archiveStatisticMigrationRepository)
                {
                    CustomerId = startMigrationData.CustomerId,
                    ConfigurationName = startMigrationData.ConfigurationName,
                    MigrationStartDate = migrationData.MigrationStartDate,
                };
        }

        /// <summary>
        /// Updates the state of the users processed by the migration.
        /// </summary>
        /// <param name="migrationId">
        /// The migration process Id.
        /// </param>
        /// <param name="userIds">
        /// The user identifiers.
        /// </param>
        /// <param name="isProcessed">
        /// Whether the users were processed.
        /// </param>
        /// <param name="isRetry">
        /// The retry flag.
        /// </param>
        /// <param name="resultStatus">
        /// The result status.
        /// </param>
        private void UpdateUsers(string migrationId, List<string> userIds, bool isProcessed, bool isRetry, int resultStatus)
        {
            // Batches that were not processed are ignored completely, including the cache cleanup.
            if (!isProcessed)
            {
                return;
            }

            // The worker may already be gone. In that case state events are still published, but
            // nothing is synced and no cache is cleaned.
            this.processWorkers.TryGetValue(migrationId, out var worker);
            // NoResult skips sync and state events and goes straight to cache cleanup. Any other
            // status, such as Failed for two users, syncs both users and publishes Failed once for
            // each.
            if (resultStatus != (int)ResultStatus.NoResult)
            {
                if (worker != null)
                {
                    userIds.ForEach(userId => worker.GetStatisticsSynchronizer().SynchronizeFinalUserData(userId));
                }

                foreach (string userId in userIds)
                {
                    // Each user gets a separate retryExecuter call, so each state event is sent on
                    // its own rather than as part of a batch.
                    this.retryExecuter.Execute(
                        () =>
                        {
                            // The dispose check runs inside the action, so a dispose between
                            // attempts prevents any further publishing.
                            if (!this.dispose)
                            {
                                this.eventsPublisher.PublishStateChanged(
                                    migrationId,
                                    userId,
                                    (ResultStatus)resultStatus,
                                    false);
                            }
                        },
                        Resources.PublishingUserStateChanged,
                        false,
                        false);
                }
            }

            if (worker != null)
            {
                // Cache cleanup runs without waiting on the thread pool, so it may finish after
                // this method returns or after the worker has been stopped.
                userIds.ForEach(userId => Task.Run(() => worker.GetStatisticsSynchronizer().CleanupCacheFiles(userId)));
            }
        }

        /// <summary>
        /// Setup application configuration.
        /// </summary>
        /// <param name="migrationData">
        /// The <see cref="StartMigrationData"/>.
        /// </param>
        /// <param name="runPrimaryService">
        /// The <see cref="bool"/>.
        /// </param>
        /// <returns>
        /// The <see cref="ConfigurationHolder"/>.
        /// </returns>
        private ConfigurationHolder CreateApplicationConfiguration(
            StartMigrationData migrationData, bool runPrimaryService)
        {
            logger.Info(Resources.PreparingConfiguration);
            // The last argument is true when this process does not run the primary service.
            var configuration = this.configurationPreprocessor.
                PrepareConfigurationToMigrate(
                    migrationData, true, this.runPrimaryService == false);

            // Initialize configuration file names.
            string configurationOriginalInputFileName;
            string configurationMigrationInputFileName;
            // Both file names are filled in, but only the migration input name is used: its folder
            // is pruned and the configuration is saved under it.
            this.configurationFileManager
                .BuildMigrationPath(migrationData, 
                    configuration, 
                    out configurationOriginalInputFileName,
                    out configurationMigrationInputFileName);

            // Clean up process files.
            MigrationHelper.ClenupOldestFilesFromDirectory(
                new FileInfo(configurationMigrationInputFileName).Directory,
                FilesCountToKeepInFolder);

            // Saved after the folder cleanup, so the new file is not among the oldest files
            // removed, which keeps the folder near FilesCountToKeepInFolder (5) entries.
            configuration.Save(configurationMigrationInputFileName);

            var result = new ConfigurationHolder();
            result.SetConfiguration(configuration);
            // The label is the saved file path, which the controller receives through GetLabel.
            result.SetLabel(configurationMigrationInputFileName);
            return result;
        }
        
        /// <summary>
        /// Получить состояние сервиса.
        /// </summary>
        /// <returns>
        /// The state, <see cref="Dictionary{String, List}"/>.
        /// </returns>
        public Dictionary<string, List<SecondaryServiceProcessingItem>> GetState()
        {
            Dictionary<string, List<SecondaryServiceProcessingItem>> result = new Dictionary<string, List<SecondaryServiceProcessingItem>>();
            // With no workers an empty dictionary is returned. Otherwise each migration id maps to
            // its controller's current list of items.
            if (this.processWorkers != null && this.processWorkers.Count > 0)
            {
                SafeActionUtil.Execute(
                    () => result = 
                        this.processWorkers.ToDictionary(
                            ws => ws.Key, 
                            ws => ws.Value.GetProcessController().CurrentlyProcessingItems));
            }

            return result;
        }

        /// <summary>
        /// Gets pending operation required by service.
        /// </summary>
        /// <returns>
        /// Pending operation required by service.
        /// </returns>
        public PendingOperation GetPendingOperation()
        {
            try
            {
                // The total over all migrations, counted under the read lock.
                var itInProgress = this.GetCurrentlyProccessedItemsCount();
                // Busy if any item is processing or any StopWorker is still running: zero items
                // but one worker being torn down still reports OperationsInProgress.
                if (itInProgress > 0 || this.countMigrationsInProgress > 0)
                {
                    // The flag is set or cleared on every call, so the value returned follows the
                    // current item and stop counts.
                    this.pendingOpState.AddPendingOperation(
                        PendingOperation.OperationsInProgress);
                }
                else
                {
                    this.pendingOpState.RemovePendingOperation(
                        PendingOperation.OperationsInProgress);
                }
                logger.Trace(Resources.PendingOperationCount, this.countMigrationsInProgress, itInProgress, this.pendingOpState.PendingOperation);
                return this.pendingOpState.PendingOperation;
            }
            catch (Exception exc)
            {
                logger.Warn(exc, Resources.ExceptionGetPendingOperation);
                // Any failure reports None instead of throwing to the caller.
                return PendingOperation.None;
            }
        }

        /// <summary>
        /// Kill migration item process.
        /// </summary>
        /// <param name="migrationId">
        /// Migration process identifier.
        /// </param>
        /// <param name="id">
        /// Item identifier.
        /// </param>
        public void KillMigrationItemProcess(string migrationId, string id)
        {
            try
            {
                using (var writeLocker = new WriteLocker(this.readerWriterLock))
                {
                    // A migration with no worker is ignored. Otherwise the item's process is
                    // killed and the item is reported as NoResult, the same event Stop sends for
                    // items it cuts off.
                    if (this.processWorkers.ContainsKey(migrationId))
                    {
                        logger.Debug(Resources.KillMigrationProcessItem, id);
                        this.processWorkers[migrationId].GetProcessController().KillMigrationProcess(id);
                        this.eventsPublisher.PublishStateChanged(
                            migrationId,
                            id,
                            ResultStatus.NoResult,
                            false);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, Resources.ExceptionKilledMigrationItemProcess);
            }
        }

        /// <summary>
        /// Removes the log description and returns migration start time.
        /// </summary>
        /// <param name="configurationName">
        /// The configuration name.
        /// </param>
        /// <param name="migrationStartDate">
        /// The migration start time.
        /// </param>
        private void RemoveLogDescriptionAndReturnMigrationStartDate(string configurationName,
            out DateTime? migrationStartDate)
        {
            // Stays null unless the settings are found, so every early return yields no start
            // date.
            migrationStartDate = null;
            try
            {
                logger.Trace(Resources.RemoveLogDescriptionAndReturnMigrationStartDate);

                CloudStorageTraceFilesWatcherSettings traceDescription;
                // The key is the migration id stored by ProcessCentralisedLoggingDescription. A
                // missing entry is logged as an error and nothing is sent.
                var removed = this.cloudTraceFilesWatcherSettings.TryRemove(
                    configurationName, out traceDescription);

                if (!removed)
                {
                    logger.Error(Resources.UnableToRemoveWatcherSettingsToDispatchFiles, configurationName);
                    return;
                }

                // The migration start time.
                migrationStartDate = traceDescription.MigrationStartDate;

                logger.Trace(Resources.RemoveLogDescriptionCacheFilesAndReturnMigrationStartTime,
                    configurationName, JsonConvert.SerializeObject(traceDescription));
                var fileToWatch = traceDescription.FileToWatch;

                var dir = new DirectoryInfo(fileToWatch.Folder);

                // OrphanedFileNamePattern=%s_FileSplitter_*.etl
                // OrphanedFileNamePattern parameter here should be interpreted
                // as %ConfigurationName%_FileSplitter_*.etl
                List<FileInfo> fileInfos = dir
                    .GetFiles(fileToWatch.OrphanedFileNamePattern)
                    .ToList();

                // API log files for this configuration name are collected from the same folder. If
                // the stored start time does not match the expected text form, null is passed
                // instead of a date.
                var spmaFilesDetected =
                    MigrationApiLogFileCollector.GetMigrationApiLogFiles(
                        dir,
                        traceDescription.ConfigurationName,
                        // The settings carry the start time as text ("yyyyMMdd_HHmmss", the trace file names' form).
                        DateTime.TryParseExact(traceDescription.LastMigrationStartTime, "yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var lastMigrationStart) ? lastMigrationStart : (DateTime?)null,
                        Configuration.SharePointMigrationApiLogFileExtensions);
                    
                fileInfos.AddRange(spmaFilesDetected);
                
                logger.Trace(Resources.FindingApiLogFiles,
                    fileToWatch.OrphanedFileNamePattern, fileToWatch.Folder);
                // With neither orphaned split files nor API log files there is nothing to send.
                if (fileInfos == null || !fileInfos.Any())
                {
                    logger.Trace(Resources.FilesNotFound, fileToWatch.OrphanedFileNamePattern);
                    return;
                }

                var fileInfosToString = string.Join(";", fileInfos.Select(f => f.FullName).ToList());
                logger.Trace(Resources.PreparingToSendFilesMatchedSearchCriteria, fileInfosToString);

                // Files are grouped by the date in their names, one job per group, and files are
                // deleted from disk once sent.
                var jobs = BuildCloudTraceFileStorageJobs(fileInfos, traceDescription, removeSentFilesFromDisk: true);
                this.cloudStorageFilesDispatcher.DispatchMigrationTraceFilesJobs(jobs);
                logger.Trace(Resources.FinishedSettingApiLogFilesForDispatch);
            }
            catch (Exception e)
            {
                // Any failure, including a missing folder making GetFiles throw, is logged as a
                // warning. StopWorker still goes on to dispatch the service logs.
                logger.Warn(e, Resources.ExceptionToSendFiles);
            }
        }

        /// <summary>
        /// Dispatch log files to cloud.
        /// </summary>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <param name="migrationStartDate">
        /// The migration start date.
        /// </param>
        private void DispatchMigrationLogs(Configuration configuration, DateTime? migrationStartDate)
        {
            try
            {
                // ApplicationName must hold the configuration's GUID; new Guid throws for other
                // text, and the catch below logs it, so nothing is dispatched.
                var entryConfiguration = this.configurationRepository
                    .GetById(new Guid(configuration.ApplicationName));

                var configurationName = entryConfiguration.Name;
                var domainName = configuration.ImportDomain;

                // Ищем родительскую конфигурацию.
                var parentConfigurationName = string.Empty;
                // The parent name stays empty when there is no parent id or the parent record is
                // not found.
                if (entryConfiguration.ParentId != null)
                {
                    var confEntry = this.configurationRepository
                        .GetById(entryConfiguration.ParentId.Value);

                    if (confEntry != null)
                    {
                        parentConfigurationName = confEntry.Name;
                    }
                }

                // A null start date becomes DateTime.MinValue through GetValueOrDefault, and all
                // file kinds are requested.
                var dispatchParameters = new CloudStorageDispatchParameters
                {
                    Configuration = configuration,
                    ConfigurationName = configurationName,
                    ParentConfigurationName = parentConfigurationName,
                    DomainName = domainName,
                    DispatchType = DispatchFilesType.All,
                    StartMigrationDate = migrationStartDate.GetValueOrDefault()
                };

                // Важная разница: указываем тип сервисной трассировки вместо файловой.
                dispatchParameters.TraceType = CloudStorageTraceType.Service;
                // Tags the uploaded files with this machine's name.
                dispatchParameters.SlaveId = this.machineName;

                logger.Debug(Resources.UploadingFilesToCloudStorage);
                this.cloudStorageFilesDispatcher.DispatchServiceTraceFiles(dispatchParameters);
            }
            catch (Exception exc)
            {
                logger.Error(exc, Resources.ExceptionWaitLogMigrationToFinish);
            }
        }
        #endregion Public methods

        /// <summary>
        /// Returns value indicating whether service was stopped temporarily.
        /// </summary>
        public bool TemporaryStopped { get; private set; }

        #region Methods

        /// <summary>
        /// Sets value indicating whether service was stopped temporarily.
        /// </summary>
        private void SetTemporaryStopped(bool defferedStarted)
        {
            // Called with true only from ProcessItemRequested; the flag is cleared by
            // ResetTemporaryStopped when the delay ends.
            this.TemporaryStopped = defferedStarted;
        }

        /// <summary>
        /// Builds one upload job per date group of the given files. All jobs share the same watcher
        /// settings and the same choice about deleting sent files.
        /// </summary>
        private static IEnumerable<TraceFileCloudStorageJob> BuildCloudTraceFileStorageJobs(
            IEnumerable<FileInfo> filesToTransfer, 
            CloudStorageTraceFilesWatcherSettings settings, 
            bool removeSentFilesFromDisk)
        {
            // Empty input returns an empty list without calling the grouping helper.
            if (!filesToTransfer.Any())
            {
                return new List<TraceFileCloudStorageJob>();
            }

            var result = new List<TraceFileCloudStorageJob>();

            // Groups by the date in the file names around the FILE_SPLITTER marker; files from two
            // dates give two jobs.
            IEnumerable<GroupedFileInfo> fileInfoGroups =
                MigrationTraceFilesGroupingUtil.GroupFileInfosByFileNameDate(
                    filesToTransfer, Consts.FILE_SPLITTER, true);

            // A null grouping result yields an empty list rather than an error.
            if (fileInfoGroups is not null)
            {
                foreach (GroupedFileInfo groupedFileInfo in fileInfoGroups)
                {
                    var job = new TraceFileCloudStorageJob
                    {
                        FilesToTransfer = groupedFileInfo.FileInfos,
                        RemoveSentFilesFromDisk = removeSentFilesFromDisk,
                        Settings = settings
                    };

                    result.Add(job);
                }
            }

            return result;
        }

        /// <summary>
        /// Continuation of the ten-minute delay: it clears the temporary stop so item starts and
        /// restarts are accepted again. The value it returns is not used.
        /// </summary>
        private bool ResetTemporaryStopped(Task task)
        {
            this.TemporaryStopped = false;
            return false;
        }

        #endregion Methods
    }
}
