/*
 * Turns Microsoft365SettingsParams into a ConnectionDetailsOfficeModel for the connection service
 * it inherits. The constructor hands the shared base a fixed map that gives Source the single
 * value 16 and Target the single value 8. ResolveConnectionSettings lets the base fill the
 * Exchange, plan and Graph fields first, then adds the SharePoint and group-mail fields to the
 * same object.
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
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;

namespace PoweredBy.Domain.Connections;

public class Microsoft365ConnectionService : Microsoft365ConnectionServiceBase<Microsoft365SettingsParams, ConnectionDetailsOfficeModel>
{
    public Microsoft365ConnectionService(
        IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption,
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory,
        ILogger<Microsoft365ConnectionService> logger, IConnectionNameValidator connectionNameValidator)
        : base(connectionRepository, connectionEncryption, userInfoProvider, timeProvider, new Dictionary<PlatformConnectionType, int[]>
        {
            { PlatformConnectionType.Source, [16] },
            { PlatformConnectionType.Target, [8] }
        }, connectionFactory, logger, connectionNameValidator)
    {
    }

    /// <summary>
    /// The base call creates the details object, so these assignments must come after it. Each
    /// nullable string input is stored as an empty string when it is null.
    /// </summary>
    protected override ConnectionDetailsOfficeModel ResolveConnectionSettings(Microsoft365SettingsParams settingsParams)
    {
        var settings = base.ResolveConnectionSettings(settingsParams);

        settings.SharePointAdminUrl = settingsParams.SharePointAdminUrl ?? string.Empty;
        // The hybrid flag is copied as is, with no fallback.
        settings.SharePointHybrid = settingsParams.HybridEnvironment;
        settings.SharePointTeamSiteUrl = settingsParams.TeamSitesUrl ?? string.Empty;
        settings.SharePointMySitesUrl = settingsParams.MySitesUrl ?? string.Empty;
        settings.Office365GroupEmail = settingsParams.TestMicrosoft365GroupEmail ?? string.Empty;

        return settings;
    }
}
