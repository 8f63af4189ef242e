/*
 * Marker attribute that derives from ConfigurationAttribute and adds no members of its own.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Core
{
    public class ConsumerGmailSettingAttribute : ConfigurationAttribute
    {
        public ConsumerGmailSettingAttribute()
        {
        }
    }
}
