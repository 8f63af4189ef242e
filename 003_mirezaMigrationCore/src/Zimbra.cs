namespace mireza.Migration.Core
{
    using mireza.Common;
    
    /// <summary>
    /// Zimbra
    /// </summary>
    public class Zimbra : ReportingLayoutCategoryAttribute
    {
    }
}
