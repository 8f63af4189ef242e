/*
 * Bus message returning an ActionResult of import-items state inside a ResponseContainer, as the
 * reply to the matching request.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class CheckImportMigrationStateResponseWrapper : ResponseContainer<ActionResult<ImportMigrationItemsState>>, IMessage
    {
    }
}
