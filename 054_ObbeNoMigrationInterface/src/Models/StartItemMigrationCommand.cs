using MelveVia.Grpc.Common.Models;

namespace PoweredBy.MigrationInterface.Models
{
    /// <summary>
    /// The request to start one item's migration on a secondary service; serialized into the
    /// error event when the start fails, so that it can be looked at or sent again.
    /// </summary>
    public class StartItemMigrationCommand
    {
        public ItemToMigrate Item { get; set; }
    }
}
