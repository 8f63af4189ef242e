namespace mireza.Migration.Core
{
    /// <summary>
    /// Settings category for the Scalix Store (Data) and destination.
    /// </summary>
    public class Scalix : ReportingLayoutCategoryAttribute
    {
    }

    /// <summary>
    /// Setting attribute for the Scalix Store (Data) and destination.
    /// </summary>
    public class ScalixSettingAttribute : ConfigurationAttribute
    {
    }
}
