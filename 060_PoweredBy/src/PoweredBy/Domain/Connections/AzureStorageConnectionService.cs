/*
 * Connection service for Azure storage built on the shared base class. It maps request parameters
 * onto a stored Azure details model, takes the domain from the parameters, and lists the supported
 * numeric codes for each connection type. Its one addition is a Get override that runs each
 * fetched entry through FillDomainNameFromSettingsIfNeeded before returning it.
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

public class AzureStorageConnectionService : PlatformConnectionServiceBase<AzureStorageSettingsParams, ConnectionDetailsAzureStorageModel>
{
    public AzureStorageConnectionService(
        IPlatformConnectionRepository connectionRepository, 
        IConnectionEncryption connectionEncryption, 
        IUserInfoProvider userInfoProvider, 
        TimeProvider timeProvider, 
        IConnectionFactory connectionFactory, 
        ILogger<AzureStorageConnectionService> logger,
        IConnectionNameValidator connectionNameValidator
    ) : base(connectionRepository, connectionEncryption, userInfoProvider, timeProvider,
        SupportedConnectionSettings(), connectionFactory, logger, connectionNameValidator)
    {
    }


    /// <summary>
    /// The base result goes to FillDomainNameFromSettingsIfNeeded and is then returned, whether or
    /// not it is null.
    /// </summary>
    public override PlatformConnectionUnencryptedEntry<ConnectionDetailsAzureStorageModel>? Get(int id)
    {
        var fromBase = base.Get(id);
        FillDomainNameFromSettingsIfNeeded(fromBase);
        return fromBase;
    }


    /// <summary>
    /// Parameter names differ from model names: StorageAccountName becomes AccountName and
    /// StorageAccountKey becomes AccountKey.
    /// </summary>
    protected override ConnectionDetailsAzureStorageModel ResolveConnectionSettings(AzureStorageSettingsParams settingsParams) =>
        new()
        {
            DomainName = settingsParams.DomainName, 
            AccountName = settingsParams.StorageAccountName,
            AccountKey = settingsParams.StorageAccountKey, 
            ContainerName = settingsParams.ContainerName,
            AzureEnvironment = settingsParams.AzureEnvironment
        };

    /// <summary>
    /// Name and connection type are unused, so a null DomainName in the parameters yields a null
    /// domain.
    /// </summary>
    protected override string? ResolveDomain(string name, PlatformConnectionType connectionType, AzureStorageSettingsParams settingsParams) 
        => settingsParams.DomainName;

    /// <summary>
    /// Three connection types are listed, and Destination and NativeSource share the same code.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> SupportedConnectionSettings()
    {
        Dictionary<PlatformConnectionType, int[]> mappings = new();
        mappings.Add(PlatformConnectionType.Source, new int[] { 33 });
        mappings.Add(PlatformConnectionType.Destination, new int[] { 9 });
        mappings.Add(PlatformConnectionType.NativeSource, new int[] { 9 });
        return mappings;
    }
}
