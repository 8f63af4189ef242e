/*
 * Configures the base connection service for Zimbra mailbox sources. Only Source with the single
 * Zimbra platform id is allowed, so the default ResolvePlatformId always stores Zimbra. The server
 * address, REST and SOAP ports and protocols, admin credentials, test user and domain are copied
 * into the Zimbra settings model, and the domain name also fills the record's domain column.
 */
using mireza.Migration.Core;
using Microsoft.Extensions.Logging;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.Helpers;

namespace PoweredBy.Domain.Connections;

public class ZimbraConnectionService : PlatformConnectionServiceBase<ZimbraSettingsParams, ConnectionDetailsZimbaModel>
{
    public ZimbraConnectionService(
        IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption,
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory,
        ILogger<ZimbraConnectionService> logger,
        IConnectionNameValidator connectionNameValidator
    ) : base(connectionRepository, connectionEncryption, userInfoProvider, timeProvider,
        SupportedConnectionTypeMappings(), connectionFactory, logger, connectionNameValidator)
    {
    }

    /// <summary>
    /// A new dictionary is built per instance; the single-id array keeps the platform choice fixed
    /// and makes Get reject records stored with any other platform id.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> SupportedConnectionTypeMappings()
    {
        return new Dictionary<PlatformConnectionType, int[]>
        {
            //Mailboxes
            { PlatformConnectionType.Source, [(int)MigrationPlatformExport.Zimbra] },
        };
    }

    protected override ConnectionDetailsZimbaModel ResolveConnectionSettings(ZimbraSettingsParams settingsParams)
    {
        // Each value is copied as given, including the admin password, which the base class
        // encrypts along with the rest of the model.
        return new ConnectionDetailsZimbaModel
        {
            ServerAddress = settingsParams.ServerAddress,
            RestPort = settingsParams.RestPort,
            SoapPort = settingsParams.SoapPort,
            AdminName = settingsParams.AdminUsername,
            AdminPassword = settingsParams.AdminPassword,
            TestUserName = settingsParams.TestUsername,
            Domain = settingsParams.DomainName,
            ZimbraConnectionProtocol = settingsParams.RestConnectionProtocol,
            ZimbraSoapConnectionProtocol = settingsParams.SoapConnectionProtocol,
        };
    }

    protected override string ResolveDomain(string name, PlatformConnectionType connectionType,
        ZimbraSettingsParams settingsParams)
    {
        // The same domain name ends up in both the domain column and the encrypted settings.
        return settingsParams.DomainName;
    }
}
