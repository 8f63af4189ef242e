/*
 * Adds no members; only subclasses ReportingLayoutCategoryAttribute as a distinct type.
 */
namespace mireza.Migration.Core
{
    /// <summary>
    /// GoogleVaultArchive.
    /// </summary>
    public class GoogleVaultArchive : ReportingLayoutCategoryAttribute
    {
        public GoogleVaultArchive()
        {
        }
    }
}
