namespace mireza.Migration.Core
{
    using mireza.Common;

    /// <summary>
    /// Zimbra setting attribute
    /// </summary>
    /// <remarks>
    /// creates command line parser entries as well as gui parser entries
    /// </remarks>
    public class ZimbraSettingAttribute : ConfigurationAttribute
    {
    }
}
