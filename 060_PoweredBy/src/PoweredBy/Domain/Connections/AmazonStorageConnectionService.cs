/*
 * Connection service for Amazon storage that plugs into a shared base class by supplying three
 * things. It turns request parameters into a stored details model, finds the domain, and lists
 * which numeric codes each connection type supports. The constructor passes its repository,
 * encryption, user, time, factory, logger and name-validator dependencies to the base unchanged.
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

public class AmazonStorageConnectionService : PlatformConnectionServiceBase<AmazonStorageSettingsParams, ConnectionDetailsAmazonStorageModel>
{
    public AmazonStorageConnectionService(
        IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption,
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory,
        ILogger<AmazonStorageConnectionService> logger,
        IConnectionNameValidator connectionNameValidator
    )
        : base(connectionRepository, connectionEncryption, userInfoProvider, timeProvider,
            SupportedConnectionSettings(), connectionFactory, logger, connectionNameValidator)
    {
    }

    /// <summary>
    /// A field-for-field copy; no value is checked or altered here.
    /// </summary>
    protected override ConnectionDetailsAmazonStorageModel ResolveConnectionSettings(
        AmazonStorageSettingsParams settingsParams) =>
        new()
        {
            DomainName = settingsParams.DomainName, 
            AccessKey = settingsParams.AccessKey, 
            SecretKey = settingsParams.SecretKey,
            BucketName = settingsParams.BucketName,
            BucketRegion = settingsParams.BucketRegion
        };
    
    /// <summary>
    /// The name and connection type are ignored. The domain comes straight from the parameters and
    /// may be null.
    /// </summary>
    protected override string? ResolveDomain(string name, PlatformConnectionType connectionType,
        AmazonStorageSettingsParams settingsParams)
        => settingsParams.DomainName;

    /// <summary>
    /// Built anew for each construction. Only Source and Destination are listed, and their numbers
    /// go to the base as given.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> SupportedConnectionSettings()
    {
        Dictionary<PlatformConnectionType, int[]> mappings = new();
        mappings.Add(PlatformConnectionType.Source, new int[] { 39 });
        mappings.Add(PlatformConnectionType.Destination, new int[] { 11 });
        return mappings;
    }
}
