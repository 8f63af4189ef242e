/*
 * Holds the connection settings for a hosted Exchange export. These are the administrator
 * credentials, the provider and platform choices, the Exchange URL, the domain name and the
 * Exchange version, plus an advanced settings object typed by the IConfigurationModel argument.
 * Every property is a plain get/set over a private field, so the declared attributes are the only
 * rules here. The selected provider and platform share one settings section keyed by "Name". The
 * list of available providers has no section or required rule and stays null until assigned.
 */
using mireza.Common;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
  public class HostedExchangeExportModel : BaseOfficeExchangeModel, IConfigurationModel<HostedExchangeExportAdvancedModel>
  {
    private string adminName;
    private string adminPassword;
    private HostedExchangeProvider selectedProvider;
    private HostedExchangePlatform selectedPlatform;
    private string exchangeUrl;
    private List<HostedExchangeProvider> hostedExchangeProviders;
    private ExchangeVersion selectedExchangeVersion;
    private HostedExchangeExportAdvancedModel advancedSettings;
    private string domainName;
    public HostedExchangeExportModel()
    {
    }

    [LocalizedRequired]
    [Localization("Configuration.Export_HostedExchange_AdminName_Name", "Configuration.Export_HostedExchange_AdminName_Desc")]
    [LocalizedRegularExpression("(^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$)|(^[a-zA-Z0-9.]+(?:-[a-zA-Z0-9.]+)*\\\\*[a-zA-Z0-9.]+$)")]
    [SettingsSection("AccountDetails")]
    public string AdminName
    {
      get
      {
        return this.adminName;
      }
      set
      {
        this.adminName = value;
      }
    }

    /// <summary>
    /// Required and carries no pattern; it sits with the other account details.
    /// </summary>
    [LocalizedRequired]
    [Localization("Configuration.Export_OfficeExchange_AdminPassword_Name", "Configuration.Export_OfficeExchange_AdminPapssword_Desc")]
    [SettingsSection("AccountDetails")]
    public string AdminPassword
    {
      get
      {
        return this.adminPassword;
      }
      set
      {
        this.adminPassword = value;
      }
    }

    /// <summary>
    /// Provider and platform both use the HostedExchangeProvider section with "Name" as its second
    /// argument, and both are required.
    /// </summary>
    [LocalizedRequired]
    [Localization("Configuration.Export_Hosted_Exchange_Provider", "Configuration.Export_Hosted_Exchange_Provider_Desc")]
    [SettingsSection("HostedExchangeProvider", "Name")]
    public HostedExchangeProvider SelectedProvider
    {
      get
      {
        return this.selectedProvider;
      }
      set
      {
        this.selectedProvider = value;
      }
    }

    [LocalizedRequired]
    [Localization("Configuration.Export_Hosted_Exchange_Platform", "Configuration.Export_Hosted_Exchange_Platform_Desc")]
    [SettingsSection("HostedExchangeProvider", "Name")]
    public HostedExchangePlatform SelectedPlatform
    {
      get
      {
        return this.selectedPlatform;
      }
      set
      {
        this.selectedPlatform = value;
      }
    }

    /// <summary>
    /// Uses the same https-only pattern as DirectExchangeEwsUrl in the advanced model, but here the
    /// value is also required.
    /// </summary>
    [LocalizedRequired]
    [Localization("Configuration.Export_Hosted_Exchange_Exchange_Url_Name", "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Desc")]
    [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]):\\/\\/[a-zA-Z0-9-.]+\\.[a-zA-Z]{2,3}(:[0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
    [SettingsSection("AccountDetails")]
    public string ExchangeUrl
    {
      get
      {
        return this.exchangeUrl;
      }
      set
      {
        this.exchangeUrl = value;
      }
    }

    [Localization("Configuration.Export_Hosted_Exchange_Providers", "Configuration.Export_Hosted_Exchange_Providers_Desc")]
    public List<HostedExchangeProvider> HostedExchangeProviders
    {
      get
      {
        return this.hostedExchangeProviders;
      }
      set
      {
        this.hostedExchangeProviders = value;
      }
    }

    /// <summary>
    /// Carries no required rule or section; a new instance holds the enum's zero value.
    /// </summary>
    [Localization("Configuration.Export_Exchange_Version_Name", "Configuration.Export_Exchange_Version_Desc")]
    public ExchangeVersion SelectedExchangeVersion
    {
      get
      {
        return this.selectedExchangeVersion;
      }
      set
      {
        this.selectedExchangeVersion = value;
      }
    }

    public HostedExchangeExportAdvancedModel AdvancedSettings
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

    /// <summary>
    /// Uses the same domain pattern as the Google Vault export model: "example.com" matches, while
    /// "localhost" fails because at least one dot-terminated label is needed.
    /// </summary>
    [LocalizedRequired]
    [Localization("Configuration.Export_OfficeExchange_DomainName_Name", "Configuration.Export_OfficeExchange_DomainName_Desc")]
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
  }
}
