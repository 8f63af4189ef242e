using mireza.Common;

namespace PoweredBy.MigrationStats;

/// <summary>
/// Opens the engine's SQLite table access (DbAccess, one table per entity type) on a database
/// file, creating the file's folder and the table when they are missing.
/// </summary>
public static class FileSqliteDbAccessFactory
{
    /// <summary>
    /// allowLoad and allowDelete name what the caller will do with the access (load rows by key,
    /// delete rows); a file-backed SQLite access supports both, so they change nothing here.
    /// </summary>
    public static IDbAccess Build(string databasePath, Type type, bool allowLoad, bool allowDelete, string connectionString)
    {
        ThrowIf.Argument.IsEmpty(databasePath, nameof(databasePath));
        ThrowIf.Argument.IsNull(type, nameof(type));

        var folder = Path.GetDirectoryName(Path.GetFullPath(databasePath));
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        var dataSource = string.IsNullOrEmpty(connectionString) ? $"Data Source={databasePath}" : connectionString;
        return new DbAccess(CmtDbType.Sqlite, dataSource, string.Empty, type, true);
    }
}
