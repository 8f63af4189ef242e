/*
 * Import-side file version holding only the size and id from FileVersionBase.
 */
namespace mireza.Migration.Core
{
    public class FileVersionImport : FileVersionBase
    {
        public FileVersionImport()
        {
        }
    }
}
