/*
 * Registers AutoMapper type maps through the static Mapper API between the web layer's view models
 * and the domain, data-access and configuration objects. These cover the settings of each
 * migration source and destination, as well as users, statistics, audit, archive, notification and
 * script records. Configure must run before any Mapper.Map call that relies on these maps, because
 * they live in the shared global configuration. Most pairs map by matching property names, and
 * ReverseMap registers the opposite direction. Where names or shapes differ, ForMember supplies
 * lambdas, resolver classes, always-false conditions or ignores, and some pairs hand the whole
 * conversion to helpers of this class such as TranslateType and MapUserStatisticsViewModel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using AutoMapper;
using CloudConfig.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.DomainStatistics;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Models.Statistics;
using PoweredBy.ResultsProvider;
using PoweredBy.Web.ExchangeVersions;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Admin;
using PoweredBy.Web.Models.Archive;
using PoweredBy.Web.Models.Configuration;
using PoweredBy.Web.Models.DomainStatistics;
using PoweredBy.Web.Models.Projects;
using PoweredBy.Web.Models.Statistics;
using PoweredBy.Web.Models.Users;
using PoweredBy.Common.Models;

namespace PoweredBy.Web.App_Start
{
    public partial class AutoMapperConfiguration
    {
        /// <summary>
        /// Each call adds to the static Mapper configuration, so calling this more than once
        /// registers the same pairs again; run it once at start-up, before any mapping that relies
        /// on these maps.
        /// </summary>
        public static void Configure()
        {
            // Settings to model copies members by name; the next statement declares the
            // model-to-settings direction with its own member rules.
            Mapper.CreateMap<GroupWiseSettings, GroupWiseSettingsModel>();
            // ResolveUsing(model => model) hands the whole source model to
            // MigrationPlatformExport, so AutoMapper fills that member from the model's own
            // properties rather than from a same-named property. The ReverseMap then declares
            // settings-to-model again, this time leaving GroupWiseVersion on the model untouched.
            Mapper.CreateMap<GroupWiseSettingsModel, GroupWiseSettings>()
                .ForMember(destination => destination.MigrationPlatformExport, expression => expression.ResolveUsing(model => model))
                .ReverseMap()
                .ForMember(destination => destination.GroupWiseVersion, expression => expression.Ignore());
            Mapper.CreateMap<GroupWiseSettingsAdvancedModel, GroupWiseSettingsAdvanced>();
            Mapper.CreateMap<GroupWiseSettingsAdvanced, GroupWiseSettingsAdvancedModel>();

            // Both the vault import model and the apps import model map to GoogleAppsImport, so
            // after ReverseMap a GoogleAppsImport can be mapped back to either model type.
            Mapper.CreateMap<GoogleVaultImportModel, GoogleAppsImport>().ReverseMap();
            Mapper.CreateMap<GoogleAppsImportModel, GoogleAppsImport>().ReverseMap();
            Mapper.CreateMap<GoogleAppsImportAdvancedModel, GoogleAppsImportAdvanced>().ReverseMap();

            Mapper.CreateMap<LotusNotesSettingsExportAdvancedModel, LotusNotesSettingsExportAdvanced>();
            Mapper.CreateMap<LotusNotesSettingsExportAdvanced, LotusNotesSettingsExportAdvancedModel>();
            Mapper.CreateMap<LotusNotesSettingsExportModel, LotusNotesSettingsExport>();
            Mapper.CreateMap<LotusNotesSettingsExport, LotusNotesSettingsExportModel>();

            Mapper.CreateMap<DropBoxImportSettingsModel, DropBoxImportSettings>().ReverseMap();
            Mapper.CreateMap<DropBoxImportAdvancedSettingsModel, DropBoxImportAdvancedSettings>().ReverseMap();

            // The model's ServerAddress is produced by ServerAddressPortResolver from the whole
            // export object instead of being copied by name.
            Mapper.CreateMap<ScalixSettingsExport, ScalixSettingsExportModel>()
                .ForMember(destination => destination.ServerAddress, expression => expression.ResolveUsing(new ServerAddressPortResolver()));
            // After the name-based copy, SetPortAfterMap receives the model's ServerAddress and
            // Port together with the target object, so whatever it sets overrides the values
            // copied just before.
            Mapper.CreateMap<ScalixSettingsExportModel, ScalixSettingsExport>()
                .AfterMap((executionModel, executionObject) => SetPortAfterMap(executionModel.ServerAddress, executionModel.Port, executionObject));

            Mapper.CreateMap<ScalixSettingsExportAdvanced, ScalixSettingsExportAdvancedModel>();
            Mapper.CreateMap<ScalixSettingsExportAdvancedModel, ScalixSettingsExportAdvanced>();

            Mapper.CreateMap<GoogleAppsExportModel, GoogleAppsExport>().ReverseMap();
            Mapper.CreateMap<GoogleAppsExportAdvancedModel, GoogleAppsExportAdvanced>().ReverseMap();

            Mapper.CreateMap<GoogleVaultImportAdvancedModel, GoogleImportAdvanced>().ReverseMap();


            Mapper.CreateMap<FileSystemExportModel, FileSystemExport>().ReverseMap();
            Mapper.CreateMap<FileSystemExportAdvancedModel, FileSystemExportAdvanced>().ReverseMap();

            // The IMAP AfterMap runs after the by-name copy and rewrites Port and ServerAddress on
            // the export object.
            Mapper.CreateMap<ImapExportModel, ImapExport>()
                .AfterMap((executionModel, executionObject) =>
                {
                    // Port is always taken from the model, whichever address branch follows.
                    executionObject.Port = executionModel.Port;
                    // The IP check runs first, so an address that Helpers.IsValueIpAddress accepts
                    // is kept whole and never cut at a colon.
                    if (Helpers.IsValueIpAddress(executionModel.ServerAddress))
                    {
                        executionObject.ServerAddress = executionModel.ServerAddress;
                        return;
                    }

                    // For a non-IP address, only the text before the first colon is kept; for
                    // example "host:993" becomes "host". A null or empty address skips this branch
                    // and leaves the value set by the by-name copy.
                    if (!string.IsNullOrEmpty(executionModel.ServerAddress))
                    {
                        var res = executionModel.ServerAddress.Split(':');
                        executionObject.ServerAddress = res.First().ToString();
                    }
                });

            Mapper.CreateMap<ImapExport, ImapExportModel>();

            // In both directions SpecialFolderNames is resolved from the whole source object, so
            // that member is built from the other object's properties rather than copied by name.
            Mapper.CreateMap<ImapExportAdvancedModel, ImapExportAdvanced>()
                .ForMember(destination => destination.SpecialFolderNames, expression => expression.ResolveUsing(model => model));
            Mapper.CreateMap<ImapExportAdvanced, ImapExportAdvancedModel>()
                .ForMember(destination => destination.SpecialFolderNames, expression => expression.ResolveUsing(model => model));

            // ConsumerName and ConsumerPassword on the shared consumer model are not filled from a
            // Gmail export. The reverse map likewise ignores the Gmail-specific name and password,
            // so these maps carry no credentials in either direction.
            Mapper.CreateMap<ConsumerGmailExport, ConsumerPlatformExportModel>()
                .ForMember(x => x.ConsumerName, m => m.Ignore())
                .ForMember(x => x.ConsumerPassword, m => m.Ignore());

            Mapper.CreateMap<ConsumerPlatformExportModel, ConsumerGmailExport>()
                .ForMember(x => x.ConsumerGmailName, m => m.Ignore())
                .ForMember(x => x.ConsumerGmailPassword, m => m.Ignore());

            // The advanced Gmail settings map by name in both directions.
            Mapper.CreateMap<ConsumerGmailExportAdvanced, ConsumerPlatformExportAdvancedModel>();
            Mapper.CreateMap<ConsumerPlatformExportAdvancedModel, ConsumerGmailExportAdvanced>();

            // Same rule as Gmail: the Outlook name and password are ignored in both directions.
            Mapper.CreateMap<ConsumerOutlookExport, ConsumerPlatformExportModel>()
                .ForMember(x => x.ConsumerName, m => m.Ignore())
                .ForMember(x => x.ConsumerPassword, m => m.Ignore());

            Mapper.CreateMap<ConsumerPlatformExportModel, ConsumerOutlookExport>()
                .ForMember(x => x.ConsumerOutlookName, m => m.Ignore())
                .ForMember(x => x.ConsumerOutlookPassword, m => m.Ignore());

            // The advanced Outlook settings map by name in both directions.
            Mapper.CreateMap<ConsumerOutlookExportAdvanced, ConsumerPlatformExportAdvancedModel>();
            Mapper.CreateMap<ConsumerPlatformExportAdvancedModel, ConsumerOutlookExportAdvanced>();


            // Same rule again for Yahoo: neither the shared credentials nor the Yahoo-specific
            // ones are mapped.
            Mapper.CreateMap<ConsumerYahooExport, ConsumerPlatformExportModel>()
                .ForMember(x => x.ConsumerName, m => m.Ignore())
                .ForMember(x => x.ConsumerPassword, m => m.Ignore());

            Mapper.CreateMap<ConsumerPlatformExportModel, ConsumerYahooExport>()
                .ForMember(x => x.ConsumerYahooName, m => m.Ignore())
                .ForMember(x => x.ConsumerYahooPassword, m => m.Ignore());

            // The advanced Yahoo settings map by name in both directions.
            Mapper.CreateMap<ConsumerYahooExportAdvanced, ConsumerPlatformExportAdvancedModel>();
            Mapper.CreateMap<ConsumerPlatformExportAdvancedModel, ConsumerYahooExportAdvanced>();

            Mapper.CreateMap<ZimbraSettingsExport, ZimbraSettingsExportModel>();
            Mapper.CreateMap<ZimbraSettingsExportModel, ZimbraSettingsExport>();

            Mapper.CreateMap<ZimbraSettingsExportAdvanced, ZimbraSettingsExportAdvancedModel>();
            Mapper.CreateMap<ZimbraSettingsExportAdvancedModel, ZimbraSettingsExportAdvanced>();

            Mapper.CreateMap<OfficeExportModel, OfficeExport>();
            Mapper.CreateMap<OfficeExport, OfficeExportModel>();

            Mapper.CreateMap<OfficeExportAdvanced, OfficeExportAdvancedModel>();
            Mapper.CreateMap<OfficeExportAdvancedModel, OfficeExportAdvanced>();

            // The model keeps special folder names as one string joined by the ":pbsep:" marker,
            // while the settings object holds them as an array.
            Mapper.CreateMap<GoogleVaultSettingsExport, GoogleVaultSettingsExportModel>().ReverseMap();
            // The forward rule splits the string with StringSplitOptions.None. For example
            // "Inbox:pbsep:Sent" gives ["Inbox","Sent"], and "A:pbsep::pbsep:B" gives three
            // entries with an empty middle one. A null or empty string becomes a null array. The
            // reverse rule joins the array with the same marker and treats a null array as empty,
            // producing "", so null survives a round trip back to null.
            Mapper.CreateMap<GoogleVaultSettingsExportAdvancedModel, GoogleVaultSettingsExportAdvanced>()
                .ForMember(dest => dest.GoogleVaultSpecialFolderNames, opt => opt.MapFrom(
                    src => !string.IsNullOrEmpty(src.GoogleVaultSpecialFolderNames)
                        ? src.GoogleVaultSpecialFolderNames.Split(new string[] { ":pbsep:" }, System.StringSplitOptions.None)
                        : null
                        )
                ).ReverseMap()
                .ForMember(dest => dest.GoogleVaultSpecialFolderNames, opt => opt.MapFrom(
                        src => string.Join(":pbsep:", src.GoogleVaultSpecialFolderNames != null
                            ? src.GoogleVaultSpecialFolderNames : new string[] { })
                    )
                );

            // Office import settings map by name, with a separate map for each direction.
            Mapper.CreateMap<OfficeImportModel, OfficeImport>();
            Mapper.CreateMap<OfficeImport, OfficeImportModel>();

            Mapper.CreateMap<OfficeImportAdvanced, OfficeImportAdvancedModel>();
            Mapper.CreateMap<OfficeImportAdvancedModel, OfficeImportAdvanced>();

            // MigrationPlatformExport is built from the selected version through
            // GetExchangeVersionExportSettings. Going back, SelectedExchangeVersion is read from
            // MigrationPlatformExport.ExchangeVersion, so the reverse map expects
            // MigrationPlatformExport to be set on the source.
            Mapper.CreateMap<ExchangeExportNewModel, ExchangeNewVersionExport>()
                .ForMember(destination => destination.MigrationPlatformExport, expression => expression.ResolveUsing(model => model.SelectedExchangeVersion.GetExchangeVersionExportSettings()))
                .ReverseMap()
                .ForMember(destination => destination.SelectedExchangeVersion, expression => expression.ResolveUsing(model => model.MigrationPlatformExport.ExchangeVersion));

            // For hosted Exchange, the platform settings come from the selected provider, and
            // SelectedPlatform and SelectedProvider are produced by a resolver and by
            // GetHostedProvider. The always-false condition means AutoDiscoveryUrl is never
            // written by this map and keeps the value already on the destination. The reverse
            // direction rebuilds provider, platform and ExchangeUrl through three resolver
            // classes.
            Mapper.CreateMap<HostedExchangeExportModel, HostedExchangeExport>()
                .ForMember(destination => destination.MigrationPlatformExport, expression => expression.ResolveUsing(model => model.SelectedProvider.GetHostedExchangeVersionSettings()))
                .ForMember(destination => destination.SelectedPlatform, expression => expression.ResolveUsing(new HostedMigrationTypePlatformResolver()))
                .ForMember(destination => destination.SelectedProvider, expression => expression.ResolveUsing(model => GetHostedProvider(model.SelectedProvider)))
                .ForMember(destination => destination.AutoDiscoveryUrl, expression => expression.Condition(source => false))
                .ReverseMap()
                .ForMember(destination => destination.SelectedProvider, expression => expression.ResolveUsing(new HostedMigrationTypeProviderResolver()))
                .ForMember(destination => destination.SelectedPlatform, expression => expression.ResolveUsing(new HostedMigrationTypePlatformTypeModelResolver()))
                .ForMember(destination => destination.ExchangeUrl, expression => expression.ResolveUsing(new HostedMigrationTypeProviderUrlTypeModelResolver()));

            // The always-false conditions stop DirectEwsUrl from being written going forward and
            // DirectExchangeEwsUrl from being written going back, so the direct EWS URL is never
            // carried across by this pair.
            Mapper.CreateMap<HostedExchangeExportAdvancedModel, ExchangeNewVersionExportAdvanced>()
                .ForMember(destination => destination.DirectEwsUrl, expression => expression.Condition(source => false))
                .ReverseMap()
                .ForMember(destination => destination.DirectExchangeEwsUrl, expression => expression.Condition(source => false));

            // ExchangeNewVersionExportAdvanced is also the target of the hosted advanced model, so
            // it can be mapped back to either model type.
            Mapper.CreateMap<ExchangeExportAdvancedNewModel, ExchangeNewVersionExportAdvanced>()
                .ReverseMap();
            // The import side mirrors the export one: MigrationPlatformImport comes from
            // GetExchangeVersionImportSettings applied to the selected version, and the reverse
            // map reads the version from MigrationPlatformImport.ExchangeVersion.
            Mapper.CreateMap<ExchangeImportModel, ExchangeNewVersionImport>()
                .ForMember(destination => destination.MigrationPlatformImport, expression => expression.ResolveUsing(model => GetExchangeVersionImportSettings(model.SelectedExchangeVersion)))
                .ReverseMap()
                .ForMember(destination => destination.SelectedExchangeVersion, expression => expression.ResolveUsing(model => model.MigrationPlatformImport.ExchangeVersion));

            Mapper.CreateMap<ExchangeImportAdvancedModel, ExchangeNewVersionImportAdvanced>()
                .ReverseMap();
            Mapper.CreateMap<GeneralMigrationModel, GeneralMigration>()
                .ReverseMap();

            // The license model and the domain LicenseInfo map by name in both directions.
            Mapper.CreateMap<LicenseInfoModel, PoweredBy.Domain.License.LicenseInfo>().ReverseMap();

            Mapper.CreateMap<GeneralMigrationAdvancedModel, GeneralMigrationAdvanced>().ReverseMap();

            // ExportType and ImportType become their Name with every "Export" or "Import" removed.
            // For example, a name "ImapExport" becomes "Imap", and a name containing the word
            // twice loses both copies. Id comes from NodeId and IsPriority from Priority. The
            // remaining members are listed explicitly even though their names match. A null
            // ExportType or ImportType makes the mapping fail.
            Mapper.CreateMap<UserConfiguration, UserModel>()
                .ForMember(d => d.ExportType,
                    e => e.ResolveUsing(src => src.ExportType.Name.Replace("Export", string.Empty)))
                .ForMember(d => d.ImportType,
                    e => e.ResolveUsing(src => src.ImportType.Name.Replace("Import", string.Empty)))
                .ForMember(d => d.Name, e => e.ResolveUsing(src => src.Name))
                .ForMember(d => d.Description, e => e.ResolveUsing(src => src.Description))
                .ForMember(d => d.Drive, e => e.ResolveUsing(src => src.Drive))
                .ForMember(d => d.Mail, e => e.ResolveUsing(src => src.Mail))
                .ForMember(d => d.Contacts, e => e.ResolveUsing(src => src.Contacts))
                .ForMember(d => d.Tasks, e => e.ResolveUsing(src => src.Tasks))
                .ForMember(d => d.Calendar, e => e.ResolveUsing(src => src.Calendar))
                .ForMember(d => d.Sites, e => e.ResolveUsing(src => src.Sites))
                .ForMember(d => d.Channels, e => e.ResolveUsing(src => src.Channels))
                .ForMember(d => d.Id, e => e.ResolveUsing(src => src.NodeId))
                .ForMember(d => d.Migrate, e => e.ResolveUsing(src => src.Migrate))
                .ForMember(d => d.IsPriority, e => e.ResolveUsing(src => src.Priority));

            // Statistic responses map to their view model by name.
            Mapper.CreateMap<StatisticResponseData, StatisticsViewModel>();

            // TotalStatistics is the source for several targets: this view model,
            // TotalStatisticsData, and TotalStatisticEntry further down.
            Mapper.CreateMap<TotalStatistics, TotalStatisticsViewModel>();
            Mapper.CreateMap<TotalStatistics, TotalStatisticsData>();

            // IsViewed is computed from whether a source entry exists, not copied from a stored
            // flag.
            Mapper.CreateMap<UserViewedPageEntry, ViewedPage>()
                .ForMember(
                    e => e.IsViewed,
                    e => e.ResolveUsing(source => source != null)
                );

            // ConvertUsing hands the whole conversion to TranslateType, so no per-member rule
            // applies to this pair or the next.
            Mapper.CreateMap<MigrationItem, UserModel>()
                .ConvertUsing(TranslateType<UserModel>);

            // The preview model goes through the same TranslateType conversion, instantiated for
            // UserPreviewModel.
            Mapper.CreateMap<MigrationItem, UserPreviewModel>().ConvertUsing(TranslateType<UserPreviewModel>);

            // Type names are reduced the same way as in the UserModel map. IdField and Id on the
            // MigrationItem are left unset, and NodeId is excluded from source-member validation.
            // ReverseMap then registers MigrationItem to UserConfiguration, where Id is likewise
            // excluded from validation.
            Mapper.CreateMap<UserConfiguration, MigrationItem>()
                .ForMember(d => d.IdField, e => e.Ignore())
                .ForMember(d => d.Name, e => e.ResolveUsing(src => src.Name))
                .ForMember(d => d.Description, e => e.ResolveUsing(src => src.Description))
                .ForMember(d => d.Migrate, e => e.ResolveUsing(src => src.Migrate))
                .ForMember(d => d.Priority, e => e.ResolveUsing(src => src.Priority))
                .ForMember(d => d.Mail, e => e.ResolveUsing(src => src.Mail))
                .ForMember(d => d.Contacts, e => e.ResolveUsing(src => src.Contacts))
                .ForMember(d => d.Tasks, e => e.ResolveUsing(src => src.Tasks))
                .ForMember(d => d.Calendar, e => e.ResolveUsing(src => src.Calendar))
                .ForMember(d => d.Sites, e => e.ResolveUsing(src => src.Sites))
                .ForMember(d => d.Drive, e => e.ResolveUsing(src => src.Drive))
                .ForMember(d => d.Notes, e => e.ResolveUsing(src => src.Notes))
                .ForMember(d => d.Channels, e => e.ResolveUsing(src => src.Channels))
                .ForMember(d => d.ExportType, e => e.ResolveUsing(src => src.ExportType.Name.Replace("Export", string.Empty)))
                .ForMember(d => d.ImportType, e => e.ResolveUsing(src => src.ImportType.Name.Replace("Import", string.Empty)))
                .ForMember(d => d.Id, m => m.Ignore())
                .ForSourceMember(d => d.NodeId, e => e.Ignore())
                .ReverseMap()
                .ForSourceMember(x => x.Id, e => e.Ignore());

            // Configuration entries and project models map by name in both directions.
            Mapper.CreateMap<ConfigurationEntry, ProjectModel>()
                .ReverseMap();

            Mapper.CreateMap<TotalStatistics, TotalStatisticEntry>();
            // Statistic entries, live and archived, convert to each other and to
            // TotalStatisticsData by name in both directions.
            Mapper.CreateMap<TotalStatisticEntry, TotalStatisticsData>()
                .ReverseMap();
            Mapper.CreateMap<TotalStatisticArchiveEntry, TotalStatisticEntry>()
                .ReverseMap();

            // Details, Reason and UserId on the result stay unset. The entry's UserId goes to
            // InternalUserId instead, while Id and DetailedType are resolved explicitly.
            Mapper.CreateMap<ItemResultEntry, MigrationResultData>()
                .ForMember(d => d.Details, s => s.Ignore())
                .ForMember(d => d.Reason, s => s.Ignore())
                .ForMember(d => d.DetailedType, s => s.ResolveUsing(x => x.DetailedType))
                .ForMember(d => d.UserId, s => s.Ignore())
                .ForMember(d => d.InternalUserId, s => s.ResolveUsing(x => x.UserId))
                .ForMember(d => d.Id, s => s.ResolveUsing(x => x.Id))
                .ReverseMap();

            // Both live and archived user statistic entries are converted wholesale by
            // MapUserStatisticsViewModel instead of member matching.
            Mapper.CreateMap<UserStatisticEntry, UserStatisticData>().ConvertUsing(MapUserStatisticsViewModel);
            Mapper.CreateMap<UserStatisticArchiveEntry, UserStatisticData>().ConvertUsing(MapUserStatisticsViewModel);

            // Customer and audit entries map by name in both directions.
            Mapper.CreateMap<CustomerEntry, CustomerModel>()
                .ReverseMap();
            Mapper.CreateMap<AuditEntry, AuditModel>()
                .ReverseMap();

            // DateFormatted is left for the caller to fill. Type goes to AuditType, and the other
            // listed members are copied explicitly.
            Mapper.CreateMap<AuditRecord, AuditModel>()
                .ForMember(dest => dest.DateFormatted, src => src.Ignore())
                .ForMember(dest => dest.AuditType, src => src.ResolveUsing(o => o.Type))
                .ForMember(dest => dest.Customer, src => src.ResolveUsing(o => o.Customer))
                .ForMember(dest => dest.Message, src => src.ResolveUsing(o => o.Message))
                .ForMember(dest => dest.UserEmail, src => src.ResolveUsing(o => o.UserEmail))
                .ForMember(dest => dest.UserAgent, src => src.ResolveUsing(o => o.UserAgent))
                .ReverseMap();

            // User entries map to the profile model by name.
            Mapper.CreateMap<UserEntry, UserProfileModel>();

            // Role is the numeric RoleId turned into text; for example, 2 becomes "2".
            Mapper.CreateMap<UserEntry, UserAdminModel>()
                .ForMember(dest => dest.Id, src => src.ResolveUsing(o => o.Id))
                .ForMember(dest => dest.Address, src => src.ResolveUsing(o => o.Address))
                .ForMember(dest => dest.Phone, src => src.ResolveUsing(o => o.Phone))
                .ForMember(dest => dest.Role, src => src.ResolveUsing(o => o.RoleId.ToString()));

            // The entry's Time property feeds the model's DateTime.
            Mapper.CreateMap<MigrationProcessHistoryEntry, MigrationProcessHistoryItemModel>()
                .ForMember(dest => dest.DateTime, src => src.ResolveUsing(e => e.Time));

            // The DropBox and Box export settings map by name in both directions.
            Mapper.CreateMap<DropBoxExportSettingsModel, DropBoxExportSettings>().ReverseMap();
            Mapper.CreateMap<DropBoxExportAdvancedSettingsModel, DropBoxExportAdvancedSettings>().ReverseMap();

            Mapper.CreateMap<BoxExportSettingsModel, BoxExportSettings>().ReverseMap();
            Mapper.CreateMap<BoxExportAdvancedSettingsModel, BoxExportAdvancedSettings>().ReverseMap();

            // PstSpecialFolderNames is resolved from the whole source object in each direction, as
            // with the other special folder maps.
            Mapper.CreateMap<PstExportSettingsModel, PstExportSettings>()
                .ForMember(destination => destination.PstSpecialFolderNames, expression => expression.ResolveUsing(model => model))
                .ReverseMap()
                .ForMember(destination => destination.PstSpecialFolderNames, expression => expression.ResolveUsing(model => model));

            // Advanced PST settings map by name in both directions.
            Mapper.CreateMap<PstExportAdvancedSettingsModel, PstExportAdvancedSettings>().ReverseMap();

            // Mail archive SpecialFolderNames is also resolved from the whole object both ways.
            Mapper.CreateMap<MailArchiveExportSettingsModel, MailArchiveExportSettings>()
                .ForMember(destination => destination.SpecialFolderNames, expression => expression.ResolveUsing(model => model))
                .ReverseMap()
                .ForMember(destination => destination.SpecialFolderNames, expression => expression.ResolveUsing(model => model));

            Mapper.CreateMap<SharePointExportModel, SharePointExport>().ReverseMap();

            // The second registration for this pair adds the version rules.
            // MigrationPlatformExport comes from GetSharePointVersionExportSettings, and going
            // back SelectedSharePointVersion is read from
            // MigrationPlatformExport.SharePointVersion, which therefore needs to be set.
            Mapper.CreateMap<SharePointExportModel, SharePointExport>()
                .ForMember(destination => destination.MigrationPlatformExport, expression => expression.ResolveUsing(model => model.SelectedSharePointVersion.GetSharePointVersionExportSettings()))
                .ReverseMap()
                .ForMember(destination => destination.SelectedSharePointVersion, expression => expression.ResolveUsing(model => model.MigrationPlatformExport.SharePointVersion));

            // Advanced SharePoint settings and advanced mail archive settings map by name in both
            // directions.
            Mapper.CreateMap<SharePointExportAdvancedModel, SharePointExportAdvanced>().ReverseMap();


            Mapper.CreateMap<MailArchiveExportAdvancedSettingsModel, MailArchiveExportAdvancedSettings>().ReverseMap();

            // IsDismissible and IsPinned are excluded from source-member validation, so
            // configuration checks do not report them as unmapped source members.
            Mapper.CreateMap<INotification, NotificationEntry>()
                .ForSourceMember(x => x.IsDismissible, expression => expression.DoNotValidate())
                .ForSourceMember(x => x.IsDismissible, expression => expression.DoNotValidate())
                .ForSourceMember(x => x.IsPinned, expression => expression.DoNotValidate());

            // Item result models map to MigrationResultData by name.
            Mapper.CreateMap<ItemResultModel, MigrationResultData>();

            //cloudConfig mappings
            Mapper.CreateMap<CloudConfigAdministrationItemEntry, CloudConfigAdministartionItemModel>()
                .ForMember(dest => dest.Migrate, opt => opt.ResolveUsing(x => x.Migrate == 1))
                .ForMember(dest => dest.UserId, opt => opt.Ignore());
            //cl-logs mappings
            Mapper.CreateMap<CloudConfigLogsModel, CloudConfigLogsEntry>()
                .ForMember(dest => dest.ImportName, opt => opt.MapFrom(src => src.Name));

            // Domain statistics over time map to their model by name.
            Mapper.CreateMap<ProjectDomainStatisticsOverTime, DomainStatisticsOverTimeModel>();

            // A null list of linked script ids becomes a new empty List<int>, so the view model
            // receives a list even when the entry has none.
            Mapper.CreateMap<PowershellScriptEntry, PowershellScriptViewModel>()
                .ForMember(dest => dest.LinkedPowershellScriptIds,
                    src => src.MapFrom(s => s.LinkedPowershellScriptIds != null ? s.LinkedPowershellScriptIds : new List<int>()));

            // The same null-to-empty rule applies when a view model is mapped back to an entry.
            Mapper.CreateMap<PowershellScriptViewModel, PowershellScriptEntry>()
                .ForMember(dest => dest.LinkedPowershellScriptIds,
                    src => src.MapFrom(s => s.LinkedPowershellScriptIds != null ? s.LinkedPowershellScriptIds : new List<int>()));

            // CompletedTime feeds both CompletedDate and CompletedTime, and StartTime feeds both
            // StartDate and StartTime. Each model member is therefore filled from one of two
            // source values, with every member listed explicitly.
            Mapper.CreateMap<ArchiveEntry, ArchiveModel>()
                .ForMember(dest => dest.Id, source => source.ResolveUsing(arg => arg.Id))
                .ForMember(dest => dest.CompletedDate, source => source.ResolveUsing(arg => arg.CompletedTime))
                .ForMember(dest => dest.StartDate, source => source.ResolveUsing(arg => arg.StartTime))
                .ForMember(dest => dest.CompletedTime, source => source.ResolveUsing(arg => arg.CompletedTime))
                .ForMember(dest => dest.StartTime, source => source.ResolveUsing(arg => arg.StartTime))
                .ForMember(dest => dest.Destination, source => source.ResolveUsing(arg => arg.Destination))
                .ForMember(dest => dest.Source, source => source.ResolveUsing(arg => arg.Source))
                .ForMember(dest => dest.EditableLabel, source => source.ResolveUsing(arg => arg.EditableLabel));
        }
    }
}
