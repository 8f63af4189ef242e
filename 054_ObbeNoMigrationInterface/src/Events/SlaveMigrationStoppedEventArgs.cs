/*
 * Copies the slave and migration identifiers from a SlaveMigrationStoppedEvent message into
 * read-only event args for SlaveMigrationStoppedRaised.
 */
using System;
using PoweredBy.MigrationInterface.NServiceBus.Events;

namespace PoweredBy.MigrationInterface.Events
{
    public class SlaveMigrationStoppedEventArgs : EventArgs
    {
        public SlaveMigrationStoppedEventArgs(SlaveMigrationStoppedEvent message)
        {
            SlaveId = message.SlaveId;
            MigrationId = message.MigrationId;

        }

        public string MigrationId { get; }
        public string SlaveId { get; }
    }
}
