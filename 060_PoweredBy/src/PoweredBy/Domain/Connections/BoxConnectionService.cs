/*
 * Connection service for Box on the shared base class that supports only the Source connection
 * type. It copies the parameters into the Box details model. The domain is always the fixed text
 * "NA", whatever the parameters hold.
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

public class BoxConnectionService : PlatformConnectionServiceBase<BoxSettingsParams, ConnectionDetailsBoxModel>
{
    public BoxConnectionService(
        IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption,
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory,
        ILogger<BoxConnectionService> logger,
        IConnectionNameValidator connectionNameValidator
    )
        : base(connectionRepository, connectionEncryption, userInfoProvider, timeProvider,
            SupportedConnectionSettings(), connectionFactory, logger, connectionNameValidator)
    {
    }

    /// <summary>
    /// Property names change casing on the way: TestUsername becomes TestUserName and
    /// JwtConfigurationFile becomes JWTConfigurationFile.
    /// </summary>
    protected override ConnectionDetailsBoxModel ResolveConnectionSettings(BoxSettingsParams settingsParams) =>
        new()
        {
            AdminEmail = settingsParams.AdminEmail, 
            TestUserName = settingsParams.TestUsername,
            JWTConfigurationFile = settingsParams.JwtConfigurationFile
        };
    /// <summary>
    /// Declared as a non-nullable string, unlike the nullable overrides in the other services,
    /// since it returns a constant.
    /// </summary>
    protected override string ResolveDomain(string name, PlatformConnectionType connectionType, BoxSettingsParams settingsParams) => "NA";
    
    /// <summary>
    /// Holds a single mapping: only Source appears, with one code.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> SupportedConnectionSettings()
    {
        Dictionary<PlatformConnectionType, int[]> mappings = new();
        mappings.Add(PlatformConnectionType.Source, new int[] { 21 });
        return mappings;
    }
}
