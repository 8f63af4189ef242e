/*
 * Writes one batch to the master file: new items keyed by item key, and new sizes for keys already
 * in it.
 */
using System.Collections.Generic;
using mireza.Migration.Core;

namespace PoweredBy.MigrationStats.Processor.Interfaces
{
    public interface IMigratedItemFileWriter
    {
        void UpdateMasterDictionary(string filePath, string migrationId, 
            Dictionary<long, PersistentHistoryItem> newDic, Dictionary<long, MigratedItemInfo> updates);
    }
}
