/*
 * Holds the hosted Exchange settings a user submits, which
 * HostedMicrosoftExchangeConnectionService copies into its details model. Every string starts as
 * empty except DirectExchangeEwsUrl, and enum properties start at their zero value.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.Common;
using mireza.Common;
namespace PoweredBy.Domain.Connections;

public class HostedMicrosoftExchangeSettingsParams : IPlatformConnectionSettingsParams
{
    public string AdminPassword { get; set; } = string.Empty;
    public string AdminUsername { get; set; } = string.Empty;
    public ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }
    public ExchangeCredentialMethod CredentialMethod { get; set; }
    /// <summary>
    /// This is the only string without a default, so it stays null until set. The service turns
    /// null into an empty string.
    /// </summary>
    public string DirectExchangeEwsUrl { get; set; }
    public string DomainName { get; set; } = string.Empty;
    public string ExchangeUrl { get; set; } = string.Empty;
    public ExchangeVersion ExchangeVersion { get; set; }
    public string TestUsername { get; set; } = string.Empty;

    public HostedExchangePlatform SelectedPlatform { get; set; }
    public HostedExchangeProvider SelectedProvider { get; set; }
}
