using System.Data.SQLite;

namespace mireza.Common.Database
{
    /// <summary>
    /// Removes an application's SQLite cache files under a storage context, as its schema saver does.
    /// </summary>
    public static class SqliteCacheCleaner
    {
        public static void RemoveCacheFiles(string applicationName, FolderContext storageContext)
        {
            new DbSchemaSaver<SQLiteConnection, SQLiteCommand>(null, applicationName, storageContext).RemoveCacheFiles();
        }
    }
}
