/*
 * Marker ConfigurationAttribute subclass with no members of its own.
 */
namespace mireza.Migration.Core
{
    public class BoxExportSettingAttribute : ConfigurationAttribute
    {
       
    }
}
