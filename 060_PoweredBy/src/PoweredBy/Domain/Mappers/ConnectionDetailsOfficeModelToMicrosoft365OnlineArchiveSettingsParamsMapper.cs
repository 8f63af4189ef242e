/*
 * Builds Microsoft 365 online archive settings from an Office connection model by copying
 * connection, admin, test-user and Graph credential fields into a fresh parameter object. It takes
 * the same fields as the full Microsoft 365 settings mapper in this namespace, but leaves out the
 * SharePoint URLs, the hybrid flag and the group test address.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsOfficeModelToMicrosoft365OnlineArchiveSettingsParamsMapper : IMappingService<ConnectionDetailsOfficeModel, Microsoft365OnlineArchiveSettingsParams>
{
    public Microsoft365OnlineArchiveSettingsParams Map(ConnectionDetailsOfficeModel source)
    {
        // Nothing is defaulted or checked here, so null values in the model pass through
        // unchanged. A null source throws NullReferenceException on the first property read.
        Microsoft365OnlineArchiveSettingsParams destination = new Microsoft365OnlineArchiveSettingsParams
        {
            AdminUsername = source.AdminName,
            ApplicationPermissionsClientId = source.MicrosoftGraphClientId,
            AutodiscoveryServiceUrl = source.AutoDiscoveryUrl,
            CloudDeployment = source.AzureEnvironment,
            DirectExchangeEwsUrl = source.DirectEwsUrl,
            DomainName = source.DomainName,
            PfxCertificatePassword = source.MicrosoftGraphPfxCertificatePassword,
            PfxCertificatePath = source.MicrosoftGraphPfxCertificatePath,
            Plan = source.Office365PlanOption,
            TestUsername = source.TestUserName,
            DelegatedPermissionsClientId = source.MicrosoftGraphClientIdDelegated,
            DelegatedPermissionsClientSecret = source.MicrosoftGraphClientSecret,
            DelegatedAuthDataIdentificator = source.MicrosoftGraphDelegatedIdentificator
        };
        return destination;
    }
}
