namespace PoweredBy.Web.App_Start
{
    public partial class WebMappingProfile
    {
        /// <summary>
        /// Maps that the domain (060) and the portal's controllers ask the web's mapper for and that
        /// only the old static configuration (AutoMapperConfigurationEx) had: a published
        /// notification is stored as a NotificationEntry (as the service's DomainMappingProfile
        /// does), a stored archive is listed as an ArchiveModel, and the total statistics go to their
        /// stored entry and from it to the API's model; the progress page's history entries become its
        /// chart items (the item's DateTime from the entry's Date), and a stored migration item a
        /// row of the users grid (CreateUserModel) or the automation API's item. A stored connection
        /// is read as the connections page's model, its platform and its comma-separated tags
        /// (SplitCommaList) under the model's names; the old configurations had no map for these two.
        /// </summary>
        partial void MapDomainModels()
        {
            CreateMap<PoweredBy.Domain.Models.Notification.INotification, PoweredBy.DataAccess.Models.NotificationEntry>()
                .ForSourceMember(s => s.IsDismissible, mo => mo.DoNotValidate())
                .ForSourceMember(s => s.IsPinned, mo => mo.DoNotValidate());

            // Start and completion each give the date and its text, from the same stored value.
            CreateMap<PoweredBy.DataAccess.Models.ArchiveEntry, PoweredBy.Web.Models.Archive.ArchiveModel>()
                .ForMember(dest => dest.StartTime, source => source.MapFrom(arg => arg.StartDate))
                .ForMember(dest => dest.CompletedTime, source => source.MapFrom(arg => arg.CompletedDate))
                .ForMember(dest => dest.Source, source => source.MapFrom(arg => arg.SourcePlatform))
                .ForMember(dest => dest.Destination, source => source.MapFrom(arg => arg.DestinationPlatform));

            CreateMap<mireza.Migration.Core.TotalStatistics, PoweredBy.DataAccess.Models.TotalStatisticEntry>();
            CreateMap<PoweredBy.DataAccess.Models.TotalStatisticEntry, PoweredBy.Domain.Models.Statistics.TotalStatisticsModel>();
            CreateMap<PoweredBy.DataAccess.Models.TotalStatisticEntry, PoweredBy.Domain.Models.Statistics.TotalStatisticsData>().ReverseMap();
            CreateMap<PoweredBy.DataAccess.Models.MigrationProcessHistoryEntry, PoweredBy.Web.Models.Statistics.MigrationProcessHistoryItemModel>()
                .ForMember(dest => dest.DateTime, source => source.MapFrom(arg => arg.Date));

            CreateMap<PoweredBy.DataAccess.Models.MigrationItem, PoweredBy.Web.Models.Users.UserModel>().ConvertUsing(item => CreateUserModel<PoweredBy.Web.Models.Users.UserModel>(item));
            CreateMap<PoweredBy.DataAccess.Models.MigrationItem, PoweredBy.Web.Models.Users.UserPreviewModel>().ConvertUsing(item => CreateUserModel<PoweredBy.Web.Models.Users.UserPreviewModel>(item));

            CreateMap<PoweredBy.DataAccess.Models.PlatformConnectionEntry, PoweredBy.Web.Models.Connections.ConnectionsBaseModel>()
                .ForMember(dest => dest.PlatformID, source => source.MapFrom(arg => arg.Platform))
                .ForMember(dest => dest.Tags, source => source.MapFrom(arg => SplitCommaList(arg.Tags)));
            CreateMap<PoweredBy.DataAccess.Models.MigrationItem, PoweredBy.Web.Models.ZenroVoApi.MigrationItems.MigrationItemModel>();
        }
    }
}
