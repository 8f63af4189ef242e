/*
 * Holds the settings for an Exchange connection: the version, the endpoints, the admin and test
 * credentials, and how authentication and credentials are chosen.
 */
using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class ExchangeSettingsParams : IPlatformConnectionSettingsParams
{
    public ExchangeSettingsParams()
    {
    }

    public ExchangeVersion SelectedExchangeVersion { get; set; }
    public string AutoDiscoveryServiceUrl { get; set; } = string.Empty;
    /// <summary>
    /// Only the direct EWS URL may be null. Every other string starts empty, and the enums and the
    /// bool keep their type defaults.
    /// </summary>
    public string? DirectExchangeEwsUrl { get; set; }
    public string AdminUsername { get; set; } = string.Empty;
    public string AdminPassword { get; set; } = string.Empty;
    public string DomainName { get; set; } = string.Empty;
    public string TestUsername { get; set; } = string.Empty;
    public ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }
    public ExchangeCredentialMethod CredentialMethod { get; set; }
    public bool UseWorkstationCredentials { get; set; }
}
