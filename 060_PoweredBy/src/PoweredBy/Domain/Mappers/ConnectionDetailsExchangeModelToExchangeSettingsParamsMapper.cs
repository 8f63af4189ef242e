/*
 * Copies Exchange connection details into settings parameters one property at a time, with no
 * validation or conversion.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsExchangeModelToExchangeSettingsParamsMapper : IMappingService<ConnectionDetailsExchangeModel, ExchangeSettingsParams>
{    
    /// <summary>
    /// Several names differ between the two types. AutoDiscoveryUrl feeds AutoDiscoveryServiceUrl,
    /// DirectEwsUrl feeds DirectExchangeEwsUrl, AdminName feeds AdminUsername, and
    /// UseLoggedInCredentials feeds UseWorkstationCredentials. Renaming either side means updating
    /// the matching line here.
    /// </summary>
    public ExchangeSettingsParams Map(ConnectionDetailsExchangeModel source)
    {
        return new ExchangeSettingsParams
        {
            SelectedExchangeVersion = source.SelectedExchangeVersion,
            AutoDiscoveryServiceUrl = source.AutoDiscoveryUrl,
            DirectExchangeEwsUrl = source.DirectEwsUrl,
            AdminUsername = source.AdminName,
            AdminPassword = source.AdminPassword,
            DomainName = source.DomainName,
            TestUsername = source.TestUserName,
            AuthenticationMethod = source.AuthenticationMethod,
            CredentialMethod = source.CredentialMethod,
            UseWorkstationCredentials = source.UseLoggedInCredentials
        };
    }
}
