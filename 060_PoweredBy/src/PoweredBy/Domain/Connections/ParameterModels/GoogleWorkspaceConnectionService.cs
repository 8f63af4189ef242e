/*
 * Builds ConnectionDetailsGoogleAppsModel from GoogleWorkspaceSettingsParams on top of
 * GoogleConnectionServiceBase. Its constructor passes a fixed connection-type map that gives
 * Source the value 1 and Target the value 0. The settings override extends the base result with
 * admin and scope fields.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;
using Microsoft.Extensions.Logging;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Connections.Helpers;
using PoweredBy.Domain.ConfigurationModels.Connections;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class GoogleWorkspaceConnectionService(
    IPlatformConnectionRepository connectionRepository,
    IConnectionEncryption connectionEncryption,
    IUserInfoProvider userInfoProvider,
    TimeProvider timeProvider,
    IConnectionFactory connectionFactory,
    ILogger<GoogleWorkspaceConnectionService> logger, IConnectionNameValidator connectionNameValidator)
    : GoogleConnectionServiceBase<GoogleWorkspaceSettingsParams, ConnectionDetailsGoogleAppsModel>(
        connectionRepository,
        connectionEncryption,
        userInfoProvider,
        timeProvider,
        new Dictionary<PlatformConnectionType, int[]>
    {
        { PlatformConnectionType.Source, [1] },
        { PlatformConnectionType.Target, [0] }
    }, connectionFactory, logger, connectionNameValidator)
{
    // Calls the base first so that these fields land on the object it builds. The admin user name
    // then feeds both AdminUsername and TestUsername.
    protected override ConnectionDetailsGoogleAppsModel ResolveConnectionSettings(GoogleWorkspaceSettingsParams settingsParams)
    {
        var connectionSettings = base.ResolveConnectionSettings(settingsParams);

        connectionSettings.AdminUsername = settingsParams.AdminUserName;
        // The params have no separate test user, so the admin account also serves as the test
        // account.
        connectionSettings.TestUsername = settingsParams.AdminUserName;
        connectionSettings.GoogleMailLimitedScopes = settingsParams.GoogleMailLimitedScopes;

        return connectionSettings;
    }
}
