/*
 * Request that SlaveClient.StopMigrateItem sends so a slave stops migrating the enclosed item.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.MigrationInterface.Models;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class SlaveStopMigrationItemRequest : ICommand
    {
        public ItemToMigrate Item { get; set; }
    }
}
