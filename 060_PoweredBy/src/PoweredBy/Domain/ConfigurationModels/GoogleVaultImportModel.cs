/*
 * Holds the account settings for an import from a Google Vault source. It pairs a required,
 * read-only domain name in the AccountDetails section with an advanced settings object whose type
 * is fixed by the IConfigurationModel type argument.
 */
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
  public class GoogleVaultImportModel : GoogleSettingsModel, IConfigurationModel<GoogleVaultImportAdvancedModel>
  {
    private string domainName;
    private GoogleVaultImportAdvancedModel advancedSettings;
    public GoogleVaultImportModel()
    {
    }

    /// <summary>
    /// No regular expression is attached here, unlike the export model's DomainName, though both
    /// use the same localization keys.
    /// </summary>
    [LocalizedRequired]
    [Localization("Configuration.Import_GoogleApps_DomainName_Name", "Configuration.Import_GoogleApps_DomainName_Description")]
    [Readonly]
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

    public GoogleVaultImportAdvancedModel AdvancedSettings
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
