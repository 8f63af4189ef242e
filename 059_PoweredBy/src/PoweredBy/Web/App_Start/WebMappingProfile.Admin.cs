/*
 * Registers AutoMapper maps that turn stored user, audit and item-result records into admin and
 * statistics models, and a migration user configuration into a stored migration item. Members not
 * named in a map are left to AutoMapper's same-name matching.
 */
namespace PoweredBy.Web.App_Start
{
    public partial class WebMappingProfile : AutoMapper.Profile
    {
        #region Constructor
        
        /// <summary>
        /// Only registers maps and reads no state, so the order of the CreateMap calls does not
        /// matter.
        /// </summary>
        partial void MapAdminModels()
        {
            // Id is turned into its string form for the admin user list. No VAT number is stored
            // for a user, so the VAT number is left empty.
            CreateMap<PoweredBy.DataAccess.Models.UserEntry, PoweredBy.Web.Models.Admin.UserAdminModel>()
                .ForMember(dest => dest.Id, source => source.MapFrom(x => x.Id.ToString()))
                .ForMember(dest => dest.VATNumber, source => source.MapFrom(x => string.Empty));
            // ToUniversalTime shifts a Local or Unspecified date by the server's offset and keeps
            // a Utc date as is. The "G" format writes the enum member name, or the number when the
            // value has no name.
            CreateMap<PoweredBy.DataAccess.Models.AuditRecord, PoweredBy.Web.Models.Admin.AuditModel>()
                .ForMember(dest => dest.Date, source => source.MapFrom(x => x.Date.ToUniversalTime()))
                .ForMember(dest => dest.AuditType, source => source.MapFrom(x => x.AuditType.ToString("G")))
                .ForMember(dest => dest.Customer, source => source.MapFrom(x => x.Customer))
                .ForMember(dest => dest.Message, source => source.MapFrom(x => x.Message))
                .ForMember(dest => dest.UserEmail, source => source.MapFrom(x => x.UserEmail))
                .ForMember(dest => dest.UserAgent, source => source.MapFrom(x => x.UserAgent))
                ;
            // Only the user id is changed, by passing it through NormalizeInternalData; the other
            // members are copied across as they are.
            CreateMap<PoweredBy.DataAccess.Models.ItemResultEntry, PoweredBy.Domain.Models.Statistics.MigrationResultData>()
                .ForMember(d => d.Id, x => x.MapFrom(s => s.Id))
                .ForMember(d => d.UserId, x => x.MapFrom(s => PoweredBy.Domain.Utils.EncodeUtil.NormalizeInternalData(s.UserId)))
                .ForMember(d => d.DetailedType, x => x.MapFrom(s => s.DetailedType))
                .ForMember(d => d.Details, x => x.MapFrom(s => s.Details))
                .ForMember(d => d.Reason, x => x.MapFrom(s => s.Reason))
                ;
            // Each ProcessX flag moves to its shorter item name, ExportObjectType becomes
            // ExportType and ObjectType becomes ImportType. Id is ignored, so mapping onto an
            // existing item keeps that item's Id.
            CreateMap<mireza.Migration.Core.UserConfiguration, PoweredBy.DataAccess.Models.MigrationItem>()
                .ForMember(d => d.Mail, x => x.MapFrom(s => s.ProcessMail))
                .ForMember(d => d.Contacts, x => x.MapFrom(s => s.ProcessContacts))
                .ForMember(d => d.Tasks, x => x.MapFrom(s => s.ProcessTasks))
                .ForMember(d => d.Calendar, x => x.MapFrom(s => s.ProcessCalendar))
                .ForMember(d => d.Sites, x => x.MapFrom(s => s.ProcessSites))
                .ForMember(d => d.Drive, x => x.MapFrom(s => s.ProcessDocuments))
                .ForMember(d => d.Notes, x => x.MapFrom(s => s.ProcessNotes))
                .ForMember(d => d.Channels, x => x.MapFrom(s => s.ProcessChannels))
                .ForMember(d => d.ExportType, x => x.MapFrom(s => s.ExportObjectType))
                .ForMember(d => d.ImportType, x => x.MapFrom(s => s.ObjectType))
                .ForMember(d => d.Id, x => x.Ignore())
                ;
        }

        #endregion
    }
}
