namespace PoweredBy.Web.App_Start
{
    /// <summary>
    /// The profile's one constructor: each part file adds its maps in its own partial method, so a
    /// part that is left out of the build only drops its own maps.
    /// </summary>
    public partial class WebMappingProfile : AutoMapper.Profile
    {
        public WebMappingProfile()
        {
            MapConfigurationModels();
            MapAdminModels();
            MapCloudConfigModels();
            MapDomainModels();
            MapSettingsModels();
        }

        partial void MapConfigurationModels();

        partial void MapAdminModels();

        partial void MapCloudConfigModels();

        partial void MapDomainModels();

        partial void MapSettingsModels();
    }
}
