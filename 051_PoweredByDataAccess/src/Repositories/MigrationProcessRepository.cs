/*
 * Stores and reads history samples for a migration process through four stored procedures, each
 * keyed by the migration process id. GetMigrationProcessHistory returns the rows the procedure
 * yields as a sequence through the base GetList. GetLatestHistoryEntry returns a single entry
 * through the base Get. InsertMigrationProcessHistory writes one sample, and
 * ClearMigrationProcessHistory removes the rows for an id.
 */
using System.Collections.Generic;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
    public class MigrationProcessRepository : BaseRepository<MigrationProcessHistoryEntry>, IMigrationProcessRepository
    {
        private const string _insertMigrationProcessHistorySp = "InsertMigrationProcessHistory";
        private const string _getMigrationProcessHistorySp = "GetMigrationProcessHistory";
        private const string _deleteMigrationProcessHistorySp = "DeleteMigrationProcessHistory";
        private const string _getLatestMigrationProcessHistorySp = "GetLatestMigrationProcessHistory";

        public MigrationProcessRepository(IConnectionFactory connectionFactory, mireza.Common.IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        {
        }

        public IEnumerable<MigrationProcessHistoryEntry> GetMigrationProcessHistory(string migrationProcessId)
        {
            // No ordering or filtering is added here beyond the id, so the row order is whatever
            // the procedure returns.
            return GetList(_getMigrationProcessHistorySp, new
            {
                MigrationProcessId = migrationProcessId
            });
        }

        public MigrationProcessHistoryEntry GetLatestHistoryEntry(string migrationProcessId)
        {
            return Get(_getLatestMigrationProcessHistorySp, new
            {
                MigrationProcessId = migrationProcessId
            });
        }

        public void InsertMigrationProcessHistory(MigrationProcessHistoryEntry history)
        {
            // The anonymous members take their names from the history properties, so the procedure
            // receives CurrentExport, AverageThroughput and so on; any property of the entry not
            // listed here is not sent.
            var parameters = new
            {
                history.CurrentExport,
                history.CurrentImport,
                history.CurrentThroughput,
                history.AverageExport,
                history.AverageImport,
                history.AverageThroughput,
                history.MigrationProcessId,
                history.CurrentUsers,
                history.TotalSizeExported,
                history.TotalSizeImported
            };
            Execute(_insertMigrationProcessHistorySp, parameters);
        }

        public void ClearMigrationProcessHistory(string migrationProcessId)
        {
            Execute(_deleteMigrationProcessHistorySp, new
            {
                MigrationProcessId = migrationProcessId
            });
        }
    }
}
