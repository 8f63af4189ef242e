namespace mireza.Migration.Core
{
    /// <summary>
    /// Group the Settings behind a tab in our settings report
    /// </summary>
    public class FileSystemSettingAttribute : ConfigurationAttribute
    {
    }
}
