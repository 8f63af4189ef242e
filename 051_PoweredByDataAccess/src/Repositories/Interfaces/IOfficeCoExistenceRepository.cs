/*
 * Tracks a co-existence run between a source and a destination domain under a string id, with a
 * status and a list of progress steps.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models.CoExistence;
using PoweredBy.DataAccess.Models.OfficeCoExistence;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IOfficeCoExistenceRepository
    {
        OfficeCoExistenceEntry GetById(string id);
        void Create(string id, string sourceDomain, string destinationDomain);
        /// <summary>
        /// completedOn is optional and null by default.
        /// </summary>
        void SetStatus(string id, OfficeCoExistenceStatus status, DateTime? completedOn = null);
        IEnumerable<OfficeCoExistenceProgressEntry> GetProgress(string id);
        /// <summary>
        /// Returns an int id, which UpdateProgressStep takes to change that step's status and
        /// message.
        /// </summary>
        int AddProgressStep(OfficeCoExistenceProgressEntry entry);
        void UpdateProgressStep(int id, OfficeCoExistenceProgressStepStatus status, string message);

        /// <summary>
        /// Takes no id, so it applies across all runs.
        /// </summary>
        void ResetRunningStatuses();
    }
}
