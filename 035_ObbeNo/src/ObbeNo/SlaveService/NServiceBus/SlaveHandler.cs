using System.Threading.Tasks;
using NServiceBus;
using NLog;
using PoweredBy.MigrationInterface.NServiceBus;
using PoweredBy.MigrationInterface;

namespace PoweredBy.SlaveService.NServiceBus
{
    /// <summary>
    /// Each handler runs the service call on the thread pool and waits for it, so an exception
    /// thrown by the service call reaches the message pipeline and the message is retried.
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
            Task.Run(() => { _serviceNode.Stop(mesage.MigrationId); }).Wait();
        }

        public void Handle(SlaveStartItemMigrationCommand message)
        {
            var mesage = message;
            Task.Run(() => { _serviceNode.StartItemMigration(mesage.Item); }).Wait();
        }

        public void Handle(SlaveStopMigrationItemRequest message)
        {
            var mesage = message;
            Task.Run(() => { _serviceNode.StopMigrateItem(mesage.Item); }).Wait();
        }

        public void Handle(SlaveRestartMigrationItemRequest message)
        {
            var mesage = message;
            Task.Run(() => { _serviceNode.RestartMigrateItem(mesage.Item); }).Wait();
        }

        public void Handle(MigrationCompletedRequest message)
        {
            var mesage = message;
            Task.Run(() =>
            {
                _serviceNode.MigrationCompleted(mesage.MigrationId);
            }).Wait();
        }

        public void Handle(KillMigrationProcessCommand message)
        {
            var mesage = message;
            Task.Run(() =>
            {
                // Both the migration and the item id are passed to pick out the process.
                _serviceNode.KillMigrationItemProcess(mesage.MigrationId, mesage.Id);
            }).Wait();
        }
    }
}
