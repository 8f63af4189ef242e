namespace mireza.Migration.Core
{
    /// <summary>
    /// Configuration category for GroupWise
    /// </summary>
    /// <seealso cref="mireza.Migration.Core.ConfigurationAttribute" />
    public class GroupWiseSettingAttribute : ConfigurationAttribute
    {
    }
}
