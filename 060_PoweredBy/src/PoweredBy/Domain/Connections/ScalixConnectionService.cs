/*
 * Builds the Scalix connection details model from connection parameters and derives a domain
 * label, building on the shared platform connection base class. The constructor passes the base
 * its dependencies and the static port mapping. ResolveConnectionSettings copies the five
 * parameter fields, and ResolveDomain reads the part after '@' in the admin username.
 */
using mireza.Migration.Core;

using Microsoft.Extensions.Logging;

using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.Domain.Connections.Helpers;
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Interfaces;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.Domain.Connections;

/// <summary>
/// Scalix connection service implementing connection management operations
/// Provides Scalix-specific validation and connection handling
/// </summary>
public class ScalixConnectionService : PlatformConnectionServiceBase<ScalixSettingsParams, ConnectionDetailsScalixModel>
{
    /// <summary>
    /// Constructor for ScalixConnectionService
    /// </summary>
    public ScalixConnectionService(
        IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption,
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory,
        ILogger<ScalixConnectionService> logger,
        IConnectionNameValidator connectionNameValidator)
        : base(
            connectionRepository,
            connectionEncryption,
            userInfoProvider,
            timeProvider,
            GetPortMappings(),
            connectionFactory,
            logger,
            connectionNameValidator)
    {
    }

    /// <inheritdoc />
    protected override ConnectionDetailsScalixModel ResolveConnectionSettings(
        ScalixSettingsParams settingsParams)
    {
        // AdminUsername and AdminPassword land on the model's Username and Password.
        // ConnectionDetailsScalixModelToScalixSettingsParamsMapper maps them back, so all five
        // fields survive a round trip.
        return new ConnectionDetailsScalixModel
        {
            ServerAddress = settingsParams.ServerAddress,
            ServerNames = settingsParams.ServerNames,
            Username = settingsParams.AdminUsername,
            Password = settingsParams.AdminPassword,
            TestUserName = settingsParams.TestUsername
        };
    }

    /// <inheritdoc />
    protected override string ResolveDomain(string name, PlatformConnectionType connectionType, ScalixSettingsParams settingsParams)
    {
        // Same rule as the Oracle Communications service: "admin@corp" yields "corp", and the
        // Contains check guarantees that index 1 exists.
        if (!string.IsNullOrEmpty(settingsParams.AdminUsername)
            && settingsParams.AdminUsername.Contains('@'))
        {
            return settingsParams.AdminUsername.Split('@')[1];
        }

        // Used when the admin username is empty or has no '@'.
        return "Scalix";
    }

    /// <summary>
    /// Static because it runs inside the constructor's base initializer, before the instance
    /// exists.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> GetPortMappings()
    {
        // Only Source is mapped, so Scalix connections act only as sources.
        var portMapping = new Dictionary<PlatformConnectionType, int[]>
        {
            { PlatformConnectionType.Source, [17] }
        };
        return portMapping;
    }
}
