/*
 * Empty ConfigurationAttribute subclass; it declares nothing but a parameterless constructor.
 */
namespace mireza.Migration.Core
{
    public class GoogleExportSettingAttribute : ConfigurationAttribute
    {
        public GoogleExportSettingAttribute()
        {
        }
    }
}
