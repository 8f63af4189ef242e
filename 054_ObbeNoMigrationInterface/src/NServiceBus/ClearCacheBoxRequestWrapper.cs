/*
 * Bus message that wraps a DomainToolsRequest as the request for the Box cache clear.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common.Requests;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearCacheBoxRequestWrapper : IMessage
    {
        public DomainToolsRequest Request { get; set; }       
    }
}
