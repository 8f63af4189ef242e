/*
 * NServiceBus event reusing the base scan fields unchanged, with no extra members.
 */
namespace PoweredBy.MigrationInterface.NServiceBus.MigrationReadiness
{
    using global::NServiceBus;

    public class StopMigrationReadinessScan: BaseMigrationReadinessScanEvent, IEvent
    {
    }
}
