/*
 * Turns a SlaveStoppedEvent message into event args for SlaveStoppedRaised, where the message's
 * SlaveName is exposed under the name SlaveId.
 */
using System;
using PoweredBy.MigrationInterface.NServiceBus.Events;

namespace PoweredBy.MigrationInterface.Events
{
    public class SlaveStoppedEventArgs : EventArgs
    {
        public SlaveStoppedEventArgs(SlaveStoppedEvent slaveStoppedEvent)
        {
            SlaveId = slaveStoppedEvent.SlaveName;
            Timestamp = slaveStoppedEvent.Timestamp;
        }

        public string SlaveId { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
