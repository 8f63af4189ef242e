/*
 * Turns Oracle Communications connection parameters into a connection details model and derives a
 * domain label, building on the shared platform connection base class. The constructor gives the
 * base its dependencies plus a static port mapping. ResolveConnectionSettings copies the parameter
 * fields onto the model, and ResolveDomain reads the domain from the admin username.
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
/// Oracle Communications connection service implementing connection management operations
/// Provides Oracle Communications-specific validation and connection handling
/// </summary>
public class OracleCommunicationsConnectionService : PlatformConnectionServiceBase<OracleCommunicationsSettingsParams, ConnectionDetailsOracleCommunicationsModel>
{
    /// <summary>
    /// Constructor for OracleCommunicationsConnectionService
    /// </summary>
    public OracleCommunicationsConnectionService(
        IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption,
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory,
        ILogger<OracleCommunicationsConnectionService> logger,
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
    protected override ConnectionDetailsOracleCommunicationsModel ResolveConnectionSettings(
        OracleCommunicationsSettingsParams settingsParams)
    {
        // Copies all eight parameter fields one to one, renaming AdminUsername to AdminName,
        // ServerPort to Port and TestUsername to TestName. The Oracle Communications mapper
        // reverses exactly these renames, so a round trip keeps every value.
        return new ConnectionDetailsOracleCommunicationsModel
        {
            ServerAddress = settingsParams.ServerAddress,
            Port = settingsParams.ServerPort,
            AdminName = settingsParams.AdminUsername,
            AdminPassword = settingsParams.AdminPassword,
            TestName = settingsParams.TestUsername,
            TestPassword = settingsParams.TestPassword,
            StartTls = settingsParams.StartTls,
            AuthenticationType = settingsParams.AuthenticationType
        };
    }

    /// <inheritdoc />
    protected override string ResolveDomain(string name, PlatformConnectionType connectionType, OracleCommunicationsSettingsParams settingsParams)
    {
        // The Contains check guarantees that Split yields at least two parts, so index 1 always
        // exists. For "admin@corp" the result is "corp". For "a@b@c" only "b" is returned, and
        // "admin@" returns an empty string.
        if (!string.IsNullOrEmpty(settingsParams.AdminUsername) && settingsParams.AdminUsername.Contains('@'))
        {
            return settingsParams.AdminUsername.Split('@')[1];
        }

        // Fallback for an empty admin username or one without '@'.
        return "Oracle Communications";
    }

    /// <summary>
    /// Only the Source connection type is mapped, so this platform is set up as a source only.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> GetPortMappings()
    {
        // Built in a static method because it is called in the constructor's base initializer,
        // where no instance members are available yet.
        Dictionary<PlatformConnectionType, int[]> portMapping = new()
        {
            { PlatformConnectionType.Source, [35] }
        };
        return portMapping;
    }
}
