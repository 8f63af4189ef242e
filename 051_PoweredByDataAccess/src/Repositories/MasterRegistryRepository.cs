/*
 * Reads and writes the master registry through three named stored procedures. The entity itself is
 * passed as the parameter object.
 */
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
    public class MasterRegistryRepository : BaseRepository<MasterRegistryEntry>, IMasterRegistryRepository
    {
        public MasterRegistryRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter) { }

        public MasterRegistryEntry Get()
        {
            // A null parameter object is passed because the procedure takes no arguments, and the
            // single result comes back as one entry.
            return Get("GetMasterRegistry", null);
        }

        /// <summary>
        /// Both write methods pass the whole entity, so its property names have to line up with
        /// each procedure's parameters.
        /// </summary>
        public void InsertOrUpdate(MasterRegistryEntry entity)
        {
            Execute("InsertOrUpdateMasterRegistry", entity);
        }

        public void Update(MasterRegistryEntry entity)
        {
            Execute("UpdateMasterRegistry", entity);
        }
    }
}
