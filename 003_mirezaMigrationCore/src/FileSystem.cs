/*
 * Marker attribute type adding nothing beyond its reporting-category base.
 */
namespace mireza.Migration.Core
{
    public class FileSystem : ReportingLayoutCategoryAttribute
    {
    }
}
