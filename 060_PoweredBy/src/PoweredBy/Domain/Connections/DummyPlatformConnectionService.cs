/*
 * Minimal connection service on the shared base class. It stores an empty details model, reports
 * the domain as "NA" and lists a single Source code. No parameter value reaches the stored
 * settings.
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

public class DummyPlatformConnectionService : PlatformConnectionServiceBase<DummySettingsParams, ConnectionDetailsDummyPlatformModel>
{
    public DummyPlatformConnectionService(
        IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption,
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory,
        ILogger<DummyPlatformConnectionService> logger,
        IConnectionNameValidator connectionNameValidator
    )
        : base(connectionRepository, connectionEncryption, userInfoProvider, timeProvider,
        SupportedConnectionSettings(), connectionFactory, logger, connectionNameValidator) 
    {
    }

    /// <summary>
    /// The parameters are ignored, and every call returns a fresh model with default property
    /// values.
    /// </summary>
    protected override ConnectionDetailsDummyPlatformModel ResolveConnectionSettings(DummySettingsParams settingsParams) => new();

    /// <summary>
    /// Returns a constant that does not depend on the name, type or parameters.
    /// </summary>
    protected override string? ResolveDomain(string name, PlatformConnectionType connectionType, DummySettingsParams settingsParams) => "NA";

    /// <summary>
    /// Only Source is mapped, with the single code given here.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> SupportedConnectionSettings()
    {
        Dictionary<PlatformConnectionType, int[]> mappings = new();
        mappings.Add(PlatformConnectionType.Source, new int[] { 999 });
        return mappings;
    }
}
