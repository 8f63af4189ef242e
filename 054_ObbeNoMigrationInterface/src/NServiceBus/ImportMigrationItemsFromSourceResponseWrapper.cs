/*
 * Bus response message whose contained result is an ActionResult of ImportMigrationItemsState,
 * supplied by ResponseContainer.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;
    using PoweredBy.Common;
    using PoweredBy.Common.Models;

    public class ImportMigrationItemsFromSourceResponseWrapper : ResponseContainer<ActionResult<ImportMigrationItemsState>>, IMessage
    {
        public ImportMigrationItemsFromSourceResponseWrapper()
        {
        }
    }
}
