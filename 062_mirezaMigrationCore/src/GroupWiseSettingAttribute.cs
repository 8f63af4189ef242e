/*
 * Empty ConfigurationAttribute subclass; nothing but a parameterless constructor.
 */
namespace mireza.Migration.Core
{
    public class GroupWiseSettingAttribute : ConfigurationAttribute
    {
        public GroupWiseSettingAttribute()
        {
        }
    }
}
