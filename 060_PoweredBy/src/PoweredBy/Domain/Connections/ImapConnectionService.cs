/*
 * Maps IMAP source settings onto a ConnectionDetailsImapModel for PlatformConnectionServiceBase.
 * Only the server, port, TLS flag and test credentials come from the parameters. The admin fields
 * and the authentication type are fixed. The domain is a fixed placeholder.
 */
using Microsoft.Extensions.Logging;
using mireza.Migration.Core;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.Domain.Connections.Helpers;
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;

namespace PoweredBy.Domain.Connections;

public class ImapConnectionService : PlatformConnectionServiceBase<ImapSettingsParams, ConnectionDetailsImapModel>
{
    public ImapConnectionService(IPlatformConnectionRepository connectionRepository, 
        IConnectionEncryption connectionEncryption, 
        IUserInfoProvider userInfoProvider, 
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory, 
        ILogger<ImapConnectionService> logger, 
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
    /// AdminName and AdminPassword are always empty, and AuthenticationType is always
    /// UserCredentials. Only the test user name and password are stored as credentials. ServerPort
    /// becomes Port, and TestUsername becomes TestName.
    /// </summary>
    protected override ConnectionDetailsImapModel ResolveConnectionSettings(ImapSettingsParams settingsParams)
    {
        return new ConnectionDetailsImapModel
        {
            ServerAddress = settingsParams.ServerAddress,
            Port = settingsParams.ServerPort,
            AdminName = string.Empty,
            AdminPassword = string.Empty,
            StartTls = settingsParams.StartTls,
            AuthenticationType = ImapAuthentication.UserCredentials,
            TestName = settingsParams.TestUsername,
            TestPassword = settingsParams.TestPassword
        };
    }

    /// <summary>
    /// Returns the literal "Unknown Domain" for every input.
    /// </summary>
    protected override string ResolveDomain(string name, PlatformConnectionType connectionType, ImapSettingsParams settingsParams)
    {
        return "Unknown Domain";
    }

    /// <summary>
    /// Only Source is listed, with id 18.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> CreateSupportedConnectionTypeMappings() =>
        new Dictionary<PlatformConnectionType, int[]>
        {
            { PlatformConnectionType.Source, new[] { 18 } }
        };
}
