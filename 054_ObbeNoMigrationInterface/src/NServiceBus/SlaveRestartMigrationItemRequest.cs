/*
 * Command that SlaveClient.RestartMigrateItem sends to ask a slave to restart one item.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.MigrationInterface.Models;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class SlaveRestartMigrationItemRequest : ICommand
    {
        public ItemToMigrate Item { get; set; }
    }
}
