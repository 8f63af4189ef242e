/*
 * Adds a single optional direct EWS URL, constrained to an https address pattern, to the shared
 * Office/Exchange advanced export options.
 */
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
  public class HostedExchangeExportAdvancedModel : BaseOfficeExchangeAdvancedExportModel
  {
    private string directExchangeEwsUrl;
    public HostedExchangeExportAdvancedModel()
    {
    }

    [Localization("Configuration.Export_OfficeExchange_DirectEwsUrl_Name", "Configuration.Export_Hosted_Exchange_EWS_URL_Description")]
    [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]):\\/\\/[a-zA-Z0-9-.]+\\.[a-zA-Z]{2,3}(:[0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
    [SettingsSection("AccountDetails")]
    public string DirectExchangeEwsUrl
    {
      get
      {
        return this.directExchangeEwsUrl;
      }
      set
      {
        this.directExchangeEwsUrl = value;
      }
    }
  }
}
