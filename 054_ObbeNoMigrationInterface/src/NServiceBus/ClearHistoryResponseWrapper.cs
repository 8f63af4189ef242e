/*
 * Bus reply wrapping an ActionResult of DeleteMigrationHistoryResult for the history clear
 * request.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common;
using mireza.Migration.Core;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearHistoryResponseWrapper : ResponseContainer<ActionResult<DeleteMigrationHistoryResult>>, IMessage
    {
    }
}
