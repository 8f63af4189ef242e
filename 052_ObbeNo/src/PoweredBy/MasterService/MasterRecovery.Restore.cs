namespace PoweredBy.MasterService
{
    public partial class MasterRecovery
    {
        /// <summary>
        /// Hands each component the state it saved before the primary stopped. The shared state
        /// comes first (overall migrations, secondaries, history allocation), then the balancer,
        /// and the primary service's queue last, so queued migrations find the rest in place.
        /// </summary>
        private void RestoreStates(string primaryMigrationServiceState, string balancerState, string migrationSlavesManagerState,
            string overallMigrationsState, string historyAllocatorState)
        {
            Logger.Info("Restoring the primary service's state saved on {0}", System.Environment.MachineName);
            _overallMigrationsState.RestoreState(overallMigrationsState);
            _migrationSlavesManager.RestoreState(migrationSlavesManagerState);
            _historyAllocator.RestoreState(historyAllocatorState);
            _balancer.RestoreState(balancerState);
            _primaryMigrationService.RestoreState(primaryMigrationServiceState);
        }
    }
}
