/*
 * Stores and reads throughput history for a migration process, with every call keyed by its string
 * MigrationProcessId. Reads return either the full history or only the latest entry. A write
 * appends one snapshot of user count, throughput, export and import figures, and a clear removes
 * the history of one process. Every call goes through the inherited function helpers with an
 * anonymous parameter object.
 */
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class MigrationProcessRepositoryPostgre : BaseRepositoryPostgre<MigrationProcessHistoryEntry>, IMigrationProcessRepository
{
    #region Const

    private const string _insertMigrationProcessHistorySp = "InsertMigrationProcessHistory";
    private const string _getMigrationProcessHistorySp = "GetMigrationProcessHistory";
    private const string _deleteMigrationProcessHistorySp = "DeleteMigrationProcessHistory";
    private const string _getLatestMigrationProcessHistorySp = "GetLatestMigrationProcessHistory";

    #endregion

    #region Constructor

    public MigrationProcessRepositoryPostgre(IConnectionFactory connectionFactory, mireza.Common.IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
    {
    }

    #endregion

    #region Methods

    public IEnumerable<MigrationProcessHistoryEntry> GetMigrationProcessHistory(string migrationProcessId)
    {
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

    /// <summary>
    /// The six rate figures are cast to decimal before binding; if their property type is floating
    /// point, a NaN or infinite value makes the cast throw OverflowException before any database
    /// call. The member name AverageThroghput must stay as written, because the anonymous object's
    /// member names are what gets bound as the function's parameters.
    /// </summary>
    public void InsertMigrationProcessHistory(MigrationProcessHistoryEntry history)
    {
        var parameters = new
        {
            MigrationProcessId = history.MigrationProcessId,
            CurrentUsers = history.CurrentUsers,
            AverageThroghput = (decimal)history.AverageThroughput,
            AverageExport = (decimal)history.AverageExport,
            AverageImport = (decimal)history.AverageImport,
            CurrentThroughput = (decimal)history.CurrentThroughput,
            CurrentExport = (decimal)history.CurrentExport,
            CurrentImport = (decimal)history.CurrentImport,
            TotalSizeExported = history.TotalSizeExported,
            TotalSizeImported = history.TotalSizeImported
        };

        ExecuteFunction(_insertMigrationProcessHistorySp, parameters);
    }

    public void ClearMigrationProcessHistory(string migrationProcessId)
    {
        ExecuteFunction(_deleteMigrationProcessHistorySp, new
        {
            MigrationProcessId = migrationProcessId
        });
    }

    #endregion
}
