/*
 * Bus reply wrapping a boolean ActionResult for the Microsoft Office cache clear.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearCacheMicrosoftOfficeResponseWrapper : ResponseContainer<ActionResult<bool>>, IMessage
    {
    }
}
