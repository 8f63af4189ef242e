/*
 * Fulfils the file-reader contract by delegating to the master dictionary manager: building the
 * dictionary just means initialising that manager, which opens its SQLite store or imports into
 * it.
 */
using mireza.Common;
using mireza.Common.Crypto;
using NLog;
using PoweredBy.MigrationStats.Interfaces;

namespace PoweredBy.MigrationStats;

public class SqliteMasterDictionaryReader : IMigratedItemFileReader
{
    private static readonly Logger _logger = LogManager.GetLogger(CrytoResource.ProgressLogger);

    private readonly IMasterDictionaryManager _masterDictionaryManager;

    public SqliteMasterDictionaryReader(IMasterDictionaryManager masterDictionaryManager)
    {
        _masterDictionaryManager = masterDictionaryManager ?? throw new ArgumentNullException(nameof(masterDictionaryManager));
    }

    /// <summary>
    /// The migration id is only validated and logged; the manager's Initialise takes no arguments,
    /// so every id initialises the same store.
    /// </summary>
    public void BuildMasterDictionary(string migrationId)
    {
        ThrowIf.Argument.IsEmpty(migrationId, nameof(migrationId));

        _logger.Debug("Initialising SQLite-backed MasterDictionary from MigratedItemHistory.db rather than scanning individual migrated item files: {MigrationId}", migrationId);

        _masterDictionaryManager.Initialise();
    }
}
