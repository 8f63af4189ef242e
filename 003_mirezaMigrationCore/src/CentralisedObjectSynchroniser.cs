using mireza.Common;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Synchroniser for migration objects, that will be stored in
    /// central cache for bulk import.
    /// Integrates centralised cache pushing of objects.
    /// </summary>
    public static class CentralisedObjectSynchroniser
    {
        /// <summary>
        /// Synchronises all data from the providers to the centralised object storage
        /// </summary>
        /// <param name="config">Active Configuration</param>
        /// <param name="userIds">all user id, which had exported messages in this cache</param>
        /// <param name="final">defines if this is the final call. If yes delete all locale database files for the specified ids</param>
        public static void SynchroniseData(Configuration config, IEnumerable<string> userIds,
            bool final = false)
        {
            // currently only needed for google versions
            if (config.MigrationPlatform == MigrationPlatformExport.GoogleVault)
            {
                // Only InternalMatter objects are synchronised; other platforms skip the call,
                // leaving their local caches in place.
                CentralisedObjectManager<InternalMatter>.SendObjectsToCentralStorage(config, userIds, final);
            }
        }
    }
}
