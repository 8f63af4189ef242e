/*
 * Attribute type derived from ConfigurationAttribute with no members.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Core
{
    public class BoxExportSettingAttribute : ConfigurationAttribute
    {
    }
}
