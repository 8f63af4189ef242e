/*
 * Holds Office import connection settings: a domain name, a plan option and advanced settings,
 * whose authentication method ModernAuthRequiredAttribute checks.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
	public class OfficeImportModel : BaseOfficeExchangeModel, IConfigurationModel<OfficeImportAdvancedModel>
	{
		/// <summary>
		/// Unlike the export model, the domain name is also marked Readonly, while keeping the same
		/// required flag and pattern.
		/// </summary>
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.Export_OfficeExchange_DomainName_Name", "Configuration.Export_OfficeExchange_DomainName_Desc")]
		[LocalizedRegularExpressionAttribute(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[w|W]{0,3}\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
		[Readonly]
		[SettingsSection("AccountDetails")]
		public string DomainName { get; set; }

		[LocalizationAttribute("Configuration.Office_Plan_Title", "Configuration.Office_Plan_Help")]
		[SettingsSection("PlanDetails")]
		public O365Plan Office365PlanOption { get; set; }

		/// <summary>
		/// Must be set before validation, because ModernAuthRequiredAttribute reads its
		/// AuthenticationMethod without a null check.
		/// </summary>
		public OfficeImportAdvancedModel AdvancedSettings { get; set; }
	}
}
