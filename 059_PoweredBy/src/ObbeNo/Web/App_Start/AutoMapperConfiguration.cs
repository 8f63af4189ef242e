/*
 * Registers AutoMapper maps between data-access entries, domain models and web view models when
 * the application starts. Most members are copied by AutoMapper's name matching, so each map
 * overrides only the members that need converting. Those conversions turn enums and ids into
 * strings, format dates, replace empty text, and move settings and script-link fields to and from
 * their serialized form through paired helpers. Most maps come in opposite pairs so a settings
 * model shown for editing can be written back with the same serializer. Configure has to run
 * before any Mapper.Map call for these types.
 */
using System;
using System.Linq.Expressions;
using System.Web;
using System.Web.Security;
using AutoMapper;
using CloudConfig.Common.Models;
using PoweredBy.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.Models;
using PoweredBy.Domain.Models.Migration;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Processes;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Administration;
using PoweredBy.Web.Models.Automapper;
using PoweredBy.Web.Models.Configuration;
using PoweredBy.Web.Models.Migration;
using PoweredBy.Web.Models.Notification;
using PoweredBy.Web.Models.Users;

namespace PoweredBy.Web.App_Start
{
    /// <summary>
    /// AutoMapper: Application configuration, create map between entities and their view models
    /// </summary>
    public partial class AutoMapperConfiguration
    {
        /// <summary>
        /// Registration method called when application is being started
        /// </summary>
        public static void Configure()
        {
            #region Data access model to domain model

            #region Configuration

            #endregion

            #region Migration

            // ToString("D") on the enum gives its numeric value as text, so a member whose
            // underlying value is 3 becomes "3", not the member name.
            Mapper.CreateMap<AuditRecord, AuditRecordModel>()
               .ForMember(e => e.AuditType, e => e.ResolveUsing(x => x.AuditType.ToString("D")))
               .ForMember(e => e.Customer, e => e.ResolveUsing(x => x.Customer))
               .ForMember(e => e.Message, e => e.ResolveUsing(x => x.Message))
               .ForMember(e => e.UserEmail, e => e.ResolveUsing(x => x.UserEmail))
               .ForMember(e => e.UserAgent, e => e.ResolveUsing(x => x.UserAgent));

            // Id and RoleId become strings. A null or empty Address or Phone comes out as
            // String.Empty, so the view model never holds null for those two fields.
            Mapper.CreateMap<UserEntry, UserModel>()
                .ForMember(e => e.UserId, dest => dest.ResolveUsing(origin => origin.Id.ToString()))
                .ForMember(e => e.Address, dest => dest.ResolveUsing(origin => !String.IsNullOrEmpty(origin.Address) ? origin.Address : String.Empty))
                .ForMember(e => e.Phone, dest => dest.ResolveUsing(origin => !String.IsNullOrEmpty(origin.Phone) ? origin.Phone : String.Empty))
                .ForMember(e => e.RoleId, dest => dest.ResolveUsing(origin => origin.RoleId.ToString()));

            // A Date still at DateTime.MinValue is treated as unset and shown as an empty string.
            // Any other date uses the current culture's long date pattern "D".
            Mapper.CreateMap<MigrationProcessHistoryEntry, MigrationProcessViewModel>()
                .ForMember(dest => dest.CreatedAt, dest => dest.ResolveUsing(origin => origin.Date == DateTime.MinValue ? string.Empty : origin.Date.ToString("D")));
            #endregion
            #endregion

            #region Domain model to view model

            #region Configuration
            // The folder names are serialized into one value on the way to the domain object, and
            // the reverse map below deserializes them with the same serializer. Both directions
            // must use the same serializer to round-trip.
            Mapper.CreateMap<PstExportSettingsModel, PstExportSettings>()
                .ForMember(dest => dest.PstSpecialFolderNames, dest => dest.ResolveUsing(origin => SerializeUsing(origin.PstSpecialFolderNames, PstSpecialFolderNamesSerializer)));

            Mapper.CreateMap<PstExportSettings, PstExportSettingsModel>()
                .ForMember(dest => dest.PstSpecialFolderNames, dest => dest.ResolveUsing(origin => DeserializeUsing(origin.PstSpecialFolderNames, PstSpecialFolderNamesSerializer)));

            // Uses the same serialize/deserialize pairing as the PST settings, with its own
            // serializer for the special folder names.
            Mapper.CreateMap<MailArchiveExportSettingsModel, MailArchiveExportSettings>()
                .ForMember(dest => dest.SpecialFolderNames, dest => dest.ResolveUsing(origin => SerializeUsing(origin.SpecialFolderNames, SpecialFolderNamesSerializer)));

            Mapper.CreateMap<MailArchiveExportSettings, MailArchiveExportSettingsModel>()
                .ForMember(dest => dest.SpecialFolderNames, dest => dest.ResolveUsing(origin => DeserializeUsing(origin.SpecialFolderNames, SpecialFolderNamesSerializer)));

            // The selected SharePoint version is converted to the export platform value. The
            // reverse map converts it back with ToSelectedSharePointVersion, so the two
            // conversions should stay inverse to each other.
            Mapper.CreateMap<SharePointExportModel, SharePointExport>()
               .ForMember(dest => dest.MigrationPlatformExport,
                   dest => dest.ResolveUsing(origin => ToMigrationPlatformExport(origin.SelectedSharePointVersion)));

            Mapper.CreateMap<SharePointExport, SharePointExportModel>()
                .ForMember(dest => dest.SelectedSharePointVersion,
                    dest => dest.ResolveUsing(origin => ToSelectedSharePointVersion(origin.MigrationPlatformExport)));

            // IgnoreAllNonExisting skips destination members that have no matching source member.
            // This lets the notification interface fill view models that carry extra fields.
            Mapper.CreateMap<INotification, NotificationItemModel>().IgnoreAllNonExisting();
            Mapper.CreateMap<INotification, NotificationDetailModel>().IgnoreAllNonExisting();
            Mapper.CreateMap<INotification, NotificationDetailModel>().IgnoreAllNonExisting();

            Mapper.CreateMap<CloudConfigAdministrationItemEntry, CloudConfigAdministrationItemModel>()
                .ForMember(e => e.MigrateOutlookProfile, e => e.ResolveUsing(origin => origin.MigrateOutlookProfile));
            Mapper.CreateMap<CloudConfigAdministrationItemEntry, CloudConfigAdministrationItemModel>()
                .ForMember(e => e.ImportName, e => e.ResolveUsing(origin => origin.ImportName));
            // Maps the logs model onto its own type, so Mapper can copy one instance's values into
            // another.
            Mapper.CreateMap<CloudConfigLogsModel, CloudConfigLogsModel>()
                .ForMember(e => e.UserId, x => x.ResolveUsing(e => e.UserId));
            // Linked script ids are stored serialized in the entry and deserialized for the view.
            // The reverse map below serializes them again when saving.
            Mapper.CreateMap<PowershellScriptEntry, PowershellScriptViewModel>()
                .ForMember(e => e.LinkedPowershellScriptIds, e => e.MapFrom(ex => DeserializeLinkedScripts(ex.LinkedPowershellScriptIds)));
            Mapper.CreateMap<PowershellScriptViewModel, PowershellScriptEntry>()
                .ForMember(e => e.LinkedPowershellScriptIds, e => e.ResolveUsing(ex => SerializeLinkedScripts(ex.LinkedPowershellScriptIds)));
            #region Migration Management
            Mapper.CreateMap<ArchiveEntry, ArchiveViewModel>()
                .ForMember(e => e.ArchiveId, dest => dest.MapFrom(origin => origin.Id));
            // SpecifyKind only marks the stored value as UTC and does not shift the clock time, so
            // later conversion treats it as UTC.
            Mapper.CreateMap<ArchiveEntry, ArchiveViewModel>()
                .ForMember(e => e.CompletedDate, dest => dest.MapFrom(origin => DateTime.SpecifyKind(origin.CompletedDate, DateTimeKind.Utc)));
            Mapper.CreateMap<ArchiveEntry, ArchiveViewModel>()
                .ForMember(e => e.StartDate, dest => dest.MapFrom(origin => DateTime.SpecifyKind(origin.StartDate, DateTimeKind.Utc)));
            // Builds the text from the raw value with the "f" pattern (full date, short time) plus
            // a literal " (UTC)" suffix.
            Mapper.CreateMap<ArchiveEntry, ArchiveViewModel>()
                .ForMember(e => e.CompletedDate_Formatted, dest => dest.MapFrom(origin => origin.CompletedDate.ToString("f") + " (UTC)"));
            Mapper.CreateMap<ArchiveEntry, ArchiveViewModel>()
                .ForMember(e => e.StartDate_Formatted, dest => dest.MapFrom(origin => origin.StartDate.ToString("f") + " (UTC)"));
            Mapper.CreateMap<ArchiveEntry, ArchiveViewModel>()
                .ForMember(e => e.EditableLabel, dest => dest.MapFrom(origin => origin.EditableLabel));
            #endregion Migration Management
            #endregion Configuration

            #endregion
        }
    }
}
