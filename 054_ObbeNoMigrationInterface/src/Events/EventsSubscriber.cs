/*
 * Exposes one .NET event per kind of notification, and each On method raises its paired event from
 * the given args through the RaiseAsync extension. Subscribers attach to the public events, and
 * other code calls the On methods to publish. Each event field is passed by ref, so the extension
 * works on the field itself rather than on a value read at the call site.
 */
using System;
using PoweredBy.Common.Extensions;

namespace PoweredBy.MigrationInterface.Events
{
    public class EventsSubscriber : IEventsSubscriber
    {
        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<HeartbeatEventArgs> SlaveHeartbeatRaised;
        public event EventHandler<ErrorMessageEventArgs> ErrorMessageRaised;
        public event EventHandler<SlaveStoppedEventArgs> SlaveStoppedRaised;
        public event EventHandler<SlaveMigrationStoppedEventArgs> SlaveMigrationStoppedRaised;
        public event EventHandler<ExportRedisMigrationHistoryCompletedEventArgs>
            ExportRedisMigrationHistoryCompletedEventRaised;


        public void OnStateChanged(StateChangedEventArgs e)
        {
            e.RaiseAsync(this, ref StateChanged);
        }

        public void OnSlaveMigrationStopped(SlaveMigrationStoppedEventArgs e)
        {
            e.RaiseAsync(this, ref SlaveMigrationStoppedRaised);
        }

        public void OnSlaveHeartbeat(HeartbeatEventArgs e)
        {
            e.RaiseAsync(this, ref SlaveHeartbeatRaised);
        }

        public void OnErrorMessage(ErrorMessageEventArgs e)
        {
            e.RaiseAsync(this, ref ErrorMessageRaised);
        }

        public void OnSlaveStopped(SlaveStoppedEventArgs e)
        {
            e.RaiseAsync(this, ref SlaveStoppedRaised);
        }
        /// <summary>
        /// Unlike the other On methods, these args are not built from a bus message but from an
        /// export state value.
        /// </summary>
        public void OnExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedEventArgs e)
        {
            e.RaiseAsync(this, ref ExportRedisMigrationHistoryCompletedEventRaised);
        }
    }
}
