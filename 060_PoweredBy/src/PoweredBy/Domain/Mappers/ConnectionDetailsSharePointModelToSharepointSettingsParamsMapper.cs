/*
 * Maps an on-premises SharePoint connection model onto SharePoint settings parameters by copying
 * nine properties into a new object, with no defaults or checks.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsSharePointModelToSharepointSettingsParamsMapper : IMappingService<ConnectionDetailsSharePointModel, SharepointSettingsParams>
{
    public SharepointSettingsParams Map(ConnectionDetailsSharePointModel source)
    {
        // The source admin name lands in AdminDetails, the team site URL in SharepointUrl and the
        // test team site value in TestSharepointSitePathAndLibraryTitle, so renaming either side
        // means editing these pairings.
        SharepointSettingsParams destination = new SharepointSettingsParams
        {
            AdminDetails = source.SharePointOnPremiseAdminName,
            AdminPassword = source.SharePointOnPremiseAdminPassword,
            CentralAdministrationUrl = source.SharePointOnPremiseCentralAdministrationUrl,
            DomainName = source.SharePointOnPremiseDomainName,
            MySitesUrl = source.SharePointOnPremiseMySiteUrl,
            SharepointUrl = source.SharePointOnPremiseTeamSiteUrl,
            SharePointVersion = source.SelectedSharePointVersion,
            TestSharepointSitePathAndLibraryTitle = source.SharePointOnPremiseTestTeamSite,
            TestUsername = source.SharePointOnPremiseTestUserName
        };
        return destination;
    }
}
