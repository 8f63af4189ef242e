/*
 * Bus reply wrapping a boolean ActionResult for the Google token cache clear.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearCacheGoogleTokenResponseWrapper : ResponseContainer<ActionResult<bool>>, IMessage
    {
    }
}
