/*
 * Lists the commands a node accepts for migration work: stopping or completing a whole migration
 * by id, starting, stopping, restarting or killing single items, and disposing. SlaveClientFactory
 * supplies instances.
 */
using MelveVia.Grpc.Common.Models;
using System.ServiceModel;
using PoweredBy.MigrationInterface.Models;
using PoweredBy.MigrationInterface;

namespace PoweredBy.MigrationInterface
{
    [ServiceContract]
    public interface IMigrationServiceNode
    {
        void Dispose(bool isShutdown);

        void Stop(string migrationId);

        void StartItemMigration(ItemToMigrate item);

        void StopMigrateItem(ItemToMigrate item);

        void RestartMigrateItem(ItemToMigrate item);
        void MigrationCompleted(string migrationId);

        void KillMigrationItemProcess(string migrationId, string id);
    }
}
