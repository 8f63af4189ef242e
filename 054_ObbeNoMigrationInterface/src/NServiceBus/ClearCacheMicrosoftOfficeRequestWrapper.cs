using NServiceBus;
using ObbeNo.Common.Requests;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Request to clear the Microsoft Office cache for the domain in Request.
    /// </summary>
    public class ClearCacheMicrosoftOfficeRequestWrapper : IMessage
    {
        public DomainToolsRequest Request { get; set; }       
    }
}
