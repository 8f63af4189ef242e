/*
 * Tracks readiness checks per configuration: one main entry plus progress entries, each updated
 * with a message and a TestStatus.
 */
using mireza.Common;
using PoweredBy.DataAccess.Models.MigrationReadiness;
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IMigrationReadinessRepository
    {
        void Insert(MigrationReadinessEntry entry);

        MigrationReadinessEntry Get(Guid configurationId);

        void Update(MigrationReadinessEntry entry);

        void InsertProgressEntry(MigrationReadinessProgressEntry entry);

        IEnumerable<MigrationReadinessProgressEntry> GetProgress(Guid configurationId);

        void UpdateProgressEntry(Guid id, string message, TestStatus status);

        /// <summary>
        /// Takes no id, so it acts across all configurations rather than one.
        /// </summary>
        void ResetRunningStatuses();

        /// <summary>
        /// Takes a configuration id and returns a bool about whether another check is running.
        /// </summary>
        bool IsOtherRunning(Guid configurationId);
    }
}
