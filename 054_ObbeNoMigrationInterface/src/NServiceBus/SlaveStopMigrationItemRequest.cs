using NServiceBus;
using ObbeNo.MigrationInterface.Models;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Sent to a worker node to stop migrating one item.
    /// </summary>
    public class SlaveStopMigrationItemRequest : ICommand
    {
        public ItemToMigrate Item { get; set; }
    }
}
