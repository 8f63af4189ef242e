/*
 * Two empty marker attributes, both deriving from ConfigurationAttribute unchanged.
 */
namespace mireza.Migration.Core
{
    internal sealed class ConfigurationOptionAttribute : ConfigurationAttribute
    {
    }

    internal sealed class ConfigurationSettingAttribute : ConfigurationAttribute
    {
    }
}
