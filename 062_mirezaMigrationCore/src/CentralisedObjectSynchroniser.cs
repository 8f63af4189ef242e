/*
 * Forwards synchronisation to the matter object manager only when the export platform is Google
 * Vault; other platforms do nothing.
 */
using mireza.Migration.Core.CustomExceptions;
using Microsoft.Win32;
using NLog;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    public static class CentralisedObjectSynchroniser
    {
        public static void SynchroniseData(Configuration config, IEnumerable<string> userIds,
            bool final = false)
        {
            if (config.MigrationPlatform == MigrationPlatformExport.GoogleVault)
            {
                CentralisedObjectManager<InternalMatter>.SendObjectsToCentralStorage(config, userIds, final);
            }
        }
    }
}
