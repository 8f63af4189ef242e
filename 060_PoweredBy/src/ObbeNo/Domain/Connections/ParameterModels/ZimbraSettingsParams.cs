/*
 * Holds the settings for a Zimbra connection: server address, admin credentials, domain, a test
 * user, and separate protocol and port values for REST and SOAP.
 */
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class ZimbraSettingsParams : IPlatformConnectionSettingsParams
{
    public string AdminPassword { get; set; } = string.Empty;
    public string AdminUsername { get; set; } = string.Empty;
    public string DomainName { get; set; } = string.Empty;
    public ConnectionProtocol RestConnectionProtocol { get; set; }
    /// <summary>
    /// Ports are plain ints and default to 0 when not set.
    /// </summary>
    public int RestPort { get; set; }
    public string ServerAddress { get; set; } = string.Empty;
    public ConnectionProtocol SoapConnectionProtocol { get; set; }
    public int SoapPort { get; set; }
    public string TestUsername { get; set; } = string.Empty;
}
