using mireza.Common;

namespace PoweredBy.MigrationStats;

/// <summary>
/// The row shape of the migrated item history table.
/// </summary>
public interface IMigratedItemRow
{
    long MigratedKey { get; set; }
    long Size { get; set; }
}

/// <summary>
/// The table that SqliteBackedMasterDictionaryManager's SQL names: MigratedItem (MigratedKey, Size).
/// </summary>
public class MigratedItem : IMigratedItemRow
{
    [PrimaryKey(true)]
    public long MigratedKey { get; set; }

    public long Size { get; set; }
}

/// <summary>
/// One row of the migrated item history: the hash key of a migrated item and the size counted for
/// it. Stored through FileSqliteDbAccessFactory by SqliteBackedMasterDictionaryManager in the
/// MigratedItem table (Key is the MigratedKey column).
/// </summary>
[MappedType(typeof(MigratedItem), typeof(IMigratedItemRow))]
public class MigratedItemEntity : IMigratedItemRow
{
    [PrimaryKey(true)]
    public long MigratedKey { get; set; }

    [NotPersistable]
    public long Key { get => MigratedKey; set => MigratedKey = value; }

    public long Size { get; set; }
}
