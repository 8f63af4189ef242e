/*
 * Bus message that wraps a DomainToolsRequest as its single payload for clearing Google Vault
 * mappings.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common.Requests;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearGoogleVaultMappingsRequestWrapper : IMessage
    {
        public DomainToolsRequest Request { get; set; }       
    }
}
