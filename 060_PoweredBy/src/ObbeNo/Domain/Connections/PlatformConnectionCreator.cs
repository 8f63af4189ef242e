/*
 * Turns a legacy connection-details object and a platform enum into a new platform connection, and
 * returns that connection's integer Id. Each of the two public methods switches on its own enum:
 * export kinds for sources, import kinds for destinations. Each case picks a matching details
 * model, settings-params type and injected connection service, and hands all three to one private
 * generic helper. The helper casts the loosely typed details to the chosen model, maps them to
 * settings params through the shared mapping service, and calls the service's Create. The only
 * shared state is the set of injected services, fixed in the constructor; nothing is cached
 * between calls.
 */
using System;
using System.Linq;
using mireza.Common.Mappers;
using mireza.Migration.Core;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Connections;

/// <inheritdoc cref="IPlatformConnectionCreator"/>
public class PlatformConnectionCreator : IPlatformConnectionCreator
{
    /// <summary>
    /// Each connection service is typed by the settings params it accepts and the legacy details
    /// model it pairs with. The helper's generic parameters bind both type arguments, so a switch
    /// case compiles only when its details type, params type and service agree.
    /// </summary>
    private readonly IPlatformConnectionService<AmazonStorageSettingsParams, ConnectionDetailsAmazonStorageModel> _amazonStorageConnectionService;
    private readonly IPlatformConnectionService<AzureStorageSettingsParams, ConnectionDetailsAzureStorageModel> _azureStorageConnectionService;
    private readonly IPlatformConnectionService<BoxSettingsParams, ConnectionDetailsBoxModel> _boxConnectionService;
    private readonly IPlatformConnectionService<DropboxSettingsParams, ConnectionDetailsDropboxModel> _dropboxConnectionService;
    private readonly IPlatformConnectionService<ExchangeSettingsParams, ConnectionDetailsExchangeModel> _exchangeConnectionService;
    private readonly IPlatformConnectionService<FileSystemSettingsParams, ConnectionDetailsFileSystemModel> _fileSystemConnectionService;
    private readonly IPlatformConnectionService<GoogleCloudSettingsParams, ConnectionDetailsGoogleCloudStorageModel> _googleCloudConnectionService;
    private readonly IPlatformConnectionService<GoogleTakeoutSettingsParams, ConnectionDetailsGoogleTakeoutModel> _googleTakeoutConnectionService;
    private readonly IPlatformConnectionService<GoogleVaultSettingsParams, ConnectionDetailsGoogleVaultModel> _googleVaultConnectionService;
    private readonly IPlatformConnectionService<GoogleWorkspaceSettingsParams, ConnectionDetailsGoogleAppsModel> _googleWorkspaceConnectionService;
    private readonly IPlatformConnectionService<HostedMicrosoftExchangeSettingsParams, ConnectionDetailsHostedExchangeModel> _hostedMicrosoftExchangeConnectionService;
    private readonly IPlatformConnectionService<ImapSettingsParams, ConnectionDetailsImapModel> _imapConnectionService;
    private readonly IPlatformConnectionService<MailArchiveSettingsParams, ConnectionDetailsMailArchiveModel> _mailArchiveConnectionService;
    /// <summary>
    /// This field and the next share the ConnectionDetailsOfficeModel details type and differ only
    /// in their settings params. Only the destination switch uses this field, and only the source
    /// switch uses the next one.
    /// </summary>
    private readonly IPlatformConnectionService<Microsoft365SettingsParams, ConnectionDetailsOfficeModel> _microsoft365ConnectionService;
    private readonly IPlatformConnectionService<Microsoft365OnlineArchiveSettingsParams, ConnectionDetailsOfficeModel> _microsoft365OnlineArchiveConnectionService;
    private readonly IPlatformConnectionService<PstArchiveSettingsParams, ConnectionDetailsPstArchiveModel> _pstArchiveConnectionService;
    private readonly IPlatformConnectionService<SharepointSettingsParams, ConnectionDetailsSharePointModel> _sharepointConnectionService;
    private readonly IPlatformConnectionService<ZimbraSettingsParams, ConnectionDetailsZimbaModel> _zimbraConnectionService;
    /// <summary>
    /// Converts each legacy details model to its settings params inside the helper. It is the one
    /// dependency every case goes through, whichever platform is chosen.
    /// </summary>
    private readonly IMappingService _mappingService;

    /// <inheritdoc cref="PlatformConnectionCreator"/>
    public PlatformConnectionCreator(IPlatformConnectionService<AmazonStorageSettingsParams, ConnectionDetailsAmazonStorageModel> amazonStorageConnectionService, IPlatformConnectionService<AzureStorageSettingsParams, ConnectionDetailsAzureStorageModel> azureStorageConnectionService, IPlatformConnectionService<BoxSettingsParams, ConnectionDetailsBoxModel> boxConnectionService, IPlatformConnectionService<DropboxSettingsParams, ConnectionDetailsDropboxModel> dropboxConnectionService, IPlatformConnectionService<ExchangeSettingsParams, ConnectionDetailsExchangeModel> exchangeConnectionService, IPlatformConnectionService<FileSystemSettingsParams, ConnectionDetailsFileSystemModel> fileSystemConnectionService, IPlatformConnectionService<GoogleCloudSettingsParams, ConnectionDetailsGoogleCloudStorageModel> googleCloudConnectionService, IPlatformConnectionService<GoogleTakeoutSettingsParams, ConnectionDetailsGoogleTakeoutModel> googleTakeoutConnectionService, IPlatformConnectionService<GoogleVaultSettingsParams, ConnectionDetailsGoogleVaultModel> googleVaultConnectionService, IPlatformConnectionService<GoogleWorkspaceSettingsParams, ConnectionDetailsGoogleAppsModel> googleWorkspaceConnectionService, IPlatformConnectionService<HostedMicrosoftExchangeSettingsParams, ConnectionDetailsHostedExchangeModel> hostedMicrosoftExchangeConnectionService, IPlatformConnectionService<ImapSettingsParams, ConnectionDetailsImapModel> imapConnectionService, IPlatformConnectionService<MailArchiveSettingsParams, ConnectionDetailsMailArchiveModel> mailArchiveConnectionService, IPlatformConnectionService<Microsoft365SettingsParams, ConnectionDetailsOfficeModel> microsoft365ConnectionService, IPlatformConnectionService<Microsoft365OnlineArchiveSettingsParams, ConnectionDetailsOfficeModel> microsoft365OnlineArchiveConnectionService, IPlatformConnectionService<PstArchiveSettingsParams, ConnectionDetailsPstArchiveModel> pstArchiveConnectionService, IPlatformConnectionService<SharepointSettingsParams, ConnectionDetailsSharePointModel> sharepointConnectionService, IPlatformConnectionService<ZimbraSettingsParams, ConnectionDetailsZimbaModel> zimbraConnectionService, IMappingService mappingService)
    {
        // Every dependency is checked here, so construction fails at once with an
        // ArgumentNullException naming the missing argument. The create methods can then use the
        // fields without null checks.
        _amazonStorageConnectionService = amazonStorageConnectionService ?? throw new ArgumentNullException(nameof(amazonStorageConnectionService));
        _azureStorageConnectionService = azureStorageConnectionService ?? throw new ArgumentNullException(nameof(azureStorageConnectionService));
        _boxConnectionService = boxConnectionService ?? throw new ArgumentNullException(nameof(boxConnectionService));
        _dropboxConnectionService = dropboxConnectionService ?? throw new ArgumentNullException(nameof(dropboxConnectionService));
        _exchangeConnectionService = exchangeConnectionService ?? throw new ArgumentNullException(nameof(exchangeConnectionService));
        _fileSystemConnectionService = fileSystemConnectionService ?? throw new ArgumentNullException(nameof(fileSystemConnectionService));
        _googleCloudConnectionService = googleCloudConnectionService ?? throw new ArgumentNullException(nameof(googleCloudConnectionService));
        _googleTakeoutConnectionService = googleTakeoutConnectionService ?? throw new ArgumentNullException(nameof(googleTakeoutConnectionService));
        _googleVaultConnectionService = googleVaultConnectionService ?? throw new ArgumentNullException(nameof(googleVaultConnectionService));
        _googleWorkspaceConnectionService = googleWorkspaceConnectionService ?? throw new ArgumentNullException(nameof(googleWorkspaceConnectionService));
        _hostedMicrosoftExchangeConnectionService = hostedMicrosoftExchangeConnectionService ?? throw new ArgumentNullException(nameof(hostedMicrosoftExchangeConnectionService));
        _imapConnectionService = imapConnectionService ?? throw new ArgumentNullException(nameof(imapConnectionService));
        _mailArchiveConnectionService = mailArchiveConnectionService ?? throw new ArgumentNullException(nameof(mailArchiveConnectionService));
        _microsoft365ConnectionService = microsoft365ConnectionService ?? throw new ArgumentNullException(nameof(microsoft365ConnectionService));
        _microsoft365OnlineArchiveConnectionService = microsoft365OnlineArchiveConnectionService ?? throw new ArgumentNullException(nameof(microsoft365OnlineArchiveConnectionService));
        _pstArchiveConnectionService = pstArchiveConnectionService ?? throw new ArgumentNullException(nameof(pstArchiveConnectionService));
        _sharepointConnectionService = sharepointConnectionService ?? throw new ArgumentNullException(nameof(sharepointConnectionService));
        _zimbraConnectionService = zimbraConnectionService ?? throw new ArgumentNullException(nameof(zimbraConnectionService));
        _mappingService = mappingService ?? throw new ArgumentNullException(nameof(mappingService));
    }

    /// <inheritdoc/>
    public int CreateSourceConnectionFromLegacyModel(string connectionName, MigrationPlatformExport sourcePlatformType, ConnectionsDetailsBase? sourceConnectionDetails)
    {
        // Each case fixes the connection type to Source and passes the details object through
        // untouched. A mismatch between sourcePlatformType and the runtime type of
        // sourceConnectionDetails is not caught here; it only shows up as a cast failure inside
        // the helper.
        switch (sourcePlatformType)
        {
            // GoogleAppsMigration goes to the Google Workspace service, the same service the
            // destination GoogleApps case uses. The details must therefore be a
            // ConnectionDetailsGoogleAppsModel.
            case MigrationPlatformExport.GoogleAppsMigration:
                return CreateConnectionFromLegacyModel<ConnectionDetailsGoogleAppsModel, GoogleWorkspaceSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _googleWorkspaceConnectionService);

            case MigrationPlatformExport.AmazonStorage:
                return CreateConnectionFromLegacyModel<ConnectionDetailsAmazonStorageModel, AmazonStorageSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _amazonStorageConnectionService);

            case MigrationPlatformExport.AzureStorage:
                return CreateConnectionFromLegacyModel<ConnectionDetailsAzureStorageModel, AzureStorageSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _azureStorageConnectionService);

            case MigrationPlatformExport.Box:
                return CreateConnectionFromLegacyModel<ConnectionDetailsBoxModel, BoxSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _boxConnectionService);

            case MigrationPlatformExport.Dropbox:
                return CreateConnectionFromLegacyModel<ConnectionDetailsDropboxModel, DropboxSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _dropboxConnectionService);

            // Office365 as a source is handled as Exchange. Its details must be a
            // ConnectionDetailsExchangeModel and go to the Exchange service, not to either
            // Microsoft 365 service.
            case MigrationPlatformExport.Office365:
                return CreateConnectionFromLegacyModel<ConnectionDetailsExchangeModel, ExchangeSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _exchangeConnectionService);

            case MigrationPlatformExport.FileSystem:
                return CreateConnectionFromLegacyModel<ConnectionDetailsFileSystemModel, FileSystemSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _fileSystemConnectionService);

            case MigrationPlatformExport.GoogleCloudStorage:
                return CreateConnectionFromLegacyModel<ConnectionDetailsGoogleCloudStorageModel, GoogleCloudSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _googleCloudConnectionService);

            case MigrationPlatformExport.GoogleTakeout:
                return CreateConnectionFromLegacyModel<ConnectionDetailsGoogleTakeoutModel, GoogleTakeoutSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _googleTakeoutConnectionService);

            case MigrationPlatformExport.GoogleVault:
                return CreateConnectionFromLegacyModel<ConnectionDetailsGoogleVaultModel, GoogleVaultSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _googleVaultConnectionService);

            case MigrationPlatformExport.HostedExchange:
                return CreateConnectionFromLegacyModel<ConnectionDetailsHostedExchangeModel, HostedMicrosoftExchangeSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _hostedMicrosoftExchangeConnectionService);

            case MigrationPlatformExport.Imap:
                return CreateConnectionFromLegacyModel<ConnectionDetailsImapModel, ImapSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _imapConnectionService);

            case MigrationPlatformExport.MailArchive:
                return CreateConnectionFromLegacyModel<ConnectionDetailsMailArchiveModel, MailArchiveSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _mailArchiveConnectionService);

            // ExchangeOnlineArchive as a source uses the online-archive params and service. This
            // is the only use of that service in the class.
            case MigrationPlatformExport.ExchangeOnlineArchive:
                return CreateConnectionFromLegacyModel<ConnectionDetailsOfficeModel, Microsoft365OnlineArchiveSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _microsoft365OnlineArchiveConnectionService);

            case MigrationPlatformExport.Pst:
                return CreateConnectionFromLegacyModel<ConnectionDetailsPstArchiveModel, PstArchiveSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _pstArchiveConnectionService);

            case MigrationPlatformExport.SharePoint:
                return CreateConnectionFromLegacyModel<ConnectionDetailsSharePointModel, SharepointSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _sharepointConnectionService);

            case MigrationPlatformExport.Zimbra:
                return CreateConnectionFromLegacyModel<ConnectionDetailsZimbaModel, ZimbraSettingsParams>(connectionName, PlatformConnectionType.Source, sourceConnectionDetails, _zimbraConnectionService);

            // Any other value throws ArgumentOutOfRangeException carrying the offending value, and
            // no connection is created. This includes an undefined integer cast to the enum.
            default:
                throw new ArgumentOutOfRangeException(nameof(sourcePlatformType), sourcePlatformType, $"Unable to create connection from legacy model. Platform connection type '{sourcePlatformType}' not supported.");
        }
    }

    /// <inheritdoc/>
    public int CreateDestinationConnectionFromLegacyModel(string connectionName, MigrationPlatformImport destinationPlatformType, ConnectionsDetailsBase? destinationConnectionDetails)
    {
        // Only seven import kinds are accepted, each with connection type Destination. The Box,
        // Dropbox, FileSystem, GoogleTakeout, HostedExchange, Imap, MailArchive, Pst, SharePoint
        // and Zimbra services are reached only from the source switch.
        switch (destinationPlatformType)
        {
            case MigrationPlatformImport.AmazonStorage:
                return CreateConnectionFromLegacyModel<ConnectionDetailsAmazonStorageModel, AmazonStorageSettingsParams>(connectionName, PlatformConnectionType.Destination, destinationConnectionDetails, _amazonStorageConnectionService);

            case MigrationPlatformImport.AzureStorage:
                return CreateConnectionFromLegacyModel<ConnectionDetailsAzureStorageModel, AzureStorageSettingsParams>(connectionName, PlatformConnectionType.Destination, destinationConnectionDetails, _azureStorageConnectionService);

            // PublicFolder is served by the Exchange service with ConnectionDetailsExchangeModel,
            // the same pair the source Office365 case uses. The only difference is the Destination
            // connection type.
            case MigrationPlatformImport.PublicFolder:
                return CreateConnectionFromLegacyModel<ConnectionDetailsExchangeModel, ExchangeSettingsParams>(connectionName, PlatformConnectionType.Destination, destinationConnectionDetails, _exchangeConnectionService);

            case MigrationPlatformImport.GoogleCloudStorage:
                return CreateConnectionFromLegacyModel<ConnectionDetailsGoogleCloudStorageModel, GoogleCloudSettingsParams>(connectionName, PlatformConnectionType.Destination, destinationConnectionDetails, _googleCloudConnectionService);

            // The import kind is named GoogleApps while the matching export kind is
            // GoogleAppsMigration. Both end at the Google Workspace service with the same details
            // and params types.
            case MigrationPlatformImport.GoogleApps:
                return CreateConnectionFromLegacyModel<ConnectionDetailsGoogleAppsModel, GoogleWorkspaceSettingsParams>(connectionName, PlatformConnectionType.Destination, destinationConnectionDetails, _googleWorkspaceConnectionService);

            case MigrationPlatformImport.GoogleVault:
                return CreateConnectionFromLegacyModel<ConnectionDetailsGoogleVaultModel, GoogleVaultSettingsParams>(connectionName, PlatformConnectionType.Destination, destinationConnectionDetails, _googleVaultConnectionService);

            // This destination kind is named for the online archive but maps to
            // Microsoft365SettingsParams and the plain Microsoft 365 service.
            case MigrationPlatformImport.ExchangeOnlineArchive:
                return CreateConnectionFromLegacyModel<ConnectionDetailsOfficeModel, Microsoft365SettingsParams>(connectionName, PlatformConnectionType.Destination, destinationConnectionDetails, _microsoft365ConnectionService);

            // As in the source switch, an unlisted import kind throws ArgumentOutOfRangeException
            // before any mapping or creation happens.
            default:
                throw new ArgumentOutOfRangeException(nameof(destinationPlatformType), destinationPlatformType, $"Unable to create connection from legacy model. Platform connection type '{destinationPlatformType}' not supported.");
        }
    }

    /// <summary>
    /// Generic core shared by both switches. TConnectionDetails must derive from
    /// ConnectionsDetailsBase and TSettingsParams must implement IPlatformConnectionSettingsParams.
    /// The service's type arguments must match them in the reverse order, params first and details
    /// second. recordTiming defaults to true, no caller in this class overrides it, and it is
    /// passed straight to Create.
    /// </summary>
    private int CreateConnectionFromLegacyModel<TConnectionDetails, TSettingsParams>(string name, PlatformConnectionType connectionType, ConnectionsDetailsBase? connectionDetails, IPlatformConnectionService<TSettingsParams, TConnectionDetails> connectionService, bool recordTiming = true)
        where TConnectionDetails : ConnectionsDetailsBase
        where TSettingsParams : IPlatformConnectionSettingsParams
    {
        // The explicit cast throws InvalidCastException when connectionDetails is a different
        // ConnectionsDetailsBase subtype than the case expected. A null details object passes the
        // cast as null and reaches Map as null. Example: destination PublicFolder casts to
        // ConnectionDetailsExchangeModel and maps that to ExchangeSettingsParams, which are then
        // handed to the Exchange service.
        var settingsParams = _mappingService.Map<TConnectionDetails, TSettingsParams>((TConnectionDetails)connectionDetails);
        // Only the Id of the created connection is returned, and the rest of what Create returns
        // is dropped. Any exception from Create or from the mapping above reaches the caller
        // unchanged, since nothing here catches it.
        return connectionService.Create(name, connectionType, settingsParams, recordTiming).Id;
    }
}
