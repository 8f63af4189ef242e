/*
 * Keeps the serialized state of five master components in a per-machine store so it can be
 * reloaded after a restart. The constructor first reads any saved states and hands them back, then
 * starts a background loop that saves all five every interval and also whenever a migration starts
 * or completes. One lock serializes saves from the loop and from the event handlers. Each record's
 * key is the component name joined to the machine name. Dispose stops the loop and clears this
 * machine's records.
 */
using System.Linq;
using PoweredBy.DataAccess.Models;
using NLog;
using System.Threading;
using System;
using System.Threading.Tasks;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Common.Extensions;
using PoweredBy.MasterService.Utils;
using PoweredBy.MasterService.Dependencies;

namespace PoweredBy.MasterService
{
    public partial class MasterRecovery : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(MasterRecovery));
        private readonly IRestorable _primaryMigrationService;
        private readonly IRestorable _balancer;
        private readonly IRestorable _migrationSlavesManager;
        private readonly IRestorable _historyAllocator;
        private readonly IOverallMigrationsState _overallMigrationsState;
        private readonly IMasterStateRepository _masterStateRepository;
        private readonly TimeSpan _persistenceInterval;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly PoweredBy.MasterService.Events.IMasterEventsManager _masterEventsManager;
        /// <summary>
        /// Guards LockPersistStates, which the timer loop and both migration event handlers may
        /// call concurrently.
        /// </summary>
        private readonly object _thisLock;

        public MasterRecovery(PrimaryMigrationService masterService, IMasterServiceDependencies dependencies, int persistIntervalMins)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            // Hours and seconds are zero, so a value of 5 gives a five-minute pause between
            // periodic saves.
            _persistenceInterval = new TimeSpan(0, persistIntervalMins, 0);
            _primaryMigrationService = masterService;
            _balancer = dependencies.MigrationBalancer;
            _migrationSlavesManager = dependencies.MigrationSlavesManager;
            _overallMigrationsState = dependencies.OverallMigrationsState;
            _historyAllocator = dependencies.MigrationHistoryAllocator;
            _masterStateRepository = dependencies.MasterStateRepository;
            _masterEventsManager = dependencies.MasterEventsManager;
            _thisLock = new object();
            // Restoring runs before the save loop starts, so stored states are read before the
            // first save overwrites them.
            RestoreStates();
            ThreadsExtension.NoWaiting(PersistStates());
        }

        public void Dispose()
        {
            // Cancelling ends the loop at its next Task.Delay, which throws once the token is
            // cancelled.
            _cancellationTokenSource.Cancel();
            _masterStateRepository.ClearAll(Environment.MachineName);
        }

        private void RestoreStates()
        {
            try
            {
                var states = _masterStateRepository.GetAll(Environment.MachineName).ToDictionary(e => e.Id, e => e.Data);
                // The primary service's record is keyed by the interface name IRestorable, not by
                // its own type; the other four use the names of their own interfaces.
                states.TryGetValue(GetUniqueId(nameof(IRestorable)), out var primaryMigrationServiceState);
                states.TryGetValue(GetUniqueId(typeof(IMigrationBalancer).Name), out var balancerState);
                states.TryGetValue(GetUniqueId(typeof(IMigrationSlavesManager).Name), out var migrationSlavesManagerState);
                states.TryGetValue(GetUniqueId(typeof(IOverallMigrationsState).Name), out var overallMigrationsState);
                states.TryGetValue(GetUniqueId(typeof(MigrationHistory.IMigrationHistoryAllocator).Name), out var historyAllocatorState);
                // States are handed over only when all five are present; a partial set restores
                // nothing.
                if (primaryMigrationServiceState != null && balancerState != null && migrationSlavesManagerState != null && overallMigrationsState != null && historyAllocatorState != null)
                    RestoreStates(primaryMigrationServiceState, balancerState, migrationSlavesManagerState, overallMigrationsState, historyAllocatorState);
            }
            catch (Exception ex)
            {
                // A failed restore is only logged, so construction still goes on to start
                // persisting.
                Logger.Error(ex, $"Exception during {nameof(RestoreStates)}");
            }
        }
        private async Task PersistStates()
        {
            _masterEventsManager.OnMigrationCompletedEvent += (s, e) =>
            {
                LockPersistStates();
            };
            _masterEventsManager.OnMigrationStartEvent += MigrationStarted;

            // The event subscriptions above run synchronously during construction; yielding then
            // returns control to the constructor before the first periodic save.
            await Task.Yield();
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                LockPersistStates();
                await Task.Delay(_persistenceInterval, _cancellationTokenSource.Token);
            }
        }

        private void LockPersistStates()
        {
            Monitor.Enter(_thisLock);
            try
            {
                // All five states are read before any is written, so one failing GetState leaves
                // every stored record unchanged.
                var primaryMigrationServiceState = _primaryMigrationService.GetState();
                var balancerState = _balancer.GetState();
                var migrationSlavesManagerState = _migrationSlavesManager.GetState();
                var overallMigrationsState = _overallMigrationsState.GetState();
                var historyAllocatorState = _historyAllocator.GetState();
                Persist(nameof(IRestorable), primaryMigrationServiceState);
                Persist(typeof(IMigrationBalancer).Name, balancerState);
                Persist(typeof(IMigrationSlavesManager).Name, migrationSlavesManagerState);
                Persist(typeof(IOverallMigrationsState).Name, overallMigrationsState);
                Persist(typeof(MigrationHistory.IMigrationHistoryAllocator).Name, historyAllocatorState);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Exception during {nameof(LockPersistStates)}");
            }
            // Exceptions are caught above, so the lock is released even after a failed save.
            Monitor.Exit(_thisLock);
        }
        private void Persist(string name, string data)
        {
            var entity = new MasterStateEntity { Id = GetUniqueId(name), Data = data };
            _masterStateRepository.Update(entity);
        }
        private string GetUniqueId(string name)
        {
            // For example, IMigrationBalancer on a machine named HOST1 gives
            // IMigrationBalancer_HOST1.
            return name + "_" + Environment.MachineName;
        }
        private void MigrationStarted(object sender, PoweredBy.MasterService.Events.BaseMigrationDataEventArgs e)
        {
            LockPersistStates();
        }
    }
}
