/*
 * Tracks secondary migration services from the heartbeat and stop events they publish, and keeps
 * one entry per service in a shared dictionary guarded by a ReaderWriterLockSlim. The first
 * heartbeat from a service reconciles the items it reports against the items of the services
 * already known: later-started duplicates are killed, and items no other service holds are killed
 * and dropped from its state. Later heartbeats refresh the entry. A timer evicts entries whose
 * heartbeats have gone quiet and raises dead events. Services removed as failed are kept in a
 * timestamp map so their heartbeats are ignored for a configured window. Readers get copies
 * through GetActiveServices.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using Microsoft.Extensions.Options;
using NLog;
using PoweredBy.Common.Extensions;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.MasterService.Models;
using PoweredBy.MasterService.ServiceSettings;
using PoweredBy.MigrationInterface.Grpc;
using PoweredBy.MigrationService.Common.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.MasterService
{
    /// <summary>
    /// Manager for the slave migration services that run in other servers
    /// </summary>
    public partial class SlaveServicesController : ISlaveServicesController
    {
        private readonly IEventsSubscriber _subscriber;
        private readonly IGrpcClientsFactory _grpcClientsFactory;
        private readonly IOptions<ServiceConfig> _serviceConfig;
        private readonly IMigrationServicesRepository _servicesRepository;
        private readonly IServiceSettingsDefaultsCache _serviceSettingsDefaultsCache;

        /// <summary>
        /// Fires OnHeartbeatTimerTick periodically to evict dead slaves; it is kept in a field for
        /// the life of the controller.
        /// </summary>
        private readonly Timer _heartbeatTimer;
        /// <summary>
        /// Keyed by the slave name from the heartbeat. Entries are added, changed and removed only
        /// while _lock is held for writing, even though the dictionary is concurrent, so multi-step
        /// checks such as ContainsKey followed by TryAdd stay consistent.
        /// </summary>
        private readonly ConcurrentDictionary<string, Models.SlaveService> _slavesDictionary = new();
        /// <summary>
        /// With NoRecursion, a thread that holds this lock and tries to enter it again gets a
        /// LockRecursionException. Helpers called while it is held, such as
        /// GetAllProcessesStateInAllSlaves, must therefore not lock it themselves.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new(LockRecursionPolicy.NoRecursion);
        /// <summary>
        /// Maps a slave id to the UTC time it was marked as failed. OnSlaveHeartbeatRaised drops
        /// heartbeats from these slaves until IgnoreFailedSecondaryServiceTimeMins has passed.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _failedSlavesTimeUtcDictionary = new();
        /// <summary>
        /// Read once at construction from the primary service settings. It is false when those
        /// settings are null, so a settings change needs a new controller.
        /// </summary>
        private readonly bool _autoUpgradeOutdatedSecondaryServices;

        public SlaveServicesController(
            IEventsSubscriber subscriber,
            IGrpcClientsFactory grpcClientsFactory,
            IOptions<ServiceConfig> serviceConfig,
            IServiceSettingsResolver serviceSettingsResolver,
            IMigrationServicesRepository servicesRepository,
            IServiceSettingsDefaultsCache serviceSettingsDefaultsCache)
        {
            _subscriber = subscriber ?? throw new ArgumentNullException(nameof(subscriber));
            _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
            _serviceConfig = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
            ThrowIf.Argument.IsNull(serviceSettingsResolver, nameof(serviceSettingsResolver));
            _servicesRepository = servicesRepository ?? throw new ArgumentNullException(nameof(servicesRepository));
            _serviceSettingsDefaultsCache = serviceSettingsDefaultsCache ?? throw new ArgumentNullException(nameof(serviceSettingsDefaultsCache));
            // The null-conditional chain turns missing primary settings into false instead of an
            // exception.
            _autoUpgradeOutdatedSecondaryServices = serviceSettingsResolver.GetPrimaryServiceSettings()?.AutoUpgradeOutdatedSecondaryServices ?? false;
            _subscriber.SecondaryMigrationServiceHeartbeatRaised += OnSlaveHeartbeatRaised;
            _subscriber.SecondaryMigrationServiceStoppedRaised += OnSlaveStoppedRaised;

            // The first tick comes 10000 ms after construction, and later ticks every Heartbeat
            // period taken from the config. Heartbeat events can arrive before the first sweep,
            // because the subscriptions above are made first.
            _heartbeatTimer = new Timer(OnHeartbeatTimerTick, null, 10000, _serviceConfig.Value.Heartbeat);
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #region Events & Event Handlers

        /// <summary>
        /// Handles a stop event published by a secondary service: the slave is removed and
        /// SlaveStoppedEvent is raised.
        /// </summary>
        private void OnSlaveStoppedRaised(object sender, SecondaryMigrationServiceStoppedEventArgs e)
        {
            try
            {
                _logger.Warn($"Secondary Migration Service has been stopped, `SlaveId` : '{e.ServiceId}'");
                // Only stop events stamped within the last 30 seconds are acted on. A message
                // stamped 45 seconds ago is logged and otherwise ignored, so a delayed stop cannot
                // remove a service that has since restarted.
                if ((DateTime.UtcNow - e.Timestamp).TotalSeconds <= 30)
                {
                    // Passing true removes the entry without recording a failure time, so the
                    // service's next heartbeat registers it again at once.
                    RemoveSlave(e.ServiceId, true);
                    OnSlaveStopped(e);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to process heartbeat signal");
            }
        }

        /// <summary>
        /// Processes one heartbeat. A slave marked as failed within the ignore window is dropped.
        /// An unknown slave is reconciled and added, and may be told to upgrade. A known slave has
        /// its entry refreshed.
        /// </summary>
        private void OnSlaveHeartbeatRaised(object sender, HeartbeatEventArgs e)
        {
            // Example with a 10-minute window: a failure recorded 4 minutes ago returns here. A
            // failure recorded 12 minutes ago falls through, and its entry is cleared below.
            if (_failedSlavesTimeUtcDictionary.TryGetValue(e.SlaveName, out var failedTime) 
                && (DateTime.UtcNow - failedTime).TotalMinutes is var minutesSinceFailure
                && minutesSinceFailure <= _serviceConfig.Value.IgnoreFailedSecondaryServiceTimeMins)
            {
                _logger.Warn($"Slave {e.SlaveName} is ignored because it failed to process items in the last {minutesSinceFailure} mins");
                return;
            }

            //reset the dictionary in case the signal came from a service that was considered as failed
            if (failedTime != default)
            {
                // failedTime holds the default DateTime when the lookup above found nothing, so
                // this only clears entries whose ignore window has expired.
                _failedSlavesTimeUtcDictionary.TryRemove(e.SlaveName, out _);
            }

            // Everything below runs under the write lock, including the gRPC kill calls and the
            // wait for the upgrade call, so readers and the dead-slave sweep block until the
            // heartbeat is handled.
            var _locker = new WriteLocker(_lock);
            try
            {
                var serviceVersion = VersionOrDefault(e.Version);
                if (!_slavesDictionary.ContainsKey(e.SlaveName))
                {
                    _logger.InfoToEventLog($"New slave dictionary item, `SlaveName` = '{e.SlaveName}', `MaxUsers` = '{e.MaxUsers}', `SessionId` = '{e.SessionId}', `Version` = '{e.Version}'");
                    // Reconciliation only happens on a slave's first heartbeat. _slavesDictionary
                    // does not yet contain this slave, so both helpers compare its items with the
                    // other services only.
                    if (e.State != null && e.State.Count > 0)
                    {
                        // The order matters: duplicates shared with other services are resolved
                        // first. HandleProcessesAssignedToOtherServices then kills the items no
                        // other service holds and removes them from e.State.
                        HandleStoppedProcessesInSlaveItem(e);
                        HandleProcessesAssignedToOtherServices(e);
                    }

                    //add the new slave service
                    if (_slavesDictionary.TryAdd(e.SlaveName, new Models.SlaveService
                    {
                        SlaveId = e.SlaveName,
                        HostName = e.HostName,
                        VMName = e.VmName,
                        LatestHeartbeatActivityTimeUtc = DateTime.UtcNow,
                        MaxUsers = e.MaxUsers,
                        State = e.State,
                        SessionId = e.SessionId,
                        Version = serviceVersion,
                        IsPrimary = e.IsPrimary,
                        PendingOperation = e.PendingOperation
                    }))
                    {
                        _logger.Trace("Currently active slave services are: " + e.SlaveName);
                        // The slave is already in the dictionary at this point, so even when the
                        // upgrade request fails it stays registered until it stops or goes quiet.
                        if (NeedsUpgrade(e.IsPrimary, e.SlaveName, serviceVersion))
                        {
                            _logger.InfoToEventLog($"Upgrading service `{e.SlaveName}` from version `{serviceVersion}` to version `{VersionHelper.GetAppVersion()}`");

                            // The gRPC upgrade call runs on the thread pool and is awaited through
                            // SafeTaskWait, which receives the message to use when the upgrade
                            // fails.
                            mireza.Migration.Core.TaskHelper.SafeTaskWait(Task.Run(() =>
                                _grpcClientsFactory.BuildServiceControllerClient(e.SlaveName)
                                    .Upgrade(VersionHelper.BuildInstallerUrl(), VersionHelper.GetAppVersionString())),
                                $"Failed to upgrade service `{e.SlaveName}` to version {VersionHelper.GetAppVersion()} (won't retry)");

                            _logger.InfoToEventLog("Successfully sent upgrade command to service " + e.SlaveName);
                            // Returning inside try still runs the finally block, so the write lock
                            // is released.
                            return;
                        }
                    }
                }
                else if (_slavesDictionary.TryGetValue(e.SlaveName, out var slaveService))
                {
                    //update the existing service
                    slaveService.LatestHeartbeatActivityTimeUtc = DateTime.UtcNow;
                    if (slaveService.MaxUsers != e.MaxUsers)
                    {
                        _logger.InfoToEventLog($"Slave {e.SlaveName} changed `MaxUsers` from {slaveService.MaxUsers} to {e.MaxUsers}");
                    }
                    slaveService.MaxUsers = e.MaxUsers;
                    slaveService.State = e.State;
                    slaveService.PendingOperation = e.PendingOperation;
                    slaveService.Version = serviceVersion;
                    // A new session id is taken as the slave having restarted.
                    // SlaveSessionChangedEvent is raised while the write lock is still held.
                    if (slaveService.SessionId != e.SessionId)
                    {
                        _logger.Warn($"Slave {e.SlaveName} has a different session id since last heartbeat. Old value: {slaveService.SessionId}, new value: {e.SessionId}");
                        slaveService.SessionId = e.SessionId;
                        OnSlaveSessionChanged(new SlaveSessionChangedEventArgs { SlaveId = slaveService.SlaveId });
                    }
                }
            }
            finally
            {
                _locker.Dispose();
            }
        }

        /// <summary>
        /// Returns the reported version, or a fixed fallback version string when the heartbeat
        /// carries none.
        /// </summary>
        private string VersionOrDefault(string version)
        {
            if (!string.IsNullOrEmpty(version))
            {
                return version;
            }

            return "5.2.1";
        }

        /// <summary>
        /// True only for a secondary service when auto-upgrade is enabled, its version parses and
        /// is below the running app version but at least MinVersionSupportedUpgrade, and the
        /// database has its record. Example: a slave reporting "abc" fails TryParse and gets false.
        /// </summary>
        private bool NeedsUpgrade(bool isPrimary, string slaveName, string slaveVersion)
        {
            bool needsUpgrade = false;
            if (!isPrimary
                && _autoUpgradeOutdatedSecondaryServices
                && Version.TryParse(slaveVersion, out var slaveServiceVersion)
                && slaveServiceVersion < VersionHelper.GetAppVersion()
                && slaveServiceVersion >= VersionHelper.MinVersionSupportedUpgrade)
            {
                // A service that is running but has no database record is never upgraded. A record
                // in the Upgrading state is skipped as well, so an upgrade already under way is
                // not requested again.
                var dbService = _servicesRepository.GetByServiceId(slaveName);
                //Its possible that the service is running but wasn't registered with the database for some unknown reason(because of some previous exceptions for instance)
                needsUpgrade = dbService != null 
                    && dbService.State != MigrationServiceState.Upgrading
                    && dbService.UpdatedOn < DateTime.UtcNow.AddMinutes(5);
            }
            return needsUpgrade;
        }

        /// <summary>
        /// For each item reported by the new slave that other services also hold, keeps the copy
        /// with the earliest start time and asks the owners of every later-started copy to kill it.
        /// This can include the new slave's own copy.
        /// </summary>
        private void HandleStoppedProcessesInSlaveItem(HeartbeatEventArgs e)
        {
            try
            {
                _logger.Warn($"Service `{e.SlaveName}` has processes that needs to be killed..");

                // Built from the services already registered, which excludes the slave sending
                // this heartbeat.
                var allProcessesStateInAllSlaves = GetAllProcessesStateInAllSlaves();

                //Loop all in-progress items that reported by the heartbeat message
                if (allProcessesStateInAllSlaves.Count > 0)
                {
                    foreach (var migrationItemItemsInSlave in e.State)
                    {
                        foreach (var itemInSlave in migrationItemItemsInSlave.Value)
                        {
                            //Find all foreign processes items with the same migration id and item id from other services
                            var allProcessesWithItemId = allProcessesStateInAllSlaves.FindAll(x => x.GetMigrationId() == migrationItemItemsInSlave.Key && x.GetItemId() == itemInSlave.Id);

                            //Find the foreign process item with the earliest start time -we'll keep this one
                            if (allProcessesWithItemId.Count > 0)
                            {
                                //we attach the current item in slave to the found processes
                                var currentItemInSlave = new ProcessingRecord();
                                currentItemInSlave.SetSlaveName(e.SlaveName);
                                currentItemInSlave.SetItemId(itemInSlave.Id);
                                currentItemInSlave.SetMigrationId(migrationItemItemsInSlave.Key);
                                currentItemInSlave.SetStartTimeUtc(itemInSlave.StartTimeUtc);
                                allProcessesWithItemId.Add(currentItemInSlave);

                                // Example: service A started the item at minute 0 and the new
                                // slave at minute 5, so A is kept and the new slave's process is
                                // killed. With the times reversed, A's process is killed instead.
                                var currentProcess = allProcessesWithItemId.OrderBy(x => x.GetStartTimeUtc()).First();

                                //Take all other processes with this item id except the main process we've found
                                var slavesToKill = allProcessesWithItemId.Where(x => x.GetStartTimeUtc() > currentProcess.GetStartTimeUtc()).ToList();
                                // The list is joined into the log text through
                                // ProcessingRecord.ToString.
                                _logger.Warn($"Assigning item to slave process `{currentProcess.GetSlaveName()}` (started at `{currentProcess.GetStartTimeUtc()}`), will now kill - {string.Join(", ", slavesToKill)}");
                                //Go over the foreign processes and ask their service's owner to kill the process
                                slavesToKill.ForEach(x => CreateClient(x.GetSlaveName()).KillMigrationItemProcess(x.GetMigrationId(), x.GetItemId()));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to handle stopped processes in heartbeat item");
            }
        }

        /// <summary>
        /// Kills every item the new slave reports that no other registered service is tracking, and
        /// removes those items from e.State so they are not stored as in progress.
        /// </summary>
        private void HandleProcessesAssignedToOtherServices(HeartbeatEventArgs e)
        {
            try
            {
                var allProcessesStateInAllSlaves = GetAllProcessesStateInAllSlaves();

                // The ids to remove are collected first, because removing them while looping over
                // e.State's lists would change those lists during enumeration.
                var itemToRemove = new Dictionary<string, List<string>>();
                foreach (var migrationItemItemsInSlave in e.State)
                {
                    foreach (var itemInSlave in migrationItemItemsInSlave.Value)
                    {
                        var itemExists = allProcessesStateInAllSlaves.FirstOrDefault(x => x.GetMigrationId() == migrationItemItemsInSlave.Key && x.GetItemId() == itemInSlave.Id);
                        if (itemExists == null)
                        {
                            _logger.Warn($"Can't find migration id {migrationItemItemsInSlave.Key} and item id {itemInSlave.Id} in agent's active items. Will kill job and remove from agent's active items...");
                            // The kill request goes to the reporting slave itself, identified by
                            // its slave name.
                            CreateClient(e.SlaveName).KillMigrationItemProcess(migrationItemItemsInSlave.Key, itemInSlave.Id);
                            if (!itemToRemove.ContainsKey(migrationItemItemsInSlave.Key))
                            {
                                itemToRemove[migrationItemItemsInSlave.Key] = new List<string>();
                            }
                            itemToRemove[migrationItemItemsInSlave.Key].Add(itemInSlave.Id);
                        }
                    }
                }

                foreach (var migrationIdToRemove in itemToRemove)
                {
                    if (e.State.ContainsKey(migrationIdToRemove.Key))
                    {
                        // RemoveAll removes every matching id in that migration's list, duplicates
                        // included.
                        e.State[migrationIdToRemove.Key].RemoveAll(x => migrationIdToRemove.Value.Contains(x.Id));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to handle `HandleProcessesAssignedToOtherServices` items in heartbeat,");
            }
        }

        /// <summary>
        /// Flattens the state of every registered slave into one record per item, holding slave
        /// name, migration id, item id and start time. It takes no lock, and its callers already
        /// hold the write lock.
        /// </summary>
        private List<ProcessingRecord> GetAllProcessesStateInAllSlaves()
        {
            var currentProcessesInAllSlaves = new List<ProcessingRecord>();
            foreach (var item in _slavesDictionary)
            {
                currentProcessesInAllSlaves.AddRange(item.Value.State.SelectMany(processItems => processItems.Value.Select(activeItem =>
                {
                    var record = new ProcessingRecord();
                    record.SetSlaveName(item.Key);
                    record.SetMigrationId(processItems.Key);
                    record.SetItemId(activeItem.Id);
                    record.SetStartTimeUtc(activeItem.StartTimeUtc);
                    return record;
                })));
            }

            return currentProcessesInAllSlaves;
        }

        /// <summary>
        /// This method will create a client for any service address
        /// </summary>
        /// <param name="address">The service address, e.g: "localhost"</param>
        /// <returns>Returns instance of <see cref="ISecondaryMigrationServiceClient"/></returns>
        public ISecondaryMigrationServiceClient CreateClient(string address)
        {
            // Resolves a client for the given service address from the gRPC clients factory on
            // every call. Nothing is cached here.
            return _grpcClientsFactory.BuildSecondaryMigrationServiceClient(address, false);
        }

        /// <summary>
        /// Removes a slave service manually
        /// </summary>
        public void RemoveFailedSlave(string slaveId)
        {
            // Unlike a stop event, a manual removal records the failure time, so heartbeats from
            // this service are ignored for IgnoreFailedSecondaryServiceTimeMins.
            RemoveSlave(slaveId, false);
        }

        /// <summary>
        /// Remove a slave from the dictionary
        /// </summary>
        private void RemoveSlave(string slaveId, bool ignoreFailedSlave)
        {
            // Only the dictionary removal needs the write lock. The failure map is concurrent and
            // is updated after the lock is released.
            var _locker = new WriteLocker(_lock);
            try
            {
                _slavesDictionary.TryRemove(slaveId, out _);
            }
            finally
            {
                _locker.Dispose();
            }

            // An existing failure time is kept and not refreshed, so removing an already-failed
            // slave again does not extend its ignore window.
            if (!ignoreFailedSlave
                && !_failedSlavesTimeUtcDictionary.ContainsKey(slaveId))
            {
                _failedSlavesTimeUtcDictionary.TryAdd(slaveId, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Get all the active service whom heart beat is not dead
        /// </summary>
        /// <returns>Returns a list of active services</returns>
        public List<Models.SlaveService> GetActiveServices()
        {
            // The read lock lets many callers read at once while excluding heartbeat writes and
            // the dead-slave sweep.
            var _locker = new ReadLocker(_lock);
            try
            {
                // Each result is a new SlaveService with a new State dictionary built by
                // ToDictionary. The item lists inside are the same instances the live entry holds.
                // SessionId is not copied.
                return _slavesDictionary.Values.Where(x => !SlaveIsDead(x))
                    .Select(x => new Models.SlaveService
                    {
                        SlaveId = x.SlaveId,
                        HostName = x.HostName,
                        VMName = x.VMName,
                        LatestHeartbeatActivityTimeUtc = x.LatestHeartbeatActivityTimeUtc,
                        MaxUsers = x.MaxUsers,
                        State = x.State.ToDictionary(k => k.Key, v => v.Value),
                        Version = x.Version,
                        IsPrimary = x.IsPrimary,
                        PendingOperation = x.PendingOperation
                    })
                    .ToList();
            }
            finally
            {
                _locker.Dispose();
            }
        }

        /// <summary>
        /// Check is an item is in progress by <see cref="SlaveService"/>
        /// </summary>
        /// <param name="slaveId">The <see cref="SlaveService.SlaveId"/></param>
        /// <param name="migrationId">The migration the item belongs to</param>
        /// <param name="itemId">The item id</param>
        /// <returns></returns>
        public bool IsItemInProgress(string slaveId, string migrationId, string itemId)
        {
            var migrationServiceItemInProgress = false;
            try
            {
                // Goes through GetActiveServices, so a slave past the dead timeout but not yet
                // swept by the timer already counts as not running the item.
                var slaveService = GetActiveServices().FirstOrDefault(x => x.SlaveId == slaveId);
                if (slaveService != null)
                {
                    if (slaveService.State.ContainsKey(migrationId))
                    {
                        migrationServiceItemInProgress = slaveService.State[migrationId].Exists(x => x.Id == itemId);
                    }
                }
                return migrationServiceItemInProgress;
            }
            catch (Exception ex)
            {
                // Any failure is logged and the method reports false, meaning not in progress.
                _logger.Error(ex, "Failed to retrieve processing state of item in service, will try later");
            }

            return migrationServiceItemInProgress;
        }

        /// <summary>
        /// Gets the state of a secondary service
        /// </summary>
        public SecondaryServiceStateResult GetSecondaryServiceState(string serviceId)
        {
            // An unknown or dead service yields an empty state and IsPrimary false instead of
            // null.
            var activeServices = GetActiveServices();

            var slaveService = activeServices.FirstOrDefault(x => x.SlaveId == serviceId);
            var serviceStateResult = new SecondaryServiceStateResult
            {
                State = slaveService?.State ?? new Dictionary<string, List<SecondaryServiceProcessingItem>>(),
                IsPrimary = slaveService?.IsPrimary ?? false
            };

            return serviceStateResult;
        }

        #endregion

        #region Removal Of Failed Slaves

        /// <summary>
        /// Occurs when the signal to a slave raised
        /// </summary>
        public event EventHandler<SlaveDeadEventArgs> SlaveDeadEvent;

        /// <summary>
        /// Occurs when the signal to a slave stopped
        /// </summary>
        public event EventHandler<SecondaryMigrationServiceStoppedEventArgs> SlaveStoppedEvent;

        /// <summary>
        /// Occurs when a slave session id is changed in an heartbeat packet
        /// </summary>
        public event EventHandler<SlaveSessionChangedEventArgs> SlaveSessionChangedEvent;

        /// <summary>
        /// The dead slaves are found under an upgradeable read lock, and the lock is upgraded for
        /// removal only when at least one is found. The dead events are raised after all locks are
        /// released.
        /// </summary>
        private void RemoveAllDeadSlaveServices()
        {
            _lock.EnterUpgradeableReadLock();
            List<string> slavesToRemove;
            try
            {
                // Dead slaves are not added to _failedSlavesTimeUtcDictionary, so a slave that
                // resumes sending heartbeats is registered again at once.
                slavesToRemove = _slavesDictionary
                    .Where(x => SlaveIsDead(x.Value))
                    .Select(x => x.Key).ToList();

                if (slavesToRemove.Count > 0) //it means there is one or more dead slaves
                {
                    // ReaderWriterLockSlim allows a write lock to be entered while the same thread
                    // holds the upgradeable read lock, even with NoRecursion.
                    var writeLocker = new WriteLocker(_lock);
                    try
                    {
                        foreach (var slaveId in slavesToRemove)
                        {
                            _slavesDictionary.TryRemove(slaveId, out _);
                        }
                    }
                    finally
                    {
                        writeLocker.Dispose();
                    }
                }
            }
            finally
            {
                _lock.ExitUpgradeableReadLock();
            }

            if (slavesToRemove.Count > 0)
            {
                OnSlaveDeadRaised(slavesToRemove);
            }
        }

        private bool SlaveIsDead(Models.SlaveService e)
        {
            // Example: with a 5-minute timeout, a slave last heard from 6 minutes ago is dead, and
            // one heard from 5 minutes ago is not.
            return (DateTime.UtcNow - e.LatestHeartbeatActivityTimeUtc).TotalMinutes > _serviceConfig.Value.SecondaryServiceDeadTimeoutMins;
        }

        /// <summary>
        /// Occurs when one or more slaves is dead and should be removed from our data storage
        /// </summary>
        private void OnSlaveDeadRaised(List<string> deadSlaveIds)
        {
            _logger.Warn($"Removing dead slaves: {string.Join(", ", deadSlaveIds)}");
            // Each slave has its own try/catch, so a failure for one slave does not stop the
            // events for the rest.
            foreach (var slaveId in deadSlaveIds)
            {
                try
                {
                    OnSlaveDead(new SlaveDeadEventArgs(slaveId));
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Failed to handle dead slave event for service `{ServiceId}`", slaveId);
                }
            }
        }

        #endregion

        #region Events Interface

        protected void OnSlaveDead(SlaveDeadEventArgs e)
        {
            // Raised through the RaiseAsync extension, with this controller as the sender.
            SlaveDeadEvent.RaiseAsync(e, this);
        }

        protected void OnSlaveStopped(SecondaryMigrationServiceStoppedEventArgs e)
        {
            SlaveStoppedEvent.RaiseAsync(e, this);
        }

        protected void OnSlaveSessionChanged(SlaveSessionChangedEventArgs e)
        {
            SlaveSessionChangedEvent.RaiseAsync(e, this);
        }

        #endregion

        #region Timers

        /// <summary>
        /// Handles the heartbeat timer tick
        /// </summary>
        private void OnHeartbeatTimerTick(object state)
        {
            // Runs on a Timer callback thread, so it can overlap with heartbeat handlers. _lock
            // keeps the two in order.
            RemoveAllDeadSlaveServices();
        }

        #endregion

        /// <summary>
        /// A mutable tuple of slave name, migration id, item id and start time. It is used to
        /// compare copies of the same item across services and to log the copies being killed.
        /// </summary>
        private sealed class ProcessingRecord
        {
            private string _slaveName;
            private string _migrationId;
            private string _itemId;
            private DateTime _startTimeUtc;

            public string GetSlaveName()
            {
                return _slaveName;
            }

            public void SetSlaveName(string slaveName)
            {
                _slaveName = slaveName;
            }

            public string GetMigrationId()
            {
                return _migrationId;
            }

            public void SetMigrationId(string migrationId)
            {
                _migrationId = migrationId;
            }

            public string GetItemId()
            {
                return _itemId;
            }

            public void SetItemId(string itemId)
            {
                _itemId = itemId;
            }

            public DateTime GetStartTimeUtc()
            {
                return _startTimeUtc;
            }

            public void SetStartTimeUtc(DateTime startTimeUtc)
            {
                _startTimeUtc = startTimeUtc;
            }

            public override string ToString()
            {
                // Its text appears in the kill log written by HandleStoppedProcessesInSlaveItem.
                return $"SlaveName: {GetSlaveName()}, MigrationId: {GetMigrationId()}, ItemId: {GetItemId()}, StartTimeUtc: {GetStartTimeUtc()}";
            }
        }
    }
}
