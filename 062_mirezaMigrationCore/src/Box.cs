/*
 * Marker type deriving from ReportingLayoutCategoryAttribute, adding no members.
 */
namespace mireza.Migration.Core
{
    public class Box : ReportingLayoutCategoryAttribute
    {

    }
}
