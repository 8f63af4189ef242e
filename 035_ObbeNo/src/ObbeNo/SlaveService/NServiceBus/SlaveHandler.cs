using System.Threading.Tasks;
using NServiceBus;
using NLog;
using PoweredBy.MigrationInterface.NServiceBus;
using PoweredBy.MigrationInterface;

namespace PoweredBy.SlaveService.NServiceBus
{
    /// <summary>
    /// Each handler only queues the service call on the thread pool and returns at once, so the
    /// message counts as handled before the work runs. An exception thrown by the service call
    /// stays in the task and never reaches the message pipeline, so such a failure is not retried.
    /// </summary>
    public class SlaveHandler :
        IHandleMessages<SlaveStopOverallMigrationCommand>,
        IHandleMessages<SlaveStartItemMigrationCommand>,
        IHandleMessages<SlaveStopMigrationItemRequest>,
        IHandleMessages<SlaveRestartMigrationItemRequest>,
        IHandleMessages<MigrationCompletedRequest>,
        IHandleMessages<KillMigrationProcessCommand>

    {
        private readonly IMigrationServiceNode _serviceNode;

        public SlaveHandler(IMigrationServiceNode serviceNode)
        {
            _serviceNode = serviceNode;
        }

        private static readonly Logger logger = LogManager.GetLogger("ObbeNo.SlaveService.NServiceBus.SlaveHandler");

        public void Handle(SlaveStopOverallMigrationCommand message)
        {
            var mesage = message;
            // Background calls carry no ordering. A stop and a later start for the same migration
            // may run in either order or at the same time.
            Task.Run(() => { _serviceNode.Stop(mesage.MigrationId); });
        }

        public void Handle(SlaveStartItemMigrationCommand message)
        {
            var mesage = message;
            Task.Run(() => { _serviceNode.StartItemMigration(mesage.Item); });
        }

        public void Handle(SlaveStopMigrationItemRequest message)
        {
            var mesage = message;
            Task.Run(() => { _serviceNode.StopMigrateItem(mesage.Item); });
        }

        public void Handle(SlaveRestartMigrationItemRequest message)
        {
            var mesage = message;
            Task.Run(() => { _serviceNode.RestartMigrateItem(mesage.Item); });
        }

        public void Handle(MigrationCompletedRequest message)
        {
            var mesage = message;
            Task.Run(() =>
            {
                _serviceNode.MigrationCompleted(mesage.MigrationId);
            });
        }

        public void Handle(KillMigrationProcessCommand message)
        {
            var mesage = message;
            Task.Run(() =>
            {
                // Both the migration and the item id are passed to pick out the process.
                _serviceNode.KillMigrationItemProcess(mesage.MigrationId, mesage.Id);
            });
        }
    }
}
