/*
 * Manages master state rows scoped to a machine name. The entries can be listed or deleted per
 * machine, or updated one entity at a time, through stored procedures.
 */
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using mireza.Common;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories
{
    public class MasterStateRepository : BaseRepository<MasterStateEntity>, IMasterStateRepository
    {
        public MasterStateRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter) { }

        public void ClearAll(string machineName)
        {
            // This deletes every state for the given machine and leaves other machines' rows
            // alone, as long as the procedure filters on MachineName.
            Execute("DeleteMasterStates", new { MachineName = machineName });
        }

        public IEnumerable<MasterStateEntity> GetAll(string machineName)
        {
            return GetList("GetMasterStates", new { MachineName = machineName });
        }

        /// <summary>
        /// Unlike the other two calls, this has no machine argument, so any scoping comes from the
        /// fields of the entity passed in.
        /// </summary>
        public void Update(MasterStateEntity entity)
        {
            Execute("UpdateMasterState", entity);
        }
    }
}
