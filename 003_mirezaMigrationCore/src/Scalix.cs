/*
 * Scalix derives from the empty category marker, and ScalixSettingAttribute derives from
 * ConfigurationAttribute; neither adds members.
 */
namespace mireza.Migration.Core
{
    public class Scalix : ReportingLayoutCategoryAttribute
    {
    }

    public class ScalixSettingAttribute : ConfigurationAttribute
    {
    }
}
