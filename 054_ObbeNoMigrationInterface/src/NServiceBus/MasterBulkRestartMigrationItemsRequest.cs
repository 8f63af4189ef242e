/*
 * Bus command that carries a BulkRestartMigrationItems payload in its Items property.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;
    using Models;

    public class MasterBulkRestartMigrationItemsRequest : ICommand
    {
        public MasterBulkRestartMigrationItemsRequest()
        {
        }

        public BulkRestartMigrationItems Items { get; set; }
    }
}
