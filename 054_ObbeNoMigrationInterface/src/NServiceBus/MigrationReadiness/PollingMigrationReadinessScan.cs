/*
 * NServiceBus event adding nothing to the inherited id, configuration and customer fields.
 */
namespace PoweredBy.MigrationInterface.NServiceBus.MigrationReadiness
{
    using global::NServiceBus;

    public class PollingMigrationReadinessScan : BaseMigrationReadinessScanEvent, IEvent
    {
         
    }
}
