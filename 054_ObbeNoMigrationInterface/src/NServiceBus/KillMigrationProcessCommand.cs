/*
 * Bus command naming a migration by MigrationId together with a separate Id.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;

    public class KillMigrationProcessCommand : ICommand
    {
        public KillMigrationProcessCommand()
        {
        }

        public string MigrationId { get; set; }
        public string Id { get; set; }
    }
}
