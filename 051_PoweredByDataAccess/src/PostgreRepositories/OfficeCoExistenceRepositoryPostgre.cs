/*
 * Persists coexistence runs between a source and a destination domain, keyed by a string id,
 * together with the progress steps of each run. Create stores the run with status Created.
 * SetStatus moves it on and can record a completion time, and ResetRunningStatuses resets runs in
 * bulk inside the database. Steps are added with AddProgressStep, which returns an int, and are
 * changed later through UpdateProgressStep using an int step id.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models.CoExistence;
using PoweredBy.DataAccess.Models.OfficeCoExistence;
using PoweredBy.DataAccess.Repositories.Interfaces;
using mireza.Common;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class OfficeCoExistenceRepositoryPostgre : BaseQueryRepositoryPostgre, IOfficeCoExistenceRepository
{
    #region Const

    private const string GET_BY_ID_SP = "OfficeCoExistence_GetById";
    private const string CREATE_SP = "OfficeCoExistence_Create";
    private const string RESET_RUNNING_STATUSES_SP = "OfficeCoExistence_ResetRunningStatuses";
    private const string SET_STATUS_SP = "OfficeCoExistence_SetStatus";
    private const string ADD_PROGRESS_STEP_SP = "OfficeCoExistence_AddProgressStep";
    private const string UPDATE_PROGRESS_STEP_SP = "OfficeCoExistence_UpdateProgressStep";
    private const string GET_PROGRESS_SP = "OfficeCoExistence_GetProgress";

    #endregion

    #region Constructor

    public OfficeCoExistenceRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
    {
    }

    #endregion

    #region Methods

    public int AddProgressStep(OfficeCoExistenceProgressEntry entry)
    {
        // Step and Status are cast to short. The int returned is the function's scalar result, and
        // UpdateProgressStep likewise identifies a step by an int.
        return ExecuteScalarFunctionInternal<int>(ADD_PROGRESS_STEP_SP, new
        {
            OfficeCoExistenceId = entry.OfficeCoExistenceId,
            Step = (short)entry.Step,
            Message = entry.Message,
            Status = (short)entry.Status,
        });
    }

    public void Create(string id, string sourceDomain, string destinationDomain)
    {
        // The status is fixed to Created here, so callers cannot choose the initial status of a
        // run.
        ExecuteFunction(CREATE_SP, new
        {
            Id = id,
            SourceDomain = sourceDomain,
            DestinationDomain = destinationDomain,
            Status = (short)OfficeCoExistenceStatus.Created
        });
    }

    public OfficeCoExistenceEntry GetById(string id)
    {
        return ExecuteSingleFunctionInternal<OfficeCoExistenceEntry>(GET_BY_ID_SP, new
        {
            Id = id,
        });
    }

    public IEnumerable<OfficeCoExistenceProgressEntry> GetProgress(string id)
    {
        return GetList<OfficeCoExistenceProgressEntry>(GET_PROGRESS_SP, new
        {
            Id = id,
        });
    }

    public void ResetRunningStatuses()
    {
        ExecuteFunction(RESET_RUNNING_STATUSES_SP, null, null);
    }

    public void SetStatus(string id, OfficeCoExistenceStatus status, DateTime? completedOn = null)
    {
        // completedOn defaults to null, so a status change without a completion time sends a null
        // CompletedOn.
        ExecuteFunction(SET_STATUS_SP, new
        {
            Id = id,
            Status = (short)status,
            CompletedOn = completedOn
        });
    }

    public void UpdateProgressStep(int id, OfficeCoExistenceProgressStepStatus status, string message)
    {
        ExecuteFunction(UPDATE_PROGRESS_STEP_SP, new
        {
            Id = id,
            Status = (short)status,
            Message = message
        });
    }

    #endregion
}
