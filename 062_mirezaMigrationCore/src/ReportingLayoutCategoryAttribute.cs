namespace mireza.Migration.Core
{
    /// <summary>
    /// Migration Core UI.Model Reporting Framework.
    /// </summary>
    public class ReportingLayoutCategoryAttribute : System.Attribute
    {
    }
}
