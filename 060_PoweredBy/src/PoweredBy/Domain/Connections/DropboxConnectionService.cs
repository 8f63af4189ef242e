/*
 * Connection service for Dropbox on the shared base class that supports only Source. It copies the
 * authorisation code, admin email and test user into the Dropbox details model. It derives the
 * domain from the admin email address.
 */
using mireza.Migration.Core;
using Microsoft.Extensions.Logging;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Connections.Helpers;
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;

namespace PoweredBy.Domain.Connections;

public class DropboxConnectionService : PlatformConnectionServiceBase<DropboxSettingsParams, ConnectionDetailsDropboxModel>
{
    public DropboxConnectionService(IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption, IUserInfoProvider userInfoProvider, TimeProvider timeProvider,
        IConnectionFactory connectionFactory,
        ILogger<DropboxConnectionService> logger,
        IConnectionNameValidator connectionNameValidator) : base(
        connectionRepository, connectionEncryption, userInfoProvider, timeProvider,
        SupportedConnectionSettings(), connectionFactory, logger, connectionNameValidator)
    {
    }

    /// <summary>
    /// TeamAdminEmailAddress from the parameters is stored as AdminEmail in the model.
    /// </summary>
    protected override ConnectionDetailsDropboxModel ResolveConnectionSettings(DropboxSettingsParams settingsParams) => new()
        { AuthorisationCode = settingsParams.AuthorisationCode, AdminEmail = settingsParams.TeamAdminEmailAddress, TestUserName = settingsParams.TestUserName};

    protected override string? ResolveDomain(string name, PlatformConnectionType connectionType, DropboxSettingsParams settingsParams)
    {
        if (!string.IsNullOrEmpty(settingsParams.TeamAdminEmailAddress) && settingsParams.TeamAdminEmailAddress.Contains('@'))
        {
            return settingsParams.TeamAdminEmailAddress.Split('@')[1];
        }

        // Null or empty addresses, and addresses without '@', fall through to "NA".
        return "NA";
    }

    private static IReadOnlyDictionary<PlatformConnectionType, int[]> SupportedConnectionSettings()
    {
        Dictionary<PlatformConnectionType, int[]> mappings = new();
        mappings.Add(PlatformConnectionType.Source, new int[] { 22 });
        return mappings;
    }
}
