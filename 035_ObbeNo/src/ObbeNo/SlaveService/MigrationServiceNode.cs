/*
 * Runs item migrations on this machine by keeping one MasterServiceNode per migration process id
 * in a concurrent dictionary. A reader-writer lock guards the check-then-act sequences on that
 * dictionary. StartItemMigration hands each request to a new thread. On the first item of a
 * migration, that thread loads the migration data from the repository, builds and saves a
 * configuration and creates a ProcessController, then registers the node and starts the item.
 * Stop, kill, pause and restart requests look up the node and delegate to its controller,
 * publishing state-change events. When a node reports it has no new work, the service rejects new
 * starts for ten minutes and disposes every node.
 */
using PoweredBy.DataAccess.Repositories.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using mireza.Migration.MigrationProcess.Controllers;
using mireza.Migration.MigrationProcess.Interfaces;
using Polly;
using Newtonsoft.Json;
using NLog;
using NLog.Config;
using Pri.LongPath;
using PoweredBy.Common.Models;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Models;
using PoweredBy.MigrationInterface.NServiceBus;
using PoweredBy.MigrationService.Common;
using PoweredBy.MigrationService.Common.Dependencies;
using PoweredBy.MigrationService.Common.Utils;
using PoweredBy.MigrationInterface.Events;

namespace PoweredBy.SlaveService
{
    /// <summary>
    /// Acts as both the migration service node and the slave service, so one instance holds all
    /// per-migration state for the process.
    /// </summary>
    public class MigrationServiceNode: IMigrationServiceNode, ISlaveService
    {
        /// <summary>
        /// Taken for writing around every lookup-then-call on masterNodes, so node creation and
        /// removal for one id do not interleave; NoRecursion means re-entering the lock on the same
        /// thread throws, which is why the methods called while it is held (DisposeMasterInternal,
        /// UpdateStateAsError) never take it themselves.
        /// </summary>
        private readonly ReaderWriterLockSlim rwMasterNodes = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private static readonly Logger logger = LogManager.GetLogger(nameof(MigrationService));
        private readonly IMigrationProcessInternalRepository migrationProcessInternalRepository;
        private readonly ICommonDependencies dependencies;
        private readonly IRetryExecuter retryExecuter;
        private readonly IEventsPublisher eventsPublisher;
        private readonly IConfigurationFilesManager configurationFileManager;
        private readonly IConfigurationRepository configurationRepository;
        private readonly ICloudStorageFilesDispatcher cloudStorageFilesDispatcher;
        private readonly IServerLicenseVerifier serverLicenseVerifier;
        /// <summary>
        /// Set once by Dispose; the error and completion paths check it before publishing events.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Key is the migration process id; each migration gets at most one node, created lazily by
        /// the first item started for it.
        /// </summary>
        private readonly ConcurrentDictionary<string, MasterServiceNode> masterNodes = new ConcurrentDictionary<string, MasterServiceNode>();
        /// <summary>
        /// Watcher settings keyed by migration id; SendLogFiles removes an entry when it reads it,
        /// so each entry is consumed at most once.
        /// </summary>
        private readonly ConcurrentDictionary<string, CloudStorageTraceFilesWatcherSettings> notStartedProcessesTraceFilesWatcherParametersCache = new ConcurrentDictionary<string, CloudStorageTraceFilesWatcherSettings>();
        /// <summary>
        /// Read from the service bus configuration at construction; when false, local cache and
        /// trace files are cleared while a controller is built.
        /// </summary>
        private readonly bool runMaster;
        private readonly string machineName;
        private readonly IConfigurationHelper configurationHelper;
        private readonly SecondaryServicePendingState secondaryServicePendingState;

        /// <summary>
        /// Raised by one while a node is being disposed and lowered again in a finally block, so it
        /// counts disposals in progress: two parallel disposals take it from 0 to 2 and back to 0.
        /// </summary>
        private int migrationsCounter = 0;

        public MigrationServiceNode(
            IMigrationProcessInternalRepository migrationProcessInternalRepository,
            ICommonDependencies dependencies, 
            IRetryExecuter retryExecuter,
            IEventsPublisher eventsPublisher,
            IConfigurationFilesManager configurationFileManager,
            IConfigurationHelper configurationHelper,
            IConfigurationRepository configurationRepository,
            ICloudStorageFilesDispatcher cloudStorageFilesDispatcher,
            IServerLicenseVerifier serverLicenseVerifier)
        {
            this.retryExecuter = retryExecuter ?? throw new ArgumentNullException(nameof(retryExecuter)); 
            this.migrationProcessInternalRepository = migrationProcessInternalRepository ?? throw new ArgumentNullException(nameof(migrationProcessInternalRepository));
            this.dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
			this.eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
            this.configurationFileManager = configurationFileManager ?? throw new ArgumentNullException(nameof(configurationFileManager));
            this.configurationHelper = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));
            this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            this.cloudStorageFilesDispatcher = cloudStorageFilesDispatcher ?? throw new ArgumentNullException(nameof(cloudStorageFilesDispatcher));
            this.serverLicenseVerifier = serverLicenseVerifier ?? throw new ArgumentNullException(nameof(serverLicenseVerifier));
            // Configuration and machine name are captured once; the machine name is later written
            // as the slave id in statistics and synchronizer data.
            this.runMaster = ServiceBusConfiguration.GetConfiguration().RunMaster;
            this.machineName = Environment.MachineName;
            this.secondaryServicePendingState = new SecondaryServicePendingState();
        }

        /// <summary>
        /// Does nothing for an unknown id, not even the stopped event; otherwise stops every item,
        /// removes and disposes the node, marks each stopped item as failed and announces the stop,
        /// all under the write lock.
        /// </summary>
        public void Stop(string migrationId)
        {
            using (WriteLocker locker = new WriteLocker(this.rwMasterNodes))
            {
                if (this.masterNodes.ContainsKey(migrationId))
                {
                    // Read before StopAll and disposal because the node leaves the dictionary once
                    // disposed, and this list is the only record of which items must be reported
                    // as failed.
                    var stopppedProcessingItems = this.masterNodes[migrationId].GetMigrationProcessController().CurrentlyProcessingItems;

                    this.masterNodes[migrationId].GetMigrationProcessController().StopAll(false);

                    this.DisposeMasterInternal(migrationId, false);

                    // Events for the stopped items are published in parallel, so their order is
                    // not fixed; the slave-stopped event follows only after all of them finish.
                    Parallel.ForEach(stopppedProcessingItems, item =>
                    {
                        this.UpdateStateAsError(migrationId, item.Id);
                    });
                    this.eventsPublisher.PublishSlaveMigrationStopped(migrationId);
                }
            }
        }

        /// <summary>
        /// Any item stopped, paused or killed here is reported with the plain Failure status.
        /// </summary>
        private void UpdateStateAsError(string migrationId, string itemId)
        {
            this.eventsPublisher.PublishStateChanged(migrationId, itemId, ResultStatus.Failure);
        }

        /// <summary>
        /// Disposes with isShutdown false; an id with no node is ignored.
        /// </summary>
        public void MigrationCompleted(string migrationId)
        {
            using (WriteLocker locker = new WriteLocker(this.rwMasterNodes))
            {
                if (this.masterNodes.ContainsKey(migrationId))
                {
                    this.DisposeMasterInternal(migrationId);
                }
            }
        }

        /// <summary>
        /// Exceptions are logged, not rethrown, so callers looping over several ids keep going
        /// after one disposal fails.
        /// </summary>
        private void DisposeMasterInternal(string migrationId, bool isShutdown = false)
        {
            bool needToDecrement = false;
            try
            {
                logger.Trace("Disposing master node instance for migration id {0}.", migrationId);

                MasterServiceNode masterNode;
                // TryRemove lets only one caller win a given id, so a node is disposed at most
                // once even when callers outside the lock race for it.
                if (this.masterNodes.TryRemove(migrationId, out masterNode))
                {
                    Interlocked.Increment(ref this.migrationsCounter);
                    logger.Trace("Incremented migrations counter to {0}", this.migrationsCounter);
                    needToDecrement = true;

                    masterNode.Dispose(isShutdown, migrationId);
                    logger.Trace("[Finished] Disposing master node instance for migration id {0}.", migrationId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{nameof(MigrationServiceNode)}.{{0}}", nameof(DisposeMasterInternal));
            }
            finally
            {
                if (needToDecrement)
                {
                    Interlocked.Decrement(ref this.migrationsCounter);
                    logger.Trace("Decremented migrations counter to {0}", this.migrationsCounter);
                }
            }
        }

        /// <summary>
        /// Runs the synchronous count on the thread pool; the read lock is taken there, not on the
        /// caller's thread.
        /// </summary>
        public Task<int> GetCurrentlyProccessedItemsCountAsync(string migrationId = null)
        {
            return Task.Run(() => this.GetCurrentlyProccessedItemsCount(migrationId));
        }

        /// <summary>
        /// A null or empty id sums across every node, e.g. nodes processing 3 and 5 items give 8;
        /// an unknown id gives 0.
        /// </summary>
        public int GetCurrentlyProccessedItemsCount(string migrationId = null)
        {
            int result = 0;

            using (ReadLocker locker = new ReadLocker(this.rwMasterNodes))
            {
                if (String.IsNullOrEmpty(migrationId))
                {
                    result = this.masterNodes.Values.Sum(mn => mn.GetMigrationProcessController().CurrentlyProcessingItemsCount);
                }
                else
                {
                    MasterServiceNode masterNode;
                    if (this.masterNodes.TryGetValue(migrationId, out masterNode))
                    {
                        result = masterNode.GetMigrationProcessController().CurrentlyProcessingItemsCount;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Requests arriving during the temporary stop are dropped with only a warning, so the
        /// sender gets no failure event for them.
        /// </summary>
        public void StartItemMigration(ItemToMigrate item)
        {
            if (this.TemporaryStopped)
            {
                logger.Warn("Rejecting item start request because currently the service in temporary stopped state.");
                return;
            }

            // A dedicated thread is used because the first item of a migration builds its
            // controller synchronously, which reads the repository and writes files.
            new Thread(new ParameterizedThreadStart(state => this.StartItemMigrationInternal(item))).Start();
        }

        private void StartItemMigrationInternal(ItemToMigrate item)
        {
            // A null item or a null process id is ignored silently.
            if (item != null && item.MigrationProcessId != null)
            {
                MasterServiceNode masterNode;
                SlaveStartItemMigrationCommand failedMessage;
                try
                {
                    using (WriteLocker locker = new WriteLocker(this.rwMasterNodes))
                    {
                        // Creation happens under the write lock, so two first items for the same
                        // migration arriving together build only one controller and one node.
                        if (!this.masterNodes.ContainsKey(item.MigrationProcessId))
                        {
                            Configuration configuration;
                            var controller = this.CreateController(item.MigrationProcessId, out configuration);

                            var synchronizer = new StatisticsSynchronizer(configuration, this.machineName);
                            masterNode = new MasterServiceNode(configuration, controller, synchronizer, 10000);
                            // Subscribing here wires the node's out-of-work signal to the
                            // service-wide temporary stop and full disposal.
                            masterNode.NoNewItemToProcess += this.OnNoNewItemToProcess; 

                            this.masterNodes.TryAdd(item.MigrationProcessId, masterNode);
                        }
                    }

                    if (this.masterNodes.TryGetValue(item.MigrationProcessId, out masterNode))
                    {
                        // The item id is written as the user id of an InProgress statistics row
                        // for this machine before the controller starts the item.
                        this.UpdateProcessingState(masterNode.GetMigrationProcessInternalEntrySettings(), item.Id);

                        masterNode.GetMigrationProcessController().StartMigrateItem(item.Id, item.PreMigrationStepFail);
                        logger.Info("Starting migration process for item: {0}", item.Id);
                    }
                    else
                    {
                        logger.Error("Attempt to start item migration failed. We could not find a master server with id: {0}", item.MigrationProcessId);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, $"{ nameof(MigrationServiceNode)}.{nameof(StartItemMigrationInternal)}");
                    failedMessage = new SlaveStartItemMigrationCommand()
                    {
                        Item = item
                    };

                    if (!this.disposed)
                    {
                        this.eventsPublisher.PublishErrorMessage(new ErrorMessageEvent
                        {
                            ExceptionType = ex.GetType().AssemblyQualifiedName,
                            ExceptionMessage = ex.Message,
                            ExceptionStackTrace = ex.StackTrace,
                            TypeMessage = failedMessage.GetType().AssemblyQualifiedName,
                            SerializedMessage = JsonConvert.SerializeObject(failedMessage)
                        });
                        SafeActionUtil.Execute(() =>
                        {
                            // Both ids are checked again because the status event needs a
                            // non-empty migration id and item id.
                            if (item != null && !string.IsNullOrEmpty(item.MigrationProcessId) && !string.IsNullOrEmpty(item.Id))
                            {
                                this.eventsPublisher.PublishStateChanged(item.MigrationProcessId, item.Id, ResultStatus.FailureAndSendErrorEmail, true);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// We got a call from the processing logic telling that there is no new item to process
        /// </summary>
        private void OnNoNewItemToProcess(object sender, EventArgs e)
        {
            // Sequence is: refuse if already stopped, set the stop flag, schedule its reset after
            // ten minutes, then dispose every node; new starts and restarts are refused from the
            // moment the flag is set.
            try
            {
                if (this.TemporaryStopped)
                {
                    return;
                }

                TimeSpan timeout = TimeSpan.FromMinutes(10);

                logger.Warn("User was migrated and we are now give some timeout of ({0} msec) to the rest of the data to be transfered to the cloud before disabling instance.", timeout.TotalMilliseconds);

                this.SetTemporaryStopIndication(true);

                // The continuation is not awaited; it clears the flag ten minutes later whatever
                // happens meanwhile, and a second signal in that window is ignored by the check
                // above.
                Task.Delay(timeout).ContinueWith(t =>
                {
                    this.SetTemporaryStopIndication(false);
                    return true;
                });

                if (this.masterNodes.Count > 0)
                {
                    // Keys are copied with ToList first because each DisposeMasterInternal call
                    // removes its key from the dictionary; this loop runs without the write lock.
                    this.masterNodes.Select(m => m.Key).ToList().ForEach(key => this.DisposeMasterInternal(key));
                }
            }
            catch (mireza.Migration.Core.CustomExceptions.SynchronizeException ex)
            {
                // Synchronization failures are logged at warning level; everything else is logged
                // as an error, and neither is rethrown into the node that raised the event.
                logger.Warn(ex, $"PowerUsers:{nameof(this.OnNoNewItemToProcess)}");
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"PowerUsers:{nameof(this.OnNoNewItemToProcess)}");
            }
        }

        /// <summary>
        /// Builds a data access object for UserStatistics from the migration configuration and
        /// saves one row through the "UpdateState" operation, marking the user InProgress on this
        /// machine.
        /// </summary>
        private void UpdateProcessingState(Configuration configuration, string userEmailAddress)
        {
            var apiFactory = DbAccessFactory.Create(configuration, typeof(UserStatistics), true, false, false);

            apiFactory.SaveSingleObject(
                new UserStatistics()
                {
                    UserId = userEmailAddress,
                    SlaveId = this.machineName
                },
                new Dictionary<string, object>()
                {
                    { "@bls_Operation", "UpdateState" },
                    { "@MigrationState", MigrationState.InProgress.ToString() },
                    { "@MachineName",   this.machineName }
                });
        }

        /// <summary>
        /// Pauses one item and reports it as Failure; an unknown migration id does nothing, and any
        /// exception, including one from a null item, is only logged.
        /// </summary>
        public void StopMigrateItem(ItemToMigrate item)
        {
            try
            {
                using (WriteLocker locker = new WriteLocker(this.rwMasterNodes))
                {
                    if (this.masterNodes.ContainsKey(item.MigrationProcessId))
                    {
                        this.masterNodes[item.MigrationProcessId].GetMigrationProcessController().StopMigrateItem(item.Id);
                        logger.Info("Pausing migration process for item: {0}", item.Id);

                        this.UpdateStateAsError(item.MigrationProcessId, item.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{ nameof(MigrationServiceNode)}.{nameof(StopMigrateItem)}");
            }
        }

        /// <summary>
        /// Unlike a start, a restart reuses an existing node and is ignored when none exists; it
        /// passes this machine's name and the item's trace flag to the controller and publishes no
        /// state event.
        /// </summary>
        public void RestartMigrateItem(ItemToMigrate item)
        {
            try
            {
                if (this.TemporaryStopped)
                {
                    logger.Warn("Rejecting RESTART item request because currently the service in temporary stopped state.");
                    return;
                }

                using (WriteLocker locker = new WriteLocker(this.rwMasterNodes))
                {
                    if (this.masterNodes.ContainsKey(item.MigrationProcessId))
                    {
                        this.masterNodes[item.MigrationProcessId].GetMigrationProcessController().RestartMigrateItem(item.Id, this.machineName, item.EnableTrace);
                        logger.Info("Restarting migration process for item: {0}", item.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{ nameof(MigrationServiceNode)}.{nameof(RestartMigrateItem)}");
            }
        }

        /// <summary>
        /// A second call returns at once because of the flag; the first disposes all nodes in
        /// parallel, passing isShutdown through to each node.
        /// </summary>
        public void Dispose(bool isShutdown)
        {
            if (this.disposed) { return; } //already disposed
            else { this.disposed = true; }

            if (this.masterNodes.Count > 0)
            {
                // Each disposal runs through SafeActionUtil.Execute, and DisposeMasterInternal
                // logs its own exceptions, so one node's disposal error is not raised out of this
                // loop.
                Parallel.ForEach(this.masterNodes.Select(m => m.Key), key =>
                {
                    SafeActionUtil.Execute(() => this.DisposeMasterInternal(key, isShutdown));
                });
            }
        }

        /// <summary>
        /// Builds everything a new node needs: repository data, a transformed start payload, a
        /// prepared and saved configuration, cleared statistics, logging levels and license data.
        /// Throws when the repository row or its migration data is missing, and
        /// StartItemMigrationInternal turns that into error events.
        /// </summary>
        private IProcessController CreateController(string migrationProcessId, out Configuration outConfiguration)
        {
            logger.Debug("Retrieving migration process configuration from repository...");

            var migrationProcessInternalEntry = this.migrationProcessInternalRepository.Get(migrationProcessId);

            if (migrationProcessInternalEntry == null || migrationProcessInternalEntry.MigrationData == null)
            {
                logger.Warn("we could not find a row in MigrationProcessInternal that contain migration data");
                throw new Exception("Attempt to execute a migration failed because we could not find the migration data in repository.");
            }

            logger.Debug("Start transforming data...");

            var startMigrationData = ConfigurationPreprocessor.TransformOut(migrationProcessInternalEntry.MigrationData, migrationProcessId);

            logger.Debug("Migration process configuration retrieved successfully");

            var migrationObject = this.PrepareConfigurationToMigrateAndGetMigrationObject(startMigrationData);

            outConfiguration = migrationObject.Configuration;

            logger.Debug("Clearing existing statistics");
            SafeActionUtil.Execute(() =>
            {
                // Old totals and per-user statistics for this configuration are cleared before a
                // new controller starts writing them.
                TotalStatisticsManager.Clear(migrationObject.Configuration);
                StatisticsManager.Clear(migrationObject.Configuration);
            });

            if (!runMaster)
            {
                // Local cache clearing and trace archiving happen only when this process is not
                // also the master, since runMaster decides which side owns those files.
                SafeActionUtil.Execute(() =>
                {
                    logger.Debug("Clearing existing cache files");
                    ThreadControllerBase.ClearStatistics(migrationObject.Configuration, false);
                    logger.Debug("Clearing existing trace files");
                    MigrationTraceTarget.ArchiveTrace(migrationObject.Configuration);
                });
            }

            logger.Debug("Applying SlaveService logging level...");
            // Only the levels of the "migration.trace.*" and "mireza.*" rules are copied
            // into the migration configuration. ReconfigExistingLoggers is then needed so loggers
            // that already exist pick up the change.
            foreach (LoggingRule rule in LogManager.Configuration.LoggingRules)
            {
                if (rule.LoggerNamePattern == "migration.trace.*" || rule.LoggerNamePattern == "mireza.*")
                {
                    migrationObject.Configuration.ApplyLoggingLevel(rule);
                }
            }
            LogManager.ReconfigExistingLoggers();

            // License data is looked up by the configuration's key; its ProgressStatsEnabled flag
            // is handed to the controller.
            var licenseData = this.serverLicenseVerifier.GetLicenseData(migrationObject.Configuration.LicenseKey);

            // The last argument routes the controller's per-user completion reports to UpdateUser,
            // bound to this migration id.
            var controller = new ProcessController(
                migrationObject.Configuration,
                startMigrationData.CheckUsersOnly,
                migrationObject.CancellationTokenSource,
                migrationObject.UpdateUserOnMigrationEnd,
                startMigrationData.IsRequestForDesktop,
                licenseData.ProgressStatsEnabled,
                (userIds, isMigrationEnded, isFinalUpdate, resultStatus) => this.UpdateUser(migrationProcessId, userIds, isMigrationEnded, resultStatus))
            {
                CustomerId = startMigrationData.CustomerId,
                ConfigurationName = startMigrationData.ConfigurationName,
                MigrationStartDate = migrationProcessInternalEntry.MigrationStartDate
            };

            return controller;
        }

        /// <summary>
        /// Acts only when the migration has ended. For any status other than Failure, it
        /// synchronizes each user's final data (when the node still exists) and publishes the
        /// status with retries. Cache files are then cleaned for every status. E.g. a Failure
        /// report publishes nothing but still cleans cache files.
        /// </summary>
        private void UpdateUser(string migrationProcessId, List<string> userIds, bool isMigrationEnded, int resultStatus)
        {
            if (isMigrationEnded)
            {
                MasterServiceNode masterNode;
                // The node may already be gone, for example after OnNoNewItemToProcess disposed
                // everything; then statistics work is skipped but status events are still
                // published.
                this.masterNodes.TryGetValue(migrationProcessId, out masterNode);

                if (resultStatus != (int)ResultStatus.Failure)
                {
                    if (masterNode != null)
                    {
                        userIds.ForEach(userId => masterNode.GetStatisticsSynchronizer().SynchronizeFinalUserData(userId));
                    }

                    foreach (var userId in userIds)
                    {
                        // Each user's event gets its own retry run, so one failing publish does
                        // not block the others; the disposed check is repeated inside because
                        // retries may run after Dispose.
                        this.retryExecuter.Execute(() =>
                        {
                            if (!this.disposed)
                            {
                                this.eventsPublisher.PublishStateChanged(migrationProcessId, userId, (ResultStatus)resultStatus);
                            }
                        }, "PublishStateChangedError");
                    }
                }

                if (masterNode != null)
                {
                    userIds.ForEach(userId => masterNode.GetStatisticsSynchronizer().CleanupCacheFiles(userId));
                }
            }
        }

        /// <summary>
        /// Prepares the configuration for this slave, writes it to a migration path built by the
        /// files manager and wraps it in a MigrationObject together with that path.
        /// </summary>
        private MigrationObject PrepareConfigurationToMigrateAndGetMigrationObject(StartMigrationData migrationData)
        {
            logger.Info("Starting to prepare a configuration to migrate...");

            Configuration configToMigrate = this.configurationHelper.PrepareConfigurationToMigrate(migrationData, isCalledFromSlaveService: true);

            string fileName = null, localPath = null;
            // fileName and localPath start null and are filled through ref by the files manager;
            // localPath must be set, since its directory is used next.
            this.configurationFileManager.BuildMigrationPath(migrationData, configToMigrate, ref fileName, ref localPath);
            // Older files in the target directory are cleaned up before the new configuration file
            // is saved next to them.
            MigrationHelper.ClenupOldestFilesFromDirectory(new FileInfo(localPath).Directory, 5);
            configToMigrate.Save(localPath);

            if (!this.runMaster)
            {
                logger.Debug(@"Cleaning SS cache files...");
                this.retryExecuter.Execute(() => DbAccessFactory.RemoveCacheFiles(configToMigrate), "RemoveCacheFilesError");
                logger.Debug(@"Cleaned SS cache file");
            }

            var migrationObject = new MigrationObject();
            // The power-edition flag is set only when the migration platform is Google.
            migrationObject.SetIsPowerEditionMigration(configToMigrate.MigrationPlatform == MigrationPlatformExport.Google);
            migrationObject.SetConfiguration(configToMigrate);
            migrationObject.SetMigrationPath(localPath);

            return migrationObject;
        }

        /// <summary>
        /// Returns an empty dictionary when no node exists; otherwise maps each migration id to its
        /// controller's currently processing items, without taking the reader-writer lock.
        /// </summary>
        public Dictionary<string, List<SecondaryServiceProcessingItem>> GetState()
        {
            Dictionary<string, List<SecondaryServiceProcessingItem>> state = new Dictionary<string, List<SecondaryServiceProcessingItem>>();

            if (this.masterNodes != null && this.masterNodes.Count > 0)
            {
                SafeActionUtil.Execute(() =>
                {
                    state = this.masterNodes.ToDictionary(mn => mn.Key, mn => mn.Value.GetMigrationProcessController().CurrentlyProcessingItems);

                    return state;
                });
            }

            return state;
        }

        /// <summary>
        /// A failure while reading the pending state is logged and reported as Unknown rather than
        /// thrown.
        /// </summary>
        public PendingOperation GetPendingOperation()
        {
            try
            {
                return this.secondaryServicePendingState.PendingOperation;
            }
            catch (Exception ex)
            {
                logger.Warn(ex, $"{nameof(MigrationServiceNode)}.{{0}}", nameof(GetPendingOperation));
                return PendingOperation.Unknown;
            }
        }

        /// <summary>
        /// Kills one item's process through its controller and reports the item as Failure; an
        /// unknown migration id does nothing and errors are only logged.
        /// </summary>
        public void KillMigrationItemProcess(string migrationId, string id)
        {
            try
            {
                using (WriteLocker locker = new WriteLocker(this.rwMasterNodes))
                {
                    if (this.masterNodes.ContainsKey(migrationId))
                    {
                        logger.Debug("Killing migration item process with id {0}", id);

                        this.masterNodes[migrationId].GetMigrationProcessController().KillMigrationProcess(id);

                        this.eventsPublisher.PublishStateChanged(migrationId, id, ResultStatus.Failure);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{ nameof(MigrationServiceNode)}.{nameof(KillMigrationItemProcess)}");
            }
        }

        /// <summary>
        /// Consumes this migration's cached watcher settings, finds trace files left in the watched
        /// folder under the orphaned-file pattern and dispatches them to cloud storage. Sent files
        /// are marked for deletion from disk.
        /// </summary>
        private void SendLogFiles(string migrationId, out DateTime? migrationStartDate)
        {
            migrationStartDate = null;
            try
            {
                logger.Trace("SendLogFiles started");

                CloudStorageTraceFilesWatcherSettings watcherSettings;

                if (!this.notStartedProcessesTraceFilesWatcherParametersCache.TryRemove(migrationId, out watcherSettings))
                {
                    logger.Error("SendLogFiles couldn't get CloudStorageTraceFilesWatcherParameters from cache. migrationId = '{0}'", migrationId);
                    return;
                }

                // Set before the file search, so the caller gets the start date even when no
                // orphaned files are found; it stays null when the cache has no entry.
                migrationStartDate = watcherSettings.MigrationStartDate;

                logger.Trace("SendLogFiles migrationId = '{0}' settings '{1}'", migrationId, JsonConvert.SerializeObject(watcherSettings));

                var options = watcherSettings.FileToWatch;

                //search for the orphaned files (i.e. the one that not sent to the cloud by the process prior to the process termination)
                var di = new DirectoryInfo(options.Folder);

                List<FileInfo> orphanedTraceFiles = di.GetFiles(options.OrphanedFileNamePattern).ToList();

                logger.Trace("Looking for the orphaned files with the masked '{0}' in the directory = '{1}'", options.OrphanedFileNamePattern, options.Folder);

                // No matching files means nothing is dispatched, and the method returns without
                // the finished trace message.
                if (orphanedTraceFiles == null || !orphanedTraceFiles.Any())
                {
                    logger.Trace("Didn't find any file with masked '{0}'", options.OrphanedFileNamePattern);
                    return;
                }

                var orphanedfilesToSend = string.Join(",", orphanedTraceFiles.Select(kp => kp.FullName).ToList());
                logger.Trace("Found the following orphanded files [{0}]", orphanedfilesToSend);

                //now send the orphaned files to the cloud
                var cloudStorageJobs = PrepareFilesMigrationJobs(orphanedTraceFiles, watcherSettings, true);

                this.cloudStorageFilesDispatcher.DispatchMigrationTraceFilesJobs(cloudStorageJobs);

                logger.Trace("SendLogFiles finished");
            }
            catch (Exception ex)
            {
                logger.Warn(ex, $"{ nameof(MigrationServiceNode)}.{nameof(SendLogFiles)}");
            }
        }

        /// <summary>
        /// Returns an empty list for empty input or when grouping yields null; otherwise makes one
        /// job per group of files, grouped by a "yyyy-MM-dd" date in their names, all sharing the
        /// same settings and delete flag.
        /// </summary>
        private static IEnumerable<TraceFileCloudStorageJob> PrepareFilesMigrationJobs(IEnumerable<FileInfo> files, CloudStorageTraceFilesWatcherSettings settings, bool removeSentFilesFromDisk)
        {
            if (!files.Any())
            {
                return new List<TraceFileCloudStorageJob>();
            }

            var resultJobs = new List<TraceFileCloudStorageJob>();

            var filesGroupedByName = MigrationTraceFilesGroupingUtil.GroupFileInfosByFileNameDate(files, "yyyy-MM-dd", true);

            if (filesGroupedByName != null)
            {
                foreach (var filesAndName in filesGroupedByName)
                {
                    TraceFileCloudStorageJob job = new TraceFileCloudStorageJob()
                    {
                        FilesToTransfer = filesAndName.FileInfos,
                        RemoveSentFilesFromDisk = removeSentFilesFromDisk,
                        Settings = settings
                    };

                    resultJobs.Add(job);
                }
            }

            return resultJobs;
        }

        /// <summary>
        /// Resolves the configuration's name, and its parent's name when there is one, from the
        /// repository, then dispatches the service trace files with those names.
        /// </summary>
        private void SendServiceTraceFile(Configuration configuration, DateTime? migrationStartDate)
        {
            try
            {
                // ApplicationName is parsed as a Guid here; a value that is not a GUID throws and
                // is only logged below.
                var configurationEntry = this.configurationRepository.GetById(new Guid(configuration.ApplicationName));
                string configName = configurationEntry.Name;

                // Stays empty when there is no parent id or the parent entry is not found.
                string parentConfigName = string.Empty;
                if (configurationEntry.ParentId.HasValue)
                {
                    var parentConfigurationEntry = this.configurationRepository.GetById(configurationEntry.ParentId.Value);
                    if (parentConfigurationEntry != null)
                    {
                        parentConfigName = parentConfigurationEntry.Name;
                    }
                }

                var watcherParameters = new CloudStorageDispatchParameters()
                {
                    Configuration = configuration,
                    ConfigurationName = configName,
                    ParentConfigurationName = parentConfigName,
                    DomainName = configuration.ImportDomain,
                    DispatchType = DispatchFilesType.Service,
                    StartMigrationDate = migrationStartDate ?? DateTime.MinValue,
                    TraceType = CloudStorageTraceType.Service,
                    SlaveId      = Environment.MachineName
                };

                logger.Debug("Send the trace file for a particular configuration");
                this.cloudStorageFilesDispatcher.DispatchServiceTraceFiles(watcherParameters);
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{ nameof(MigrationServiceNode)}.{nameof(SendServiceTraceFile)}");
            }
        }

        /// <summary>
        /// Set only through SetTemporaryStopIndication, by OnNoNewItemToProcess and its ten-minute
        /// continuation; it is a plain property read without the lock.
        /// </summary>
        public bool TemporaryStopped { get; private set; } = false;

        private void SetTemporaryStopIndication(bool value)
        {
            this.TemporaryStopped = value;
        }
    }
}
