using MelveVia.Grpc.Common.Models;

namespace PoweredBy.Common.Requests
{
    /// <summary>
    /// What every connection test is asked with: who asks (the user context), and what to test:
    /// a configuration (ConfigurationId, with its id as the inherited ApplicationName) or a stored platform
    /// connection (PlatformConnectionId above 0). SimpleConnectionTestOnly runs only the connection
    /// step, not the full check list.
    /// </summary>
    public class BaseTestConnectionRequest : BaseServiceRequest
    {
        public Guid ConfigurationId { get; set; }

        public int PlatformConnectionId { get; set; }

        public bool SimpleConnectionTestOnly { get; set; }
    }
}
