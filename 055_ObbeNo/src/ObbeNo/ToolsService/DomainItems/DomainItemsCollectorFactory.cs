/*
 * Picks and constructs the domain items collector for one side of a migration, based on the side
 * and on the platform the configuration names for that side. BuildDomainItemsCollector is the
 * public entry point and hands off to one of two private switches. The export switch reads
 * configuration.MigrationPlatform and the import switch reads
 * configuration.MigrationPlatformImport. Each new collector receives the caller's configuration
 * and cancellation token. Only the Exchange collectors also receive the injected group exporter
 * helper and PowerShell executer factories.
 */
using System;
using System.Threading;
using PoweredBy.Domain.MigrationReadiness.DomainItems;
using Core = mireza.Migration.Core;
using MigGoogle = mireza.Migration.Google;
using MigDropbox = mireza.Migration.Dropbox;
using Box = mireza.Migration.Box;
using ExchangeWS = mireza.Migration.ExchangeWS;
using Zimbra = mireza.Migration.Zimbra;
using MigAzure = mireza.Migration.Azure;
using MigAmazon = mireza.Migration.Amazon;

namespace PoweredBy.ToolsService.DomainItems;

public class DomainItemsCollectorFactory : IDomainItemsCollectorFactory
{
    private readonly Core.Groups.IGroupExporterHelperFactory _groupExporterHelperFactory;
    private readonly Core.PowerShell.IPowerShellExecuterFactory _powerShellExecuterFactory;
    private readonly Core.SqlDatabase.Interfaces.IRepositoryFactory _repositoryFactory;

    /// <summary>
    /// Each dependency is checked for null here, so a missing one fails at construction rather than
    /// later when a collector is built.
    /// </summary>
    public DomainItemsCollectorFactory(Core.Groups.IGroupExporterHelperFactory groupExporterHelperFactory,
        Core.PowerShell.IPowerShellExecuterFactory powerShellExecuterFactory,
        Core.SqlDatabase.Interfaces.IRepositoryFactory repositoryFactory) {
        _groupExporterHelperFactory = groupExporterHelperFactory ??
                                      throw new ArgumentNullException(nameof(groupExporterHelperFactory));
        _powerShellExecuterFactory = powerShellExecuterFactory ??
                                     throw new ArgumentNullException(nameof(powerShellExecuterFactory));
        _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
    }

    /// <summary>
    /// A new collector instance is created on every call, and nothing is cached between calls.
    /// </summary>
    public Core.DomainItems.IDomainItemsCollector BuildDomainItemsCollector(Core.PlatformType platformType,
        Core.Configuration configuration, CancellationToken token) {
        // Only Source takes the export path. Destination, and any other PlatformType value, falls
        // through to the import path.
        if (platformType == Core.PlatformType.Source) {
            return BuildExportDomainItemsCollector(configuration, token);
        }

        return BuildImportDomainItemsCollector(configuration, token);
    }

    private Core.DomainItems.IDomainItemsCollector BuildExportDomainItemsCollector(Core.Configuration configuration,
        CancellationToken token) {
        // Switch sections are tried in textual order. For example, GoogleAppsMigration, Dropbox or
        // Box return their own collectors before the Exchange guard below is ever evaluated.
        switch (configuration.MigrationPlatform) {
            case Core.MigrationPlatformExport.GoogleAppsMigration:
                return new MigGoogle.DomainItems.GoogleDomainItemsCollector(configuration, Core.PlatformType.Source, token);
            case Core.MigrationPlatformExport.Dropbox:
                return new MigDropbox.DomainItems.DropboxDomainItemsCollector(configuration, Core.PlatformType.Source,
                    token);
            case Core.MigrationPlatformExport.Box:
                // Unlike most collectors here, the Box and Zimbra collectors are not given a
                // PlatformType, only the configuration and token.
                return new Box.DomainItems.BoxDomainItemsCollector(configuration, token);
            // Matches whichever export values the helper accepts, rather than a fixed constant.
            // The injected factories are passed only to this collector.
            case var exchange when Core.PlatformVersionHelper.IsExportPlatformHostedExchangeAndO365And2007Plus(exchange):
                return new ExchangeWS.DomainItems.ExchangeDomainItemsCollector(configuration, Core.PlatformType.Source,
                    token, _groupExporterHelperFactory, _powerShellExecuterFactory);
            case Core.MigrationPlatformExport.Zimbra:
                return new Zimbra.DomainItems.ZimbraDomainItemsCollector(configuration, token);
            // All three SharePoint values share one collector, which lives in the ExchangeWS
            // namespace.
            case Core.MigrationPlatformExport.SharePoint2013:
            case Core.MigrationPlatformExport.SharePoint2016:
            case Core.MigrationPlatformExport.SharePoint:
                return new ExchangeWS.DomainItems.SharePointDomainItemsCollector(configuration, token);
            case Core.MigrationPlatformExport.GoogleVault:
                return new MigGoogle.DomainItems.GoogleVaultDomainItemsCollector(configuration, Core.PlatformType.Source,
                    token);
            case Core.MigrationPlatformExport.GoogleCloudStorage:
                return new MigGoogle.DomainItems.GoogleCloudStorageDomainItemsCollector(configuration,
                    Core.PlatformType.Source, token);
            case Core.MigrationPlatformExport.AzureStorage:
                return new MigAzure.AzureDomainItemsCollector(configuration, Core.PlatformType.Source, token);
            case Core.MigrationPlatformExport.AmazonStorage:
                return new MigAmazon.AmazonDomainItemsCollector(configuration, Core.PlatformType.Source, token);
            default:
                // Reached for any export platform not matched above. The exception is thrown
                // without a message.
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Mirrors the export switch but passes PlatformType.Destination. It covers fewer platforms:
    /// Dropbox, Box, Zimbra and SharePoint have no import case here.
    /// </summary>
    private Core.DomainItems.IDomainItemsCollector BuildImportDomainItemsCollector(Core.Configuration configuration,
        CancellationToken token) {
        switch (configuration.MigrationPlatformImport) {
            case Core.MigrationPlatformImport.GoogleApps:
                return new MigGoogle.DomainItems.GoogleDomainItemsCollector(configuration, Core.PlatformType.Destination,
                    token);
            case Core.MigrationPlatformImport.GoogleVault:
                return new MigGoogle.DomainItems.GoogleVaultDomainItemsCollector(configuration,
                    Core.PlatformType.Destination, token);
            // The helper decides which import values count as Exchange. Values that follow it,
            // such as GoogleCloudStorage, reach their own case only if the helper rejects them.
            case var exchange when Core.PlatformVersionHelper.IsExchangeWSImportPlatform(exchange):
                return new ExchangeWS.DomainItems.ExchangeDomainItemsCollector(configuration,
                    Core.PlatformType.Destination, token, _groupExporterHelperFactory, _powerShellExecuterFactory);
            case Core.MigrationPlatformImport.GoogleCloudStorage:
                return new MigGoogle.DomainItems.GoogleCloudStorageDomainItemsCollector(configuration,
                    Core.PlatformType.Destination, token);
            case Core.MigrationPlatformImport.AzureStorage:
                return new MigAzure.AzureDomainItemsCollector(configuration, Core.PlatformType.Destination, token);
            case Core.MigrationPlatformImport.AmazonStorage:
                return new MigAmazon.AmazonDomainItemsCollector(configuration, Core.PlatformType.Destination, token);
            default:
                // Any import platform without a case above, including ones the export side
                // supports, ends here.
                throw new NotSupportedException();
        }
    }
}
