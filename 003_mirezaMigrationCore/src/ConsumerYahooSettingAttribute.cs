/*
 * Marker attribute that derives from ConfigurationAttribute and adds no state or behaviour.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Core
{
    public class ConsumerYahooSettingAttribute : ConfigurationAttribute
    {
        public ConsumerYahooSettingAttribute()
        {
        }
    }
}
