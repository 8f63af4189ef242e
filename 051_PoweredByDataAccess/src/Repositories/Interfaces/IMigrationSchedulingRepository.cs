/*
 * Scheduling entries per configuration: single lookup, filtered lists in sync and async form,
 * insert, and delete.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IMigrationSchedulingRepository
    {
        MigrationSchedulingEntry Get(Guid configurationId);
        /// <summary>
        /// All three filters are optional and null by default; GetAsync takes the same ones.
        /// </summary>
        List<MigrationSchedulingEntry> Get(Guid? customerId = null, Guid? projectId = null, Guid? configurationId = null);
        Task<List<MigrationSchedulingEntry>> GetAsync(Guid? customerId = null, Guid? projectId = null, Guid? configurationId = null);
        void Insert(MigrationSchedulingEntry entry);
        void Delete(Guid configurationId);
    }
}
