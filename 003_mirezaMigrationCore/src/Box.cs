/*
 * Attribute type derived from ReportingLayoutCategoryAttribute with no members.
 */
namespace mireza.Migration.Core
{
    public class Box : ReportingLayoutCategoryAttribute { }
}
