/*
 * Declares two empty ReportingLayoutCategoryAttribute subclasses that add nothing beyond their
 * base.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;
    using mireza.Common.Interfaces;

    public class LotusNotes : ReportingLayoutCategoryAttribute
    {
    }
    public class MailArchive : ReportingLayoutCategoryAttribute
    {
    }
}
