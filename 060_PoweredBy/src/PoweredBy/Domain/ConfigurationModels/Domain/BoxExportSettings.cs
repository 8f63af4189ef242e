/*
 * Holds the basic Box export settings: admin email, test user name, an application flag and a JWT
 * configuration file. Each is tied by ConfigurationMap to a configuration key.
 */
using PoweredBy.Common.Enums;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class BoxExportSettings
{
    [ConfigurationMap("BoxAdminEmailExport")]
    public string AdminEmail { get; set; }

    [ConfigurationMap("BoxTestUserNameExport")]
    public string TestUserName { get; set; }

    [ConfigurationMap("IsBoxCMGoApplication")]
    public bool IsBoxCMGoApplication { get; set; }

    /// <summary>
    /// The File attribute uses the same key name as ConfigurationMap and registers it under the
    /// general settings type.
    /// </summary>
    [ConfigurationMap("JWTConfigurationFile")]
    [File("JWTConfigurationFile", SettingsType.General, "Configuration.Export_Box_JWTFile_Description", false)]
    public string JWTConfigurationFile { get; set; }
}
