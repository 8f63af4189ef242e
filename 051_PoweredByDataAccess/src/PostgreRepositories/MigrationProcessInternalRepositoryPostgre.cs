/*
 * Wraps five PostgreSQL functions for internal migration-process records keyed by a string id.
 * They cover insert with a migration-data string, fetch, delete, setting the migration start date,
 * and a parameterless cleanup. Each method hands a function name and an anonymous parameter object
 * to the inherited helpers, so the member names of those objects are what the function receives.
 */
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class MigrationProcessInternalRepositoryPostgre : BaseRepositoryPostgre<MigrationProcessInternalEntry>, IMigrationProcessInternalRepository
{
    #region Const

    private const string GET_SP = "GetMigrationProcessInternal";
    private const string INSERT_SP = "InsertMigrationProcessInternal";
    private const string DELETE_SP = "DeleteMigrationProcessInternal";
    private const string CLEANUP_SP = "CleanupMigrationProcessInternal";
    private const string UPDATE_MIGRATION_START_DATE_SP = "UpdateMigrationProcessInternalMigrationStartDate";

    #endregion

    #region Constructor

    public MigrationProcessInternalRepositoryPostgre(IConnectionFactory connectionFactory, mireza.Common.IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Inserts one record; id and migrationData are passed unchanged, and nothing here checks for a
    /// null or duplicate id.
    /// </summary>
    public void Insert(string id, string migrationData)
    {
        ExecuteFunction(INSERT_SP, new
        {
            Id = id,
            MigrationData = migrationData
        });
    }

    public void Delete(string id)
    {
        ExecuteFunction(DELETE_SP, new
        {
            Id = id
        });
    }

    /// <summary>
    /// Both arguments are null, so no parameters are sent and which rows are removed is decided
    /// entirely inside the database function.
    /// </summary>
    public void Cleanup()
    {
        ExecuteFunction(CLEANUP_SP, null, null);
    }

    public MigrationProcessInternalEntry Get(string id)
    {
        return base.Get(GET_SP, new
        {
            Id = id
        });
    }

    public void UpdateMigrationStartDate(string id, DateTime migrationStartDate)
    {
        ExecuteFunction(UPDATE_MIGRATION_START_DATE_SP, new
        {
            Id = id,
            MigrationStartDate = migrationStartDate
        });
    }

    #endregion
}
