/*
 * Builds Google Vault connection details from the shared Google mapping plus an admin e-mail and
 * the limited-scopes flag. It registers one source id and one destination id.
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
using mireza.Common;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Connections;

public class GoogleVaultConnectionService : GoogleConnectionServiceBase<GoogleVaultSettingsParams, ConnectionDetailsGoogleVaultModel>
{
    public GoogleVaultConnectionService(IPlatformConnectionRepository connectionRepository, 
        IConnectionEncryption connectionEncryption, 
        IUserInfoProvider userInfoProvider, 
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory, 
        ILogger<GoogleVaultConnectionService> logger, 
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
    /// AdminEmail fills both AdminUsername and TestUsername, so the two always match for a Vault
    /// connection. GoogleMailLimitedScopes is copied on top of the base Google fields.
    /// </summary>
    protected override ConnectionDetailsGoogleVaultModel ResolveConnectionSettings(GoogleVaultSettingsParams settingsParams)
    {
        var baseModel = base.ResolveConnectionSettings(settingsParams);

        baseModel.AdminUsername = settingsParams.AdminEmail;
        baseModel.TestUsername = settingsParams.AdminEmail;
        baseModel.GoogleMailLimitedScopes = settingsParams.GoogleMailLimitedScopes;

        return baseModel;
    }

    /// <summary>
    /// Source maps to id 32 and Destination to id 1. There is no SourceAndDestination entry.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> CreateSupportedConnectionTypeMappings() =>
        new Dictionary<PlatformConnectionType, int[]>
        {
            { PlatformConnectionType.Source, new[] { 32 } },
            { PlatformConnectionType.Destination, new[] { 1 } }
        };
}
