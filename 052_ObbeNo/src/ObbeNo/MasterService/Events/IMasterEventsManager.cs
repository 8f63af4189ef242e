/*
 * Declares six migration events, scheduling, start, progress, item completion, completion and
 * failure, each paired with a Fire method taking the same argument type, so callers raise an event
 * through its Fire method and listeners subscribe to the matching event.
 */
using System;

namespace PoweredBy.MasterService.Events
{
    public interface IMasterEventsManager
    {
        event EventHandler<ScheduleMigrationEventArgs> OnScheduleMigrationEvent;
        event EventHandler<MigrationCompletedEventArgs> OnMigrationCompletedEvent;
        event EventHandler<MigrationProgressChangedEventArgs> OnMigrationProgressChangedEvent;
        event EventHandler<MigrationItemCompletedEventArgs> OnMigrationItemCompletedEvent;
        /// <summary>
        /// Start uses the base argument type, the same one IEmailBuilder takes for start emails.
        /// </summary>
        event EventHandler<BaseMigrationDataEventArgs> OnMigrationStartEvent;
        event EventHandler<MigrationFailedEventArgs> OnMigrationFailedEvent;

        void ScheduleMigrationFire(ScheduleMigrationEventArgs args);
        void MigrationCompletedFire(MigrationCompletedEventArgs args);
        void MigrationProgressChangedFire(MigrationProgressChangedEventArgs args);
        void MigrationItemCompletedFire(MigrationItemCompletedEventArgs args);
        void MigrationStartFire(BaseMigrationDataEventArgs args);
        void MigrationFailedFire(MigrationFailedEventArgs args);
    }
}
