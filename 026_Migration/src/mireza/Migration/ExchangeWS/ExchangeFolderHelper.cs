using mireza.Migration.Core;
using MelveVia.Grpc.Common.Models;
using Independentsoft.Exchange;
using NLog;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Helper class for working with Exchange folders
    /// </summary>
    public static class ExchangeFolderHelper
    {

        private static readonly Logger LOG = LogManager.GetLogger("ExchangeFolderHelper");


        /// <summary>
        /// Checks if the folder type is allowed for migration.
        /// </summary>
        /// <param name="appSettings">The configuration</param>
        /// <param name="matchedType">The folder type</param>
        /// <param name="folderName">The name of the folder</param>
        /// <returns>True if allowed, false otherwise</returns>
        internal static bool ShouldMigrateFolder(Configuration appSettings, BasicFolderType matchedType, string folderName)
        {
            // These system folder types are always allowed, bypassing the name-based rules that
            // apply to every other folder.
            if (matchedType == BasicFolderType.DeletedItems
                || matchedType == BasicFolderType.Journal
                || matchedType == BasicFolderType.RecoverableItems
                || matchedType == BasicFolderType.SearchFolder)
            {
                return true;
            }
            // All other folders are decided by name and by the location derived from their basic
            // type.
            return mireza.Migration.Core.FolderNameUtils.AllowFolderMigration(appSettings, folderName, Core.FolderNameUtils.GetFolderLocationFromBasicFolderType(matchedType)); 
        }
    }
}
