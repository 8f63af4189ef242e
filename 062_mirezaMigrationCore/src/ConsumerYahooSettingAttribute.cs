/*
 * Adds no members or state to the ConfigurationAttribute it derives from.
 */
namespace mireza.Migration.Core
{
    public class ConsumerYahooSettingAttribute : ConfigurationAttribute
    {
        public ConsumerYahooSettingAttribute()
        {
        }
    }
}
