/*
 * Registers the AutoMapper maps that carry migration configuration between the settings page
 * models and the stored configuration objects, mostly as pairs running both ways. Most pairs rely
 * on AutoMapper's name matching and override only the members whose shape differs, such as
 * platform, provider and version choices or special-folder name lists. Folder lists go out through
 * ExtractPairValues and come back through BuildNameValuePairs against the same name list, so one
 * list governs both directions. The Oracle Communications server map instead post-processes the
 * address after mapping.
 */
using AutoMapper;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Domain.Extensions;
using System.Linq;

namespace PoweredBy.Web.App_Start
{
    public partial class WebMappingProfile : Profile
    {
        /// <summary>
        /// Partial method body that the other part of WebMappingProfile supplies; every CreateMap
        /// here is registered on this profile when it runs.
        /// </summary>
        partial void MapConfigurationModels()
        {
            // map BoxExportModel (the Box settings page's BoxExportSettingsModel and the stored
            // BoxExportSettings, which have no Options member)
            CreateMap<PoweredBy.Web.Models.Configuration.BoxExportSettingsModel, BoxExportSettings>();
            CreateMap<BoxExportSettings, PoweredBy.Web.Models.Configuration.BoxExportSettingsModel>();

            // map ExchangeExportNewModel
            CreateMap<ExchangeExportNewModel, ExchangeNewVersionExport>()
                .ForMember(dest => dest.MigrationPlatformExport, opt => opt.MapFrom(src => ToExportPlatform(src.SelectedExchangeVersion)));
            CreateMap<ExchangeNewVersionExport, ExchangeExportNewModel>()
                .ForMember(dest => dest.SelectedExchangeVersion, opt => opt.MapFrom(src => ExportToExchangeVersion(src.MigrationPlatformExport)));

            // map HostedExchangeExportModel
            CreateMap<HostedExchangeExportModel, HostedExchangeExport>()
                .ForMember(dest => dest.MigrationPlatformExport, opt => opt.MapFrom(src => ToDefaultExportPlatform(src.SelectedExchangeVersion)))
                .ForMember(dest => dest.SelectedPlatform, opt => opt.MapFrom(src => MapHostedExchangePlatform(src.SelectedPlatform)))
                .ForMember(dest => dest.SelectedProvider, opt => opt.MapFrom(src => GetProviderName(src.SelectedProvider)))
                .ForMember(dest => dest.AutoDiscoveryUrl, opt => opt.MapFrom(src => src.ExchangeUrl));

            CreateMap<HostedExchangeExport, HostedExchangeExportModel>()
                .ForMember(dest => dest.SelectedPlatform, opt => opt.MapFrom(src => CreatePlatform(src.SelectedPlatform)))
                .ForMember(dest => dest.SelectedProvider, opt => opt.MapFrom(src => CreateProvider(src.SelectedProvider)));

            // map ImapExportAdvancedModel
            // (the special folder list of this profile is exchangeFolderNames, read when the map runs)
            CreateMap<ImapExportAdvancedModel, ImapExportAdvanced>()
                .ForMember(dest => dest.SpecialFolderNames, opt => opt.MapFrom(src => ExtractPairValues(src.SpecialFolderNames, exchangeFolderNames)));

            // Builds the page's name/value pairs from the stored names with the same
            // exchangeFolderNames list used when saving.
            CreateMap<ImapExportAdvanced, ImapExportAdvancedModel>()
                .ForMember(dest => dest.SpecialFolderNames, opt => opt.MapFrom(src => BuildNameValuePairs(src.SpecialFolderNames, exchangeFolderNames)));

            // map GoogleVaultSettingsExportAdvancedModel
            CreateMap<GoogleVaultSettingsExportAdvancedModel, GoogleVaultSettingsExportAdvanced>()
                .ForMember(dest => dest.GoogleVaultSpecialFolderNames, opt => opt.MapFrom(src => ExtractPairValues(src.GoogleVaultSpecialFolderNames, alternateFolderNames)));

            CreateMap<GoogleVaultSettingsExportAdvanced, GoogleVaultSettingsExportAdvancedModel>()
                .ForMember(dest => dest.GoogleVaultSpecialFolderNames, opt => opt.MapFrom(src => BuildNameValuePairs(src.GoogleVaultSpecialFolderNames, alternateFolderNames)));

            // map OracleCommunicationsExportAdvancedModel
            CreateMap<OracleCommunicationsExportAdvancedModel, OracleCommunicationsExportAdvanced>()
                .ForMember(dest => dest.SpecialFolderNames, opt => opt.MapFrom(src => ExtractPairValues(src.SpecialFolderNames, exchangeFolderNames)));

            CreateMap<OracleCommunicationsExportAdvanced, OracleCommunicationsExportAdvancedModel>()
                .ForMember(dest => dest.SpecialFolderNames, opt => opt.MapFrom(src => BuildNameValuePairs(src.SpecialFolderNames, exchangeFolderNames)));

            // map OracleCommunicationsExportModel
            CreateMap<OracleCommunicationsExportModel, OracleCommunicationsExport>()
                .AfterMap((src, dest) =>
                {
                    // AfterMap runs after name-based mapping, so these assignments overwrite
                    // whatever was mapped by convention.
                    dest.Port = src.Port;
                    // An address the helper accepts as an IP is kept whole, skipping the colon
                    // split below.
                    if (PoweredBy.Common.Helpers.IsValueIpAddress(src.ServerAddress))
                    {
                        dest.ServerAddress = src.ServerAddress;
                        return;
                    }

                    // On a null or empty address, ServerAddress keeps whatever the name-based
                    // mapping assigned.
                    if (!string.IsNullOrEmpty(src.ServerAddress))
                    {
                        // strip off any port info
                        string[] parts = src.ServerAddress.Split(new char[] { ':' });
                        // Split always yields at least one element, so First never throws;
                        // "host:993" becomes "host".
                        dest.ServerAddress = parts.First().ToString();
                    }
                });
        }
    }
}
