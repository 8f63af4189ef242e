/*
 * Reads idle connection records from the GetIdleConnections function and returns them as a list.
 */
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    public class PostgreIdleConnectionRepository : BaseRepositoryPostgre<IdleConnectionInfoEntry>, IIdleConnectionRepository
    {
        private const string GET_IDLE_CONNECTIONS = "GetIdleConnections";
        /// <summary>
        /// Only handles Idle Datasource Connection and Provider Connection.
        /// </summary>
        public PostgreIdleConnectionRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter) { }

        /// <summary>
        /// Passes null parameters to the function. ToList copies the rows so the caller can index
        /// and count them.
        /// </summary>
        public IList<IdleConnectionInfoEntry> GetIdleConnections()
        {
            return GetList<IdleConnectionInfoEntry>(GET_IDLE_CONNECTIONS, null).ToList();
        }
    }
}
