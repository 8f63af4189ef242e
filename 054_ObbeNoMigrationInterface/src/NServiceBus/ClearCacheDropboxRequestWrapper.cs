/*
 * Bus message that wraps a DomainToolsRequest as its single payload for the Dropbox cache clear.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.Common.Requests;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ClearCacheDropboxRequestWrapper : IMessage
    {
        public DomainToolsRequest Request { get; set; }       
    }
}
