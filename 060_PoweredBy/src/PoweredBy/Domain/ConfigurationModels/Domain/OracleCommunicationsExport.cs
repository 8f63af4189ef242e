/*
 * Holds the four basic Oracle Communications export settings: address, port, admin name and admin
 * password. Each one is tagged with the ConfigurationMap key that the matching
 * ConnectionDetailsOracleCommunicationsModel property uses through ConnectionConfigMap. The other
 * keys from that model sit on OracleCommunicationsExportAdvanced.
 */
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class OracleCommunicationsExport
{
    private string _serverAddress;
    /// <summary>
    /// The port is a plain int, so an unset value reads as 0.
    /// </summary>
    private int _port;
    private string _adminName;
    private string _adminPassword;

    [ConfigurationMap("OracleCommunicationsServerAddress")]
    public string ServerAddress
    {
        get => _serverAddress;
        set => _serverAddress = value;
    }

    [ConfigurationMap("OracleCommunicationsServerPort")]
    public int Port
    {
        get => _port;
        set => _port = value;
    }

    [ConfigurationMap("OracleCommunicationsAdminName")]
    public string AdminName
    {
        get => _adminName;
        set => _adminName = value;
    }

    [ConfigurationMap("OracleCommunicationsAdminPassword")]
    public string AdminPassword
    {
        get => _adminPassword;
        set => _adminPassword = value;
    }
}
