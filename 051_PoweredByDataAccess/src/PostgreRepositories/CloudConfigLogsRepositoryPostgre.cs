using mireza.Common;
using mireza.Common.Database;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;

namespace PoweredBy.DataAccess.PostgreRepositories;

/// <summary>
/// The Cloud Config clients' log lines on PostgreSQL (the PostgreSQL twin of
/// CloudConfigLogsRepository): written by the client's SetCloudConfigLog, read page by page by
/// the portal's logs page.
/// </summary>
public class CloudConfigLogsRepositoryPostgre : RepositoryPostgre<CloudConfigLogsEntry, int>, ICloudConfigLogsRepository
{
    private const string GET_COUNT_SP = "GetCloudConfigLogsCount";

    public CloudConfigLogsRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) :
        base(connectionFactory, retryExecuter, "GetCloudConfigLogs", "GetCloudConfigLogsByProjectIdAndImportName", "InsertCloudConfigLog", "", "")
    {
    }

    public List<CloudConfigLogsEntry> GetAll(int cloudConfigAdministrationItemId)
    {
        return ExecuteListFunctionInternal<CloudConfigLogsEntry>(_getByIdSp, new { p_CloudConfigAdministrationItemId = cloudConfigAdministrationItemId }).ToList();
    }

    /// <summary>Writes the line (an item id of 0 is no item) and sets its new id.</summary>
    public override void Insert(CloudConfigLogsEntry cloudConfigLog)
    {
        cloudConfigLog.Id = ExecuteScalarFunctionInternal<int>(_insertSp, new
        {
            p_CloudConfigAdministrationItemId = cloudConfigLog.CloudConfigAdministrationItemId,
            p_ProjectId = cloudConfigLog.ProjectId,
            p_ImportName = cloudConfigLog.ImportName,
            p_Action = cloudConfigLog.Action,
            p_Description = cloudConfigLog.Description,
            p_IpAddress = cloudConfigLog.IpAddress,
            p_Date = DateTime.SpecifyKind(cloudConfigLog.Date, DateTimeKind.Unspecified),
            p_ClientVersion = cloudConfigLog.ClientVersion
        });
    }

    /// <summary>One page of the project's lines through the filters (the first sort column only) and the count of all.</summary>
    public TotalCloudConfigLogsEntry GetByProjectIdAndImportName(Guid projectId, string importName, Paging paging, CloudConfigLogsFilterParams filter)
    {
        var sort = paging.SortColumns?.FirstOrDefault();
        return new TotalCloudConfigLogsEntry
        {
            Total = ExecuteScalarFunctionInternal<int>(GET_COUNT_SP, new
            {
                p_ProjectId = projectId,
                p_ImportName = importName,
                p_FilterImportName = filter?.ImportName,
                p_Action = filter?.Action,
                p_Description = filter?.Description,
                p_ClientVersion = filter?.ClientVersion,
                p_ItemType = filter?.CloudConfigItemType
            }),
            Items = ExecuteListFunctionInternal<CloudConfigLogsEntry>(_getAllSp, new
            {
                p_ProjectId = projectId,
                p_ImportName = importName,
                p_PageSize = paging.PageSize,
                p_PageNumber = paging.PageNumber,
                p_SortColumn = sort?.ColumnName ?? string.Empty,
                p_SortDirection = sort?.SortDirection == SortDirection.Desc ? "Desc" : "Asc",
                p_FilterImportName = filter?.ImportName,
                p_Action = filter?.Action,
                p_Description = filter?.Description,
                p_ClientVersion = filter?.ClientVersion,
                p_ItemType = filter?.CloudConfigItemType
            }).ToList()
        };
    }
}
