using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using PoweredBy.Common.Models;
using PoweredBy.Domain.VolumeSizeValidator;
using PoweredBy.MasterService.Utils;
using PoweredBy.MigrationInterface.Grpc;

namespace PoweredBy.MasterService
{
    /// <summary>
    /// Places the items of running migrations on secondary services. A migration handed to
    /// StartMigration is registered with the slaves manager; a background loop then, every queue
    /// scan interval, gives each migration's queued items to the secondary service with room that
    /// the slaves manager names, up to the migration's simultaneous limit. An item whose state a
    /// service reports (it publishes only finished items) leaves that service, and a migration with
    /// no item queued or held any more is completed. Item commands and state queries go to the
    /// slaves manager; the volume cap state comes from the volume size validator.
    /// </summary>
    public class MigrationBalancer : IMigrationBalancer, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(MigrationBalancer));

        private readonly IMigrationSlavesManager slavesManager;
        private readonly IVolumeSizeValidator volumeSizeValidator;
        private readonly IOverallMigrationsState overallMigrationsState;
        private readonly object sync = new object();
        private CancellationTokenSource loopTokenSource;
        private int scanInterval = 5000;

        public MigrationBalancer(IMigrationSlavesManager slavesManager, IVolumeSizeValidator volumeSizeValidator, IEventsSubscriber eventsSubscriber = null, IOverallMigrationsState overallMigrationsState = null)
        {
            this.overallMigrationsState = overallMigrationsState;
            this.slavesManager = slavesManager ?? throw new ArgumentNullException(nameof(slavesManager));
            this.volumeSizeValidator = volumeSizeValidator;
            if (eventsSubscriber != null)
            {
                eventsSubscriber.StateChanged += this.OnItemStateChanged;
            }
        }

        private void OnItemStateChanged(object sender, StateChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e?.MigrationId) || string.IsNullOrEmpty(e.ItemId))
            {
                return;
            }

            Logger.Info("Item {0} of migration {1} ended on {2}: {3}.", e.ItemId, e.MigrationId, e.MachineName, e.ResultStatus);
            this.slavesManager.RemoveRequestedMigrationItem(e.MachineName, new ItemToMigrate { Id = e.ItemId, MigrationProcessId = e.MigrationId });
            if (!this.slavesManager.HasItemsQueuedForMigration(e.MigrationId) && !this.slavesManager.IsMigrationStillRunning(e.MigrationId))
            {
                Logger.Info("Migration {0} completed.", e.MigrationId);
                this.slavesManager.OverallMigrationCompleted(e.MigrationId);
                this.overallMigrationsState?.SetAsCompleted(e.MigrationId);
            }
        }

        public int RunningMigrations => this.slavesManager.RunningMigrationCount;

        public void Initialize(ServiceConfig serviceConfig)
        {
            if (serviceConfig != null && serviceConfig.MigrationQueueScanInterval > 0)
            {
                this.scanInterval = serviceConfig.MigrationQueueScanInterval;
            }

            lock (this.sync)
            {
                if (this.loopTokenSource != null)
                {
                    return;
                }

                this.loopTokenSource = new CancellationTokenSource();
                var token = this.loopTokenSource.Token;
                Task.Factory.StartNew(() => this.BalanceLoop(token), TaskCreationOptions.LongRunning);
            }
        }

        public void StartMigration(StartMigrationData migrationData)
        {
            Logger.Info("Adding migration {0} to the balancer.", migrationData.ApplicationName);
            this.slavesManager.AddNewMigration(migrationData);
            var configuration = this.slavesManager.GetProcessingMigrationById(migrationData.ApplicationName)?.Configuration;
            this.overallMigrationsState?.SetAsRunning(migrationData.ApplicationName, configuration?.MigrationPlatform.ToString(),
                configuration?.MigrationPlatformImport.ToString(), DateTime.UtcNow);
        }

        public void StopMigration(string migrationId, StopReason stopReason = StopReason.StopReasonManuallyStopped)
        {
            Logger.Info("Stopping migration {0} ({1}).", migrationId, stopReason);
            this.slavesManager.StopOverallMigration(migrationId, stopReason);
        }

        public bool CanStartMigration(int maxOverallMigrations) => this.slavesManager.RunningMigrationCount < maxOverallMigrations;

        public List<ActiveSecondaryServiceData> GetActiveSlaves() => this.slavesManager.GetActiveSlaves();

        public SecondaryServiceStateResult GetSecondaryServiceState(string serviceId) => this.slavesManager.GetSecondaryServiceState(serviceId);

        public void RestartMigrateItem(ItemToMigrate item) => this.slavesManager.RestartMigrateItem(item);

        public void BulkRestartMigrationItems(BulkRestartMigrationItems items) => this.slavesManager.BulkRestartMigrationItems(items);

        public void StopMigrateItem(ItemToMigrate item) => this.slavesManager.StopMigrateItem(item);

        public VolumeCapState GetVolumeState(string migrationId) => this.volumeSizeValidator?.GetState(migrationId);

        public string GetState() => this.slavesManager.GetState();

        public void RestoreState(string state) => this.slavesManager.RestoreState(state);

        public void Dispose()
        {
            lock (this.sync)
            {
                this.loopTokenSource?.Cancel();
            }
        }

        /// <summary>
        /// One pass: drop failed secondaries, then hand out queued items while a secondary has
        /// room and the migration is below its simultaneous limit.
        /// </summary>
        internal void BalanceOnce()
        {
            this.slavesManager.CleanupFailedSlaves();
            foreach (var migrationId in this.slavesManager.GetMigrationIdentificatorsToProcess())
            {
                var limit = this.slavesManager.GetSimultaneousMigrationLimit(migrationId);
                while (this.slavesManager.HasItemsQueuedForMigration(migrationId)
                       && (limit <= 0 || this.slavesManager.GetCurrentlyProcessedItems(migrationId) < limit))
                {
                    var slaveId = this.slavesManager.GetNextAvailableSecondaryId();
                    if (slaveId == null)
                    {
                        return;
                    }

                    var item = this.slavesManager.GetNextToMigrateItem(migrationId);
                    if (item == null)
                    {
                        break;
                    }

                    var info = this.slavesManager.GetProcessingMigrationById(migrationId);
                    Logger.Debug("Giving item {0} of migration {1} to {2}.", item.Id, migrationId, slaveId);
                    this.slavesManager.StartMigrationForItem(info, slaveId, item);
                }
            }
        }

        private void BalanceLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    this.BalanceOnce();
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Balancing failed.");
                }

                try
                {
                    Task.Delay(this.scanInterval, token).Wait();
                }
                catch (AggregateException)
                {
                    // cancelled: the loop ends
                }
            }
        }
    }
}
