/*
 * Empty ConfigurationAttribute subclass that adds no members.
 */
namespace mireza.Migration.Core
{
    public class SharePointOnPremiseExportSettingAttribute : ConfigurationAttribute
    {
    }
}
