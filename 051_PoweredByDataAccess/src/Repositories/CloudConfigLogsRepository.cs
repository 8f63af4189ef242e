/*
 * Stores and reads cloud-config log records through stored procedures called with Dapper. Insert
 * sends one record's fields as named parameters. The log list for one administration item comes
 * back whole. The list for a project and import name comes back a page at a time, with a total
 * count from the same call. Each method opens and disposes its own connection.
 */
using mireza.Common;
using mireza.Common.Database;
using Dapper;
using PoweredBy.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories
{
    public class CloudConfigLogsRepository : Repository<CloudConfigLogsEntry, int>, ICloudConfigLogsRepository
    {
        public CloudConfigLogsRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) :
                   base(connectionFactory, retryExecuter, "GetCloudConfigLogs", "GetCloudConfigLogsByProjectIdAndImportName", "InsertCloudConfigLog", "", "")
        {

        }

        public List<CloudConfigLogsEntry> GetAll(int cloudConfigAdministrationItemId)
        {
            // Returns every log row for the administration item, with no paging.
            return GetList(_getByIdSp, new { cloudConfigAdministrationItemId }).ToList();
        }

        /// <summary>
        /// Only these eight fields are sent as parameters, so the record's Id is not passed and
        /// nothing is read back from the insert.
        /// </summary>
        public override void Insert(CloudConfigLogsEntry cloudConfigLog)
        {
            using (IDbConnection conn = _connectionFactory.CreateConnection())
            {
                conn.Open();
                conn.Query(_insertSp, new
                {
                    cloudConfigLog.CloudConfigAdministrationItemId,
                    cloudConfigLog.ProjectId,
                    cloudConfigLog.ImportName,
                    cloudConfigLog.Action,
                    cloudConfigLog.Description,
                    cloudConfigLog.IpAddress,
                    cloudConfigLog.Date,
                    cloudConfigLog.ClientVersion
                }, commandType: CommandType.StoredProcedure);
            }
        }

        public TotalCloudConfigLogsEntry GetByProjectIdAndImportName(Guid projectId, string importName, Paging paging, CloudConfigLogsFilterParams filter)
        {
            // As in the administration list, only the first sort column is used; with no sort
            // columns the procedure gets an empty column and "Asc".
            var sortColumn = string.Empty;
            var sortDirection = SortDirection.Asc.ToString();
            var firstSortColumn = paging.SortColumns.FirstOrDefault();
            if (firstSortColumn != null)
            {
                sortColumn = firstSortColumn.ColumnName;
                sortDirection = firstSortColumn.SortDirection.ToString();
            }

            TotalCloudConfigLogsEntry items = new TotalCloudConfigLogsEntry();
            using (IDbConnection conn = _connectionFactory.CreateConnection())
            {
                conn.Open();
                // The filter's fields become separate parameters named after its properties, so a
                // null filter throws before the query runs.
                using (var res = conn.QueryMultiple(_getAllSp, new
                {
                    projectId,
                    importName,
                    paging.PageSize,
                    paging.PageNumber,
                    sortColumn,
                    sortDirection,
                    filter.ImportName,
                    filter.Action,
                    filter.Description,
                    filter.ClientVersion,
                    filter.CloudConfigItemType
                }, commandType: CommandType.StoredProcedure))
                {
                    // The total count set must come first and hold exactly one row, or Single
                    // throws; the log rows are read after it.
                    items.Total = res.Read<int>().Single();
                    items.Items = res.Read<CloudConfigLogsEntry>().ToList();
                }
            }

            return items;
        }
    }
}
