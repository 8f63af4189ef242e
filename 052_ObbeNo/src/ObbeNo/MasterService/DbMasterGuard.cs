/*
 * Lets one service instance claim and keep the master role through a shared registry record, with
 * other instances treating a recent heartbeat as proof that a master is alive. The constructor
 * builds a single registry entry from the configured endpoint, the machine name and the cloud host
 * name. RegisterMasterStart starts a background loop that stamps that entry with the current UTC
 * time on every heartbeat interval. IsThereRunningMaster compares the stored record against the
 * dead timeout. Dispose stops the loop and writes the lowest SQL date, so the record looks expired
 * at once.
 */
using PoweredBy.DataAccess.Repositories.Interfaces;
using NLog;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.Domain.Flamingo;
using PoweredBy.MigrationInterface.NServiceBus;
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Threading;
using System.Threading.Tasks;
using static mireza.Common.ThrowIf;

namespace PoweredBy.MasterService
{
    public class DbMasterGuard : IMasterGuard, IDisposable
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(DbMasterGuard));

        /// <summary>
        /// Endpoint plus machine name, so that two machines running the same endpoint still get
        /// different ids.
        /// </summary>
        private readonly string _instanceId;
        private readonly string _primaryHostName;
        private readonly int _heartBeatInterval;
        private readonly int _deadTimeout;
        private readonly IMasterRegistryRepository _registry;
        private readonly ICloudHostNameResolver _cloudHostNameResolver;
        /// <summary>
        /// Created only by RegisterMasterStart; Dispose relies on it staying null when this
        /// instance never became master.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// One entry object is reused for every heartbeat and for the final release, so only its
        /// Timestamp changes after construction.
        /// </summary>
        private readonly MasterRegistryEntry _entry;

        public DbMasterGuard(IMasterRegistryRepository masterRegistryRepository, ICloudHostNameResolver cloudHostNameResolver)
        {
            Argument.IsNull(masterRegistryRepository, nameof(masterRegistryRepository));
            Argument.IsNull(cloudHostNameResolver, nameof(cloudHostNameResolver));

            _registry = masterRegistryRepository;
            _cloudHostNameResolver = cloudHostNameResolver;
            var config = ServiceBusConfiguration.GetConfiguration();
            _heartBeatInterval = config.MasterHeartbeatIntervalMilliseconds;
            _deadTimeout = config.MasterDeadTimeoutMilliseconds;
            _instanceId = $"{config.Endpoint}-{Environment.MachineName}";
            // If the metadata lookup fails, the error is logged and HostName stays null rather
            // than stopping construction.
            try
            {
                _primaryHostName = _cloudHostNameResolver.GetHostNameFromMetadata();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error in getting host name from metadata");
            }
           
            _entry = new MasterRegistryEntry() {MasterEndpoint = _instanceId, HostName = _primaryHostName };
        }

        public bool IsThereRunningMaster()
        {
            var running = false;
            var d = _registry.Get();
            // A record written under this instance's own id never counts as a rival, so this
            // instance can take the role back without waiting out the timeout.
            if (d != null && d.MasterEndpoint != _entry.MasterEndpoint)
            {
                // With a dead timeout of 30000 ms, a heartbeat from 10000 ms ago gives 10000 <
                // 30000, so a master counts as running; after 31000 ms it counts as dead.
                running = (DateTime.UtcNow - d.Timestamp).TotalMilliseconds < _deadTimeout;
            }

            return running;
        }

        public void RegisterMasterStart()
        {
            _cts = new CancellationTokenSource();

            Task.Factory.StartNew(async () =>
            {
                do
                {
                    // The first stamp is written before the first delay, so the claim shows up as
                    // soon as the loop starts.
                    UpdateTimestamp();
                    await Task.Delay(_heartBeatInterval, _cts.Token);
                } while (!_cts.IsCancellationRequested);
            }, _cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default); 
        }

        public string GetPrimaryHostName()
        {
            var record = _registry.Get();

            // Returns null when the registry holds no record.
            return record?.HostName;
        }

        public void Dispose()
        {
            if (_cts != null)
            {
                _cts.Cancel();
                // The smallest value an SQL datetime accepts, so the elapsed time exceeds any
                // timeout and other instances see no running master.
                _entry.Timestamp = SqlDateTime.MinValue.Value;
                _registry.Update(_entry);
            }
        }

        private void UpdateTimestamp()
        {
            _entry.Timestamp = DateTime.UtcNow;
            try
            {
                // SQL failures are logged and skipped, and the next heartbeat tries again. A
                // record that stays stale past the dead timeout lets another instance take over.
                _registry.Update(_entry);
            }
            catch (SqlException e)
            {
                // DB error, retry next time
                Log.Error(e, "Updated timestamp error");
            }
        }
    }
}
