/*
 * Adds no members to ConfigurationAttribute; only provides a distinct type.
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
