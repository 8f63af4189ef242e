/*
 * Fulfils the file-writer contract by pushing one batch into the master dictionary manager, size
 * updates first and then new items; no file is written.
 */
using mireza.Common;
using mireza.Common.Crypto;
using mireza.Migration.Core;
using NLog;
using PoweredBy.MigrationStats.Interfaces;

namespace PoweredBy.MigrationStats;

public class SqliteMasterDictionaryWriter : IMigratedItemFileWriter
{
    private static readonly Logger _logger = LogManager.GetLogger(CrytoResource.ProgressLogger);

    private readonly IMasterDictionaryManager _masterDictionaryManager;

    public SqliteMasterDictionaryWriter(IMasterDictionaryManager masterDictionaryManager)
    {
        _masterDictionaryManager = masterDictionaryManager ?? throw new ArgumentNullException(nameof(masterDictionaryManager));
    }

    /// <summary>
    /// A null map or an empty id throws before any change is made.
    /// </summary>
    public void UpdateMasterDictionary(string migrationId, Dictionary<long, PersistentHistoryItem> newDic, Dictionary<long, MigratedItemInfo> updates)
    {
        ThrowIf.Argument.IsEmpty(migrationId, nameof(migrationId));
        ThrowIf.Argument.IsNull(newDic, nameof(newDic));
        ThrowIf.Argument.IsNull(updates, nameof(updates));

        _logger.Debug("Updating SQLite-backed MasterDictionary instead of writing StatsProcessor_MigratedItems_*.dat: {NewCount} new, {UpdateCount} updates, MigrationId {MigrationId}", newDic.Count, updates.Count, migrationId);

        // UpdateSize ignores keys the manager does not yet hold, so updates reach only items added
        // earlier. A key that is in both maps ends with the newDic size once flushed, unless it
        // was already buffered; in that case TryAdd skips it and the update size stays.
        foreach (var (key, value) in updates)
        {
            _masterDictionaryManager.UpdateSize(key, value.Size);
        }

        foreach (var (key, value) in newDic)
        {
            _masterDictionaryManager.Add(key, value.Size);
        }
    }
}
