/*
 * Copies hosted Exchange connection details into settings parameters with no validation or
 * conversion. Unlike the other mappers, its target type comes from the Connections namespace
 * rather than ParameterModels.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsHostedExchangeModelToHostedMicrosoftExchangeSettingsParamsMapper : IMappingService<ConnectionDetailsHostedExchangeModel, HostedMicrosoftExchangeSettingsParams>
{
    /// <summary>
    /// AdminName feeds AdminUsername, DirectEwsUrl feeds DirectExchangeEwsUrl,
    /// SelectedExchangeVersion feeds ExchangeVersion, and TestUserName feeds TestUsername. The
    /// selected platform and provider copy as they are.
    /// </summary>
    public HostedMicrosoftExchangeSettingsParams Map(ConnectionDetailsHostedExchangeModel source)
    {
        return new HostedMicrosoftExchangeSettingsParams
        {
            AdminPassword = source.AdminPassword,
            AdminUsername = source.AdminName,
            AuthenticationMethod = source.AuthenticationMethod,
            CredentialMethod = source.CredentialMethod,
            DirectExchangeEwsUrl = source.DirectEwsUrl,
            DomainName = source.DomainName,
            ExchangeUrl = source.ExchangeUrl,
            ExchangeVersion = source.SelectedExchangeVersion,
            TestUsername = source.TestUserName,
            SelectedPlatform = source.SelectedPlatform,
            SelectedProvider = source.SelectedProvider
        };
    }
}
