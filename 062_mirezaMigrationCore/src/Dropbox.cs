/*
 * Subclass of ReportingLayoutCategoryAttribute with no members; its type alone marks Dropbox.
 */
namespace mireza.Migration.Core
{
    public class Dropbox : ReportingLayoutCategoryAttribute
    {
        public Dropbox() { }
    }
}
