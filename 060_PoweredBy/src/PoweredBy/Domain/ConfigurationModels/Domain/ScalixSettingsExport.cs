using mireza.Migration.Core;

using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

/// <summary>
/// ScalixSettingsExport model to be passed as part of configuration details in export requests
/// Contains configuration parameters for Scalix platform connections in export scenarios
/// </summary>
public class ScalixSettingsExport
{
    /// <summary>
    /// Each ConfigurationMap key names the stored configuration entry this property is read from
    /// and written to, so renaming a key breaks existing configurations.
    /// </summary>
    [ConfigurationMap("ScalixServerAddress")]
    public string ServerAddress { get; set; }

    [ConfigurationMap("ScalixServerNames")]
    public string ServerNames { get; set; }

    [ConfigurationMap("ScalixUsername")]
    public string Username { get; set; }

    [ConfigurationMap("ScalixPassword")]
    public string Password { get; set; }

    [ConfigurationMap("ScalixTestUsername")]
    public string TestUserName { get; set; }

    /// <summary>
    /// Scalix connection parameters and the Scalix connection service carry no port, so this value
    /// is not set from them.
    /// </summary>
    [ConfigurationMap("ScalixServerPort")]
    public int ServerPort { get; set; }

    [ConfigurationMap("ScalixConnectionProtocol")]
    public ConnectionProtocol ConnectionProtocol { get; set; }
}
