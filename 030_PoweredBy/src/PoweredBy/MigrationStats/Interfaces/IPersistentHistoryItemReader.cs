/*
 * Contract for reading a migration's persistent history items from a database set up by
 * Initialise, and for removing a given count of them.
 */
using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.MigrationStats.Interfaces;

public interface IPersistentHistoryItemReader
{
    void Initialise(string sqlConnectionString, DatabaseProvider databaseProvider);
    List<PersistentHistoryItem> GetItems(string migrationId);
    void RemoveItems(string migrationId, int count);
}
