using mireza.Common;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// DB connection (postgreSql) provider for the master registry entity
    /// </summary>
    public class MasterRegistryRepositoryPostgre : BaseRepositoryPostgre<MasterRegistryEntry>, IMasterRegistryRepository
    {
        #region Constructor
        /// <summary>
        /// Creates a new instance of the class MasterRegistryRepositoryPostgre
        /// </summary>
        /// <param name="connectionFactory">DB connection communicator</param>
        /// <param name="retryExecuter">Provides the ability to retry on fail</param>
        public MasterRegistryRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets the first or default master registry entry
        /// </summary>
        /// <returns>Nullable MasterRegistryEntry object</returns>
        public MasterRegistryEntry Get()
        {
            // No parameters are sent; the function yields at most the first entry.
            return Get("GetMasterRegistry", null);
        }

        /// <summary>
        /// Updates the values of the given entity in the database if one already exists, otherwise inserts it
        /// </summary>
        /// <param name="entity">Entity with values to be updated or inserted</param>
        public void InsertOrUpdate(MasterRegistryEntry entity)
        {
            // Takes no key; the registry is treated as a single row that the function creates or
            // replaces.
            ExecuteFunction("InsertOrUpdateMasterRegistry",
                new
                {
                    MasterEndpoint = entity.MasterEndpoint,
                    TimeStamp = entity.Timestamp,
                    HostName = entity.HostName,
                    PrimaryServiceUrl = entity.PrimaryServiceUrl
                });
        }

        /// <summary>
        /// Updates the values of the given entity in the database if one already exists, otherwise does nothing
        /// </summary>
        /// <param name="entity">Entity with values to be updated</param>
        public void Update(MasterRegistryEntry entity)
        {
            // Same fields as the insert or update, but when no row exists nothing is written.
            ExecuteFunction("UpdateMasterRegistry",
                new
                {
                    MasterEndpoint = entity.MasterEndpoint,
                    TimeStamp = entity.Timestamp,
                    HostName = entity.HostName,
                    PrimaryServiceUrl = entity.PrimaryServiceUrl
                });
        }
        #endregion
    }
}
