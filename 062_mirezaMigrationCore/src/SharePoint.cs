/*
 * Empty subclass of ReportingLayoutCategoryAttribute that adds no members.
 */
namespace mireza.Migration.Core
{
    public class SharePoint : ReportingLayoutCategoryAttribute
    {

    }
}
