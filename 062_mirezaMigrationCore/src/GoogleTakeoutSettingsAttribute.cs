/*
 * Empty ConfigurationAttribute subclass holding only a parameterless constructor.
 */
namespace mireza.Migration.Core
{
    public class GoogleTakeoutSettingsAttribute : ConfigurationAttribute
    {
        public GoogleTakeoutSettingsAttribute()
        {
        }
    }
}
