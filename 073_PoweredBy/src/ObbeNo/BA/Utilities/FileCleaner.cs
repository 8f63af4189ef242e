/*
 * Builds a fresh Configuration and asks its storage context to clean uploaded files.
 */
using mireza.Migration.Core;

namespace PoweredBy.BA.Utilities
{
    internal class FileCleaner
    {
        public static void CleanFiles()
        {
            Configuration config = new Configuration();
            config.StorageContext.CleanFilesUploads();
        }
    }
}
