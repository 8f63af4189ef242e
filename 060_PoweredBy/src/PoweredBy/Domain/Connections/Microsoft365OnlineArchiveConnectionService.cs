/*
 * Reuses Microsoft365ConnectionServiceBase for Microsoft 365 online-archive connections, including
 * its settings resolution, because it overrides nothing. It differs from the plain Microsoft 365
 * service only in the connection-type map it passes to the base, where Source maps to 15 and
 * Target to 7. Its settings arrive as Microsoft365OnlineArchiveSettingsParams.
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

public class Microsoft365OnlineArchiveConnectionService : Microsoft365ConnectionServiceBase<Microsoft365OnlineArchiveSettingsParams, ConnectionDetailsOfficeModel>
{
    public Microsoft365OnlineArchiveConnectionService(IPlatformConnectionRepository connectionRepository, IConnectionEncryption connectionEncryption, IUserInfoProvider userInfoProvider, TimeProvider timeProvider, IConnectionFactory connectionFactory, ILogger<Microsoft365OnlineArchiveConnectionService> logger, IConnectionNameValidator connectionNameValidator) : base(connectionRepository, connectionEncryption, userInfoProvider, timeProvider, new Dictionary<PlatformConnectionType, int[]>
    {
        { PlatformConnectionType.Source, [15] },
        { PlatformConnectionType.Target, [7] }
    }, connectionFactory, logger, connectionNameValidator)
    {
    }
}
