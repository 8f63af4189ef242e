/*
 * Holds Office export connection settings: a required domain name that must match a pattern, a
 * plan option, and advanced settings whose authentication method ModernAuthRequiredAttribute
 * checks.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
	public class OfficeExportModel : BaseOfficeExchangeModel, IConfigurationModel<OfficeExportAdvancedModel>
	{
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.Export_OfficeExchange_DomainName_Name", "Configuration.Export_OfficeExchange_DomainName_Desc")]
		[LocalizedRegularExpressionAttribute(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[w|W]{0,3}\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
		[SettingsSection("AccountDetails")]
		public string DomainName { get; set; }

		[LocalizationAttribute("Configuration.Office_Plan_Title", "Configuration.Office_Plan_Help")]
		[SettingsSection("PlanDetails")]
		public O365Plan Office365PlanOption { get; set; }

		public OfficeExportAdvancedModel AdvancedSettings { get; set; }
	}
}
