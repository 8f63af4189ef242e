/*
 * Marks configuration settings as belonging to the MaaS group.
 */
namespace mireza.Migration.Core
{
    public class MaasSettingsAttribute : ConfigurationAttribute
    {
        public MaasSettingsAttribute()
        {
        }
    }
}
