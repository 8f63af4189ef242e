namespace PoweredBy.Web.App_Start
{
    public partial class WebMappingProfile
    {
        /// <summary>
        /// The Cloud Config client's models (020) and their stored entries: a posted log line
        /// becomes a log entry (the controller sets date, address, project and import name), and a
        /// user's administration item is sent back as the client's settings.
        /// </summary>
        partial void MapCloudConfigModels()
        {
            CreateMap<CloudConfig.Common.Models.CloudConfigLogsModel, PoweredBy.DataAccess.Models.CloudConfigLogsEntry>()
                .ForMember(dest => dest.Id, opt => opt.Ignore());
            CreateMap<PoweredBy.DataAccess.Models.CloudConfigAdministrationItemEntry, CloudConfig.Common.Models.CloudConfigAdministartionItemModel>()
                .ForMember(dest => dest.UserId, opt => opt.Ignore());
        }
    }
}
