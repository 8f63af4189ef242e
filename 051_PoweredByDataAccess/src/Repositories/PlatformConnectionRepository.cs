/*
 * Stores platform connection entries through the generic base repository and adds a read and a
 * delete keyed by customer id. Both go through the base's GetList and Execute helpers, each with a
 * procedure name and an anonymous customerId parameter.
 */
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class PlatformConnectionRepository : Repository<PlatformConnectionEntry, int>, IPlatformConnectionRepository
    {
        public PlatformConnectionRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter, "GetPlatformConnections", "GetPlatformConnections", "InsertPlatformConnection", "DeletePlatformConnection", "UpdatePlatformConnection") { }

        public IEnumerable<PlatformConnectionEntry> GetByCustomerId(Guid customerId)
        {
            return GetList("GetPlatformConnectionsByCustomerId", new { customerId });
        }

        /// <summary>
        /// Deletes in one procedure call keyed only by customerId, rather than one base Delete per
        /// entry.
        /// </summary>
        public void DeleteByCustomerId(Guid customerId)
        {
            Execute("DeletePlatformConnectionsByCustomerId", new { customerId });
        }
    }
}
