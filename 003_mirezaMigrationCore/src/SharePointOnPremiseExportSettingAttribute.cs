/*
 * Marker attribute with no members beyond what ConfigurationAttribute supplies.
 */
namespace mireza.Migration.Core
{
    public class SharePointOnPremiseExportSettingAttribute : ConfigurationAttribute
    {
    }
}
