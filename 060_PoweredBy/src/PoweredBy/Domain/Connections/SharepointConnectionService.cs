/*
 * Configures the base connection service for on-premises SharePoint sources. Only the Source type
 * is accepted, with three platform ids, and the platform is chosen from the SharePoint version in
 * the parameters rather than taken as the first entry of the table. The settings copy admin
 * credentials and site addresses into the SharePoint model, and the domain column takes the domain
 * name from the parameters.
 */
using mireza.Common;
using mireza.Migration.Core;
using Microsoft.Extensions.Logging;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.Helpers;
using PoweredBy.Domain.Utils;

namespace PoweredBy.Domain.Connections;

public class SharepointConnectionService
    : PlatformConnectionServiceBase<SharepointSettingsParams, ConnectionDetailsSharePointModel>
{
    public SharepointConnectionService(
        IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption,
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory,
        ILogger<SharepointConnectionService> logger,
        IConnectionNameValidator connectionNameValidator
    ) : base(connectionRepository, connectionEncryption, userInfoProvider, timeProvider,
        SupportedConnectionTypeMappings(), connectionFactory, logger, connectionNameValidator)
    {
    }

    /// <summary>
    /// All three ids are listed even though ResolvePlatformId picks one by version, because Get and
    /// Update check the stored platform against this array; dropping an id would make records of
    /// that version fail validation.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> SupportedConnectionTypeMappings()
    {
        return new Dictionary<PlatformConnectionType, int[]>
        {
            //Sites
            {
                PlatformConnectionType.Source,
                [
                    (int)MigrationPlatformExport.SharePoint2013, (int)MigrationPlatformExport.SharePoint2016,
                    (int)MigrationPlatformExport.SharePoint
                ]
            },
        };
    }
    
    protected override ConnectionDetailsSharePointModel ResolveConnectionSettings(
        SharepointSettingsParams settingsParams)
    {
        
        // The optional addresses and test names turn null into an empty string, so the serialized
        // model never holds null for them. The admin name, password, domain and version are copied
        // as given.
        return new()
        {
            SelectedSharePointVersion = settingsParams.SharePointVersion,
            SharePointOnPremiseAdminName = settingsParams.AdminDetails,
            SharePointOnPremiseAdminPassword = settingsParams.AdminPassword,
            SharePointOnPremiseDomainName = settingsParams.DomainName,
            SharePointOnPremiseMySiteUrl = settingsParams.MySitesUrl ?? string.Empty,
            SharePointOnPremiseTestUserName = settingsParams.TestUsername ?? string.Empty,
            SharePointOnPremiseTeamSiteUrl = settingsParams.SharepointUrl ?? string.Empty,
            SharePointOnPremiseTestTeamSite = settingsParams.TestSharepointSitePathAndLibraryTitle ?? string.Empty,
            SharePointOnPremiseCentralAdministrationUrl = settingsParams.CentralAdministrationUrl ?? string.Empty,
        };
    }

    protected override int ResolvePlatformId(string name, PlatformConnectionType connectionType, SharepointSettingsParams parameters)
    {

        int platformId;

        if (connectionType == PlatformConnectionType.Source)
        {
            // Versions map to platform ids: 2013 and 2016 map to their own ids and 2019 maps to
            // the general SharePoint id. Any other version value throws
            // ArgumentOutOfRangeException while the entry is being built, before anything is
            // stored.
            platformId = parameters.SharePointVersion switch
            {
                SharePointVersion.SharePoint2013 => (int)MigrationPlatformExport.SharePoint2013,
                SharePointVersion.SharePoint2016 => (int)MigrationPlatformExport.SharePoint2016,
                SharePointVersion.SharePoint2019 => (int)MigrationPlatformExport.SharePoint,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        else
        {
            // Any type other than Source throws here; Create reaches this method only after the
            // base class has accepted the type, and this table limits accepted types to Source.
            throw new ArgumentOutOfRangeException(nameof(connectionType),
                $"Sharepoint cannot be a connection type of {connectionType}");
        }

        return platformId;
    }

    protected override string ResolveDomain(string name, PlatformConnectionType connectionType, SharepointSettingsParams settingsParams)
    {
        // Both the domain column and the model's SharePointOnPremiseDomainName come from
        // DomainName.
        return settingsParams.DomainName;
    }
}
