/*
 * NServiceBus event whose whole payload is the base class's three JSON-named fields.
 */
namespace PoweredBy.MigrationInterface.NServiceBus.MigrationReadiness
{
    using global::NServiceBus;
    using Newtonsoft.Json;

    public class StartMigrationReadinessScan : BaseMigrationReadinessScanEvent, IEvent
    {
    }
}
