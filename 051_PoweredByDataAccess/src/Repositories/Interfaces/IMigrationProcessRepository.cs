/*
 * Keeps a history of entries per migration process id: append, read all or only the latest, and
 * clear.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IMigrationProcessRepository
{
    IEnumerable<MigrationProcessHistoryEntry> GetMigrationProcessHistory(string migrationProcessId);
    /// <summary>
    /// Returns a single entry instead of the full sequence.
    /// </summary>
    MigrationProcessHistoryEntry GetLatestHistoryEntry(string migrationProcessId);
    void InsertMigrationProcessHistory(MigrationProcessHistoryEntry history);
    void ClearMigrationProcessHistory(string migrationProcessId);
}
