using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;

namespace PoweredBy.MasterService
{
    /// <summary>
    /// Keeps the list of connected secondary services up to date from the balancer (through a
    /// <see cref="SlaveTracker"/>) and raises MigrationBalancingStopped whenever that list was
    /// refreshed, so that listeners can publish the change.
    /// </summary>
    public class MasterMigrationScanner : IDisposable
    {
        private readonly SlaveTracker tracker;

        public event EventHandler MigrationBalancingStopped;

        public MasterMigrationScanner(IMigrationBalancer migrationBalancer)
        {
            this.tracker = new SlaveTracker(migrationBalancer ?? throw new ArgumentNullException(nameof(migrationBalancer)));
            this.tracker.AddRefreshedHandler(this.OnRefreshed);
        }

        /// <summary>
        /// Starts refreshing; the returned task runs until Dispose.
        /// </summary>
        public Task InitializeScanning() => this.tracker.RefreshAsync();

        public List<ActiveSecondaryServiceData> GetConnectedSlavesData() => this.tracker.GetSlaves();

        public void Dispose()
        {
            this.tracker.StopRefreshing();
            this.tracker.RemoveRefreshedHandler(this.OnRefreshed);
        }

        private void OnRefreshed(object sender, EventArgs e) => this.MigrationBalancingStopped?.Invoke(this, e);
    }
}
