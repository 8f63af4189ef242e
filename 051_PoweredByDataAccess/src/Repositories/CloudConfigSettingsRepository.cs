/*
 * Manages per-project cloud-config settings through stored procedures called with Dapper. Several
 * projects are loaded in one call by passing their ids as a table-valued parameter. Insert and
 * update take the two feature flags for one project. A single project's row is loaded by its
 * project id.
 */
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories
{
    public class CloudConfigSettingsRepository : Repository<CloudConfigSettingsEntry, int>, ICloudConfigSettingsRepository
    {
        public CloudConfigSettingsRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) :
                   base(connectionFactory, retryExecuter, "GetCloudConfigSettingsItem", "GetCloudConfigSettingsItems", "InsertCloudConfigSettingsItem", "", "UpdateCloudConfigSettingsItem")
        {

        }

        public List<CloudConfigSettingsEntry> GetAll(List<Guid> projectIds)
        {
            // Starts empty, so an empty list is returned if the read produces no rows.
            var items = new List<CloudConfigSettingsEntry>();
            using (IDbConnection conn = _connectionFactory.CreateConnection())
            {
                conn.Open();
                // Each project id fills the Value column of the table type; a null list throws
                // before the query is sent.
                using (var res = conn.QueryMultiple(_getAllSp, new { projectIds = DbHelpers.AsTableValuedParameter(projectIds.Select(v => new { Value = v }), "[dbo].[ProjectIds]") }, null, null, CommandType.StoredProcedure))
                {
                    // Only the first result set is read, even though the call is made as a
                    // multi-result query.
                    items = res.Read<CloudConfigSettingsEntry>().ToList();
                }
            }
            return items;
        }

        public void Update(Guid projectId, bool enabledCloudConfig, bool enabledForceMigration)
        {
            using (IDbConnection conn = _connectionFactory.CreateConnection())
            {
                conn.Open();
                // The timeout of 0 means no command time limit, and both flags are always written
                // together.
                conn.Query(_updateSp, new { projectId, enabledCloudConfig, enabledForceMigration }, commandTimeout: 0, commandType: CommandType.StoredProcedure);
            }
        }

        public void Insert(Guid projectId, bool enabledCloudConfig, bool enabledForceMigration)
        {
            using (IDbConnection conn = _connectionFactory.CreateConnection())
            {
                conn.Open();
                // Same parameters and timeout as Update, but sent to the insert procedure.
                conn.Query(_insertSp, new { projectId, enabledCloudConfig, enabledForceMigration }, commandTimeout: 0, commandType: CommandType.StoredProcedure);
            }
        }

        public CloudConfigSettingsEntry GetByProjectId(Guid projectId)
        {
            return ExecuteQuerySingle(_getByIdSp, new { projectId });
        }
    }
}
