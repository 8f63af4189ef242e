using System.Collections.Generic;
using mireza.Common;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// DB connection (postgreSql) provider for the master state entity
    /// </summary>
    public class MasterStateRepositoryPostgre : BaseRepositoryPostgre<MasterStateEntity>, IMasterStateRepository
    {
        #region Constructor
        /// <summary>
        /// Creates a new instance of the class MasterStateRepositoryPostgre
        /// </summary>
        /// <param name="connectionFactory">DB connection communicator</param>
        /// <param name="retryExecuter">Provides the ability to retry on fail</param>
        public MasterStateRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Deletes the MasterStateEntity entries of the given machine from the database
        /// </summary>
        public void ClearAll(string machineName)
        {
            // Removes every state of the given machine, not only the stale ones.
            ExecuteFunction("DeleteMasterStates", new
            {
                MachineName = machineName
            });
        }

        /// <summary>
        /// Gets all master state entities of the given machine
        /// </summary>
        /// <returns>Collection of MasterStateEntity objects</returns>
        public IEnumerable<MasterStateEntity> GetAll(string machineName)
        {
            // An unknown machine name yields an empty collection.
            return GetList("GetMasterStates", new { MachineName = machineName });
        }

        /// <summary>
        /// Updates the fields of the supplied entity using the provided DB connection
        /// </summary>
        /// <param name="entity">The instance of the entity to be updated</param>
        public void Update(MasterStateEntity entity)
        {
            // Only the data is updated; the machine name of the row stays as it was.
            ExecuteFunction("UpdateMasterState",
                new
                {
                    entity.Id,
                    entity.Data
                });
        }
        #endregion
    }
}
