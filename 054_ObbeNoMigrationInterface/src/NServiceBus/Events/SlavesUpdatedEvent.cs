/*
 * Payload-free event; only its type signals that the slaves changed.
 */
namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    using global::NServiceBus;

    public class SlavesUpdatedEvent : IEvent
    {
        public SlavesUpdatedEvent()
        {
        }
    }
}
