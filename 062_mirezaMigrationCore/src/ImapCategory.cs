/*
 * Empty subclass of ReportingLayoutCategoryAttribute that adds no members of its own.
 */
namespace mireza.Migration.Core
{
    public class ImapCategory : ReportingLayoutCategoryAttribute
    {
    }
}
