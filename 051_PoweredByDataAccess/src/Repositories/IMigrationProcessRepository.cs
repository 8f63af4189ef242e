/*
 * Declares access to the history entries of a migration process keyed by a string id: the full
 * history, the latest entry alone, appending one entry and clearing a process's history.
 */
using System.Collections.Generic;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories {
    public interface IMigrationProcessRepository {
        IEnumerable<MigrationProcessHistoryEntry> GetMigrationProcessHistory(string migrationProcessId);
        MigrationProcessHistoryEntry GetLatestHistoryEntry(string migrationProcessId);
        void InsertMigrationProcessHistory(MigrationProcessHistoryEntry history);
        void ClearMigrationProcessHistory(string migrationProcessId);
    }
}
