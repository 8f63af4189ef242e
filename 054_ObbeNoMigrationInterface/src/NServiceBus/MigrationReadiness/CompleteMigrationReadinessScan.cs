/*
 * NServiceBus event with only the id, configurationId and customerId base fields.
 */
namespace PoweredBy.MigrationInterface.NServiceBus.MigrationReadiness
{
    using global::NServiceBus;

    public class CompleteMigrationReadinessScan:BaseMigrationReadinessScanEvent,IEvent
    {
    }
}
