/*
 * Adds an Exchange version and an auto-discovery URL to the base Office import advanced settings,
 * both in the account details section.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
	public class OfficeImportAdvancedModel : BaseOfficeExchangeImportAdvancedModel
	{
		[LocalizationAttribute("Configuration.Import_Exchange_Version_Name", "Configuration.Import_Exchange_Version_Desc")]
		[SettingsSection("AccountDetails")]
		public ExchangeVersion SelectedExchangeVersion { get; set; }

		/// <summary>
		/// The pattern allows an optional http, https or ftp scheme, a host ending in a two- or
		/// three-letter suffix, an optional port and a path.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Name", "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Desc")]
		[LocalizedRegularExpressionAttribute(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
		[SettingsSection("AccountDetails")]
		public string AutoDiscoveryUrl { get; set; }
	}
}
