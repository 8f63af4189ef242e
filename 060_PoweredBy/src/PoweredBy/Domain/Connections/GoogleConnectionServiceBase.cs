/*
 * Holds the steps shared by the Google connection services (Cloud Storage, Takeout, Vault), which
 * pass their own id tables through to PlatformConnectionServiceBase. The new() constraint on the
 * details type lets ResolveConnectionSettings construct the model directly. The
 * IConnectionDetailsGoogleModel constraint provides the Google properties it sets. Derived classes
 * call the base ResolveConnectionSettings first and then set their own fields on the returned
 * object.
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
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Connections;

public abstract class GoogleConnectionServiceBase<TGoogleSettingsParams, TGoogleConnectionsDetails> 
    : PlatformConnectionServiceBase<TGoogleSettingsParams, TGoogleConnectionsDetails>
    where TGoogleSettingsParams : IGoogleSettingsParams, new()
    where TGoogleConnectionsDetails : ConnectionsDetailsBase, IConnectionDetailsGoogleModel, new()
{

    protected GoogleConnectionServiceBase(
        IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption,
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider,
        IReadOnlyDictionary<PlatformConnectionType, int[]> supportedConnectionTypeMappings,
        IConnectionFactory connectionFactory,
        ILogger<IPlatformConnectionService<TGoogleSettingsParams, TGoogleConnectionsDetails>> logger,
        IConnectionNameValidator connectionNameValidator)
        : base(connectionRepository, connectionEncryption, userInfoProvider, timeProvider, supportedConnectionTypeMappings, connectionFactory, logger, connectionNameValidator)
    {
    }

    /// <summary>
    /// Same post-lookup step as ExchangeConnectionService.Get: the base entry is passed to
    /// FillDomainNameFromSettingsIfNeeded before it is returned. This applies to every Google
    /// subclass.
    /// </summary>
    public override PlatformConnectionUnencryptedEntry<TGoogleConnectionsDetails> Get(int id)
    {
        var result = base.Get(id);

        FillDomainNameFromSettingsIfNeeded(result);

        return result;
    }

    /// <summary>
    /// Only PrivateKeyPath and JsonKeyPath are null-coalesced to empty strings. DomainName,
    /// ServiceAccountEmail and GoogleAuthenticationMethod are copied unchanged.
    /// </summary>
    protected override TGoogleConnectionsDetails ResolveConnectionSettings(TGoogleSettingsParams settingsParams)
    {
        TGoogleConnectionsDetails result = new TGoogleConnectionsDetails
        {
            DomainName = settingsParams.DomainName,
            ServiceAccountEmailAddress = settingsParams.ServiceAccountEmail,
            PrivateKeyPath = settingsParams.PrivateKeyPath ?? string.Empty,
            JsonKeyPath = settingsParams.JsonKeyPath ?? string.Empty,
            GoogleAuthenticationMethod = settingsParams.GoogleAuthenticationMethod
        };

        return result;
    }

    /// <summary>
    /// The domain comes only from the settings DomainName; the name and direction are ignored.
    /// </summary>
    protected override string ResolveDomain(string name, PlatformConnectionType connectionType, TGoogleSettingsParams settingsParams)
    {
        return settingsParams.DomainName;
    }
}
