/*
 * Marker attribute type adding nothing beyond its configuration-attribute base.
 */
namespace mireza.Migration.Core
{
    public class GlobalSettingAttribute : ConfigurationAttribute
    {
    }
}
