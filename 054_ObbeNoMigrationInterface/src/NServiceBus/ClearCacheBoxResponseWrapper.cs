/*
 * Bus reply wrapping a boolean ActionResult for the Box cache clear.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearCacheBoxResponseWrapper : ResponseContainer<ActionResult<bool>>, IMessage
    {
    }
}
