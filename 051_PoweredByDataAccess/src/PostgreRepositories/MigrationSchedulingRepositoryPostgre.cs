/*
 * Reads and writes migration schedules for configurations through PostgreSQL functions. Lookups
 * accept optional customer, project and configuration Guids, which are all forwarded, null or not,
 * to one query function. The single-configuration Get is built on top of the list form. GetAsync
 * builds the same query text itself and runs it through Dapper on a connection it opens and
 * disposes.
 */
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using Dapper;
using mireza.Common;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class MigrationSchedulingRepositoryPostgre : BaseRepositoryPostgre<MigrationSchedulingEntry>, IMigrationSchedulingRepository
{
    #region Const

    private const string GET_SP = "MigrationScheduling_Get";
    private const string INSERT_SP = "MigrationScheduling_Insert";
    private const string DELETE_SP = "MigrationScheduling_Delete";

    #endregion

    #region Constructor

    public MigrationSchedulingRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
    {
    }

    #endregion

    #region Methods

    public MigrationSchedulingEntry Get(Guid configurationId)
    {
        // Returns the first matching row, or null when none matches; if several rows match, the
        // rest are dropped.
        return Get(null, null, configurationId).FirstOrDefault();
    }

    public List<MigrationSchedulingEntry> Get(Guid? customerId = null, Guid? projectId = null, Guid? configurationId = null)
    {
        var parameters = new
        {
            CustomerId = customerId,
            ProjectId = projectId,
            ConfigurationId = configurationId
        };
        return GetList(GET_SP, parameters).ToList();
    }

    public void Insert(MigrationSchedulingEntry entry)
    {
        // ScheduleType is sent as a short, not as the enum.
        var parameters = new
        {
            ConfigurationId = entry.ConfigurationId,
            ScheduleType = (short)entry.ScheduleType,
            Data = entry.Data
        };

        ExecuteFunction(INSERT_SP, parameters);
    }

    public void Delete(Guid configurationId)
    {
        ExecuteFunction(DELETE_SP, new
        {
            ConfigurationId = configurationId
        });
    }

    public async Task<List<MigrationSchedulingEntry>> GetAsync(Guid? customerId = null, Guid? projectId = null, Guid? configurationId = null)
    {
        var parameters = new
        {
            CustomerId = customerId,
            ProjectId = projectId,
            ConfigurationId = configurationId
        };

        var querry = QueryToExecuteFunctionWithReturnedValue(GET_SP, parameters);

        // The connection is disposed only after the awaited query and ToList finish, so all rows
        // are read while it is still open.
        using (var connection = _connectionFactory.CreateConnection())
        {
            OpenConnection(connection, querry);
            return (await connection.QueryAsync<MigrationSchedulingEntry>(querry, parameters)).ToList();
        }
    }

    #endregion
}
