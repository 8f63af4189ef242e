using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// A migration is active while it is being prepared, queued, run, paused or stopped; it is no
    /// longer active once it has ended (completed, stopped, failed, cancelled...) or never started.
    /// </summary>
    public static class MigrationProcessStateExtensions
    {
        private static readonly HashSet<MigrationProcessState> ActiveStates = new HashSet<MigrationProcessState>
        {
            MigrationProcessState.PreparingData, MigrationProcessState.Running, MigrationProcessState.Queueing,
            MigrationProcessState.Stopping, MigrationProcessState.AbortBy, MigrationProcessState.Cancelling,
            MigrationProcessState.CheckingState, MigrationProcessState.CollectingMetrics, MigrationProcessState.Connecting,
            MigrationProcessState.InPreview, MigrationProcessState.InProgress, MigrationProcessState.Initializing,
            MigrationProcessState.LoadingItems, MigrationProcessState.Note, MigrationProcessState.PauseRequested,
            MigrationProcessState.Paused, MigrationProcessState.Pausing, MigrationProcessState.Pending,
            MigrationProcessState.Preparing, MigrationProcessState.PreparingMigration, MigrationProcessState.Queued,
            MigrationProcessState.Runing, MigrationProcessState.Scanning, MigrationProcessState.ScheduledStart,
            MigrationProcessState.SettingUpServer, MigrationProcessState.Snapshot, MigrationProcessState.SourceMergeInProgress,
            MigrationProcessState.Starting, MigrationProcessState.SubscriptionRenewal, MigrationProcessState.ToRestartItem
        };

        public static bool IsMigrationActive(this MigrationProcessState state)
        {
            return ActiveStates.Contains(state);
        }
    }
}
