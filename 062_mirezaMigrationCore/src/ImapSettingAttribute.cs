/*
 * Empty subclass of ConfigurationAttribute that adds no members of its own.
 */
namespace mireza.Migration.Core
{
    public class ImapSettingAttribute : ConfigurationAttribute
    {
    }
}
