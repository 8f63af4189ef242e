/*
 * Builds Google Takeout source connection details. It reuses the shared Google mapping and adds
 * the bucket and the Takeout prefix. It registers a single source id with the base.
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

public class GoogleTakeoutConnectionService : GoogleConnectionServiceBase<GoogleTakeoutSettingsParams, ConnectionDetailsGoogleTakeoutModel>
{
    public GoogleTakeoutConnectionService(
        IPlatformConnectionRepository connectionRepository, 
        IConnectionEncryption connectionEncryption, 
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider, 
        IConnectionFactory connectionFactory, 
        ILogger<GoogleTakeoutConnectionService> logger, 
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
    /// Extends the model built by GoogleConnectionServiceBase with BucketName and TakeoutPrefix.
    /// AdminUsername and TestUsername are forced to empty strings rather than read from the
    /// parameters.
    /// </summary>
    protected override ConnectionDetailsGoogleTakeoutModel ResolveConnectionSettings(GoogleTakeoutSettingsParams settingsParams)
    {
        var baseModel = base.ResolveConnectionSettings(settingsParams);

        baseModel.BucketName = settingsParams.BucketName;
        baseModel.TakeoutPrefix = settingsParams.TakeoutPrefix;
        baseModel.AdminUsername = string.Empty;
        baseModel.TestUsername = string.Empty;

        return baseModel;
    }

    /// <summary>
    /// Only Source is supported, with id 37.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> CreateSupportedConnectionTypeMappings() =>
        new Dictionary<PlatformConnectionType, int[]>
        {
            { PlatformConnectionType.Source, new[] { 37 } }
        };
}
