/*
 * Empty ConfigurationAttribute subclass; it has only a parameterless constructor.
 */
namespace mireza.Migration.Core
{
    public class GoogleVaultSettingAttribute : ConfigurationAttribute
    {
        public GoogleVaultSettingAttribute()
        {
        }
    }
}
