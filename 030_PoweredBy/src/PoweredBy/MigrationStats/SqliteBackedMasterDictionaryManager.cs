/*
 * Keeps migrated-item sizes, keyed by long, in a SQLite database under the index directory. New
 * keys wait in an in-memory buffer and are written in one transaction through a shared prepared
 * upsert when 1000 accumulate, when Count is called, or on Dispose; reads and size updates check
 * that buffer before the database. Initialise must run first: it loads the Disabled flag from
 * config, resets state and, when a legacy history file exists, rebuilds the database from it in
 * bulk and then deletes that file. While Disabled, lookups, adds, updates and Count do nothing or
 * return empty results.
 */
using mireza.Common;
using mireza.Common.Crypto;
using mireza.Common.Database;
using mireza.Migration.Core;
using NLog;
using PoweredBy.MigrationStats.Interfaces;
using System.Configuration;
using System.Data;
using System.Globalization;

namespace PoweredBy.MigrationStats;

public class SqliteBackedMasterDictionaryManager : IMasterDictionaryManager, IDisposable
{
    private static readonly Logger logger = LogManager.GetLogger(CrytoResource.ProgressLogger);

    /// <summary>
    /// Holds adds that are not yet in the database, keyed by item key; lookups and UpdateSize
    /// consult it before the database, so buffered keys are not missed.
    /// </summary>
    private readonly Dictionary<long, MigratedItemEntity> _pendingMigratedItems = new();
    /// <summary>
    /// Taken only by Dispose and the legacy import, so those two cannot overlap.
    /// </summary>
    private readonly object _syncRoot = new();
    private readonly string _indexDirectory;

    private IDbAccess? _dbAccess;
    private IDbConnection? _connection;
    private IDbCommand? _upsertCommand;
    private IDbDataParameter? _keyParameter;
    private IDbDataParameter? _sizeParameter;
    /// <summary>
    /// Starts as the row count read at Initialise, then rises by the affected-row count that each
    /// flushed upsert reports.
    /// </summary>
    private int _count;
    private bool _disposed;

    /// <summary>
    /// Only an empty directory is rejected here; nothing on disk is touched until Initialise.
    /// </summary>
    public SqliteBackedMasterDictionaryManager(string indexDirectory)
    {
        ThrowIf.Argument.IsEmpty(indexDirectory, nameof(indexDirectory));

        _indexDirectory = indexDirectory;
    }

    public bool Disabled { get; set; }

    /// <summary>
    /// Safe to call again: it clears the buffer and the counter and closes any open connection
    /// first. When config disables the manager, it returns before creating the directory and leaves
    /// _dbAccess null; the Disabled guards in the other members stop that null from being
    /// dereferenced.
    /// </summary>
    public void Initialise()
    {
        LoadConfig();

        _count = 0;
        _pendingMigratedItems.Clear();
        DisposeSqlObjects();
        _dbAccess = null;

        if (Disabled) return;

        Directory.CreateDirectory(_indexDirectory);

        var databasePath = Path.Combine(_indexDirectory, Constants.MIGRATED_ITEM_HISTORY_FILE_NAME);
        var legacyDatPath = Path.Combine(_indexDirectory, CrytoResource.MigratedItemHistoryFile);
        var shouldImportLegacyDat = File.Exists(legacyDatPath);

        // A legacy file wins over an existing database: the database and its -wal, -shm and
        // -journal files are deleted, so the import starts from empty.
        if (shouldImportLegacyDat)
        {
            DeleteExistingDatabaseFiles(databasePath);
        }

        logger.Debug("MigratedItemHistory database: {DatabasePath}, import legacy file: {ShouldImportLegacyDat}", databasePath, shouldImportLegacyDat);

        var memoryConnection = $"Data Source={databasePath}";
        _dbAccess = FileSqliteDbAccessFactory.Build(databasePath, typeof(MigratedItemEntity), allowLoad: false, allowDelete: false, memoryConnection);

        // Opens the connection that the import and later flushes need, and prepares the shared
        // upsert.
        EnsureDatabaseConnection();

        if (shouldImportLegacyDat)
        {
            // The import sets _count itself from SELECT COUNT(*), so the count below is skipped.
            ImportLegacyDatFile(legacyDatPath);
            return;
        }

        _count = _dbAccess.Count(new List<DbConstraint>());
        logger.Debug("MasterDictionary Count: {Count}", _count);
    }

    public bool ContainsKey(long key)
    {
        // Buffered keys are checked first because they reach the database only at the next flush;
        // a disabled manager reports every key as absent.
        if (Disabled) return false;

        if (_pendingMigratedItems.TryGetValue(key, out _)) return true;

        return _dbAccess!.Exists(new MigratedItemEntity { Key = key });
    }

    public void Add(long key, long size)
    {
        // TryAdd keeps the first size for a key that is already buffered, so a second Add before a
        // flush is ignored. A key already in the database is not checked here, and the flush
        // upsert then overwrites its stored size. The 1000th buffered item triggers a flush of all
        // of them.
        if (Disabled) return;

        _pendingMigratedItems.TryAdd(key, new MigratedItemEntity { Key = key, Size = size });

        if (_pendingMigratedItems.Count >= 1000)
        {
            FlushPending();
        }
    }

    public void UpdateSize(long key, long size)
    {
        // A buffered item is changed in place and written at the next flush. Otherwise the row is
        // loaded by its string key and saved back only if it exists, so an unknown key is ignored
        // rather than inserted.
        if (Disabled) return;

        if (_pendingMigratedItems.TryGetValue(key, out var entity))
        {
            entity.Size = size;
            return;
        }

        var persistedEntity = new MigratedItemEntity();

        if (_dbAccess!.Load(persistedEntity, ToDatabaseKey(key)))
        {
            persistedEntity.Size = size;
            _dbAccess.Save(persistedEntity, allowUpdate: true);
        }
    }

    public int Count()
    {
        // Flushes first, so the returned counter includes buffered adds.
        if (Disabled) return 0;

        FlushPending();

        return _count;
    }

    public MigratedItemInfo? Get(long key)
    {
        // Looks in the buffer first, then the database; returns null when disabled or when neither
        // holds the key.
        if (Disabled) return null;

        if (_pendingMigratedItems.TryGetValue(key, out var pendingEntity))
        {
            return new MigratedItemInfo { Size = pendingEntity.Size };
        }

        var entity = new MigratedItemEntity();

        return _dbAccess!.Load(entity, ToDatabaseKey(key))
            ? new MigratedItemInfo { Size = entity.Size }
            : null;
    }

    public void Dispose()
    {
        // Repeat calls return at once. Errors from the flush or the optimise step are logged, not
        // thrown, and the finally block still closes the connection and clears the buffer, so
        // items left buffered by a failed flush are discarded.
        lock (_syncRoot)
        {
            if (_disposed) return;

            _disposed = true;

            try
            {
                FlushPending();
                OptimiseDatabase();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to close MigratedItemHistory.db cleanly.");
            }
            finally
            {
                DisposeSqlObjects();
                _pendingMigratedItems.Clear();
            }
        }
    }

    private void ImportLegacyDatFile(string legacyDatPath)
    {
        lock (_syncRoot)
        {
            if (_disposed) return;

            logger.Info("Importing migrated item history MigratedItemHistory.dat into MigratedItemHistory.db: {LegacyDatPath}", legacyDatPath);

            EnsureDatabaseConnection();
            ExecuteNonQuery($"PRAGMA journal_mode = {CrytoResource.MemoryPragma};");
            ExecuteNonQuery($"PRAGMA synchronous = {CrytoResource.NormalPragma};");

            ImportEntries(legacyDatPath);
            _count = CountMigratedItems();

            // ImportEntries dropped this index before loading, so rows went in without maintaining
            // it; it is recreated as UNIQUE once all rows are present.
            ExecuteNonQuery("DROP INDEX IF EXISTS idx_MigratedItem_Key;");
            ExecuteNonQuery("CREATE UNIQUE INDEX idx_MigratedItem_Key ON MigratedItem(MigratedKey);");
            ExecuteNonQuery("PRAGMA synchronous = FULL;");

            OptimiseDatabase();
            TryDeleteFile(legacyDatPath);

            logger.Info("Imported {Count} migrated item entries into MigratedItemHistory.db.", _count);
        }
    }

    /// <summary>
    /// Streams legacy entries through a prepared upsert of its own, committing every 50,000 rows
    /// and once more at the end; a key repeated in the file keeps the last size read. Example:
    /// 120,000 entries commit at 50,000 and 100,000, then the remaining 20,000.
    /// </summary>
    private void ImportEntries(string legacyDatPath)
    {
        ExecuteNonQuery("DROP INDEX IF EXISTS idx_MigratedItem_Key;");
        // SQLite reads a negative cache_size as kibibytes: 65536 KiB, about 64 MiB of page cache
        // for the load.
        ExecuteNonQuery("PRAGMA cache_size = -65536;");

        const string upsertSql =
            "INSERT INTO MigratedItem (MigratedKey, Size) VALUES (@key, @size) " +
            "ON CONFLICT(MigratedKey) DO UPDATE SET Size = excluded.Size;";

        using var upsertCommand = _connection!.CreateCommand();
        upsertCommand.CommandText = upsertSql;

        var keyParameter = CreateLongParameter(upsertCommand, "@key");
        var sizeParameter = CreateLongParameter(upsertCommand, "@size");

        upsertCommand.Prepare();

        // Disposed by hand rather than with using, because the loop replaces it after each
        // 50,000-row commit.
        var transaction = _connection.BeginTransaction();
        upsertCommand.Transaction = transaction;

        var importedCount = 0;

        foreach (var (hashKey, migratedSize) in MigratedItemDatFile.ReadEntries(legacyDatPath))
        {
            keyParameter.Value = hashKey;
            sizeParameter.Value = migratedSize;
            upsertCommand.ExecuteNonQuery();

            if (++importedCount >= 50000)
            {
                transaction.Commit();
                transaction.Dispose();

                transaction = _connection.BeginTransaction();
                upsertCommand.Transaction = transaction;
                importedCount = 0;
            }
        }

        transaction.Commit();
        transaction.Dispose();
        // Detaches the finished transaction before the command is disposed.
        upsertCommand.Transaction = null;
    }

    private int CountMigratedItems()
    {
        using var command = _connection!.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM MigratedItem;";

        // Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    private void ExecuteNonQuery(string commandText)
    {
        using var command = _connection!.CreateCommand();
        command.CommandText = commandText;
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Writes every buffered item in one transaction with the shared upsert, then clears the
    /// buffer; an empty buffer returns before touching the connection. If an upsert throws, the
    /// using block ends the transaction uncommitted and the buffer is left intact.
    /// </summary>
    private void FlushPending()
    {
        if (_pendingMigratedItems.Count == 0) return;

        // Recreates the connection and the command if DisposeSqlObjects has cleared them.
        EnsureDatabaseConnection();

        using (var transaction = _connection!.BeginTransaction())
        {
            _upsertCommand!.Transaction = transaction;

            foreach (var item in _pendingMigratedItems.Values)
            {
                _keyParameter!.Value = item.Key;
                _sizeParameter!.Value = item.Size;
                _count += _upsertCommand.ExecuteNonQuery();
            }

            transaction.Commit();
        }

        // Unlinked so the next flush does not reuse a committed, disposed transaction.
        _upsertCommand.Transaction = null;
        _pendingMigratedItems.Clear();
    }

    /// <summary>
    /// Opens the connection once and prepares the upsert, which inserts a new key or replaces the
    /// size of an existing one; its parameters stay in fields, so a flush only sets their values
    /// for each item.
    /// </summary>
    private void EnsureDatabaseConnection()
    {
        if (_connection is not null) return;

        _connection = _dbAccess!.GetConnection();
        _upsertCommand = _connection.CreateCommand();
        _upsertCommand.CommandText =
            "INSERT INTO MigratedItem (MigratedKey, Size) VALUES (@key, @size) " +
            "ON CONFLICT(MigratedKey) DO UPDATE SET Size = excluded.Size;";

        _keyParameter = CreateLongParameter(_upsertCommand, "@key");
        _sizeParameter = CreateLongParameter(_upsertCommand, "@size");
        _upsertCommand.Prepare();
    }

    private void OptimiseDatabase()
    {
        // With no connection, as when the manager is disabled, there is nothing to optimise.
        if (_connection is null) return;

        using var command = _connection.CreateCommand();
        command.CommandText = "PRAGMA optimize;";
        command.ExecuteNonQuery();
    }

    private void DisposeSqlObjects()
    {
        // Errors are only logged; the fields are nulled in every case, so the next
        // EnsureDatabaseConnection starts fresh.
        try
        {
            _upsertCommand?.Dispose();
            _connection?.Dispose();
        }
        catch (Exception ex)
        {
            logger.Warn(ex, "Failed to dispose migrated item history database.");
        }
        finally
        {
            _upsertCommand = null;
            _connection = null;
            _keyParameter = null;
            _sizeParameter = null;
        }
    }

    private static IDbDataParameter CreateLongParameter(IDbCommand command, string parameterName)
    {
        var parameter = command.CreateParameter();
        parameter.ParameterName = parameterName;
        parameter.DbType = DbType.Int64;
        command.Parameters.Add(parameter);

        return parameter;
    }

    /// <summary>
    /// Load takes the key as text; invariant culture keeps, for example, -42 as "-42" under any
    /// current culture.
    /// </summary>
    private static string ToDatabaseKey(long key) => key.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Removes the database and SQLite's side files, so nothing of the old database survives into
    /// the import.
    /// </summary>
    private static void DeleteExistingDatabaseFiles(string databasePath)
    {
        DeleteFileIfExists(databasePath);
        DeleteFileIfExists(databasePath + "-wal");
        DeleteFileIfExists(databasePath + "-shm");
        DeleteFileIfExists(databasePath + "-journal");
    }

    private static void DeleteFileIfExists(string path)
    {
        // Unlike TryDeleteFile, a failure here is fatal: the IOException ends Initialise before
        // any import into a database that is still in use.
        if (!File.Exists(path)) return;

        try
        {
            File.Delete(path);
        }
        catch (Exception ex)
        {
            throw new IOException($"Unable to delete existing migrated item history database file {path}. Make sure no other StatsProcessor is using it.", ex);
        }
    }

    private static void TryDeleteFile(string path)
    {
        // A failure only logs; a legacy file left behind is imported again, replacing the
        // database, on the next Initialise.
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, "Unable to delete SQLite file {Path}", path);
        }
    }

    private void LoadConfig()
    {
        // Overwrites any Disabled value set before Initialise. A missing or empty setting leaves
        // the manager enabled, and a value that bool.Parse rejects is logged and also leaves it
        // enabled: "True" disables, "yes" does not.
        Disabled = false;

        try
        {
            var setting = ConfigurationManager.AppSettings[CrytoResource.DisableMasterDictionary];

            if (!string.IsNullOrEmpty(setting))
            {
                Disabled = bool.Parse(setting);
            }

            if (Disabled)
            {
                logger.Warn(CrytoResource.SkippingSmartDictionaryLog);
            }
        }
        catch (Exception ex)
        {
            Disabled = false;
            logger.Error(ex, "Key {Key} is not set correctly in config", CrytoResource.DisableMasterDictionary);
        }
    }
}
