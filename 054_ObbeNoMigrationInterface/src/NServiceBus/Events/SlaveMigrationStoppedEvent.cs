/*
 * Event saying that the slave named by SlaveId stopped the given migration.
 */
namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    using global::NServiceBus;

    public class SlaveMigrationStoppedEvent : IEvent
    {
        public SlaveMigrationStoppedEvent()
        {
        }

        public string SlaveId { get; set; }
        public string MigrationId { get; set; }
    }
}
