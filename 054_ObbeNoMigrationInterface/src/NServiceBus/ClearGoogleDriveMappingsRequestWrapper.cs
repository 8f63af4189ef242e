using NServiceBus;
using ObbeNo.Common.Requests;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Request to clear Google Drive mappings for the domain in Request.
    /// </summary>
    public class ClearGoogleDriveMappingsRequestWrapper : IMessage
    {
        public DomainToolsRequest Request { get; set; }       
    }
}
