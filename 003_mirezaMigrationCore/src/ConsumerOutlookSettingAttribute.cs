/*
 * Marker attribute that derives from ConfigurationAttribute and declares nothing beyond a
 * constructor.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Core
{
    public class ConsumerOutlookSettingAttribute : ConfigurationAttribute
    {
        public ConsumerOutlookSettingAttribute()
        {
        }
    }
}
