using NServiceBus;
using ObbeNo.Common.Requests;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Request to clear Google Vault mappings for the domain in Request.
    /// </summary>
    public class ClearGoogleVaultMappingsRequestWrapper : IMessage
    {
        public DomainToolsRequest Request { get; set; }       
    }
}
