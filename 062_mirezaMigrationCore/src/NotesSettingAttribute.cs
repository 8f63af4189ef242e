/*
 * Configuration attribute subtype that adds no members of its own.
 */
namespace mireza.Migration.Core
{
    public class NotesSettingAttribute : ConfigurationAttribute
    {
        public NotesSettingAttribute()
        {
        }
    }
}
