/*
 * Contract for applying one batch of new items and size updates to the master dictionary.
 */
using mireza.Migration.Core;

namespace PoweredBy.MigrationStats.Interfaces;

public interface IMigratedItemFileWriter
{
    void UpdateMasterDictionary(string migrationId, Dictionary<long, PersistentHistoryItem> newDic, Dictionary<long, MigratedItemInfo> updates);
}
