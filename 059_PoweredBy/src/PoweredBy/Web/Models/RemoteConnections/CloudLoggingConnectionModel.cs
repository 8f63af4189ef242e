/*
 * Bundles a platform connection entry with a flag that turns cloud logging on or off and a logging
 * URL string.
 */
using System.Web;
using PoweredBy.Web.Models.Connections;

namespace PoweredBy.Web.Models.RemoteConnections
{
    public class CloudLoggingConnectionModel
    {
        public CloudLoggingConnectionModel() { }

        public ConnectionsDestinationModel PlatformConnectionEntry { get; set; }
        public bool CloudLoggingEnabled { get; set; }
        public string CloudLoggingUrl { get; set; }
    }
}
