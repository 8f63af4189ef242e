/*
 * Registers AutoMapper type maps between migration, statistics, notification and environment-scan
 * report models and their data-access or portal counterparts. The constructor runs when the
 * profile is added to a mapper configuration, and every map it declares becomes available to any
 * mapper built from that configuration. Most maps rely on AutoMapper matching members of the same
 * name. The user configuration map renames each field explicitly in both directions so that a
 * record can be saved and read back.
 */
using AutoMapper;
using mireza.Migration.Core;
using mireza.Migration.Report.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Core.EnvironmentScan.Dropbox;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Models.Statistics;
using mireza.Migration.Core.TotalStats;
using PoweredBy.Domain.Models.Notification;

/// <summary>
/// AutoMapper profile for the migration, statistics, notification and scan report models
/// </summary>
public sealed class DomainMappingProfile : Profile
{
    /// <summary>
    /// Constructor of the mapping profile
    /// </summary>
    public DomainMappingProfile()
    {
        // Members are matched by name, so a destination member with no same-named source member is
        // left unset and would be reported if the configuration is validated.
        CreateMap<UserStatistics, UserStatisticData>();
        CreateMap<TotalStatistics, TotalStatisticsData>();
        // Only Code is given an explicit source; every other destination member is still matched
        // by name.
        CreateMap<ItemResult, MigrationResultData>().ForMember(d => d.Code, mo => mo.MapFrom(s => s.Code));

        //map UserConfiguration to MigrationItem and back
        CreateMap<UserConfiguration, PoweredBy.DataAccess.Models.MigrationItem>()
            .ForMember(d => d.IdField, mo => mo.MapFrom(s => s.NodeId))
            .ForMember(d => d.Name, mo => mo.MapFrom(s => s.GivenName))
            .ForMember(d => d.Description, mo => mo.MapFrom(s => s.FamilyName))
            .ForMember(d => d.Migrate, mo => mo.MapFrom(s => s.ProcessUser))
            .ForMember(d => d.Priority, mo => mo.MapFrom(s => s.IsPriority))
            .ForMember(d => d.Mail, mo => mo.MapFrom(s => s.ProcessMail))
            .ForMember(d => d.Contacts, mo => mo.MapFrom(s => s.ProcessContacts))
            .ForMember(d => d.Tasks, mo => mo.MapFrom(s => s.ProcessTasks))
            .ForMember(d => d.Calendar, mo => mo.MapFrom(s => s.ProcessCalendar))
            .ForMember(d => d.Sites, mo => mo.MapFrom(s => s.ProcessSites))
            .ForMember(d => d.Drive, mo => mo.MapFrom(s => s.ProcessDocuments))
            .ForMember(d => d.Notes, mo => mo.MapFrom(s => s.ProcessNotes))
            .ForMember(d => d.Channels, mo => mo.MapFrom(s => s.ProcessChannels))
            .ForMember(d => d.ExportType, mo => mo.MapFrom(s => s.ExportObjectType))
            .ForMember(d => d.ImportType, mo => mo.MapFrom(s => s.ObjectType))
            .ForMember(d => d.Id, mo => mo.Ignore())
            .ForSourceMember(s => s.NodeId, mo => mo.DoNotValidate())
            .ReverseMap()
            .ForMember(d => d.NodeId, mo => mo.MapFrom(s => s.IdField))
            .ForMember(d => d.GivenName, mo => mo.MapFrom(s => s.Name))
            .ForMember(d => d.FamilyName, mo => mo.MapFrom(s => s.Description))
            .ForMember(d => d.ProcessUser, mo => mo.MapFrom(s => s.Migrate))
            .ForMember(d => d.IsPriority, mo => mo.MapFrom(s => s.Priority))
            .ForMember(d => d.ProcessMail, mo => mo.MapFrom(s => s.Mail))
            .ForMember(d => d.ProcessContacts, mo => mo.MapFrom(s => s.Contacts))
            .ForMember(d => d.ProcessTasks, mo => mo.MapFrom(s => s.Tasks))
            .ForMember(d => d.ProcessCalendar, mo => mo.MapFrom(s => s.Calendar))
            .ForMember(d => d.ProcessSites, mo => mo.MapFrom(s => s.Sites))
            .ForMember(d => d.ProcessChannels, mo => mo.MapFrom(s => s.Channels))
            .ForMember(d => d.ProcessDocuments, mo => mo.MapFrom(s => s.Drive))
            .ForMember(d => d.ProcessNotes, mo => mo.MapFrom(s => s.Notes))
            .ForMember(d => d.ExportObjectType, mo => mo.MapFrom(s => s.ExportType))
            .ForMember(d => d.ObjectType, mo => mo.MapFrom(s => s.ImportType))
            .ForSourceMember(s => s.Id, mo => mo.DoNotValidate());

        // ReverseMap also registers TotalStatisticsData to TotalStatisticEntry, so the entry and
        // data types convert both ways.
        CreateMap<PoweredBy.DataAccess.Models.TotalStatisticEntry, TotalStatisticsData>().ReverseMap();
        // Together with the map above, TotalStatistics can be turned straight into either the data
        // type or the stored entry without going through an intermediate.
        CreateMap<TotalStatistics, TotalStatisticEntry>();

        // The source is the INotification interface, so any implementing type can be mapped.
        // IsDismissible and IsPinned are excluded from source-member validation, which lets them
        // exist without a matching destination member.
        CreateMap<INotification, NotificationEntry>()
            .ForSourceMember(s => s.IsDismissible, mo => mo.DoNotValidate())
            .ForSourceMember(s => s.IsDismissible, mo => mo.DoNotValidate())
            .ForSourceMember(s => s.IsPinned, mo => mo.DoNotValidate());

        //map the the report model except the users to the portal model
        CreateMap<GoogleDriveReportAnalysisData, EnvironmentScanFileScanPortalData>();
        // Each report type needs its own map to the file portal model, because AutoMapper looks up
        // a map by the source type.
        CreateMap<FileReportDataBase, EnvironmentScanFileScanPortalData>();
        CreateMap<DropboxReportAnalysisData, EnvironmentScanFileScanPortalData>();
        CreateMap<SharePointReportAnalysisDatabase, EnvironmentScanFileScanPortalData>();
        // Mail statistics go to a separate mail portal model rather than the file portal model
        // used above.
        CreateMap<EmailStats, EnvironmentScanMailScanPortalData>();
    }
}
