/*
 * Declares six events, each paired with an On method that takes the same EventArgs type. Code that
 * receives an incoming message can hand it to the matching On method, while other code subscribes
 * to the event. All argument types come from the NServiceBus.Events namespace.
 */
using System;
using PoweredBy.MigrationInterface.NServiceBus.Events;

namespace PoweredBy.MigrationInterface.Events
{
    public interface IEventsSubscriber
    {
        event EventHandler<StateChangedEventArgs> StateChanged;

        event EventHandler<HeartbeatEventArgs> SlaveHeartbeatRaised;

        event EventHandler<ErrorMessageEventArgs> ErrorMessageRaised;

        event EventHandler<SlaveStoppedEventArgs> SlaveStoppedRaised;

        event EventHandler<SlaveMigrationStoppedEventArgs> SlaveMigrationStoppedRaised;

        event EventHandler<ExportRedisMigrationHistoryCompletedEventArgs> ExportRedisMigrationHistoryCompletedEventRaised;
        void OnStateChanged(StateChangedEventArgs e);
        void OnSlaveMigrationStopped(SlaveMigrationStoppedEventArgs e);
        void OnSlaveHeartbeat(HeartbeatEventArgs e);
        void OnErrorMessage(ErrorMessageEventArgs e);
        void OnSlaveStopped(SlaveStoppedEventArgs e);
        void OnExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedEventArgs e);
    }
}
