namespace mireza.Migration.Core
{
    /// <summary>
    /// The zimbra setting attribute.
    /// </summary>
    public class ZimbraSettingAttribute : ConfigurationAttribute
    {
    }
}
