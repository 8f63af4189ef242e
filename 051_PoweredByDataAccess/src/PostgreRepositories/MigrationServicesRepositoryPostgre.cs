/*
 * Tracks migration service instances by string service id, each with a state, a version and an
 * update time. InsertOrUpdate writes one service's record. Reads return all services, one by id,
 * or those picked by a minutes threshold. DeleteOutdated purges by a days threshold and returns
 * the function's int result.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using mireza.Common;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class MigrationServicesRepositoryPostgre : BaseRepositoryPostgre<MigrationServiceEntry>, IMigrationServicesRepository
{
    #region Consts

    private const string INSERT_OR_UPDATE_FUNCTION = "InsertOrUpdateMigrationService";
    private const string GET_ACTIVE_FUNCTION = "GetActiveMigrationServices";
    private const string DELETE_OUTDATED_FUNCTION = "DeleteOutdatedMigrationServices";
    private const string GET_ALL_FUNCTION = "GetAllMigrationServices";
    private const string GET_SERVICE_BY_ID_FUNCTION = "GetMigrationServiceById";

    #endregion

    #region Constructor

    public MigrationServicesRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Defaults to 10 days; the returned int is the scalar the function produces and is not
    /// computed here.
    /// </summary>
    public int DeleteOutdated(int daysThreshold = 10)
    {
        return ExecuteScalarFunctionInternal<int>(DELETE_OUTDATED_FUNCTION, new
        {
            DaysThreshold = daysThreshold
        });
    }

    /// <summary>
    /// Defaults to 10 minutes; the threshold is applied inside the database function.
    /// </summary>
    public IEnumerable<MigrationServiceEntry> GetActive(int minutesThreshold = 10)
    {
        return GetList(GET_ACTIVE_FUNCTION, new
        {
            MinutesThreshold = minutesThreshold
        });
    }

    public IEnumerable<MigrationServiceEntry> GetAll()
    {
        // An empty object is passed rather than null, so the call sends no parameters but still
        // takes the parameter-object path.
        return GetList(GET_ALL_FUNCTION, new { });
    }

    public void InsertOrUpdate(string serviceId, MigrationServiceState state, string version, DateTime updatedOn)
    {
        // State is bound as the enum value itself rather than cast to short.
        ExecuteFunction(INSERT_OR_UPDATE_FUNCTION, new
        {
            ServiceId = serviceId,
            State = state,
            Version = version,
            UpdatedOn = updatedOn
        });
    }

    public MigrationServiceEntry GetByServiceId(string serviceId)
    {
        return ExecuteSingleFunctionInternal<MigrationServiceEntry>(GET_SERVICE_BY_ID_FUNCTION, new
        {
            ServiceId = serviceId
        });
    }

    #endregion
}
