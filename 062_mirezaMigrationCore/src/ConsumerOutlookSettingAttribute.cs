/*
 * Adds no members or state to the ConfigurationAttribute it derives from.
 */
namespace mireza.Migration.Core
{
    public class ConsumerOutlookSettingAttribute : ConfigurationAttribute
    {
        public ConsumerOutlookSettingAttribute()
        {
        }
    }
}
