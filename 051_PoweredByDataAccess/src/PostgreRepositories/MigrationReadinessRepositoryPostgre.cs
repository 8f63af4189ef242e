/*
 * Persists migration-readiness runs and their per-validator progress, with runs keyed by the
 * configuration Guid. A run is inserted and later updated with its completion date, warnings,
 * results path and status. Progress entries carry their own Guid Id, so each can be inserted and
 * then have its message and status changed. Statuses and validator types are cast to short before
 * binding, while IsOtherRunning and ResetRunningStatuses leave the running-state logic to database
 * functions.
 */
using PoweredBy.DataAccess.Models.MigrationReadiness;
using PoweredBy.DataAccess.Repositories.Interfaces;
using mireza.Common;
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class MigrationReadinessRepositoryPostgre : BaseQueryRepositoryPostgre, IMigrationReadinessRepository
{
    #region Consts

    private const string INSERT_SP = "MigrationReadiness_Insert";
    private const string GET_SP = "MigrationReadiness_Get";
    private const string RESET_RUNNING_STATUSES_SP = "MigrationReadiness_ResetRunningStatuses";
    private const string UPDATE_SP = "MigrationReadiness_Update";
    private const string INSERT_PROGRESS_ENTRY_SP = "MigrationReadiness_InsertProgressEntry";
    private const string UPDATE_PROGRESS_ENTRY_SP = "MigrationReadiness_UpdateStatusProgressEntry";
    private const string GET_PROGRESS_SP = "MigrationReadiness_GetProgress";
    private const string IS_OTHER_RUNNING_SP = "MigrationReadiness_IsOtherRunning";

    #endregion

    #region Constructor

    public MigrationReadinessRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
    {
    }

    #endregion

    #region Methods

    public MigrationReadinessEntry Get(Guid configurationId)
    {
        return ExecuteSingleFunctionInternal<MigrationReadinessEntry>(GET_SP, new { ConfigurationId = configurationId });
    }

    public IEnumerable<MigrationReadinessProgressEntry> GetProgress(Guid configurationId)
    {
        return GetList<MigrationReadinessProgressEntry>(GET_PROGRESS_SP, new { ConfigurationId = configurationId });
    }

    public void Insert(MigrationReadinessEntry entry)
    {
        // The conditional on CompletedDate yields a DateTime? member that is null when no
        // completion date is set. ConfigurationId and ImportDomain keep their property names
        // through projection initializers, and those names are what the function receives.
        ExecuteFunction(INSERT_SP, new
        {
            entry.ConfigurationId,
            entry.ImportDomain,
            CompletedDate = entry.CompletedDate == null ? (DateTime?)null : entry.CompletedDate,
            Warnings = entry.Warnings,
            ResultsPath = entry.ResultsPath,
            Status = (short)entry.Status
        });
    }

    public void InsertProgressEntry(MigrationReadinessProgressEntry entry)
    {
        // Id comes from the caller and is not generated here; it is the same Guid that is later
        // passed to UpdateProgressEntry.
        ExecuteFunction(INSERT_PROGRESS_ENTRY_SP, new
        {
            Id = entry.Id,
            ConfigurationId = entry.ConfigurationId,
            Title = entry.Title,
            Message = entry.Message,
            Status = (short)entry.Status,
            ValidatorType = (short)entry.ValidatorType,
        });
    }

    public void ResetRunningStatuses()
    {
        // No parameters are sent, so which runs count as running and what they are reset to is
        // decided by the database function.
        ExecuteFunction(RESET_RUNNING_STATUSES_SP, null, null);
    }

    public void Update(MigrationReadinessEntry entry)
    {
        ExecuteFunction(UPDATE_SP, new
        {
            entry.ConfigurationId,
            entry.CompletedDate,
            entry.Warnings,
            entry.ResultsPath,
            Status = (short)entry.Status
        });
    }

    public void UpdateProgressEntry(Guid id, string message, TestStatus status)
    {
        ExecuteFunction(UPDATE_PROGRESS_ENTRY_SP, new
        {
            Id = id,
            Message = message,
            Status = (short)status
        });
    }

    public bool IsOtherRunning(Guid configurationId)
    {
        // Reads one boolean scalar from the function for the given configuration id.
        return ExecuteScalarFunctionInternal<bool>(IS_OTHER_RUNNING_SP, new { ConfigurationId = configurationId });
    }

    #endregion
}
