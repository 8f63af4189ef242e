/*
 * Builds Google Cloud Storage connection details on top of GoogleConnectionServiceBase. The base
 * fills the shared Google fields, and this class then adds the bucket and clears the admin and
 * test user names. Its id table is the only one here that lists all three directions.
 */
using Microsoft.Extensions.Logging;
using mireza.Migration.Core;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.Domain.Connections.Helpers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Connections;

public class GoogleCloudConnectionService : GoogleConnectionServiceBase<GoogleCloudSettingsParams, ConnectionDetailsGoogleCloudStorageModel>
{
    public GoogleCloudConnectionService(IPlatformConnectionRepository connectionRepository, 
        IConnectionEncryption connectionEncryption, 
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory, 
        ILogger<GoogleCloudConnectionService> logger,
        IConnectionNameValidator connectionNameValidator) 
        : base(
            connectionRepository, 
            connectionEncryption, 
            userInfoProvider, 
            timeProvider, 
            CreateSupportedConnectionTypeMappings(),
            connectionFactory, 
            logger, 
            connectionNameValidator)
    {
    }

    /// <summary>
    /// The base call sets the domain, service account, key paths and authentication method. This
    /// override then sets BucketName. It overwrites AdminUsername and TestUsername with empty
    /// strings, so these are never taken from the parameters.
    /// </summary>
    protected override ConnectionDetailsGoogleCloudStorageModel ResolveConnectionSettings(GoogleCloudSettingsParams settingsParams)
    {
        var baseModel = base.ResolveConnectionSettings(settingsParams);

        baseModel.BucketName = settingsParams.BucketName;
        baseModel.AdminUsername = string.Empty;
        baseModel.TestUsername = string.Empty;

        return baseModel;
    }

    /// <summary>
    /// Source uses id 34, while Destination and SourceAndDestination both use id 10. Each call
    /// returns a fresh dictionary.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> CreateSupportedConnectionTypeMappings() =>
        new Dictionary<PlatformConnectionType, int[]>
        {
            { PlatformConnectionType.Source, new[] { 34 } },
            { PlatformConnectionType.Destination, new[] { 10 } },
            { PlatformConnectionType.SourceAndDestination, new[] { 10 } },
        };
}
