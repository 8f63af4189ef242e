namespace mireza.Migration.Core
{
    /// <summary>
    /// Office365Group class.
    /// </summary>
    public class Office365Group : ReportingLayoutCategoryAttribute
    {
    }
}
