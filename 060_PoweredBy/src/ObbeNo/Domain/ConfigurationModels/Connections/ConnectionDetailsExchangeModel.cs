/*
 * Holds the settings for an Exchange web-service connection on top of
 * BaseConnectionDetailsOfficeModel, declared as attribute-decorated properties with no logic. Each
 * property maps to one key name for Export and one for Import; the Import names drop the "Export"
 * suffix rather than adding "Import", and no ImportReport mapping exists here. Required-ness,
 * format patterns and hashing are declared per property through attributes, so changing a rule
 * means editing the attribute on that property.
 */
namespace PoweredBy.Domain.ConfigurationModels.Connections
{
	using PoweredBy.Domain.Attributes;
	using mireza.Common;
	using mireza.Migration.Core;
	using PoweredBy.Localization.Attributes;
	using PoweredBy.Domain.ZenroVoApi.Attributes;
	using System;

	[Serializable]
	public class ConnectionDetailsExchangeModel : BaseConnectionDetailsOfficeModel
	{
		#region Constructor

		public ConnectionDetailsExchangeModel() { }

		#endregion

		#region Properties

		/// <summary>
		/// SelectedExchangeVersion carries no LocalizedRequired attribute and no pattern, unlike
		/// the password, discovery URL and domain name below.
		/// </summary>
		[Localization("Configuration.Export_Exchange_Version_Name",
			"Configuration.Export_Exchange_Version_Desc")]
		[IsHashed]
		[ConnectionConfigMap("ExchangeWsRequestVersionExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("ExchangeWsRequestVersion", PlatformConnectionType.Import)]
		public ExchangeVersion SelectedExchangeVersion { get; set; }

		/// <summary>
		/// WriteOnlySecret gets null here, while the Azure account key passes a name; AdminPassword
		/// has no format pattern.
		/// </summary>
		[LocalizedRequired]
		[Localization("Configuration.Export_OfficeExchange_AdminPassword_Name",
			"Configuration.Export_OfficeExchange_AdminPapssword_Desc")]
		[IsHashed(true)]
		[ConnectionConfigMap("ExchangeWsAdminPasswordExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("ExchangeWsAdminPassword", PlatformConnectionType.Import)]
		[PoweredBy.Domain.Attributes.WriteOnlySecret(null)]
		public string AdminPassword { get; set; }

		[LocalizedRequired]
		[LocalizedRegularExpression(
			@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
		[Localization("Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Name",
			"Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Desc")]
		[IsHashed]
		[ConnectionConfigMap("ExchangeWsAutoDiscoveryUrlExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("ExchangeWsAutoDiscoveryUrl", PlatformConnectionType.Import)]
		public string AutoDiscoveryUrl { get; set; }

		/// <summary>
		/// This uses the same host pattern as the Azure and Google domain names, so a bare single
		/// label fails.
		/// </summary>
		[LocalizedRequired]
		[Localization("Configuration.Export_OfficeExchange_DomainName_Name",
			"Configuration.Export_OfficeExchange_DomainName_Desc")]
		[LocalizedRegularExpression(
			@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[w|W]{0,3}\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
		[IsHashed]
		[ConnectionConfigMap("ExchangeWsDomainNameExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("ExchangeWsDomainName", PlatformConnectionType.Import)]
		public string DomainName { get; set; }

		/// <summary>
		/// DirectEwsUrl reuses the AutoDiscoveryUrl pattern but has no LocalizedRequired attribute.
		/// </summary>
		[Localization("Configuration.Export_OfficeExchange_DirectEwsUrl_Name",
			"Configuration.Export_OfficeExchange_DirectEwsUrl_Desc")]
		[LocalizedRegularExpression(
			@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
		[IsHashed]
		[ConnectionConfigMap("ExchangeWsDirectEWSUrlExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("ExchangeWsDirectEWSUrl", PlatformConnectionType.Import)]
		public string DirectEwsUrl { get; set; }

		[Localization("Configuration.Export_OfficeExchange_AuthenticationMethod_Name",
			"Configuration.Export_OfficeExchange_AuthenticationMethod_Desc")]
		[IsHashed]
		[ConnectionConfigMap("ExchangeWsAuthenticationMethodExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("ExchangeWsAuthenticationMethod", PlatformConnectionType.Import)]
		public ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }

		[Localization("Configuration.Export_OfficeExchange_CredentialMethod_Name",
			"Configuration.Export_OfficeExchange_CredentialMethod_Desc")]
		[IsHashed]
		[ConnectionConfigMap("ExchangeWsCredentialMethodExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("ExchangeWsCredentialMethod", PlatformConnectionType.Import)]
		public ExchangeCredentialMethod CredentialMethod { get; set; }

		/// <summary>
		/// UseLoggedInCredentials is the only property in this class without IsHashed, and as a
		/// bool it is false until assigned.
		/// </summary>
		[Localization("Configuration.Export_OfficeExchange_UseLoggedInCredentials_Name",
			"Configuration.Export_OfficeExchange_UseLoggedInCredentials_Desc")]
		[ConnectionConfigMap("ExchangeWsUseLoggedInCredentialsExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("ExchangeWsUseLoggedInCredentials", PlatformConnectionType.Import)]
		public bool UseLoggedInCredentials { get; set; }

		#endregion
	}
}
