using mireza.Common;

namespace PoweredBy.MigrationStats;

/// <summary>
/// One row of the migrated item history: the hash key of a migrated item and the size counted for
/// it. Stored through FileSqliteDbAccessFactory by SqliteBackedMasterDictionaryManager.
/// </summary>
public class MigratedItemEntity
{
    [PrimaryKey(true)]
    public long Key { get; set; }

    public long Size { get; set; }
}
