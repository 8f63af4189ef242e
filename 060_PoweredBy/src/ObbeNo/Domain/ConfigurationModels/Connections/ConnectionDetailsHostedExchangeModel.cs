/*
 * Declares the settings for an export connection to a hosted Exchange service as plain
 * auto-properties on top of BaseConnectionDetailsOfficeModel, with no logic of its own. Each
 * property gets its meaning from attributes: a localization name/description key pair, plus
 * LocalizedRequired, a LocalizedRegularExpression pattern or IsHashed where present. Eight of the
 * eleven properties also name a connection config key through ConnectionConfigMap with
 * PlatformConnectionType.Export. Whatever reads these attributes decides how values are checked,
 * stored or mapped; this class only carries the values and their markers.
 */
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections;

[Serializable]
public class ConnectionDetailsHostedExchangeModel : BaseConnectionDetailsOfficeModel
{
    public ConnectionDetailsHostedExchangeModel()
    {
    }

    /// <summary>
    /// SelectedProvider and SelectedPlatform are required and hashed but have no
    /// ConnectionConfigMap, so no export config key is declared for them here.
    /// </summary>
    [LocalizedRequired]
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Hosted_Exchange_Provider", "Configuration.Export_Hosted_Exchange_Provider_Desc")]
    [IsHashed]
    public HostedExchangeProvider SelectedProvider { get; set; }

    [LocalizedRequired]
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Hosted_Exchange_Platform", "Configuration.Export_Hosted_Exchange_Platform_Desc")]
    [IsHashed]
    public HostedExchangePlatform SelectedPlatform { get; set; }

    /// <summary>
    /// Nullable, and the only property here with neither LocalizedRequired nor IsHashed; it also
    /// has no config key.
    /// </summary>
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Hosted_Exchange_Providers", "Configuration.Export_Hosted_Exchange_Providers_Desc")]
    public List<HostedExchangeProvider>? HostedExchangeProviders { get; set; }

    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Hosted_Exchange_Exchange_Url_Name", "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Desc")]
    [LocalizedRequired]
    [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]):\/\/[a-zA-Z0-9-.]+\.[a-zA-Z]{2,3}(:[0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
    [IsHashed]
    [ConnectionConfigMap("ExchangeWsAutoDiscoveryUrlExport", PlatformConnectionType.Export)]
    public string ExchangeUrl { get; set; }

    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Exchange_Version_Name", "Configuration.Export_Exchange_Version_Desc")]
    [IsHashed]
    [ConnectionConfigMap("ExchangeWsRequestVersionExport", PlatformConnectionType.Export)]
    public ExchangeVersion SelectedExchangeVersion { get; set; }

    [LocalizedRequired]
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_OfficeExchange_DomainName_Name", "Configuration.Export_OfficeExchange_DomainName_Desc")]
    [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[w|W]{0,3}\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
    [IsHashed]
    [ConnectionConfigMap("ExchangeWsDomainNameExport", PlatformConnectionType.Export)]
    public string DomainName { get; set; }

    /// <summary>
    /// Unlike ExchangeUrl, this value is optional and its pattern accepts http, https, ftp or no
    /// scheme at all. It is the only property here carrying IgnoreForPlatform, which names
    /// MigrationPlatformExport.HostedExchange.
    /// </summary>
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_OfficeExchange_DirectEwsUrl_Name", "Configuration.Export_OfficeExchange_DirectEwsUrl_Desc")]
    [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
    [IsHashed]
    [IgnoreForPlatform(MigrationPlatformExport.HostedExchange)]
    [ConnectionConfigMap("ExchangeWsDirectEWSUrlExport", PlatformConnectionType.Export)]
    public string DirectEwsUrl { get; set; }

    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_OfficeExchange_AuthenticationMethod_Name", "Configuration.Export_OfficeExchange_AuthenticationMethod_Desc")]
    [IsHashed]
    [ConnectionConfigMap("ExchangeWsAuthenticationMethodExport", PlatformConnectionType.Export)]
    public ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }

    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_OfficeExchange_CredentialMethod_Name", "Configuration.Export_OfficeExchange_CredentialMethod_Desc")]
    [IsHashed]
    [ConnectionConfigMap("ExchangeWsCredentialMethodExport", PlatformConnectionType.Export)]
    public ExchangeCredentialMethod CredentialMethod { get; set; }

    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_OfficeExchange_UseLoggedInCredentials_Name", "Configuration.Export_OfficeExchange_UseLoggedInCredentials_Desc")]
    [IsHashed]
    [ConnectionConfigMap("ExchangeWsUseLoggedInCredentialsExport", PlatformConnectionType.Export)]
    public bool UseLoggedInCredentials{ get; set; }

    /// <summary>
    /// The only property in this class with IsHashed(true) rather than plain IsHashed, and the only
    /// one marked WriteOnlySecret.
    /// </summary>
    [LocalizedRequired]
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_OfficeExchange_AdminPassword_Name", "Configuration.Export_OfficeExchange_AdminPapssword_Desc")]
    [IsHashed(true)]
    [ConnectionConfigMap("ExchangeWsAdminPasswordExport", PlatformConnectionType.Export)]
    [WriteOnlySecret]
    public string AdminPassword { get; set; }
}
