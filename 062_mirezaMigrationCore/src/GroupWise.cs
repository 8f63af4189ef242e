/*
 * Empty ReportingLayoutCategoryAttribute subclass, adding only a parameterless constructor.
 */
namespace mireza.Migration.Core
{
    public class GroupWise : ReportingLayoutCategoryAttribute
    {
        public GroupWise()
        {
        }
    }
}
