/*
 * Bus reply wrapping a boolean ActionResult for the Dropbox cache clear.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearCacheDropboxResponseWrapper : ResponseContainer<ActionResult<bool>>, IMessage
    {
    }
}
