/*
 * Empty subclass of ConfigurationAttribute that adds no members or behavior.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class DropboxExportSettingAttribute: ConfigurationAttribute
    {
    }
}
