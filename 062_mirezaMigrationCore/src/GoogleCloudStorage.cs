/*
 * Empty ReportingLayoutCategoryAttribute subclass; it adds nothing beyond a parameterless
 * constructor.
 */
namespace mireza.Migration.Core
{
    public class GoogleCloudStorage : ReportingLayoutCategoryAttribute
    {
        public GoogleCloudStorage()
        {
        }
    }
}
