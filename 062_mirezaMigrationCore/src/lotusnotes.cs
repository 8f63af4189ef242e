/*
 * A reporting layout category attribute with no members of its own.
 */
namespace mireza.Migration.Core
{
    public class LotusNotes : ReportingLayoutCategoryAttribute
    {

    }
}
