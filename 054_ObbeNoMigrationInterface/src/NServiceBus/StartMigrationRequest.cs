using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Refers to the migration by its id only; the receiver looks up the details.
    /// </summary>
    public class StartMigrationRequest : ICommand
    {
        public string MigrationId { get; set; }
    }
}
