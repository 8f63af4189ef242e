using System;
using System.Threading;
using PoweredBy.Domain.MigrationReadiness.DomainItems;
using Core = mireza.Migration.Core;
using Google = mireza.Migration.Google;
using MigDropbox = mireza.Migration.Dropbox;
using Box = mireza.Migration.Box;
using ExchangeWS = mireza.Migration.ExchangeWS;
using Zimbra = mireza.Migration.Zimbra;
using MigAzure = mireza.Migration.Azure;
using MigAmazon = mireza.Migration.Amazon;

namespace PoweredBy.ToolsService.DomainItems;

/// <summary>
/// Stateless apart from the three injected factories, so one instance can build collectors for many
/// configurations; each call returns a new collector.
/// </summary>
public class DomainItemsCollectorFactory : IDomainItemsCollectorFactory
{
    private readonly Core.Groups.IGroupExporterHelperFactory _groupExporterHelperFactory;
    private readonly Core.PowerShell.IPowerShellExecuterFactory _powerShellExecuterFactory;
    private readonly Core.SqlDatabase.Interfaces.IRepositoryFactory _repositoryFactory;

    public DomainItemsCollectorFactory(Core.Groups.IGroupExporterHelperFactory groupExporterHelperFactory,
        Core.PowerShell.IPowerShellExecuterFactory powerShellExecuterFactory,
        Core.SqlDatabase.Interfaces.IRepositoryFactory repositoryFactory) {
        // Dependencies are checked here so a missing factory fails at construction rather than
        // when a particular service is first selected.
        _groupExporterHelperFactory = groupExporterHelperFactory ??
                                      throw new ArgumentNullException(nameof(groupExporterHelperFactory));
        _powerShellExecuterFactory = powerShellExecuterFactory ??
                                     throw new ArgumentNullException(nameof(powerShellExecuterFactory));
        _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
    }

    /// <summary>
    /// Picks a collector by platform side and configured service. Throws NotSupportedException when
    /// the configured service has no collector on that side.
    /// </summary>
    public Core.DomainItems.IDomainItemsCollector BuildDomainItemsCollector(Core.PlatformType platformType,
        Core.Configuration configuration, CancellationToken token) {
        // Only SOURCE selects the export side; every other platform type, not just DESTINATION,
        // falls through to the import switch.
        if (platformType == Core.PlatformType.Source) {
            return BuildExportDomainItemsCollector(configuration, token);
        }

        return BuildImportDomainItemsCollector(configuration, token);
    }

    private Core.DomainItems.IDomainItemsCollector BuildExportDomainItemsCollector(Core.Configuration configuration,
        CancellationToken token) {
        // The export side switches on MigrationPlatform, while the import side reads
        // MigrationPlatformImport, so the two enums are never mixed.
        switch (configuration.MigrationPlatform) {
            case Core.MigrationPlatformExport.Google:
                return new Google.DomainItems.GoogleDomainItemsCollector(configuration, Core.PlatformType.Source, token);
            case Core.MigrationPlatformExport.Dropbox:
                // Dropbox is the only collector given the repository factory, and it has no import
                // case.
                return new MigDropbox.DomainItems.DropboxDomainItemsCollector(configuration, Core.PlatformType.Source,
                    _repositoryFactory, token);
            case Core.MigrationPlatformExport.Box:
                // Box, Zimbra and SharePoint collectors take no platform type, so they exist only
                // on the export side. Configuring them as a destination reaches the import default
                // and throws.
                return new Box.DomainItems.BoxDomainItemsCollector(configuration, token);
            case Core.MigrationPlatformExport.ExchangeSE:
            case Core.MigrationPlatformExport.ExchangeOnline2:
            case Core.MigrationPlatformExport.ExchangeOnline2GCC:
            case Core.MigrationPlatformExport.ExchangeOnline2Germany:
            case Core.MigrationPlatformExport.ExchangeOnline2China:
            case Core.MigrationPlatformExport.Exchange2007Server:
            case Core.MigrationPlatformExport.ExchangeOnline2GCCHigh:
                // All listed Exchange export variants share one collector; only this one and its
                // import counterpart receive the group exporter and PowerShell factories.
                return new ExchangeWS.DomainItems.ExchangeDomainItemsCollector(configuration, Core.PlatformType.Source,
                    token, _groupExporterHelperFactory, _powerShellExecuterFactory);
            case Core.MigrationPlatformExport.Zimbra:
                return new Zimbra.DomainItems.ZimbraDomainItemsCollector(configuration, token);
            case Core.MigrationPlatformExport.SharePointOnline:
            case Core.MigrationPlatformExport.SharePoint2007Server:
            case Core.MigrationPlatformExport.SharePointONPremise:
                // SharePoint variants are served by a collector from the ExchangeWS namespace.
                return new ExchangeWS.DomainItems.SharePointDomainItemsCollector(configuration, token);
            case Core.MigrationPlatformExport.GoogleVault:
                return new Google.DomainItems.GoogleVaultDomainItemsCollector(configuration, Core.PlatformType.Source,
                    token);
            case Core.MigrationPlatformExport.GoogleCloudStorage:
                return new Google.DomainItems.GoogleCloudStorageDomainItemsCollector(configuration,
                    Core.PlatformType.Source, token);
            case Core.MigrationPlatformExport.Azure:
                return new MigAzure.AzureDomainItemsCollector(configuration, Core.PlatformType.Source, token);
            case Core.MigrationPlatformExport.Amazon:
                return new MigAmazon.AmazonDomainItemsCollector(configuration, Core.PlatformType.Source, token);
            default:
                // Any export service without a case, including new enum values, is rejected here.
                throw new NotSupportedException();
        }
    }

    private Core.DomainItems.IDomainItemsCollector BuildImportDomainItemsCollector(Core.Configuration configuration,
        CancellationToken token) {
        switch (configuration.MigrationPlatformImport) {
            case Core.MigrationPlatformImport.Google:
                return new Google.DomainItems.GoogleDomainItemsCollector(configuration, Core.PlatformType.Destination,
                    token);
            case Core.MigrationPlatformImport.GoogleVault:
                return new Google.DomainItems.GoogleVaultDomainItemsCollector(configuration,
                    Core.PlatformType.Destination, token);
            case Core.MigrationPlatformImport.ExchangeOnlinePremium2007:
            case Core.MigrationPlatformImport.ExchangeOnline:
            case Core.MigrationPlatformImport.ExchangeDOType2007:
            case Core.MigrationPlatformImport.ExchangeOnline2016:
            case Core.MigrationPlatformImport.ExchangeOnlineLicenses2016:
            case Core.MigrationPlatformImport.ExchangeOnFlyUpload2016:
            case Core.MigrationPlatformImport.ExchangeOnline365Business:
                return new ExchangeWS.DomainItems.ExchangeDomainItemsCollector(configuration,
                    Core.PlatformType.Destination, token, _groupExporterHelperFactory, _powerShellExecuterFactory);
            case Core.MigrationPlatformImport.GoogleCloudStorage:
                return new Google.DomainItems.GoogleCloudStorageDomainItemsCollector(configuration,
                    Core.PlatformType.Destination, token);
            case Core.MigrationPlatformImport.Azure:
                return new MigAzure.AzureDomainItemsCollector(configuration, Core.PlatformType.Destination, token);
            // The import enum names Amazon storage S3, while the export enum calls it Amazon; both
            // map to the same collector.
            case Core.MigrationPlatformImport.S3:
                return new MigAmazon.AmazonDomainItemsCollector(configuration, Core.PlatformType.Destination, token);
            default:
                // Import services not listed, such as Dropbox or Box, are rejected here.
                throw new NotSupportedException();
        }
    }
}
