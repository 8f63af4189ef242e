/*
 * Bus reply wrapping a boolean ActionResult for clearing Google Vault mappings.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearGoogleVaultMappingsResponseWrapper : ResponseContainer<ActionResult<bool>>, IMessage
    {
    }
}
