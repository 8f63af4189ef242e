/*
 * Declares an empty subclass of ReportingLayoutCategoryAttribute with only a parameterless
 * constructor.
 */
namespace mireza.Migration.Core
{
    public class Office365Group: ReportingLayoutCategoryAttribute
    {
        public Office365Group() { }
    }
}
