/*
 * Maps hosted Exchange settings onto a ConnectionDetailsHostedExchangeModel for
 * PlatformConnectionServiceBase. Unlike ExchangeConnectionService, it has no ResolvePlatformId
 * override and no Get override. Its table holds a single source id whatever Exchange version is
 * chosen. The domain is taken from the parameters.
 */
using Microsoft.Extensions.Logging;
using mireza.Migration.Core;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.Connections.Helpers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using mireza.Common;
namespace PoweredBy.Domain.Connections;

public class HostedMicrosoftExchangeConnectionService : PlatformConnectionServiceBase<HostedMicrosoftExchangeSettingsParams, ConnectionDetailsHostedExchangeModel>
{
    public HostedMicrosoftExchangeConnectionService(IPlatformConnectionRepository connectionRepository, 
        IConnectionEncryption connectionEncryption, 
        IUserInfoProvider userInfoProvider, 
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory, 
        ILogger<HostedMicrosoftExchangeConnectionService> logger, 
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
    /// UseLoggedInCredentials is always false here, unlike the on-premises Exchange service, which
    /// copies it from the parameters. DirectExchangeEwsUrl is coalesced to an empty string because
    /// the parameter class leaves it null by default. SelectedPlatform and SelectedProvider carry
    /// the hosted platform and provider choices.
    /// </summary>
    protected override ConnectionDetailsHostedExchangeModel ResolveConnectionSettings(HostedMicrosoftExchangeSettingsParams settingsParams)
    {
        return new ConnectionDetailsHostedExchangeModel
        {
            AdminName = settingsParams.AdminUsername ,
            TestUserName = settingsParams.TestUsername,
            ExchangeUrl = settingsParams.ExchangeUrl,
            SelectedExchangeVersion = settingsParams.ExchangeVersion,
            DomainName = settingsParams.DomainName,
            DirectEwsUrl = settingsParams.DirectExchangeEwsUrl ?? string.Empty,
            AuthenticationMethod = settingsParams.AuthenticationMethod,
            CredentialMethod = settingsParams.CredentialMethod,
            UseLoggedInCredentials = false,
            AdminPassword = settingsParams.AdminPassword,
            SelectedPlatform = settingsParams.SelectedPlatform,
            SelectedProvider = settingsParams.SelectedProvider
        };
    }

    /// <summary>
    /// Returns the settings DomainName and ignores the name and direction.
    /// </summary>
    protected override string ResolveDomain(string name, PlatformConnectionType connectionType, HostedMicrosoftExchangeSettingsParams settingsParams)
    {
        return settingsParams.DomainName;
    }

    /// <summary>
    /// One source id, 29, covers every ExchangeVersion value.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> CreateSupportedConnectionTypeMappings() =>
        new Dictionary<PlatformConnectionType, int[]>
        {
            { PlatformConnectionType.Source, new[] { 29 } }
        };
}
