/*
 * Reads and writes cloud-config administration items through stored procedures called with Dapper,
 * using the connection factory and procedure names held by the base repository. Listing returns
 * one page plus a total count from a single multi-result call. Updates set the Outlook-profile
 * migration flag for one import name or for many at once. Each method opens and disposes its own
 * connection.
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
    public class CloudConfigAdministrationRepository : Repository<CloudConfigAdministrationItemEntry, int>, ICloudConfigAdministrationRepository
    {
        /// <summary>
        /// Procedure names for the bulk update and the id map, which the base constructor does not
        /// receive.
        /// </summary>
        const string _updateAllSp = "UpdateAllCloudConfigAdministrationItems";
        const string _getIdsSp = "GetCloudConfigItemIds";
        public CloudConfigAdministrationRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) :
                   base(connectionFactory, retryExecuter, "GetCloudConfigAdministrationItem", "GetCloudConfigAdministrationItems", "", "", "UpdateCloudConfigAdministrationItems")
        {

        }

        public TotalCloudConfigAdministrationEntry GetAll(Guid projectId, Guid? configurationId, Paging paging, string filter)
        {

            // Sorting defaults to no column and ascending, and only the first sort column is sent:
            // with [Name desc, Id asc] the procedure gets "Name" and "Desc".
            var sortColumn = string.Empty;
            var sortDirection = SortDirection.Asc.ToString();
            var firstSortColumn = paging.SortColumns.FirstOrDefault();
            if (firstSortColumn != null)
            {
                sortColumn = firstSortColumn.ColumnName;
                sortDirection = firstSortColumn.SortDirection.ToString();
            }

            TotalCloudConfigAdministrationEntry items = new TotalCloudConfigAdministrationEntry();
            using (IDbConnection conn = _connectionFactory.CreateConnection())
            {
                conn.Open();
                using (var res = conn.QueryMultiple(_getAllSp, new { projectId, configurationId, paging.PageSize, paging.PageNumber, sortColumn, sortDirection, filter }, commandType: CommandType.StoredProcedure))
                {
                    // The count must come back first and the rows second; Single throws unless the
                    // count set has exactly one row.
                    items.Total = res.Read<int>().Single();
                    items.Items = res.Read<CloudConfigAdministrationItemEntry>().ToList();
                }
            }

            return items;
        }

        public void Update(Guid projectId, string importName, bool migrateOutlookProfile)
        {
            using (IDbConnection conn = _connectionFactory.CreateConnection())
            {
                conn.Open();
                conn.Query(_updateSp, new { importName, migrateOutlookProfile, projectId }, commandTimeout: 0, commandType: CommandType.StoredProcedure);
            }
        }

        public Dictionary<string, int> UpdateAll(Guid projectId, List<string> importNames, List<int> ids, bool migrateOutlookProfile)
        {
            Dictionary<string, int> items;
            // Each import name is wrapped as an object with one property x to fill the table type;
            // a null list throws here, before any connection opens.
            var importNamesTvp = DbHelpers.AsTableValuedParameter(importNames.Select(x => new { x }).ToList(), "[dbo].[ImportNamesItems]");
            using (IDbConnection conn = _connectionFactory.CreateConnection())
            {
                conn.Open();
                // Rows are keyed by import name, so a duplicate or null name in the result makes
                // ToDictionary throw; a timeout of 0 means no command time limit.
                items = conn.Query<CloudConfigAdministrationItemEntry>(_updateAllSp, new { importNames = importNamesTvp, migrateOutlookProfile, ids = DbHelpers.AsTableValuedParameter(ids.Select(v => new { Value = v }), "[dbo].[Array]"), projectId }, commandTimeout: 0, commandType: CommandType.StoredProcedure).ToDictionary(x => x.ImportName, x => x.Id);
            }
            return items;
        }

        public CloudConfigAdministrationItemEntry GetByProjectIdAndImportName(Guid projectId, string importName)
        {
            return ExecuteQuerySingle(_getByIdSp, new { projectId, importName });
        }

        public Dictionary<string, int> GetIds(Guid projectId, Guid? configurationId, string filter)
        {
            // Guid.Empty is sent as NULL, so an empty id and a missing id reach the procedure the
            // same way.
            return GetDictionary<string, int>(_getIdsSp, new { projectId, configurationId = configurationId == Guid.Empty ? null : configurationId, filter });
        }
    }
}
