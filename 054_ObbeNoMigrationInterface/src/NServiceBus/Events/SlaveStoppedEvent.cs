/*
 * Event announcing that a slave stopped, stamped with a UTC time by the publisher.
 */
namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    using System;
    using global::NServiceBus;

    public class SlaveStoppedEvent : IEvent
    {
        public SlaveStoppedEvent()
        {
        }

        public string SlaveName { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
