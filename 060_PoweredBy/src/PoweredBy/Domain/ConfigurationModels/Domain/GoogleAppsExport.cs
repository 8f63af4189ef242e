using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using mireza.Migration.Core;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

/// <summary>
/// Used to import Google G Suite accounts into the ZenroVo database
/// </summary>
public class GoogleAppsExport
{
    /// <summary>
    /// Sets or gets the Google Apps DomainName
    /// </summary>
    [ConfigurationMap("GoogleExportDomain")]
    public string DomainName { get; set; }
    /// <summary>
    /// Sets or gets the Google Apps Admin accountName
    /// </summary>
    [ConfigurationMap("GoogleExportAdminName")]
    public string AdminUsername { get; set; }
    /// <summary>
    /// Sets or gets the Google Apps Test accountName
    /// </summary>
    [ConfigurationMap("GoogleExportTestName")]
    public string TestUsername { get; set; }
    /// <summary>
    /// Sets or gets the Google Apps Service Account Email Address
    /// </summary>
    [ConfigurationMap("ExportGoogleServiceAccountEmail")]
    public string ServiceAccountEmailAddress { get; set; }
    /// <summary>
    /// Sets or gets the Google Apps P12 Certificate Path
    /// </summary>
    [ConfigurationMap("ExportGoogleCertificatePath")]
    [File("ExportGoogleCertificatePath", PoweredBy.Common.Enums.SettingsType.Local, "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API")]
    public string PrivateKeyPath { get; set; }
    /// <summary>
    /// Path to Google Service Account JSON Path
    /// </summary>
    [ConfigurationMap("ExportGoogleJsonPath")]
    [File("ExportGoogleJsonPath", PoweredBy.Common.Enums.SettingsType.Local, "Configuration.Import_GoogleApps_JsonKeyPath_Description_API")]
    public string JsonKeyPath { get; set; }
    /// <summary>
    /// The authentication method to use against Google
    /// </summary>
    [ConfigurationMap("GoogleExportAuthenticationMethod")]
    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
}
