/*
 * Bus reply wrapping a boolean ActionResult for clearing Google Drive mappings.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearGoogleDriveMappingsResponseWrapper : ResponseContainer<ActionResult<bool>>, IMessage
    {
    }
}
