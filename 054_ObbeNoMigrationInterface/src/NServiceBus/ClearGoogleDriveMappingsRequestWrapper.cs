/*
 * Bus message that wraps a DomainToolsRequest as its single payload for clearing Google Drive
 * mappings.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common.Requests;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearGoogleDriveMappingsRequestWrapper : IMessage
    {
        public DomainToolsRequest Request { get; set; }       
    }
}
