/*
 * Holds the account settings for a Google Vault export. It pairs a required domain name, checked
 * against a pattern, with an advanced settings object of the type named in the IConfigurationModel
 * type argument.
 */
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
  public class GoogleVaultSettingsExportModel : GoogleSettingsModel, IConfigurationModel<GoogleVaultSettingsExportAdvancedModel>
  {
    private string domainName;
    private GoogleVaultSettingsExportAdvancedModel advancedSettings;
    public GoogleVaultSettingsExportModel()
    {
    }

    [LocalizedRequired]
    [Localization("Configuration.Import_GoogleApps_DomainName_Name", "Configuration.Import_GoogleApps_DomainName_Description")]
    [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\:\\/\\/)?(?:[w|W]{0,3}\\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
    [SettingsSection("AccountDetails")]
    public string DomainName
    {
      get
      {
        return this.domainName;
      }
      set
      {
        this.domainName = value;
      }
    }

    public GoogleVaultSettingsExportAdvancedModel AdvancedSettings
    {
      get
      {
        return this.advancedSettings;
      }
      set
      {
        this.advancedSettings = value;
      }
    }
  }
}
