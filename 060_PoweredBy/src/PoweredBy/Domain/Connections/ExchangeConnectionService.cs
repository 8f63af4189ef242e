/*
 * Turns the Exchange settings a user enters (ExchangeSettingsParams) into a stored
 * ConnectionDetailsExchangeModel by plugging Exchange-specific rules into
 * PlatformConnectionServiceBase. The constructor hands the base a table of the platform ids this
 * service accepts for each direction. The overrides pick one id from the chosen Exchange version
 * and direction, copy the parameter fields into the details model, and take the domain straight
 * from the parameters. Get adds one step after the base lookup and otherwise returns what the base
 * returns.
 */
using Microsoft.Extensions.Logging;
using mireza.Migration.Core;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Connections.Helpers;
using System;
using System.Collections.Generic;
using System.Transactions;
namespace PoweredBy.Domain.Connections;
public class ExchangeConnectionService : PlatformConnectionServiceBase<ExchangeSettingsParams, ConnectionDetailsExchangeModel>
{
    public ExchangeConnectionService(IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption, 
        IUserInfoProvider userInfoProvider, 
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory, 
        ILogger<ExchangeConnectionService> logger, 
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
    /// Reads the entry through the base Get, then passes it to FillDomainNameFromSettingsIfNeeded
    /// before returning it. Callers therefore only see the entry after that step has run.
    /// GoogleConnectionServiceBase overrides Get in the same way, while FileSystem, IMAP, hosted
    /// Exchange and mail archive services do not.
    /// </summary>
    public override PlatformConnectionUnencryptedEntry<ConnectionDetailsExchangeModel> Get(int id)
    {
        var result = base.Get(id);

        FillDomainNameFromSettingsIfNeeded(result);

        return result;
    }
    /// <summary>
    /// Each version maps to one id per direction, for example Exchange 2013 gives 12 as a source and
    /// 4 as a destination (MigrationPlatformExport/Import ids). These ids must stay in step with the lists in
    /// CreateSupportedConnectionTypeMappings.
    /// </summary>
    protected override int ResolvePlatformId(string name, PlatformConnectionType connectionType, ExchangeSettingsParams parameters)
    {
        // The outer switch picks the table by direction and the inner switch picks the id by
        // version. For example, Exchange 2019 as a source gives 14, and as a destination it gives
        // 6. An unlisted version throws ArgumentOutOfRangeException from either inner switch. Any
        // direction other than Source or Destination, including SourceAndDestination, throws with
        // the parameter name and the offending value.
        return connectionType switch
        {
            PlatformConnectionType.Source => parameters.SelectedExchangeVersion switch
            {
                mireza.Common.ExchangeVersion.MicrosoftExchange2007 => 10,
                mireza.Common.ExchangeVersion.MicrosoftExchange2010 => 11,
                mireza.Common.ExchangeVersion.MicrosoftExchange2013 => 12,
                mireza.Common.ExchangeVersion.MicrosoftExchange2016 => 13,
                mireza.Common.ExchangeVersion.MicrosoftExchange2019 => 14,
                _ => throw new ArgumentOutOfRangeException()
            },
            PlatformConnectionType.Destination => parameters.SelectedExchangeVersion switch
            {
                mireza.Common.ExchangeVersion.MicrosoftExchange2007 => 2,
                mireza.Common.ExchangeVersion.MicrosoftExchange2010 => 3,
                mireza.Common.ExchangeVersion.MicrosoftExchange2013 => 4,
                mireza.Common.ExchangeVersion.MicrosoftExchange2016 => 5,
                mireza.Common.ExchangeVersion.MicrosoftExchange2019 => 6,
                _ => throw new ArgumentOutOfRangeException()
            },
            _ => throw new ArgumentOutOfRangeException("connectionType", $"Unsupported connection type: {connectionType}")
        };
    }

    protected override ConnectionDetailsExchangeModel ResolveConnectionSettings(ExchangeSettingsParams settingsParams)
    {
        // Field names differ between the two models: AdminUsername becomes AdminName,
        // AutoDiscoveryServiceUrl becomes AutoDiscoveryUrl, and UseWorkstationCredentials becomes
        // UseLoggedInCredentials. Only DirectExchangeEwsUrl is null-coalesced, so a missing direct
        // EWS URL is stored as an empty string. Other strings are copied as they are, null
        // included.
        return new ConnectionDetailsExchangeModel
        {
            AdminName = settingsParams.AdminUsername,
            TestUserName = settingsParams.TestUsername,
            SelectedExchangeVersion = settingsParams.SelectedExchangeVersion,
            AdminPassword = settingsParams.AdminPassword,
            AutoDiscoveryUrl = settingsParams.AutoDiscoveryServiceUrl,
            DomainName = settingsParams.DomainName,
            DirectEwsUrl = settingsParams.DirectExchangeEwsUrl ?? string.Empty,
            AuthenticationMethod = settingsParams.AuthenticationMethod,
            CredentialMethod = settingsParams.CredentialMethod,
            UseLoggedInCredentials = settingsParams.UseWorkstationCredentials
        };
    }

    /// <summary>
    /// The name and connection type arguments are ignored. The domain is always the DomainName from
    /// the parameters.
    /// </summary>
    protected override string ResolveDomain(string name, PlatformConnectionType connectionType, ExchangeSettingsParams settingsParams)
    {
        return settingsParams.DomainName;
    }

    /// <summary>
    /// Builds a new dictionary on each call. It has no SourceAndDestination key, so this service
    /// lists only one-way connections. The destination ids 2 to 6 and source ids 10 to 14 follow
    /// the versions 2007 to 2019 in order.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> CreateSupportedConnectionTypeMappings() =>
        new Dictionary<PlatformConnectionType, int[]>
        {
            { PlatformConnectionType.Destination, new[] { 2, 3, 4, 5, 6 } },
            { PlatformConnectionType.Source, new[] { 10, 11, 12, 13, 14 } }
        };
}
