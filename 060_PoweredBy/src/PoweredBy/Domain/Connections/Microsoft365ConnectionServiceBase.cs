/*
 * Maps any IMicrosoft365SettingsParams to a details object derived from
 * ConnectionDetailsOfficeModel, built on PlatformConnectionServiceBase. Derived services supply
 * only the connection-type map. They can add fields by overriding ResolveConnectionSettings and
 * calling this version first. The plan decides the Exchange endpoints: Custom takes both URLs from
 * the params, and every other plan gets fixed addresses. The domain for a connection is always
 * read from the params.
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

public abstract class Microsoft365ConnectionServiceBase<TMicrosoft365SettingsParams, TMicrosoft365ConnectionDetails>(
    IPlatformConnectionRepository connectionRepository,
    IConnectionEncryption connectionEncryption,
    IUserInfoProvider userInfoProvider,
    TimeProvider timeProvider,
    IReadOnlyDictionary<PlatformConnectionType, int[]> supportedConnectionTypeMappings, IConnectionFactory connectionFactory, ILogger<IPlatformConnectionService<TMicrosoft365SettingsParams, TMicrosoft365ConnectionDetails>> logger, IConnectionNameValidator connectionNameValidator) : PlatformConnectionServiceBase<TMicrosoft365SettingsParams, TMicrosoft365ConnectionDetails>(
    connectionRepository,
    connectionEncryption,
    userInfoProvider,
    timeProvider,
    supportedConnectionTypeMappings, connectionFactory, logger, connectionNameValidator)
    where TMicrosoft365SettingsParams : IMicrosoft365SettingsParams where TMicrosoft365ConnectionDetails: ConnectionDetailsOfficeModel, new()
{
    /// <summary>
    /// The new() constraint lets this method create the derived details type directly. Subclasses
    /// therefore receive an object whose admin, test user and domain are already set.
    /// </summary>
    protected override TMicrosoft365ConnectionDetails ResolveConnectionSettings(TMicrosoft365SettingsParams settingsParams)
    {
        var connectionSettings = new TMicrosoft365ConnectionDetails()
        {
            AdminName = settingsParams.AdminUsername,
            TestUserName = settingsParams.TestUsername,
            DomainName = settingsParams.DomainName
        };

        // For the Custom plan, a null DirectExchangeEwsUrl throws ArgumentNullException, while an
        // empty string passes through. For any other plan, the EWS address comes from
        // ResolveServiceAccountUrl; for example, China21Vianet yields the partner.outlook.cn
        // endpoint.
        connectionSettings.DirectEwsUrl = settingsParams.Plan == O365Plan.Custom ? settingsParams.DirectExchangeEwsUrl ?? throw new ArgumentNullException(nameof(settingsParams.DirectExchangeEwsUrl)) : ResolveServiceAccountUrl(settingsParams.Plan);
        // Follows the same null rule as the EWS URL, but every non-Custom plan, China21Vianet
        // included, gets the one fixed autodiscover address.
        connectionSettings.AutoDiscoveryUrl = settingsParams.Plan == O365Plan.Custom ? settingsParams.AutodiscoveryServiceUrl ?? throw new ArgumentNullException(nameof(settingsParams.AutodiscoveryServiceUrl)) : "https://autodiscover-s.outlook.com/autodiscover/autodiscover.svc";
        connectionSettings.Office365PlanOption = settingsParams.Plan;
        connectionSettings.AzureEnvironment = settingsParams.CloudDeployment;

        // Null, empty and whitespace-only paths all become empty here. The Graph fields below only
        // replace null, so a whitespace password or client id is kept as given.
        connectionSettings.MicrosoftGraphPfxCertificatePath = string.IsNullOrWhiteSpace(settingsParams.PfxCertificatePath) ? string.Empty : settingsParams.PfxCertificatePath;
        connectionSettings.MicrosoftGraphPfxCertificatePassword = settingsParams.PfxCertificatePassword ?? string.Empty;
        connectionSettings.MicrosoftGraphClientId = settingsParams.ApplicationPermissionsClientId ?? string.Empty;
        connectionSettings.MicrosoftGraphDelegatedIdentificator = settingsParams.DelegatedAuthDataIdentificator ?? string.Empty;
        connectionSettings.MicrosoftGraphClientIdDelegated = settingsParams.DelegatedPermissionsClientId ?? string.Empty;
        connectionSettings.MicrosoftGraphClientSecret = settingsParams.DelegatedPermissionsClientSecret ?? string.Empty;

        return connectionSettings;
    }

    /// <summary>
    /// The name and connectionType arguments are ignored; only the params decide the domain.
    /// </summary>
    protected override string ResolveDomain(string name, PlatformConnectionType connectionType, TMicrosoft365SettingsParams settingsParams)
    {
        return settingsParams.DomainName;
    }

    private string ResolveServiceAccountUrl(O365Plan plan)
    {
        return plan == O365Plan.China21Vianet ? "https://partner.outlook.cn/ews/exchange.asmx" : "https://outlook.office365.com/ews/exchange.asmx";
    }
}
