/*
 * Describes the basic settings for exporting from a Zimbra server: separate protocols and ports
 * for the REST and SOAP connections, the server address, admin credentials, a test user and the
 * domain. The ports and protocols are non-nullable, so they hold their type defaults, such as port
 * 0, when they are not set.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class ZimbraSettingsExport
{
    [ConfigurationMap("ZimbraConnectionProtocol")]
    public ConnectionProtocol ZimbraConnectionProtocol { get; set; }

    [ConfigurationMap("ZimbraSoapConnectionProtocol")]
    public ConnectionProtocol ZimbraSoapConnectionProtocol { get; set; }

    [ConfigurationMap("ZimbraServerAddress")]
    public string ServerAddress { get; set; }

    [ConfigurationMap("ZimbraRESTPort")]
    public int RestPort { get; set; }

    [ConfigurationMap("ZimbraSOAPPort")]
    public int SoapPort { get; set; }

    [ConfigurationMap("ZimbraAdminName")]
    public string AdminName { get; set; }

    [ConfigurationMap("ZimbraAdminPassword")]
    public string AdminPassword { get; set; }

    [ConfigurationMap("ZimbraTestUserName")]
    public string TestUserName { get; set; }

    [ConfigurationMap("ZimbraDomain")]
    public string Domain { get; set; }
}
