using System.Linq;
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
        /// configuration (AutoMapperConfigurationEx, AutoMapper 4) for the pages that are built;
        /// the IMAP advanced, Google Vault advanced, Exchange export, hosted Exchange and Box maps
        /// are in MapConfigurationModels.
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
        }
    }
}
