/*
 * Declares string-returning checks for items, paths and file names, plus calls to reset state and
 * record existing destination paths.
 */
namespace mireza.Migration.SharePoint.Common
{
    public interface ISharePointOnlinePathValidator
    {
        string ValidateItem(string item);

        string ValidPath(string path);

        string ValidFile(string fileName, string path);

        void Clear();

        void PathExistsInDestination(string existingDestinationPath);
    }
}
