/*
 * Bus message that wraps a DomainToolsRequest as its single payload for the Google token cache
 * clear.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common.Requests;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearCacheGoogleTokenRequestWrapper : IMessage
    {
        public DomainToolsRequest Request { get; set; }       
    }
}
