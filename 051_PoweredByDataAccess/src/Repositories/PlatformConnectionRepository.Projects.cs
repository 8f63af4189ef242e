using mireza.Migration.Core.Enums;
using PoweredBy.DataAccess.Models;
using System;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class PlatformConnectionRepository
    {
        private const string SP_GET_PLATFORMCONNECTIONSWITHPROJECTCOUNT_BY_CUSTOMERID = "GetPlatformConnectionsWithProjectCountByCustomerId";
        private const string SP_GET_NUMBEROFCONNECTEDPROJECTS_BY_CONNECTIONID = "GetNumberOfConnectedProjectsByConnectionId";

        public IEnumerable<PlatformConnectionWithProjectCountEntry> GetSummaryWithProjectCountByCustomerId(Guid customerId, PlatformProjectConnectionType? connectionType = null)
        {
            return GetList<PlatformConnectionWithProjectCountEntry>(SP_GET_PLATFORMCONNECTIONSWITHPROJECTCOUNT_BY_CUSTOMERID,
                new { CustomerId = customerId, ConnectionType = connectionType });
        }

        public int GetNumberOfConnectedProjectsByConnectionId(int connectionId)
        {
            return ExecuteScalar<int>(SP_GET_NUMBEROFCONNECTEDPROJECTS_BY_CONNECTIONID, new { ConnectionId = connectionId });
        }

        /// <summary>
        /// As Insert, with ForceUniqueName: the procedure stores the name made unique when the
        /// customer already has a connection of that name. The new id is written to entity.Id.
        /// </summary>
        public void InsertWithUniqueName(PlatformConnectionEntry entity)
        {
            entity.Id = ExecuteScalar<int>(_insertSp, new
            {
                entity.CustomerId,
                entity.Platform,
                entity.Domain,
                entity.Name,
                entity.ConnectionType,
                entity.Settings,
                entity.TestStatus,
                entity.MigratedFromVersion,
                entity.Tags,
                entity.CreatedOn,
                ForceUniqueName = true
            });
        }
    }
}
