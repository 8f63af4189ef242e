using System;
using System.Linq;
using System.Linq.Expressions;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using BoxExportAdvancedSettingsModel = PoweredBy.Web.Models.Configuration.BoxExportAdvancedSettingsModel;
using DropBoxImportSettingsModel = PoweredBy.Web.Models.Configuration.DropBoxImportSettingsModel;
using DropBoxImportAdvancedSettingsModel = PoweredBy.Web.Models.Configuration.DropBoxImportAdvancedSettingsModel;
using DropBoxExportSettingsModel = PoweredBy.Web.Models.Configuration.DropBoxExportSettingsModel;
using DropBoxExportAdvancedSettingsModel = PoweredBy.Web.Models.Configuration.DropBoxExportAdvancedSettingsModel;

namespace PoweredBy.Web.App_Start
{
    public partial class WebMappingProfile
    {
        /// <summary>
        /// The platform settings pages (StandardConfigController) map their page model to the stored
        /// settings and back through the web's mapper. These are the maps of the old static
        /// configuration (AutoMapperConfigurationEx, AutoMapper 4) for the pages that are built,
        /// then same-named maps for the pages that it never mapped; the IMAP advanced, Google Vault
        /// advanced, Exchange export, hosted Exchange and Box maps are in MapConfigurationModels.
        /// </summary>
        partial void MapSettingsModels()
        {
            CreateMap<GoogleAppsImportModel, GoogleAppsImport>().ReverseMap();
            CreateMap<GoogleAppsImportAdvancedModel, GoogleAppsImportAdvanced>().ReverseMap();

            CreateMap<LotusNotesSettingsExportAdvancedModel, LotusNotesSettingsExportAdvanced>();
            CreateMap<LotusNotesSettingsExportAdvanced, LotusNotesSettingsExportAdvancedModel>();
            CreateMap<LotusNotesSettingsExportModel, LotusNotesSettingsExport>();
            CreateMap<LotusNotesSettingsExport, LotusNotesSettingsExportModel>();

            CreateMap<DropBoxImportSettingsModel, DropBoxImportSettings>().ReverseMap();
            CreateMap<DropBoxImportAdvancedSettingsModel, DropBoxImportAdvancedSettings>().ReverseMap();

            CreateMap<GoogleAppsExportModel, GoogleAppsExport>().ReverseMap();
            CreateMap<GoogleAppsExportAdvancedModel, GoogleAppsExportAdvanced>().ReverseMap();

            CreateMap<FileSystemExportModel, FileSystemExport>().ReverseMap();
            CreateMap<FileSystemExportAdvancedModel, FileSystemExportAdvanced>().ReverseMap();

            // The port is taken as given; an IP address is kept whole, a host name loses any
            // ":port" typed into the address field.
            CreateMap<ImapExportModel, ImapExport>()
                .AfterMap((executionModel, executionObject) =>
                {
                    executionObject.Port = executionModel.Port;
                    if (PoweredBy.Common.Helpers.IsValueIpAddress(executionModel.ServerAddress))
                    {
                        executionObject.ServerAddress = executionModel.ServerAddress;
                        return;
                    }

                    if (!string.IsNullOrEmpty(executionModel.ServerAddress))
                    {
                        var res = executionModel.ServerAddress.Split(':');
                        executionObject.ServerAddress = res.First().ToString();
                    }
                });
            CreateMap<ImapExport, ImapExportModel>();

            CreateMap<OfficeExportModel, OfficeExport>();
            CreateMap<OfficeExport, OfficeExportModel>();
            CreateMap<OfficeExportAdvanced, OfficeExportAdvancedModel>();
            CreateMap<OfficeExportAdvancedModel, OfficeExportAdvanced>();

            CreateMap<GoogleVaultSettingsExport, GoogleVaultSettingsExportModel>().ReverseMap();

            CreateMap<OfficeImportModel, OfficeImport>();
            CreateMap<OfficeImport, OfficeImportModel>();
            CreateMap<OfficeImportAdvanced, OfficeImportAdvancedModel>();
            CreateMap<OfficeImportAdvancedModel, OfficeImportAdvanced>();

            // The EWS address of the hosted page is the stored DirectEwsUrl (ConnectionEntryMappings).
            CreateMap<HostedExchangeExportAdvancedModel, ExchangeNewVersionExportAdvanced>()
                .ForMember(destination => destination.DirectEwsUrl, ConnectionEntryMappings.Instance.MapAdvancedExchangeEwsUrl);
            CreateMap<ExchangeNewVersionExportAdvanced, HostedExchangeExportAdvancedModel>()
                .ForMember(destination => destination.DirectExchangeEwsUrl, ConnectionEntryMappings.Instance.MapAdvancedDirectEwsUrl);

            CreateMap<ExchangeExportAdvancedNewModel, ExchangeNewVersionExportAdvanced>()
                .ReverseMap();
            // The selected Exchange version and the stored import platform stand for each other.
            CreateMap<ExchangeImportModel, ExchangeNewVersionImport>()
                .ForMember(destination => destination.MigrationPlatformImport, ConnectionEntryMappings.Instance.MapSelectedExchangeVersionToPlatform);
            CreateMap<ExchangeNewVersionImport, ExchangeImportModel>()
                .ForMember(destination => destination.SelectedExchangeVersion, ConnectionEntryMappings.Instance.MapPlatformImportToExchangeVersion);

            CreateMap<ExchangeImportAdvancedModel, ExchangeNewVersionImportAdvanced>()
                .ReverseMap();
            CreateMap<GeneralMigrationModel, GeneralMigration>()
                .ReverseMap();
            CreateMap<GeneralMigrationAdvancedModel, GeneralMigrationAdvanced>().ReverseMap();

            CreateMap<DropBoxExportSettingsModel, DropBoxExportSettings>().ReverseMap();
            CreateMap<DropBoxExportAdvancedSettingsModel, DropBoxExportAdvancedSettings>().ReverseMap();
            CreateMap<BoxExportAdvancedSettingsModel, BoxExportAdvancedSettings>().ReverseMap();

            CreateMap<SharePointExportModel, SharePointExport>().ReverseMap();
            CreateMap<SharePointExportAdvancedModel, SharePointExportAdvanced>().ReverseMap();

            // The stored platform follows the chosen GroupWise version (as the GroupWise connection
            // page sets it); the version is not read back from the stored settings.
            CreateMap<GroupWiseSettingsModel, GroupWiseSettings>()
                .ForMember(destination => destination.MigrationPlatformExport, expression => expression.MapFrom(model => ToGroupWisePlatform(model.GroupWiseVersion)))
                .ReverseMap()
                .ForMember(destination => destination.GroupWiseVersion, expression => expression.Ignore());
            CreateMap<GroupWiseSettingsAdvancedModel, GroupWiseSettingsAdvanced>().ReverseMap();

            // The page shows the server as one address (scheme, host, port), stored in three fields;
            // a save reads the host's format from a hidden string (FormatUriParts).
            CreateMap<ScalixSettingsExport, ScalixSettingsExportModel>()
                .ForMember(destination => destination.ServerAddress, ConnectionEntryMappings.Instance.ApplyScalixConnectionString);
            CreateMap<ScalixSettingsExportModel, ScalixSettingsExport>()
                .AfterMap(ConnectionEntryMappings.Instance.ParseScalixConnectionString);
            CreateMap<ScalixSettingsExportAdvancedModel, ScalixSettingsExportAdvanced>().ReverseMap();

            // The three consumer sources share one page; their credentials pass through none of
            // these maps.
            MapConsumerPlatform<ConsumerGmailExport, ConsumerGmailExportAdvanced>(x => x.ConsumerGmailName, x => x.ConsumerGmailPassword);
            MapConsumerPlatform<ConsumerOutlookExport, ConsumerOutlookExportAdvanced>(x => x.ConsumerOutlookName, x => x.ConsumerOutlookPassword);
            MapConsumerPlatform<ConsumerYahooExport, ConsumerYahooExportAdvanced>(x => x.ConsumerYahooName, x => x.ConsumerYahooPassword);

            CreateMap<ZimbraSettingsExportModel, ZimbraSettingsExport>().ReverseMap();
            CreateMap<ZimbraSettingsExportAdvancedModel, ZimbraSettingsExportAdvanced>().ReverseMap();

            // The special folder names are left out: their name/value pairs are keyed by the
            // profile's folder-name lists, which are hidden strings (see WebMappingProfile.cs).
            CreateMap<PstExportSettingsModel, PstExportSettings>()
                .ForMember(destination => destination.PstSpecialFolderNames, expression => expression.Ignore())
                .ReverseMap()
                .ForMember(destination => destination.PstSpecialFolderNames, expression => expression.Ignore());
            CreateMap<PstExportAdvancedSettingsModel, PstExportAdvancedSettings>().ReverseMap();
            CreateMap<MailArchiveExportSettingsModel, MailArchiveExportSettings>()
                .ForMember(destination => destination.SpecialFolderNames, expression => expression.Ignore())
                .ReverseMap()
                .ForMember(destination => destination.SpecialFolderNames, expression => expression.Ignore());
            CreateMap<MailArchiveExportAdvancedSettingsModel, MailArchiveExportAdvancedSettings>().ReverseMap();

            // Pages that no older configuration mapped: page model and stored settings share their
            // member names.
            CreateMap<AmazonStorageExportModel, AmazonStorageExport>().ReverseMap();
            CreateMap<AmazonStorageExportAdvancedModel, AmazonStorageExportAdvanced>().ReverseMap();
            CreateMap<AmazonStorageImportModel, AmazonStorageImport>().ReverseMap();
            CreateMap<AmazonStorageImportAdvancedModel, AmazonStorageImportAdvanced>().ReverseMap();
            CreateMap<AzureStorageExportModel, AzureStorageExport>().ReverseMap();
            CreateMap<AzureStorageExportAdvancedModel, AzureStorageExportAdvanced>().ReverseMap();
            CreateMap<AzureStorageImportModel, AzureStorageImport>().ReverseMap();
            CreateMap<AzureStorageImportAdvancedModel, AzureStorageImportAdvanced>().ReverseMap();
            CreateMap<GoogleCloudStorageExportModel, GoogleCloudStorageExport>().ReverseMap();
            CreateMap<GoogleCloudStorageExportAdvancedModel, GoogleCloudStorageExportAdvanced>().ReverseMap();
            CreateMap<GoogleCloudStorageImportModel, GoogleCloudStorageImport>().ReverseMap();
            CreateMap<GoogleCloudStorageImportAdvancedModel, GoogleCloudStorageImportAdvanced>().ReverseMap();
            CreateMap<GoogleTakeoutExportModel, GoogleTakeoutExport>().ReverseMap();
            CreateMap<GoogleTakeoutExportAdvancedSettingsModel, GoogleTakeoutExportAdvancedSettings>().ReverseMap();
            CreateMap<OracleCommunicationsExport, OracleCommunicationsExportModel>();
            // A Vault import is stored as the Google Vault import platform. Its advanced page has no
            // map: the stored GoogleVaultImportAdvanced holds every Google import setting, and the
            // page's five would reset the others on each save.
            CreateMap<GoogleVaultImportModel, GoogleVaultSettingsImport>()
                .ForMember(destination => destination.MigrationPlatform, ConnectionEntryMappings.Instance.ApplyGoogleVaultImportPlatform)
                .ReverseMap();
        }

        private void MapConsumerPlatform<TExport, TExportAdvanced>(Expression<Func<TExport, string>> name, Expression<Func<TExport, string>> password)
        {
            CreateMap<TExport, ConsumerPlatformExportModel>()
                .ForMember(x => x.ConsumerName, m => m.Ignore())
                .ForMember(x => x.ConsumerPassword, m => m.Ignore());
            CreateMap<ConsumerPlatformExportModel, TExport>()
                .ForMember(name, m => m.Ignore())
                .ForMember(password, m => m.Ignore());
            CreateMap<TExportAdvanced, ConsumerPlatformExportAdvancedModel>().ReverseMap();
        }

        private static mireza.Migration.Core.MigrationPlatformExport ToGroupWisePlatform(PoweredBy.Domain.Common.GroupWiseVersion version) => version switch
        {
            PoweredBy.Domain.Common.GroupWiseVersion.GroupWise656 => mireza.Migration.Core.MigrationPlatformExport.GroupWise65,
            PoweredBy.Domain.Common.GroupWiseVersion.GroupWise70 => mireza.Migration.Core.MigrationPlatformExport.GroupWise70,
            PoweredBy.Domain.Common.GroupWiseVersion.GroupWise80 => mireza.Migration.Core.MigrationPlatformExport.GroupWise80,
            PoweredBy.Domain.Common.GroupWiseVersion.GroupWise2014 => mireza.Migration.Core.MigrationPlatformExport.GroupWise2014,
            _ => mireza.Migration.Core.MigrationPlatformExport.GroupWise
        };
    }
}
