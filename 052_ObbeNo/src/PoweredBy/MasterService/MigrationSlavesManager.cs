/*
 * Keeps the overall migrations this primary service is processing and the secondary services that
 * run their items, and hands items out to those services. A caller picks a service with
 * GetNextAvailableSecondaryId, which refreshes a throttled cache of services with free room, then
 * calls StartMigrationForItem, which records the item in that service's state, runs any pre-steps,
 * loads the item's migration history and starts the item over the service's client. Controller
 * events and periodic checks take items back from stopped, disconnected, failing or timed-out
 * services and either report a final state or requeue them. Three concurrent dictionaries hold the
 * shared state, and after RestoreState a pause signal holds allocation until OnFailedItemsSync has
 * requeued the failed items.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Proto.Common;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.FailedItems;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.LinkParser;
using mireza.Migration.ExchangeWS.Export;
using mireza.Migration.ExchangeWS.Import;
using mireza.Migration.MigrationProcess.Powershell;
using Microsoft.Extensions.Options;
using NLog;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Extensions;
using PoweredBy.MasterService.MigrationHistory;
using PoweredBy.MasterService.Models;
using PoweredBy.MasterService.ServiceSettings;
using PoweredBy.MasterService.Utils;
using PoweredBy.MigrationInterface.Grpc;
using PoweredBy.MigrationInterface.Models;
using Newtonsoft.Json;
using MigrationState = mireza.Migration.Core.MigrationState;

namespace PoweredBy.MasterService
{
    public partial class MigrationSlavesManager : IMigrationSlavesManager, IRestorable, IDisposable
    {
        private static readonly Logger _logger = LogManager.GetLogger("MigrationSlavesManager");
        private readonly ISlaveServicesController _slaveServiceController;
        private readonly IStatisticMigrationRepository _statistics;
        private readonly IEventsPublisher _eventsPublisher;
        private readonly IOverallMigrationsState _overallMigrationsState;
        private readonly IMigrationHistoryAllocator _migrationHistoryAllocator;
        private readonly FailedItemsMonitor _failedItemsMonitor;
        private readonly IMigrationProcessInternalRepository _migrationProcessRepository;
        private readonly IConfigurationHelper _configurationHelper;
        private readonly IUserMigrationTimeRepository _userMigrationTimeRepository;
        private readonly IGrpcClientsFactory _grpcClientsFactory;
        private readonly IStatisticsManager _statisticsManager;
        private readonly IOptions<ServiceConfig> _serviceConfig;
        private readonly IServiceSettingsResolver _serviceSettingsResolver;
        private readonly ILinkParserMappingPrecheck _linkParserMappingPrecheck;
        private readonly IFailedItemSynchronizer _failedItemSynchronizer;
        private readonly string _appVersion;
        /// <summary>
        /// Migrations being processed, keyed by application name, which AddNewMigration uses as the
        /// overall migration id. Entries leave on completion, when no secondary service appears in
        /// time, and all at once when RestoreState rebuilds the dictionary. Several event handlers
        /// check membership here before requeuing, so items of a removed migration are never
        /// requeued.
        /// </summary>
        private readonly ConcurrentDictionary<string, ProcessingMigration>             _processingMigrations     = new ConcurrentDictionary<string, ProcessingMigration>();
        /// <summary>
        /// Snapshots built by GetProcessingMigrationById and filled lazily by
        /// GetProcessingMigrationByIdCached. A snapshot is not rebuilt while its entry stays. It is
        /// dropped only when the migration is added again, completed, removed for lack of services,
        /// or when state is restored.
        /// </summary>
        private readonly ConcurrentDictionary<string, ProcessingMigrationInfo>         _processingMigrationInfos = new ConcurrentDictionary<string, ProcessingMigrationInfo>();
        /// <summary>
        /// Secondary services this primary has registered, keyed by slave id. UpdateServicesList
        /// adds entries. The dead and stopped events and CleanupFailedSlaves remove them. A session
        /// change leaves the entry and only clears its running items.
        /// </summary>
        private readonly ConcurrentDictionary<string, SlaveServiceInfo>                _slaves                   = new ConcurrentDictionary<string, SlaveServiceInfo>();
        /// <summary>
        /// Starts set, so Wait returns at once in normal operation. RestoreState resets it and
        /// OnFailedItemsSync sets it again, and GetNextToMigrateItem blocks on it in between.
        /// </summary>
        private readonly ManualResetEventSlim _pauseAllocationSignal = new ManualResetEventSlim(true);
        /// <summary>
        /// One cancellation source per item whose history load may still be pending, keyed by
        /// application name and item id. CheckStateRequestedToMigrationItems leaves a timed-out
        /// item alone while its key is here. TryRemoveCancellationTokenSource removes an entry and
        /// cancels it.
        /// </summary>
        private readonly ConcurrentDictionary<StringPair, CancellationTokenSource> _activeMigrations = new ConcurrentDictionary<StringPair, CancellationTokenSource>();
        /// <summary>
        /// Caps at 50 the Parallel.ForEach loops that pass these options. The dead-slave handler
        /// and StopOverallMigration call Parallel.ForEach without them and run with the default
        /// settings.
        /// </summary>
        protected ParallelOptions                                                      _parallelOptions =  new ParallelOptions { MaxDegreeOfParallelism = 50 };
        /// <summary>
        /// Used only to send the StartItemMigration call to a secondary service in
        /// StartMigrationForItem, so that one call is retried under this executor's settings.
        /// </summary>
        private readonly IRetryExecuter                                                _addStatusRetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 1000, 10000));
        /// <summary>
        /// The exporter and importer fields are replaced on each ProcessDelegates call, so they
        /// hold the objects from the most recent item whose delegates were processed.
        /// </summary>
        private MailDelegateExporter _mailDelegateExporter;
        private MailDelegateImporter _mailDelegateImporter;
        /// <summary>
        /// Re-entry guard for CheckStateRequestedToMigrationItems. A call that finds it set returns
        /// at once, and the finally block of the running call clears it.
        /// </summary>
        private bool _isCheckingCheckStateRequestedToMigrationItems;
        private bool _disposed;
        /// <summary>
        /// Set by RestoreState and cleared by OnFailedItemsSync, and read and written only through
        /// Volatile.
        /// </summary>
        private bool _isRestoring;
        /// <summary>
        /// These three fields form the allocation cache rebuilt by
        /// UpdateSlavesRunningMigrationsCacheAndAvailableServices. The timestamp starts at
        /// DateTime.MinValue, so the first call always rebuilds the cache.
        /// </summary>
        private List<AvailableSecondaryServiceWrapper> _availableServicesCache;
        private Dictionary<string, Dictionary<string, List<SecondaryServiceProcessingItem>>> _slavesRunningMigrationsCache;
        private DateTime                                                                     _timeLastMigrateHistories = DateTime.MinValue;
        /// <summary>
        /// Filled on the first call to ShouldAllocateBusyServicesFirst and returned unchanged after
        /// that.
        /// </summary>
        private bool?                                                                        _shouldAllocateBusyServicesFirst;

        /// <summary>
        /// Each dependency is checked for null and throws ArgumentNullException. The constructor
        /// then subscribes to three controller events whose handlers take items back from a
        /// secondary service that stops or reconnects. The failed-items monitor is created here,
        /// but only RestoreState starts it.
        /// </summary>
        public MigrationSlavesManager(ISlaveServicesController slaveServicesController,
            IStatisticMigrationRepository statistics,
            IEventsPublisher              eventsPublisher,
            IOverallMigrationsState       overallMigrationsState,
            IMigrationProcessInternalRepository  migrationProcessRepository,
            IConfigurationHelper          configurationHelper,
            IUserMigrationTimeRepository  userMigrationTimeRepository,
            IMigrationHistoryAllocator migrationHistoryAllocator,
            IGrpcClientsFactory           grpcClientsFactory,
            IStatisticsManager            statisticsManager,
            IOptions<ServiceConfig>       serviceConfig,
            IServiceSettingsResolver      serviceSettingsResolver,
            ILinkParserMappingPrecheck    linkParserMappingPrecheck,
            IFailedItemSynchronizer       failedItemSynchronizer)
        {
            _slaveServiceController = slaveServicesController ?? throw new ArgumentNullException(nameof(slaveServicesController));
            _statistics             = statistics              ?? throw new ArgumentNullException(nameof(statistics));
            _eventsPublisher        = eventsPublisher         ?? throw new ArgumentNullException(nameof(eventsPublisher));
            _overallMigrationsState = overallMigrationsState  ?? throw new ArgumentNullException(nameof(overallMigrationsState));
            _migrationHistoryAllocator = migrationHistoryAllocator ?? throw new ArgumentNullException(nameof(migrationHistoryAllocator));
            _migrationProcessRepository = migrationProcessRepository ?? throw new ArgumentNullException(nameof(migrationProcessRepository));
            _configurationHelper = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));
            _userMigrationTimeRepository = userMigrationTimeRepository ?? throw new ArgumentNullException(nameof(userMigrationTimeRepository));
            _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
            _statisticsManager = statisticsManager ?? throw new ArgumentNullException(nameof(statisticsManager));
            _serviceConfig = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
            _serviceSettingsResolver = serviceSettingsResolver ?? throw new ArgumentNullException(nameof(serviceSettingsResolver));
            _linkParserMappingPrecheck = linkParserMappingPrecheck ?? throw new ArgumentNullException(nameof(linkParserMappingPrecheck));
            _failedItemSynchronizer    = failedItemSynchronizer    ?? throw new ArgumentNullException(nameof(failedItemSynchronizer));
            // A dead service is removed from _slaves first, so it can no longer be chosen. Its
            // running items are read from a copy of its state. For each migration still being
            // processed, every item goes through TryPutFailedMigrationInQueueAndRestartItem, which
            // reports a stored final state or requeues the item.
            _slaveServiceController.SlaveDeadEvent    += (e, args) => {SafeActionUtil.Execute(() => {
                    _logger.WarnToEventLog($"The slave service '{args.SlaveId}' was stopped");
                    if (_slaves.TryRemove(args.SlaveId, out SlaveServiceInfo slave) && slave != null)
                    {
                        Parallel.ForEach(slave.State.GetCopyRunningMigration(), e =>
                        {
                            if (_processingMigrations.TryGetValue(e.Key, out var _))
                            {
                                e.Value.ForEach(m =>
                                {
                                    _logger.Info($"The item '{m.ItemId}' is going to be removed from slave '{m.SlaveId}' due to the service is not responding.");
                                    TryPutFailedMigrationInQueueAndRestartItem(e.Key, m.ItemId);
                                });
                            }
                        });
                    }
                }); };
            _slaveServiceController.SlaveStoppedEvent += OnPrimarySlaveMigrationServiceStopped;
            // A reconnecting service keeps its _slaves entry, unlike a dead one. Only its
            // per-migration item lists are dropped and their items restarted. An unknown slave id
            // returns at once. Any exception is logged rather than thrown back to the controller.
            _slaveServiceController.SlaveSessionChangedEvent += (e, args) => {
                SlaveServiceInfo slave;
                try
                {
                    slave = null;
                    if (!_slaves.TryGetValue(args.SlaveId, out slave))
                    {
                        return;
                    }
                    Dictionary<string, List<MigrationItemInfo>> runningMigrations = slave.State.GetCopyRunningMigration();
                    if (runningMigrations.Count > 0)
                    {
                        _logger.WarnToEventLog("The slave '{0}' was disconnected during a running migration.", args.SlaveId);
                    }
                    // The loop walks a copy returned by GetCopyRunningMigration, so removing
                    // migrations from the live state inside it does not disturb the iteration.
                    Parallel.ForEach(runningMigrations, _parallelOptions, item =>
                    {
                        // The whole migration entry is removed before its items are restarted, so
                        // the reconnected service no longer counts them toward its load.
                        slave.State.TryRemoveOverallMigration(item.Key);
                        if (_processingMigrations.TryGetValue(item.Key, out var _))
                        {
                            item.Value.ForEach(m =>
                            {
                                _logger.Info($"The item '{m.ItemId}' is going to be restarted due to a disconnection of slave '{m.SlaveId}'.");
                                TryPutFailedMigrationInQueueAndRestartItem(item.Key, m.ItemId);
                            });
                        }
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error on slave reconnection. Cannot find the information of the slave being reconnected.");
                }
            };
            // The version string is compared with each service's version, both when choosing
            // available services and when GetSecondaryServiceStatus reports a mismatch.
            _appVersion = VersionHelper.GetAppVersionString();
            _failedItemsMonitor = new FailedItemsMonitor(_serviceConfig);
        }

        /// <summary>
        /// Handles a service that exits normally in the same way as a dead one: it is removed from
        /// _slaves and its items in still-processed migrations are put back through
        /// TryPutFailedMigrationInQueueAndRestartItem. This loop honours _parallelOptions, and any
        /// exception is logged.
        /// </summary>
        private void OnPrimarySlaveMigrationServiceStopped(object sender, SecondaryMigrationServiceStoppedEventArgs e)
        {
            try
            {
                _logger.InfoToEventLog($"The agent {e.ServiceId} exited normally. Its work was completed by a secondary service.");
                if (_slaves.TryRemove(e.ServiceId, out SlaveServiceInfo slave))
                {
                    Parallel.ForEach(slave.State.GetCopyRunningMigration(), _parallelOptions, item =>
                    {
                        if (_processingMigrations.TryGetValue(item.Key, out var _))
                        {
                            item.Value.ForEach(m =>
                            {
                                _logger.Info(EmbeddedStringResolver.GetString(1386461829), m.ItemId, m.SlaveId);
                                TryPutFailedMigrationInQueueAndRestartItem(item.Key, m.ItemId);
                            });
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on stopping the primary slave.");
            }
        }

        /// <summary>
        /// TryAdd keeps an entry that already exists under the same application name, so the new
        /// data is discarded in that case. The cached snapshot is dropped either way, so the next
        /// cached read rebuilds it from whichever entry is in the dictionary.
        /// </summary>
        public void AddNewMigration(StartMigrationData startMigrationData)
        {
            ProcessingMigration newProcessingMigration = new ProcessingMigration(startMigrationData, _configurationHelper, _serviceConfig);
            _processingMigrations.TryAdd(startMigrationData.ApplicationName, newProcessingMigration);
            _processingMigrationInfos.TryRemove(startMigrationData.ApplicationName, out _);
        }
        public List<string> GetWaitingToCompleteIdentificatorMigrations()
        {
            // Lists the migrations flagged by MoveMigrationToWaitingState. These are the ones
            // GetMigrationIdentificatorsToProcess leaves out.
            return _processingMigrations.Values.ToList().FindAll(e => e.IsWaitingToComplete).Select(e => e.MigrationData.ApplicationName).ToList();
        }
        /// <summary>
        /// Orders the migrations that are not waiting so that the one allocated least recently
        /// comes first. With parent-based allocation, migrations sharing a RootId are grouped and
        /// each group contributes only its member with the oldest LatestAllocateMigrationItemTime.
        /// </summary>
        public List<string> GetMigrationIdentificatorsToProcess()
        {
            if (_serviceConfig.Value.AllocateMigrationItemsBasedOnParentConfiguration)
            {
                return _processingMigrations.Values.ToList()
                                           .FindAll(e => !e.IsWaitingToComplete)
                                           .GroupBy(e => e.MigrationData.RootId)
                                           .OrderBy(e =>
                                           {
                                               List<ProcessingMigration> migrations = e.ToList();
                                               if (migrations.Count > 1) { return migrations.Max(by => by.LatestAllocateMigrationItemTime); }
                                               return migrations.Min(e => e.LatestAllocateMigrationItemTime);
                                           })
                                           .Select(e => e.OrderBy(e => e.LatestAllocateMigrationItemTime).FirstOrDefault())
                                           .Select(e => e.MigrationData.ApplicationName)
                                           .ToList();
            }
            return _processingMigrations.Values.ToList().FindAll(e => !e.IsWaitingToComplete).OrderBy(e => e.LatestAllocateMigrationItemTime).Select(e => e.MigrationData.ApplicationName).ToList();
        }

        public List<RunningOverallMigrationInfo> GetRunningOverallMigrations()
        {
            // Includes migrations in the waiting-to-complete state, unlike
            // GetMigrationIdentificatorsToProcess.
            return _processingMigrations.Values.Select(e => new RunningOverallMigrationInfo
            {
                ProjectId = e.MigrationData.ProjectId,
                Domain = e.Configuration.ImportDomain,
                Id = e.MigrationData.ApplicationName,
                CountQueuedMigrationItems = e.CountQueuedMigrationItems,
            }).ToList();
        }

        public int CountMigrationToProcess()
        {
            // With parent-based allocation this counts one migration per RootId rather than every
            // migration, because it counts the list GetMigrationIdentificatorsToProcess returns.
            return GetMigrationIdentificatorsToProcess().Count;
        }

        public int CountWaitingToCompleteMigrations()
        {
            return GetWaitingToCompleteIdentificatorMigrations().Count();
        }

        public bool HasItemsQueuedForMigration(string overallMigrationId)
        {
            // Returns false for an unknown id and for a null entry.
            if (_processingMigrations.TryGetValue(overallMigrationId, out var processingMigration))
            {
                if (processingMigration != null)
                {
                    return processingMigration.HasItemsQueuedForMigration();
                }
            }
            return false;
        }

        /// <summary>
        /// Get the item id of the next item to be migrated for a secondary services.
        /// </summary>
        /// <returns>The id of the next item to migrate. If there's not an item to migrate it returns null.</returns>
        public NextItemToMigrate GetNextToMigrateItem(string overallMigrationId)
        {
            if (_processingMigrations.TryGetValue(overallMigrationId, out var processingMigration))
            {
                if (processingMigration != null)
                {
                    NextItemToMigrate item = processingMigration.GetNextMigrationItemId();
                    // When nothing is queued while a restored state is still waiting for its
                    // failed items, the caller blocks with no timeout until OnFailedItemsSync sets
                    // the signal. It then asks once more, so that items just requeued from the
                    // failed list can be handed out.
                    if (item == null && Volatile.Read(ref _isRestoring))
                    {
                        _pauseAllocationSignal.Wait();
                        item = processingMigration.GetNextMigrationItemId();
                    }
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Measures how long a migration has gone with no registered secondary service. Every call
        /// made while at least one service is registered refreshes LatestActivityTime, so the clock
        /// counts only unbroken time with zero services. Example: with a limit of 30, a migration
        /// last active 31 minutes ago with no services is removed and marked as an error. At 29
        /// minutes it stays.
        /// </summary>
        public void CheckIsOverallMigrationShouldContinueProcessing(string overallMigrationId, IMigrationProcessRepository migrationProcessRepository)
        {
            if (_processingMigrations.TryGetValue(overallMigrationId, out var processingMigration))
            {
                if (_slaves.Count == 0)
                {
                    if ((DateTime.UtcNow - processingMigration.LatestActivityTime).TotalMinutes > _serviceConfig.Value.TimeLimitToWaitAvailableSecondaryServicesMins)
                    {
                        _processingMigrations.TryRemove(processingMigration.MigrationData.ApplicationName, out ProcessingMigration _);
                        _processingMigrationInfos.TryRemove(processingMigration.MigrationData.ApplicationName, out ProcessingMigrationInfo _);
                        _overallMigrationsState.SetAsError(processingMigration.MigrationData.ApplicationName, $"Stopped, there aren't secondary services running after {_serviceConfig.Value.TimeLimitToWaitAvailableSecondaryServicesMins} minutes.");
                        _logger.Error("The overall migration '{0}' was removed from the pool of migrations to process because it didn't find any available service.", overallMigrationId);
                    }
                }
                else
                {
                    processingMigration.LatestActivityTime = DateTime.UtcNow;
                }
            }
        }

        public void UpdateAllMigrationStatusItems(Configuration configuration, MigrationState state, string status)
        {
            // Only users with ProcessUser set are updated. A null configuration or user list makes
            // the call do nothing. Each user's statistics object is fetched uncached before its
            // status is written.
            configuration?.UserConfigurations?.FindAll(e => e.ProcessUser).ForEach(e =>
            {
                SafeActionUtil.Execute(() =>
                {
                    _statisticsManager.GetUserStatisticsNonCached(configuration, e.ImportName).UpdateStatus(status, state);
                });
            });
        }

        /// <summary>
        /// Checks whether any secondary service is running the item for another migration of the same project.
        /// This avoids items finish two time because overlap between services. 
        /// </summary>
        public bool IsItemAlreadyProcessingForSameProject(string itemId)
        {
            bool result = false;
            // Migrations are grouped by ImportDomain, and a group is checked only when it holds
            // more than one migration. The item id is then looked up on every registered service
            // among that group's application names. The loop stops at the first match, and it
            // returns false when each domain has a single migration.
            foreach (var item in _processingMigrations.Values.GroupBy(e => e.Configuration.ImportDomain).ToList())
            {
                if (item.Count() > 1) //the next validation must only execute if there are more than 1 group process with same group id
                {
                    HashSet<string> currentIdentifiers = new HashSet<string>(item.Select(e => e.MigrationData.ApplicationName), StringComparer.Ordinal);
                    result = _slaves.Values.Select(e => e.State).Any(e => e.ContainsRunningItem(currentIdentifiers, itemId));
                    if (result) { break; }
                }
            }
            return result;
        }

        public void MigrationItemStateChangedEventFire(string migrationId, string id, ResultStatus status)
        {
            _eventsPublisher.PublishStateChanged(migrationId, id, status);
        }

        public ProcessingMigrationInfo GetProcessingMigrationById(string overallMigrationId)
        {
            // Builds a new snapshot on every call and returns null for an unknown id or a null
            // entry.
            if (_processingMigrations.TryGetValue(overallMigrationId, out var processingMigration))
            {
                if (processingMigration != null) { return new ProcessingMigrationInfo(processingMigration); }
            }
            return null;
        }

        public ProcessingMigrationInfo GetProcessingMigrationByIdCached(string overallMigrationId)
        {
            // A null result from GetProcessingMigrationById is stored like any other value. An id
            // that was unknown when first asked therefore stays null until the entry is removed by
            // AddNewMigration, completion or restore.
            return _processingMigrationInfos.GetOrAdd(overallMigrationId, e => GetProcessingMigrationById(e));
        }

        public int GetSimultaneousMigrationLimit(string overallMigrationId)
        {
            if (_processingMigrations.TryGetValue(overallMigrationId, out var processingMigration))
            {
                // Returns 0 when the migration or its configuration is missing.
                return processingMigration?.Configuration?.LimitSimultaneousMigrationsForConfig ?? default;
            }
            return default;
        }

        /// <summary>
        /// Uses the configuration's ImportDomain as the project id passed to slave state removals.
        /// Returns null when no snapshot or configuration exists.
        /// </summary>
        private string GetProjectIdByOverallMigrationIdCached(string e)
        {
            ProcessingMigrationInfo processingMigrationInfo = GetProcessingMigrationByIdCached(e);
            if (processingMigrationInfo != null && processingMigrationInfo.Configuration != null)
            {
                return processingMigrationInfo.Configuration.ImportDomain;
            }
            return null;
        }

        /// <summary>
        /// Counts every entry, including migrations waiting to complete.
        /// </summary>
        public int RunningMigrationCount => _processingMigrations.Count;

        public void MoveMigrationToWaitingState(string overallMigrationId)
        {
            if (_processingMigrations.TryGetValue(overallMigrationId, out var processMigration))
            {
                if (processMigration != null)
                {
                    // Setting the flag takes the migration out of the allocation order and puts it
                    // in the waiting list, but it stays in _processingMigrations.
                    processMigration.IsWaitingToComplete = true;
                }
            }
        }

        public bool IsMigrationInWaitingToCompleteState(string overallMigrationId)
        {
            if (_processingMigrations.TryGetValue(overallMigrationId, out var processMigration))
            {
                return processMigration.IsWaitingToComplete;
            }
            return false;
        }

        /// <summary>
        /// Removes every service whose error count has reached LimitSecondaryServiceErrors.
        /// Example: with a limit of 3, a service at 3 errors is removed and one at 2 stays. The
        /// selection is copied first, so removing from _slaves inside the loop is allowed. Each
        /// item the service held is marked Failed and an event is published, but the item is not
        /// requeued here.
        /// </summary>
        public void CleanupFailedSlaves()
        {
            Dictionary<string, SlaveServiceInfo> failedSlaves = _slaves.Where(e => e.Value.Errors >= _serviceConfig.Value.LimitSecondaryServiceErrors).ToDictionary(e => e.Key, e => e.Value);
            if (failedSlaves.Count > 0)
            {
                foreach (KeyValuePair<string, SlaveServiceInfo> item in failedSlaves)
                {
                    if (item.Value != null && item.Value.State != null)
                    {
                        var slaveCopyState = item.Value.State.GetCopyRunningMigration();
                        Parallel.ForEach(slaveCopyState, _parallelOptions, e =>
                        {
                            if (_processingMigrations.TryGetValue(e.Key, out var processingMigration))
                            {
                                e.Value.ForEach(i =>
                                {
                                    UpdateStatusAndMigrationDataEventFor(processingMigration.Configuration, i.ItemId, EmbeddedStringResolver.GetString(1386462158), MigrationState.Failed);
                                    // After Dispose no further events are published, here or in
                                    // the other paths that check _disposed.
                                    if (!_disposed)
                                    {
                                        _eventsPublisher.PublishStateChanged(e.Key, i.ItemId, default(ResultStatus));
                                    }
                                });
                            }
                        });
                    }
                    _slaveServiceController.RemoveFailedSlave(item.Key);
                    _logger.Warn("The service '{0}' was removed from available items to migrate because it has reach the limit of errors.", item.Key);
                    _slaves.TryRemove(item.Key, out _);
                }
            }
        }

        /// <summary>
        /// Removes associated migration item to migrate to primary or secondary migration services.
        /// Clears slave state in primary or secondary migration services.
        /// This method is called when the item migration is terminated by completion.
        /// </summary>
        /// <param name="item">The item which was completed.</param>
        /// <param name="resetSlaveErrors">Reset means to clear error statistics and active flags.</param>
        public void RemoveRequestedMigrationItem(string slaveId, ItemToMigrate item, bool resetSlaveErrors = false)
        {
            // Nothing happens unless the item and both of its ids are present. The project id is
            // taken from the cached snapshot so the slave state can drop the item from its
            // per-project bookkeeping as well.
            if (item != null && !String.IsNullOrEmpty(item.MigrationProcessId) && !String.IsNullOrEmpty(item.Id))
            {
                _logger.Info("The item '{0}' was removed from the slave '{1}'", item.Id, slaveId);
                if (_slaves.TryGetValue(slaveId, out SlaveServiceInfo slave))
                {
                    if (slave != null)
                    {
                        if (slave.State != null)
                        {
                            slave.TryRemoveRequestedItem(item.MigrationProcessId, item.Id,
                                                            GetProjectIdByOverallMigrationIdCached(item.MigrationProcessId));
                        }
                        // Clearing errors here is the only shown way a service's error count goes
                        // back down. CatchedSlaveUnexpectedError is what raises it.
                        if (resetSlaveErrors) { slave.ClearErrors(); }
                    }
                }
            }
        }

        public void RemoveStoppedMigrationFromSlave(string slaveId, string overallMigrationId)
        {
            if (_slaves.TryGetValue(slaveId, out SlaveServiceInfo slave))
            {
                if (slave != null)
                {
                    _logger.Info("The service {0} finished a migration. Overall migration id: '{1}'", slaveId, overallMigrationId);
                    // Drops the whole migration entry from this one service's state, with every
                    // item listed under it.
                    slave.State.TryRemoveOverallMigration(overallMigrationId);
                }
            }
        }

        public bool IsMigrationStillRunning(string overallMigrationId)
        {
            // With at least one registered service, a migration counts as running only when some
            // service holds a non-empty item list for it. An empty list counts as not running.
            var sCopy = _slaves.Select(e => e.Value.State).ToList();
            if (sCopy.Count > 0)
            {
                return sCopy.Any(e =>
                {
                    var copyDictionary = e.GetCopyRunningMigration(); 
                    if (copyDictionary.ContainsKey(overallMigrationId) && copyDictionary[overallMigrationId].Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                });
            }
            else //this means the secondary service was unable to finish the migration, so the primary service should run these items
            {
                return _processingMigrations.ContainsKey(overallMigrationId);
            }
        }

        /// <summary>
        /// Sets the state of the overall migration as stopped, then the processing doesn't continue.
        /// Normally called when the the configurations step fails.
        /// </summary>
        /// <param name="overallMigrationId"></param>
        public void StopOverallMigration(string overallMigrationId, StopReason stopReason = StopReason.InMaintenance)
        {
            // Order matters here. Pending history loads are cancelled first, so their
            // continuations do not start items, and each cancelled item is reported as Stopped.
            // The migration is then marked stopped, and every registered service is told in
            // parallel. An unknown migration id does nothing.
            if (_processingMigrations.TryGetValue(overallMigrationId, out var processingMigration))
            {
                if (processingMigration != null)
                {
                    TryRemoveCancellationTokenSource(overallMigrationId);
                    processingMigration.Stop(stopReason);
                    Parallel.ForEach(_slaves, e => SafeActionUtil.Execute(() =>
                    {
                        e.Value.Client.Stop(overallMigrationId, stopReason);
                        _logger.Info("The overall migration '{0}' was stopped. Slave id: '{1}', Stop Reason: '{2}'", overallMigrationId, e.Value.SlaveId, stopReason);
                    }));
                }
            }
        }

        /// <summary>
        /// Cleanup some resources used for a given overall migration. Also, notify slave services to cleanup their resources.
        /// </summary>
        /// <param name="overallMigrationId"></param>
        public void OverallMigrationCompleted(string overallMigrationId)
        {
            // The migration and its cached snapshot are removed before any service is notified, so
            // handlers running at the same time no longer see it as processing.
            _processingMigrations.TryRemove(overallMigrationId, out ProcessingMigration _);
            _processingMigrationInfos.TryRemove(overallMigrationId, out ProcessingMigrationInfo _);
            _slaves.Values.ToList().ForEach(e => SendMigrationCompleted(e, overallMigrationId));
            StopOverallMigration(overallMigrationId);
        }

        public void SendOverallMigrationCompletedForEmptySecondaryServices(string overallMigrationId)
        {
            // Only services with no requested items at all, and which still hold an empty entry
            // for this migration, are told now. Services still busy with items are left to be
            // notified later.
            _slaves.Values.ToList().Where(e => e.State.TotalRequestedToMigrateItems == 0).ToList().ForEach(e =>
            {
                Dictionary<string, List<MigrationItemInfo>> copyRunningMigrations = e.State.GetCopyRunningMigration();
                if (copyRunningMigrations.ContainsKey(overallMigrationId) && copyRunningMigrations[overallMigrationId].Count == 0)
                {
                    SendMigrationCompleted(e, overallMigrationId);
                }
            });
        }

        /// <summary>
        /// The service's state entry is removed only after the completion call returns, because it
        /// follows that call inside the same action.
        /// </summary>
        private void SendMigrationCompleted(SlaveServiceInfo slave, string overallMigrationId)
        {
            SafeActionUtil.Execute(() => 
            {
                slave.Client.MigrationCompleted(overallMigrationId);
                _logger.Info($"Slave '{slave.SlaveId}' was notified about the end of the overall migration '{overallMigrationId}'.");
                slave.State.TryRemoveOverallMigration(overallMigrationId);
            });
        }

        private void UpdateSlavesRunningMigrationsCacheAndAvailableServices()
        {
            // Skips the rebuild when the cache is non-empty and was built less than 5 seconds ago.
            // An empty cache is rebuilt on every call, so a newly free service is found without
            // waiting.
            if (_availableServicesCache != null && _availableServicesCache.Count > 0)
            {
                if ((DateTime.UtcNow - _timeLastMigrateHistories).TotalSeconds < 5) //to avoid sending too many requests in a row, only one each 5 seconds
                {
                    return;
                }
            }

            UpdateServicesList();

            // Services silent for more than 3 heartbeat intervals are left out of this cache, and
            // every service must appear in it to be eligible below.
            IEnumerable<MasterService.Models.SlaveService> activeSecondaryServices = _slaveServiceController.GetActiveServices().Where(e => !IsServiceNotRespondingTooLong(e, 3));

            _slavesRunningMigrationsCache = activeSecondaryServices.ToDictionary(e => e.SlaveId, e => e.State); 

            // A registered service is eligible when its errors are below the limit, its version
            // equals this service's version, its requested items are below MaxUsers, and it
            // answered heartbeats recently.
            List<SlaveServiceInfo> values = _slaves.Values.Where(e => e.Errors < _serviceConfig.Value.LimitSecondaryServiceErrors
                                                                   && (e.Version == _appVersion)
                                                                   && (e.State.TotalRequestedToMigrateItems < e.MaxUsers)
                                                                   && _slavesRunningMigrationsCache.ContainsKey(e.SlaveId))
                                                    .ToList();

            _availableServicesCache = values.Select(e => new AvailableSecondaryServiceWrapper(e)).ToList();
            _availableServicesCache.ForEach(e =>
            {
                if (!_slavesRunningMigrationsCache.TryGetValue(e.SlaveId, out Dictionary<string, List<SecondaryServiceProcessingItem>> serviceState))
                {
                    e.ActiveProcessWorkers = e.TotalRequestedToMigrateItems * 2;
                    return;
                }
                
                // Load counts 2 workers for each requested item the service has not yet reported,
                // plus the workers it reports. Example: 5 requested, 3 reported with 4, 2 and 2
                // workers gives (5 - 3) * 2 + 8 = 12. With MaxUsers of 10, the service is dropped
                // below.
                int runningActiveProcessWorkers = (e.TotalRequestedToMigrateItems - serviceState.Values.Sum(e => e.Count)) * 2;
                e.ActiveProcessWorkers = runningActiveProcessWorkers + serviceState.Values.Sum(e => e.Sum(e => e.ActiveProcessWorkers));
            });

            _availableServicesCache.RemoveAll(e => e.ActiveProcessWorkers >= e.MaxUsers);
            _timeLastMigrateHistories = DateTime.UtcNow;
            _logger.Trace($"cache updated, available services: {_availableServicesCache.Count}");

        }

        /// <summary>
        /// Serializes a map from application name to each migration's own state string.
        /// RestoreState reads back the same shape.
        /// </summary>
        public string GetState()
        {
            return JsonConvert.SerializeObject(_processingMigrations.ToDictionary(e => e.Key, e => e.Value.GetState()));
        }

        /// <summary>
        /// Null or empty state returns without clearing anything or pausing allocation. Otherwise
        /// the monitor is started and hooked, and allocation is paused before the migrations are
        /// rebuilt, so no item is handed out until OnFailedItemsSync requeues the failed ones. Each
        /// migration is restored from its own string, and its users are loaded into the monitor.
        /// Exceptions are logged.
        /// </summary>
        public void RestoreState(string state)
        {
            try
            {
                Dictionary<string, string> proccessesStates = JsonConvert.DeserializeObject<Dictionary<string, string>>(state);
                if (proccessesStates == null || proccessesStates.Count == 0) { return; }
                _processingMigrations.Clear();
                _processingMigrationInfos.Clear();
                _failedItemsMonitor.Start();
                _failedItemsMonitor.AddFailedItemsHandler(OnFailedItemsSync);
                Volatile.Write(ref _isRestoring, true);
                _pauseAllocationSignal.Reset();

                foreach (var pMigrationState in proccessesStates)
                {
                    ProcessingMigration newProccessingMigration = new ProcessingMigration(_configurationHelper, _serviceConfig);
                    newProccessingMigration.RestoreState(pMigrationState.Value, _migrationProcessRepository);
                    _processingMigrations[pMigrationState.Key] = newProccessingMigration;
                    _failedItemsMonitor.LoadUsers(pMigrationState.Key, newProccessingMigration.Configuration);
                }
            }
            catch (Exception err)
            {
                _logger.Error(err, "Error on restoring the slaves manager state");
            }
        }

        /// <summary>
        /// Requeues each reported failed id for migrations still being processed. The queue group
        /// id filled in by the call is not used here. The handler then unhooks itself, so it runs
        /// once per restore, and lifts the pause so blocked GetNextToMigrateItem callers continue.
        /// </summary>
        private void OnFailedItemsSync(object sender, FailedItemsEventArgs e)
        {
            foreach (var kvpOverallMigration in e.FailedItems)
            {
                if (_processingMigrations.TryGetValue(kvpOverallMigration.Key, out var processingMigration))
                {
                    if (processingMigration != null)
                    {
                        foreach (var failedIdItem in kvpOverallMigration.Value)
                        {
                            int queueGroupId = 0;
                            processingMigration.TryPutFailedMigrationItemInQueue(failedIdItem, ref queueGroupId);
                        }
                    }
                }
            }
            _failedItemsMonitor.RemoveFailedItemsHandler(OnFailedItemsSync);
            Volatile.Write(ref _isRestoring, false);
            _pauseAllocationSignal.Set();
        }

        /// <summary>
        /// Registers each active service not yet in _slaves. When no client can be created, the
        /// service is skipped and tried again on the next refresh. A new entry is seeded with the
        /// items its heartbeat reports, so work already running there counts toward its load.
        /// Failed items are released for every active service, whether new or not.
        /// </summary>
        private void UpdateServicesList()
        {
            foreach (var service in _slaveServiceController.GetActiveServices().ToList())
            {
                if (!_slaves.ContainsKey(service.SlaveId))
                {
                    var client = _slaveServiceController.CreateClient(service.SlaveId);
                    if (client != null)
                    {
                        var newSlave = new SlaveServiceInfo(_grpcClientsFactory, service, client, _userMigrationTimeRepository);
                        foreach (var processItem in service.State)
                        {
                            foreach (var migrationItem in processItem.Value)
                            {
                                newSlave.State.AddMigrationItem(processItem.Key, new MigrationItemInfo(service.SlaveId, migrationItem.Id));
                            }
                        }
                        _slaves.TryAdd(service.SlaveId, newSlave);
                        _logger.Info("The secondary service '{0}' was added to the list of available services to migrate. Is primary service: {1}", service.SlaveId, service.IsPrimary);
                    }
                }
                _failedItemsMonitor.ReleaseItems(service);
            }
        }

        public int GetCurrentlyProcessedItems(string overallMigrationId)
        {
            int currentlyProcessedItems = 0;
            SafeActionUtil.Execute(() => 
            {
                // Sums, over every registered service, the items it holds for this migration.
                currentlyProcessedItems = _slaves.Sum(e => e.Value.State.TotalRequestedToMigrateItemsForOverallMigration(overallMigrationId));
            });
            return currentlyProcessedItems;
        }

        /// <summary>
        /// When the overall migration is in the ToRestartItem state, StartMigrationForItem returns
        /// before recording the item on the service.
        /// </summary>
        private bool ShouldItemCompleteWaitingState(string overallMigrationId, string itemId, string slaveId)
        {
            if (_overallMigrationsState.GetState(overallMigrationId) == MigrationProcessState.ToRestartItem)
            {
                _logger.Debug("the item '{0}'  '{1}' should be restarted by slave '{2}'", overallMigrationId, itemId, slaveId);
                return true;
            }
            return false;
        }

        public void StartMigrationForItem(ProcessingMigrationInfo processingMigrationInfo, string slaveId, NextItemToMigrate item)
        {
            // Throws InvalidOperationException for a null item, an empty slave id or an empty
            // MigrationProcessId. An unregistered slave id makes the call do nothing.
            if (item == null || string.IsNullOrEmpty(slaveId) || string.IsNullOrEmpty(item.MigrationProcessId))
            {
                throw new InvalidOperationException($"The parameter '{nameof(item)}' is invalid.");
            }

            var overallMigrationId = processingMigrationInfo.OverallMigrationId;
            var overallMigrationConfiguration = processingMigrationInfo.Configuration;

            if (_slaves.TryGetValue(slaveId, out var slave))
            {
                if (ShouldItemCompleteWaitingState(overallMigrationId, item.Id, slaveId))
                {
                    return;
                }

                // Returns whether the item was new on this service. Only a new item updates the
                // service's last start time and takes the new-item path below. An item already
                // present with no restart request starts nothing.
                var isNewItemId = slave.State.AddMigrationItem(item.MigrationProcessId, new MigrationItemInfo(slaveId, item.Id));

                if (isNewItemId)
                {
                    slave.UpdateLastMigrationStartTime();
                    _logger.Info($"The item {item.Id} was allocated to a secondary service.");
                }

                // The token is keyed by application name and item id. Stopping the item or its
                // migration cancels the token. ManageAggregatedTaskResult removes it once the
                // continuation has run. Paths that start nothing do not keep it registered.
                var cancelMigrationToken = new StringPair(overallMigrationConfiguration.ApplicationName, item.Id);
                var cancellationTokenSource = new CancellationTokenSource();
                // The source is registered before any pre-step runs, so a stop that arrives during
                // the prechecks or the history load can already cancel it.
                if (item.RestartRequired || isNewItemId) { _activeMigrations[cancelMigrationToken] = cancellationTokenSource; }

                if (item.RestartRequired)
                {
                    UpdateStatusAndMigrationDataEventFor(overallMigrationConfiguration, item.Id, "Restarting item", MigrationState.InProgress);
                    // The continuation is given the token, so a cancellation before it runs skips
                    // ManageAggregatedTaskResult. The map entry is gone by then, because
                    // TryRemoveCancellationTokenSource removes it before cancelling.
                    _migrationHistoryAllocator.LoadMigrationHistoryToRedisAsync(overallMigrationConfiguration, item.Id, cancellationTokenSource).ContinueWith(e =>
                    {
                        ManageAggregatedTaskResult(e, overallMigrationConfiguration, item, slave, () =>
                        {
                            slave.Client.RestartMigrateItem(item);
                            _logger.Info($"The item '{item.Id}' in progress from slave id: '{slave.SlaveId}', overall migration id:'{item.MigrationProcessId}' was restarted.");
                        });
                    }, cancellationTokenSource.Token);
                }
                else if (isNewItemId)
                {
                    UserConfiguration user = processingMigrationInfo.UsersByImportName[item.Id];

                    // When the link parser precheck applies and marks the user as failed, the item
                    // is reported as Error and nothing is started.
                    if (_linkParserMappingPrecheck.IsApplicable(overallMigrationConfiguration, user, processingMigrationInfo.CheckUsersOnly))
                    {
                        _linkParserMappingPrecheck.Check(overallMigrationConfiguration, user);

                        if (user.PreMigrationStepFail)
                        {
                            _eventsPublisher.PublishStateChanged(overallMigrationConfiguration.ApplicationName, item.Id, ResultStatus.Error);
                            _activeMigrations.TryRemove(cancelMigrationToken, out _);
                            return;
                        }
                    }
                    // In check-users-only mode against a target where IsExchangeOnline(true)
                    // holds, only the premigration script runs. Its outcome is published as
                    // Success or Error, and no migration is started.
                    if (overallMigrationConfiguration.IsExchangeOnline(true) && processingMigrationInfo.CheckUsersOnly)
                    {
                        if (overallMigrationConfiguration?.UserConfigurations != null)
                        {
                            item.PreMigrationStepFail = false;
                            MigrationPowershellUtil.TryRunPreMigrationScriptExchange(overallMigrationConfiguration, processingMigrationInfo.UsersByImportName[item.Id], processingMigrationInfo.CheckUsersOnly);
                            _eventsPublisher.PublishStateChanged(overallMigrationConfiguration.ApplicationName, item.Id, processingMigrationInfo.UsersByImportName[item.Id].PreMigrationStepFail ? ResultStatus.Error : ResultStatus.Success);
                            _activeMigrations.TryRemove(cancelMigrationToken, out _);
                            return;
                        }
                    }

                    // When the import creates users, the premigration script runs first, and a
                    // failure stops the item before any history is loaded.
                    if (overallMigrationConfiguration.IsExchangeOnline(true))
                    {
                        if (overallMigrationConfiguration?.UserConfigurations != null && overallMigrationConfiguration.ExchangeWsCreateUsers)
                        {
                            item.PreMigrationStepFail = false;
                            MigrationPowershellUtil.TryRunPreMigrationScriptExchange(overallMigrationConfiguration, processingMigrationInfo.UsersByImportName[item.Id], processingMigrationInfo.CheckUsersOnly);
                            if (processingMigrationInfo.UsersByImportName[item.Id].PreMigrationStepFail)
                            {
                                _eventsPublisher.PublishStateChanged(overallMigrationConfiguration.ApplicationName, item.Id, ResultStatus.Error);
                                _activeMigrations.TryRemove(cancelMigrationToken, out _);
                                return; // Skip migration due to a premigration script failure
                            }
                        }
                    }

                    // Delegates are processed on this thread after a history load is requested
                    // without waiting for it. A second load call below then starts the item, so
                    // such items request their history twice.
                    if (PlatformHelper.ShouldMigrateDelegates(overallMigrationConfiguration))
                    {
                        UpdateStatusAndMigrationDataEventFor(overallMigrationConfiguration, item.Id, "Migrating delegates", MigrationState.Waiting);
                        _migrationHistoryAllocator.LoadMigrationHistoryToRedisAsync(overallMigrationConfiguration, item.Id, cancellationTokenSource);
                        ProcessDelegates(overallMigrationConfiguration, item.Id);
                    }

                    UpdateStatusAndMigrationDataEventFor(overallMigrationConfiguration, item.Id, "Restarting item", MigrationState.InProgress);
                    _migrationHistoryAllocator.LoadMigrationHistoryToRedisAsync(overallMigrationConfiguration, item.Id, cancellationTokenSource).ContinueWith(e => ManageAggregatedTaskResult(e, overallMigrationConfiguration, item, slave, () =>
                    {
                        // The start call goes through the retry executor and runs only after the
                        // history load completes successfully.
                        _addStatusRetryExecuter.Execute(() => slave.Client.StartItemMigration(item), $"Start migration of item '{item.Id}' via RPC", false, false);
                    }), cancellationTokenSource.Token);
                }
            }
        }
        /// <summary>
        /// Looks up the user by import name and logs an error when none is found. A failed script
        /// or an empty message ends processing. Otherwise delegates are parsed, exported, then
        /// imported, and those not imported are recorded per kind. Results are then saved and
        /// history is sent. Exceptions are logged, so a delegate failure does not stop the item
        /// from starting.
        /// </summary>
        private void ProcessDelegates(Configuration configuration, string itemId)
        {
            UserConfiguration user = configuration.UserConfigurations.FirstOrDefault(cmm => cmm.ImportName == itemId);

            if (user == null)
            {
                _logger.Error("Cannot find user '{0}' for process delegates.", itemId);
                return;
            }

            try
            {
                PowershellExecuteResult result = MigrationPowershellUtil.TryRunGetMailDelegatesScript(configuration, user);

                if (!result.Success || String.Equals(result.Message, String.Empty))
                {
                    _logger.Error("Cannot get mail delegates from source using powershell. User {0}.", user);
                    return;
                }

                InternalMailDelegateSettings settings = MailDelegateHelper.ParseScriptResult(configuration, itemId, user.ExportName, result.Message);

                _mailDelegateExporter = new MailDelegateExporter(configuration, user.ImportName);
                _mailDelegateExporter.ProcessDelegates(settings, user.ExportName);

                _mailDelegateImporter = new MailDelegateImporter(configuration, user.ImportName);
                InternalMailDelegateSettings notImportedSettings = _mailDelegateImporter.ProcessDelegates();

                SynchronizeUsersNotMigratedDelegates(configuration, user, notImportedSettings);

                MailDelegateHelper.SaveItemResultsToSqlServer(configuration, itemId, settings);
                MigrationHistoryServerManager.SendToRedis(configuration, user.ImportName);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error processing delegates {@user}", user);
            }
        }

        private void SynchronizeUsersNotMigratedDelegates(Configuration configuration, UserConfiguration user,
            InternalMailDelegateSettings notImportedSettings)
        {
            // Records the not-imported delegates separately for each of the three kinds, each
            // under its own label.
            UpdateNotMigratedDelegates(configuration, user, "SendAs", notImportedSettings.SendAsDelegates);
            UpdateNotMigratedDelegates(configuration, user, "SendOnBehalf", notImportedSettings.SendOnBehalfDelegates);
            UpdateNotMigratedDelegates(configuration, user, "FullAccess", notImportedSettings.FullAccessDelegates);
        }

        private void ManageAggregatedTaskResult(Task task, Configuration configuration, NextItemToMigrate item, SlaveServiceInfo slave, Action actionOnCompletion)
        {
            try
            {
                // A cancelled or failed load clears any partial history for the item and skips the
                // completion action.
                if (task.IsCanceled)
                {
                    _logger.Trace("Task has been canceled.");
                    _migrationHistoryAllocator.ClearMigrationHistoryInRedis(configuration, item.Id);
                }
                else if (task.IsFaulted)
                {
                    _logger.Error(task.Exception, "Loading the migration history failed for the item '{0}' slave id '{1}'", item.Id, slave.SlaveId);
                    _migrationHistoryAllocator.ClearMigrationHistoryInRedis(configuration, item.Id);
                }
                else
                {
                    // On success the item's updated time is refreshed first, so the processing
                    // timeout is measured from the moment its history is ready rather than from
                    // allocation.
                    slave.State.RefreshItemUpdatedTime(item.MigrationProcessId, item.Id);
                    actionOnCompletion();
                }
            }
            catch (Exception ex)
            {
                // An exception from the completion action, such as a failed start call, is only
                // logged, and the map entry is still removed in the finally block.
                _logger.Error(ex, "The migration failed for the item '{0}' slave id '{1}'", item.Id, slave.SlaveId);
            }
            finally
            {
                // The key matches the one built in StartMigrationForItem, application name and
                // item id, so the item's source leaves the map once its continuation has run.
                _activeMigrations.TryRemove(new StringPair(configuration.ApplicationName, item.Id), out _);
            }
        }

        /// <summary>
        /// Finds items whose UpdatedTime is older than TimeLimitToProcessItemMins. Example: with a
        /// limit of 60, an item updated 61 minutes ago times out. For migrations still being
        /// processed, each timed-out item is handled in this order: restart pending means remove it
        /// from the service, still in progress means refresh its time, history load pending means
        /// leave it, otherwise requeue it.
        /// </summary>
        public void CheckStateRequestedToMigrationItems(IStatisticMigrationRepository statisticMigrationRepository)
        {
            if (_isCheckingCheckStateRequestedToMigrationItems) { return; }
            try
            {
                _isCheckingCheckStateRequestedToMigrationItems = true;
                ConcurrentDictionary<string, ConcurrentBag<MigrationItemInfo>> timeOutItems = new ConcurrentDictionary<string, ConcurrentBag<MigrationItemInfo>>();
                // Services are scanned in parallel into per-migration bags, and the decisions are
                // then made one migration at a time.
                Parallel.ForEach(_slaves, _parallelOptions, e =>
                 {
                     if (e.Value != null && e.Value.State != null)
                     {
                         //clone the running migrations list to avoid errors when the items is modified delete/restarted.
                         var slaveCopyState = e.Value.State.GetCopyRunningMigration();
                         foreach (var item in slaveCopyState)
                         {
                             var itemsTimedOut = item.Value.FindAll(e => (DateTime.UtcNow - e.UpdatedTime).TotalMinutes > _serviceConfig.Value.TimeLimitToProcessItemMins);
                             if (itemsTimedOut.Count > 0)
                             {
                                 if (!timeOutItems.ContainsKey(item.Key)) { timeOutItems[item.Key] = new ConcurrentBag<MigrationItemInfo>(); }
                                 itemsTimedOut.ForEach(itemTimedOut => { timeOutItems[item.Key].Add(itemTimedOut); });
                             }
                         }
                     }
                 });
                foreach (var item in timeOutItems)
                {
                    if (this._processingMigrations.TryGetValue(item.Key, out var _))
                    {
                        bool isRestartPending = _overallMigrationsState.GetState(item.Key) == MigrationProcessState.ToRestartItem;
                        item.Value.ToList().ForEach(itemTimedOut =>
                        {
                            string overallMigrationId = item.Key;
                            _logger.Debug(EmbeddedStringResolver.GetString(1386461557), overallMigrationId, itemTimedOut.SlaveId, itemTimedOut.ItemId);
                            bool isInProgress = _slaveServiceController.IsItemInProgress(itemTimedOut.SlaveId, overallMigrationId, itemTimedOut.ItemId);
                            // While the migration waits to restart items, a timed-out item is only
                            // freed from its service and not requeued.
                            if (isRestartPending)
                            {
                                _logger.Warn(EmbeddedStringResolver.GetString(1386456808), overallMigrationId, itemTimedOut.ItemId);
                                RemoveRequestedMigrationItem(itemTimedOut.SlaveId, new ItemToMigrate { Id = itemTimedOut.ItemId, MigrationProcessId = overallMigrationId });
                                return;
                            }
                            // The service still reports the item as running, so its clock is reset
                            // instead of restarting it.
                            if (isInProgress)
                            {
                                itemTimedOut.UpdatedTime = DateTime.UtcNow;
                                _logger.Debug(EmbeddedStringResolver.GetString(1386456975), itemTimedOut.ItemId, itemTimedOut.SlaveId);
                                return;
                            }
                            if (_activeMigrations.ContainsKey(new StringPair(overallMigrationId, itemTimedOut.ItemId)))
                            {
                                _logger.Info(EmbeddedStringResolver.GetString(1386457059), itemTimedOut.ItemId);
                                return;
                            }
                            _logger.Warn(EmbeddedStringResolver.GetString(1386456890), itemTimedOut.ItemId, itemTimedOut.SlaveId);
                            TryPutFailedMigrationInQueueAndRestartItem(overallMigrationId, itemTimedOut.ItemId);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on checking the request to migrate items.");
            }
            finally
            {
                _isCheckingCheckStateRequestedToMigrationItems = false;
            }
        }

        /// <summary>
        /// Raises the service's error count. CleanupFailedSlaves removes the service once the count
        /// reaches LimitSecondaryServiceErrors.
        /// </summary>
        public void CatchedSlaveUnexpectedError(string slaveId)
        {
            if (_slaves.TryGetValue(slaveId, out var slave))
            {
                slave.ErrorRaised();
            }
        }

        /// <summary>
        /// Reads the item's stored state. A state that IsMigrationItemError accepts is final: the
        /// item is freed from the first service holding it and the mapped result is published, for
        /// example Warning becomes PartiallyCompleted. Any other state, or a failed read, sends the
        /// item to ReRunMigrationForFailureItem to be requeued.
        /// </summary>
        private void TryPutFailedMigrationInQueueAndRestartItem(string overallMigrationId, string itemId)
        {
            ActionResult<MigrationState> actionResult = SafeActionUtil.Execute(() => _statistics.GetMigrationItemState(overallMigrationId, itemId));
            if (actionResult.Success && IsMigrationItemError(actionResult.Value))
            {
                _logger.Info("Migration Item '{0}' Previous State: '{1}'", itemId, actionResult.Value);
                SlaveServiceInfo slave = _slaves.Values.FirstOrDefault(e => e.CheckIsMigrationItemRequestedToMigration(overallMigrationId, itemId));
                if (slave != null) { slave.TryRemoveRequestedItem(overallMigrationId, itemId, GetProjectIdByOverallMigrationIdCached(overallMigrationId)); }
                SafeActionUtil.Execute(() =>
                {
                    if (!_disposed)
                    {
                        ResultStatus status = default;
                        switch (actionResult.Value)
                        {
                            case MigrationState.Warning: status = ResultStatus.PartiallyCompleted; break;
                            case MigrationState.Success: status = ResultStatus.Success; break;
                            case MigrationState.Failed: status = ResultStatus.Error; break;
                            case MigrationState.Stopped: status = ResultStatus.Stopped; break;
                        }
                        _eventsPublisher.PublishStateChanged(overallMigrationId, itemId, status);
                    }
                });
            }
            else if (actionResult.Success)
            {
                _logger.Info("The Item '{0}' previous state was '{1}'", itemId, actionResult.Value);
                ReRunMigrationForFailureItem(new ItemToMigrate { Id = itemId, MigrationProcessId = overallMigrationId });
            }
            else
            {
                _logger.Warn("Unable to obtain the state of the item '{0}'.", itemId);
                ReRunMigrationForFailureItem(new ItemToMigrate { Id = itemId, MigrationProcessId = overallMigrationId });
            }
        }

        /// <summary>
        /// <para> This metoh should be called only when there's a real error due can be called when the persistence service of Migration-Api is not available</para>
        /// </summary>
        public bool ReRunMigrationForFailureItem(ItemToMigrate item, bool errorSlave = false)
        {
            // A null item returns true and does nothing. When the queue call returns true, the
            // item is treated as having reached its failure limit, so it is marked Failed and
            // Error is published. False means it was requeued and marked Waiting. Either way,
            // every service still holding the item drops it, and with errorSlave set that service
            // also gains an error.
            if (item != null)
            {
                bool result = true;
                if (_processingMigrations.TryGetValue(item.MigrationProcessId, out ProcessingMigration processingMigration))
                {
                    int queueGroupId = 0;
                    result = processingMigration.TryPutFailedMigrationItemInQueue(item.Id, ref queueGroupId);
                    if (result)
                    {
                        _logger.Error($"The maximum number of failures for the item '{item.Id}' in the overall migration '{item.MigrationProcessId}' has been reached.");
                        UpdateStatusAndMigrationDataEventFor(processingMigration.Configuration, item.Id, "Restarted item exceeded the number of restarts configured", MigrationState.Failed);
                        SafeActionUtil.Execute(() =>
                        {
                            if (!_disposed)
                            {
                                _eventsPublisher.PublishStateChanged(item.MigrationProcessId, item.Id, ResultStatus.Error);
                            }
                        });
                    }
                    else 
                    {
                        UpdateStatusAndMigrationDataEventFor(processingMigration.Configuration, item.Id, "Restarted item", MigrationState.Waiting);
                        _logger.Info("An error has been detected during the migration of the item '{1}' in the overall migration '{0}', numer of restarts for queue group '{2}' incremented.", item.MigrationProcessId, item.Id, queueGroupId);
                    }
                }
                Parallel.ForEach(_slaves, _parallelOptions, e =>
                {
                    if (e.Value.CheckIsMigrationItemRequestedToMigration(item.MigrationProcessId, item.Id))
                    {
                        e.Value.TryRemoveRequestedItem(item.MigrationProcessId, item.Id, GetProjectIdByOverallMigrationIdCached(item.MigrationProcessId));
                        if (errorSlave)
                        {
                            CatchedSlaveUnexpectedError(e.Key);
                        }
                    }
                });
                return result;
            }
            return true;
        }

        /// <summary>
        /// Every secondary service this primary knows, with its state as the heartbeats show it.
        /// </summary>
        public List<ActiveSecondaryServiceData> GetActiveSlaves()
        {
            // Every service that sends heartbeats: _slaves knows a service only once an item has
            // been allocated (UpdateServicesList).
            return _slaveServiceController.GetActiveServices()
                .GroupBy(e => e.SlaveId)
                .Select(g => g.First())
                .Select(service =>
            {
                // Data registered in _slaves wins over heartbeat data, except for the version,
                // where the heartbeat value comes first. RunningMigrationsCount counts overall
                // migrations, not items.
                _slaves.TryGetValue(service.SlaveId, out SlaveServiceInfo slave);
                return new ActiveSecondaryServiceData
                {
                    MachineName = service.SlaveId,
                    HostName = slave?.HostName ?? service.HostName,
                    IsPrimary = slave?.IsPrimary ?? service.IsPrimary,
                    StartTime = slave?.StartTimeUtc ?? default,
                    LastMigrationStartTimeUtc = slave?.LastMigrationStartTimeUtc ?? default,
                    RunningMigrationsCount = slave?.State?.GetCopyRunningMigration()?.Count ?? service.State?.Count ?? 0,
                    Status = GetSecondaryServiceStatus(slave, service),
                    Version = service.Version ?? slave?.Version,
                    PendingOperation = slave != null ? slave.PendingOperation : service.PendingOperation
                };
            }).ToList();
        }

        /// <summary>
        /// The id of the secondary service that should take the next item: among the services with
        /// free room, the least busy one (the busiest one when AllocateMigrationItemsBusyFirst is
        /// set); null when none has room.
        /// </summary>
        public string GetNextAvailableSecondaryId()
        {
            // Ties keep cache order because OrderBy is stable. Example: loads of 4, 0 and 6 pick
            // the service at 0, or the one at 6 with busy-first set. The cached loads are not
            // updated on allocation, so calls within the 5-second window can return the same
            // service.
            UpdateSlavesRunningMigrationsCacheAndAvailableServices();
            List<AvailableSecondaryServiceWrapper> available = _availableServicesCache;
            if (available == null || available.Count == 0)
            {
                return null;
            }

            IOrderedEnumerable<AvailableSecondaryServiceWrapper> ordered = _serviceConfig.Value.AllocateMigrationItemsBusyFirst
                ? available.OrderByDescending(e => e.ActiveProcessWorkers)
                : available.OrderBy(e => e.ActiveProcessWorkers);
            return ordered.First().SlaveId;
        }

        public SecondaryServiceStateResult GetSecondaryServiceState(string serviceId)
        {
            // Passes the request straight to the controller.
            return _slaveServiceController.GetSecondaryServiceState(serviceId);
        }

        public void RestartMigrateItem(ItemToMigrate item)
        {
            _logger.Info($"The item to restart its requested id is '{item.Id}'");
            // Does nothing while no service is registered. Outside retry-failed mode, the user's
            // failed-item records are cleared first.
            if (_slaves.Count == 0) { return; }
            if (!item.RetryFailedItemsMode)
            {
                if (_processingMigrations.TryGetValue(item.MigrationProcessId, out ProcessingMigration processingMigration))
                {
                    if (processingMigration != null && processingMigration.Configuration != null)
                    {
                        SafeActionUtil.Execute(() => { _failedItemSynchronizer.ClearForUser(processingMigration.Configuration, item.Id); });
                    }
                }
            }
            bool exist = false;
            SlaveServiceInfo slave = null;
            foreach (SlaveServiceInfo s in _slaves.Values)
            {
                if (s.CheckIsMigrationItemRequestedToMigration(item.MigrationProcessId, item.Id))
                {
                    slave = s;
                    exist = true;
                    break;
                }
            }
            // An item already held by a service is restarted there only for a parallel migration
            // type with a live client. Otherwise it is left alone.
            if (exist)
            {
                if (item.ParallelMigrationType != ParallelMigrationType.None)
                {
                    if (slave?.Client != null)
                    {
                        slave.Client.RestartMigrateItem(item);
                        return;
                    }
                }
                _logger.Info($"The requested item with id '{item.Id}' is already allocated in a slave, it won't be restarted.");
            }
            else
            {
                ActionResult<MigrationState> actionResult = SafeActionUtil.Execute(() => _statistics.GetMigrationItemState(item.MigrationProcessId, item.Id));
                // An item held by no service is restarted only from a stored final state, and is
                // then marked Waiting.
                if (actionResult.Success && IsMigrationItemError(actionResult.Value))
                {
                    if (_processingMigrations.TryGetValue(item.MigrationProcessId, out ProcessingMigration pm))
                    {
                        pm.RestartMigration(item.Id, item.EnableTrace, item.ParallelMigrationType, item.RetryFailedItemsMode);
                        if (_processingMigrations.TryGetValue(item.MigrationProcessId, out ProcessingMigration pm1))
                        {
                            UpdateStatusAndMigrationDataEventFor(pm1.Configuration, item.Id, "Restarted item", MigrationState.Waiting);
                        }
                    }
                }
                else { _logger.Info($"The requested item with id '{item.Id}'  can't to be restarted in this state."); }
            }
        }

        /// <summary>
        /// Builds one request per user id with ParallelMigrationType.None and passes each to
        /// RestartMigrateItem, so items already held by a service are never restarted through this
        /// path. An exception ends the loop and is logged.
        /// </summary>
        public void BulkRestartMigrationItems(BulkRestartMigrationItems items)
        {
            _logger.Info("Bulk restart was invoked");
            try
            {
                if (String.IsNullOrEmpty(items.MigrationProcessId))
                {
                    _logger.Error("MigrationProcessId cannot be null");
                    return;
                }
                if (items == null || !items.UserIds.Any())
                {
                    _logger.Warn("No items to restart in batch.");
                    return;
                }
                foreach (var userId in items.UserIds)
                {
                    ItemToMigrate itemToMigrate = new ItemToMigrate
                    {
                        EnableTrace = items.EnableTrace,
                        MigrationProcessId = items.MigrationProcessId,
                        Id = userId,
                        ParallelMigrationType = ParallelMigrationType.None,
                        RetryFailedItemsMode = items.RetryFailedItemsMode,
                    };
                    RestartMigrateItem(itemToMigrate);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Bulk items restart error");
            }
        }

        /// <summary>
        /// Builds a plain-text report in four parts: a summary line, each running migration, each
        /// registered service with its running items, and each active service. Migrations removed
        /// between the snapshot and the lookup are skipped.
        /// </summary>
        public string GetMigrationDiagnostics()
        {
            List<RunningOverallMigrationInfo> runningMigrations = GetRunningOverallMigrations();
            List<string> waitingMigrations = GetWaitingToCompleteIdentificatorMigrations();
            ICollection<SlaveServiceInfo> slaves = _slaves.Values;
            List<ActiveSecondaryServiceData> activeSlaves = GetActiveSlaves();
            StringBuilder builder = new StringBuilder(EmbeddedStringResolver.GetString(1386457441));
            builder.AppendLine();
            builder.AppendLine(EmbeddedStringResolver.GetString(1386452612) + runningMigrations.Count
                + EmbeddedStringResolver.GetString(1386452647) + string.Join(EmbeddedStringResolver.GetString(1386428653), waitingMigrations)
                + EmbeddedStringResolver.GetString(1386452689) + slaves.Count
                + EmbeddedStringResolver.GetString(1386452709) + activeSlaves.Count);
            builder.AppendLine(EmbeddedStringResolver.GetString(1386452732) + runningMigrations.Count + EmbeddedStringResolver.GetString(1386452502));
            foreach (RunningOverallMigrationInfo migrationInfo in runningMigrations)
            {
                if (_processingMigrations.TryGetValue(migrationInfo.Id, out ProcessingMigration processingMigration) && processingMigration != null)
                {
                    builder.AppendLine(EmbeddedStringResolver.GetString(1386452510) + migrationInfo.Id
                        + EmbeddedStringResolver.GetString(1386452528) + processingMigration.IsWaitingToComplete
                        + EmbeddedStringResolver.GetString(1386452558) + processingMigration.CountQueuedMigrationItems
                        + EmbeddedStringResolver.GetString(1386452580) + processingMigration.LatestActivityTime
                        + EmbeddedStringResolver.GetString(1386452867) + processingMigration.StopReason);
                }
            }
            builder.AppendLine(EmbeddedStringResolver.GetString(1386452886) + slaves.Count + EmbeddedStringResolver.GetString(1386452502));
            foreach (SlaveServiceInfo slave in slaves)
            {
                builder.AppendLine(EmbeddedStringResolver.GetString(1386452915) + slave.SlaveId
                    + EmbeddedStringResolver.GetString(1386452933) + slave.IsPrimary
                    + EmbeddedStringResolver.GetString(1386452953) + slave.PendingOperation
                    + EmbeddedStringResolver.GetString(1386452978) + slave.HostName
                    + EmbeddedStringResolver.GetString(1386452743) + slave.StartTimeUtc);
                Dictionary<string, List<MigrationItemInfo>> slaveRunningMigrations = slave.State?.GetCopyRunningMigration();
                if (slaveRunningMigrations != null)
                {
                    foreach (KeyValuePair<string, List<MigrationItemInfo>> runningMigration in slaveRunningMigrations)
                    {
                        builder.AppendLine(EmbeddedStringResolver.GetString(1386452764) + runningMigration.Key
                            + EmbeddedStringResolver.GetString(1386452784) + runningMigration.Value.Count
                            + EmbeddedStringResolver.GetString(1386452807) + string.Join(EmbeddedStringResolver.GetString(1386428653), runningMigration.Value.Select(FormatItemInfo))
                            + EmbeddedStringResolver.GetString(1386452823));
                    }
                }
            }
            builder.AppendLine(EmbeddedStringResolver.GetString(1386452831) + activeSlaves.Count + EmbeddedStringResolver.GetString(1386452502));
            foreach (ActiveSecondaryServiceData activeSlave in activeSlaves)
            {
                builder.AppendLine(EmbeddedStringResolver.GetString(1386452097) + activeSlave.MachineName
                    + EmbeddedStringResolver.GetString(1386452978) + activeSlave.HostName
                    + EmbeddedStringResolver.GetString(1386452933) + activeSlave.IsPrimary
                    + EmbeddedStringResolver.GetString(1386452953) + activeSlave.PendingOperation
                    + EmbeddedStringResolver.GetString(1386452117) + activeSlave.RunningMigrationsCount
                    + EmbeddedStringResolver.GetString(1386452148) + activeSlave.ActiveProcessWorkers);
            }
            return builder.ToString();
        }

        private static string FormatItemInfo(MigrationItemInfo itemInfo)
        {
            // Formats one item as its id, start time and last updated time.
            return EmbeddedStringResolver.GetString(1386462677) + itemInfo.ItemId
                + EmbeddedStringResolver.GetString(1386462686) + itemInfo.StartTime
                + EmbeddedStringResolver.GetString(1386462706) + itemInfo.UpdatedTime;
        }

        /// <summary>
        /// A service is unhealthy with any recorded error, or, when heartbeat data exists, after 5
        /// silent intervals. Allocation drops a service after 3 intervals, so one silent for 4
        /// intervals is not chosen but is not yet reported as NotResponding.
        /// </summary>
        private bool IsSlaveUnhealthy(SlaveServiceInfo slaveInfo, Models.SlaveService slaveService)
        {
            if (slaveService != null)
            {
                return slaveInfo?.Errors > 0 || IsServiceNotRespondingTooLong(slaveService, 5);
            }
            return slaveInfo.Errors > 0;
        }

        private bool IsServiceNotRespondingTooLong(Models.SlaveService slaveService, int heartBeats)
        {
            // Example: a 10,000 ms interval with heartBeats of 3 flags a service whose last
            // heartbeat is more than 30 seconds old.
            return (slaveService.LatestHeartbeatActivityTimeUtc.AddMilliseconds(heartBeats * _serviceConfig.Value.PrimaryHeartbeatIntervalMilliseconds)) < DateTime.UtcNow;
        }

        private bool IsMigrationItemError(MigrationState state)
        {
            // Returns true for Warning, Success, Failed and Stopped. Callers treat true as a final
            // state and do not requeue the item.
            switch (state)
            {
                case MigrationState.Warning:
                case MigrationState.Success:
                case MigrationState.Failed:
                case MigrationState.Stopped: return true;
            }
            return false;
        }

        private SecondaryServiceStatus GetSecondaryServiceStatus(SlaveServiceInfo slaveInfo, Models.SlaveService slaveService)
        {
            SecondaryServiceStatus status = default;
            // A version mismatch is checked before health. The heartbeat version is used when
            // present, and the registered version otherwise.
            if (_appVersion != (slaveService?.Version ?? slaveInfo.Version))
            {
                status = SecondaryServiceStatus.VersionMismatch;
            }
            else if (IsSlaveUnhealthy(slaveInfo, slaveService))
            {
                status = SecondaryServiceStatus.NotResponding;
            }
            return status;
        }

        public void StopMigrateItem(ItemToMigrate item)
        {
            _logger.Info("The item to stop its requested id is '{0}'.", item.Id);
            // The stop is sent to every registered service, not only the one holding the item. Any
            // pending history load is then cancelled and reported as Stopped.
            Parallel.ForEach(_slaves, _parallelOptions, e => SafeActionUtil.Execute(() =>
            {
                e.Value.Client.StopMigrateItem(item);
                _logger.Info("The item '{0}' was stopped. Slave id: '{1}', Overall Migration Id: '{2}'", item.Id, e.Value.SlaveId, item.MigrationProcessId);
            }));

            TryRemoveCancellationTokenSource(item.MigrationProcessId, item.Id);
        }

        private void TryRemoveCancellationTokenSource(string overallMigrationId)
        {
            // The keys are copied first, so entries can be removed while the list is walked. Every
            // item of the migration is cancelled.
            List<StringPair> activeMigrations = _activeMigrations.Keys.Where(e => e.GetFirst() == overallMigrationId).ToList();
            activeMigrations.ForEach(e => TryRemoveCancellationTokenSource(e.GetFirst(), e.GetSecond()));
        }

        private void TryRemoveCancellationTokenSource(string overallMigrationId, string itemId) 
        {
            try
            {
                StringPair cancelMigrationToken = new StringPair(overallMigrationId, itemId);
                // Only the caller that removes the entry cancels it, so the Stopped status and
                // event fire once per registered item.
                if (_activeMigrations.TryRemove(cancelMigrationToken, out var cancellationTokenSource))
                {
                    cancellationTokenSource.Cancel();
                    if (_processingMigrations.TryGetValue(overallMigrationId, out var processingMigration))
                    {
                        UpdateStatusAndMigrationDataEventFor(processingMigration.Configuration, itemId, "Stopped item", MigrationState.Stopped);
                    }
                    MigrationItemStateChangedEventFire(overallMigrationId, itemId, ResultStatus.Stopped);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Errot on migration item processing cancellation");
            }
        }

        /// <summary>
        /// Updates the status reason and the migration state of a migration item.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="itemId"></param>
        /// <param name="migrationReason"></param>
        /// <param name="migrationState"></param>
        private void UpdateStatusAndMigrationDataEventFor(Configuration e, string itemId, string migrationReason, MigrationState migrationState)
        {
            // Fetches an uncached statistics object for the item on each call and writes the
            // reason and state to it.
            SafeActionUtil.Execute(() => _statisticsManager.GetUserStatisticsNonCached(e, itemId).UpdateStatus(migrationReason, migrationState));
        }

        public void Dispose()
        {
            // The flag is set before anything is stopped, so the event paths that check it stop
            // publishing right away. Each migration being processed is then stopped.
            if (_disposed) { return; }
            _disposed = true;
            _logger.Warn("CloudMigration service stopped.");
            Parallel.ForEach(_processingMigrations, _parallelOptions, e =>
            {
                SafeActionUtil.Execute(() => StopOverallMigration(e.Key));
            });
        }

        private bool ShouldAllocateBusyServicesFirst()
        {
            // Reads the primary service settings once and returns the cached value on every later
            // call.
            if (_shouldAllocateBusyServicesFirst == null)
            {
                var primaryServiceSettings = _serviceSettingsResolver.GetPrimaryServiceSettings();
                _shouldAllocateBusyServicesFirst = primaryServiceSettings.AllocateMigrationItemsBusyFirst;
            }
            return (bool)_shouldAllocateBusyServicesFirst;
        }
    }
}
