using NServiceBus;
using ObbeNo.Common.Requests;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Request to clear the Box cache for the domain in Request.
    /// </summary>
    public class ClearCacheBoxRequestWrapper : IMessage
    {
        public DomainToolsRequest Request { get; set; }       
    }
}
