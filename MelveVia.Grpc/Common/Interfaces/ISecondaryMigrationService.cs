using MelveVia.Grpc.Common.Models.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// A secondary migration service: runs the worker processes of the items the primary sends it.
    /// </summary>
    public interface ISecondaryMigrationService
    {
        bool TemporaryStopped { get; }
        void Stop(string migrationId, StopReason stopReason = StopReason.Complete);
        void MigrationCompleted(string migrationId);
        Task<int> GetCurrentlyProccessedItemsCountAsync(string migrationId = null);
        int GetCurrentlyProccessedItemsCount(string migrationId = null);
        void StartItemMigration(ItemToMigrate item);
        void StopMigrateItem(ItemToMigrate item);
        void RestartMigrateItem(ItemToMigrate item);
        void Dispose(bool isShutdown);
        int GetTotalActiveMigrationWorkers();
        Dictionary<string, List<SecondaryServiceProcessingItem>> GetState();
        PendingOperation GetPendingOperation();
        void KillMigrationItemProcess(string migrationId, string id);
    }
}
