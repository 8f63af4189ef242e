using mireza.Common;
using mireza.Common.Database;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;

namespace PoweredBy.DataAccess.PostgreRepositories;

/// <summary>
/// The per-user Cloud Config items of a project on PostgreSQL (the PostgreSQL twin of
/// CloudConfigAdministrationRepository): the users are the import names of the project's
/// batches, each with its item (id -1 until the user's switch is first set).
/// </summary>
public class CloudConfigAdministrationRepositoryPostgre : RepositoryPostgre<CloudConfigAdministrationItemEntry, int>, ICloudConfigAdministrationRepository
{
    private const string GET_COUNT_SP = "GetCloudConfigAdministrationItemsCount";
    private const string UPDATE_ALL_SP = "UpdateAllCloudConfigAdministrationItems";
    private const string GET_IDS_SP = "GetCloudConfigItemIds";

    public CloudConfigAdministrationRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) :
        base(connectionFactory, retryExecuter, "GetCloudConfigAdministrationItem", "GetCloudConfigAdministrationItems", "", "", "UpdateCloudConfigAdministrationItems")
    {
    }

    /// <summary>One page of the users (the first sort column only) and the count of all.</summary>
    public TotalCloudConfigAdministrationEntry GetAll(Guid projectId, Guid? configurationId, Paging paging, string filter)
    {
        var sort = paging.SortColumns?.FirstOrDefault();
        return new TotalCloudConfigAdministrationEntry
        {
            Total = ExecuteScalarFunctionInternal<int>(GET_COUNT_SP, new { p_ProjectId = projectId, p_ConfigurationId = configurationId, p_Filter = filter }),
            Items = ExecuteListFunctionInternal<CloudConfigAdministrationItemEntry>(_getAllSp, new
            {
                p_ProjectId = projectId,
                p_ConfigurationId = configurationId,
                p_PageSize = paging.PageSize,
                p_PageNumber = paging.PageNumber,
                p_SortColumn = sort?.ColumnName ?? string.Empty,
                p_SortDirection = sort?.SortDirection == SortDirection.Desc ? "Desc" : "Asc",
                p_Filter = filter
            }).ToList()
        };
    }

    public void Update(Guid projectId, string importName, bool migrateOutlookProfile)
    {
        ExecuteFunction(_updateSp, new { p_ProjectId = projectId, p_ImportName = importName, p_MigrateOutlookProfile = migrateOutlookProfile });
    }

    /// <summary>Sets the switch of the named users and of the items given by id; import name to id of each.</summary>
    public Dictionary<string, int> UpdateAll(Guid projectId, List<string> importNames, List<int> ids, bool migrateOutlookProfile)
    {
        return GetDictionary<string, int>(UPDATE_ALL_SP, new
        {
            p_ProjectId = projectId,
            p_ImportNames = (importNames ?? new List<string>()).ToArray(),
            p_Ids = (ids ?? new List<int>()).ToArray(),
            p_MigrateOutlookProfile = migrateOutlookProfile
        });
    }

    public CloudConfigAdministrationItemEntry GetByProjectIdAndImportName(Guid projectId, string importName)
    {
        return ExecuteSingleFunctionInternal<CloudConfigAdministrationItemEntry>(_getByIdSp, new { p_ProjectId = projectId, p_ImportName = importName });
    }

    public Dictionary<string, int> GetIds(Guid projectId, Guid? configurationId, string filter)
    {
        return GetDictionary<string, int>(GET_IDS_SP, new { p_ProjectId = projectId, p_ConfigurationId = configurationId == Guid.Empty ? null : configurationId, p_Filter = filter });
    }
}
