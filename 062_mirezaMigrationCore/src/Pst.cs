namespace mireza.Migration.Core
{
    /// <summary>
    /// Settings category for the PST Store (Data) and destination.
    /// </summary>
    public class Pst : ReportingLayoutCategoryAttribute
    {
    }
}
