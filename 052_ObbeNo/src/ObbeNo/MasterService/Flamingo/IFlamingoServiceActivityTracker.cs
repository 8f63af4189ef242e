/*
 * Records migration activity asynchronously: starts, cancellations, completions, failures of whole
 * migrations or of single items, and infrastructure load. Cancellation has two overloads, one
 * taking StartMigrationData and one taking ProcessingMigrationInfo; infrastructure tracking takes
 * the active secondaries and a count of queued items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common.Models;

namespace PoweredBy.MasterService.Flamingo
{
    public interface IFlamingoServiceActivityTracker
    {
        Task TrackStartMigration(StartMigrationData migrationData);
        Task TrackCancelMigration(StartMigrationData migrationData);
        Task TrackCancelMigration(ProcessingMigrationInfo processingMigration);
        Task TrackCompletedMigration(ProcessingMigrationInfo processingMigration, MigrationStateInfo migrationStateInfo);
        Task TrackFailedMigration(StartMigrationData migrationData, string errorMessage);
        Task TrackFailedMigrationItem(ProcessingMigrationInfo processingMigration, string itemId);
        Task TrackInfrastructureActivity(List<ActiveSecondaryServiceData> activeSecondaries, int queuedMigrationItems);
    }
}
