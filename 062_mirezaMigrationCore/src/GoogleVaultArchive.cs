/*
 * Empty ReportingLayoutCategoryAttribute subclass with no members of its own.
 */
namespace mireza.Migration.Core
{
    public class GoogleVaultArchive : ReportingLayoutCategoryAttribute
    {
        public GoogleVaultArchive()
        {
        }
    }
}
