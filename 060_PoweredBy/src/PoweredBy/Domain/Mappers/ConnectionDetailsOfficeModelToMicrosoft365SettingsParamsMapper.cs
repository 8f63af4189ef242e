/*
 * Turns an Office connection model into Microsoft 365 settings parameters by copying properties
 * into a new object on every call. Beyond the online archive mapper's fields, it also carries the
 * SharePoint admin, team site and my-sites URLs, the hybrid flag and a test group email. A field
 * meant for both targets has to be copied in each mapper separately.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsOfficeModelToMicrosoft365SettingsParamsMapper : IMappingService<ConnectionDetailsOfficeModel, Microsoft365SettingsParams>
{
    public Microsoft365SettingsParams Map(ConnectionDetailsOfficeModel source)
    {
        // Target names often differ from source names: SharePointTeamSiteUrl feeds TeamSitesUrl,
        // AzureEnvironment feeds CloudDeployment and SharePointHybrid feeds HybridEnvironment. No
        // value is defaulted, so the model's values reach the parameters as they are.
        Microsoft365SettingsParams destination = new Microsoft365SettingsParams
        {
            AdminUsername = source.AdminName,
            ApplicationPermissionsClientId = source.MicrosoftGraphClientId,
            AutodiscoveryServiceUrl = source.AutoDiscoveryUrl,
            CloudDeployment = source.AzureEnvironment,
            DirectExchangeEwsUrl = source.DirectEwsUrl,
            DomainName = source.DomainName,
            HybridEnvironment = source.SharePointHybrid,
            MySitesUrl = source.SharePointMySitesUrl,
            PfxCertificatePassword = source.MicrosoftGraphPfxCertificatePassword,
            PfxCertificatePath = source.MicrosoftGraphPfxCertificatePath,
            Plan = source.Office365PlanOption,
            SharePointAdminUrl = source.SharePointAdminUrl,
            TeamSitesUrl = source.SharePointTeamSiteUrl,
            TestMicrosoft365GroupEmail = source.Office365GroupEmail,
            TestUsername = source.TestUserName,
            DelegatedPermissionsClientId = source.MicrosoftGraphClientIdDelegated,
            DelegatedPermissionsClientSecret = source.MicrosoftGraphClientSecret,
            DelegatedAuthDataIdentificator = source.MicrosoftGraphDelegatedIdentificator
        };
        return destination;
    }
}
