/*
 * Receives migration control messages on a slave node and hands each one to the matching method of
 * a single injected migration service node. Each handler copies the fields it needs from the
 * message (a migration id, an item, or a migration id plus an id) and calls the node. Nothing is
 * done with the node's results here.
 */
using NServiceBus;
using NLog;
using PoweredBy.MigrationInterface.NServiceBus;
using PoweredBy.MigrationInterface;

namespace PoweredBy.SlaveService.NServiceBus
{
    /// <summary>
    /// Each handler makes the service call itself, so an exception thrown by the service call
    /// reaches the message pipeline and the message is retried.
    /// </summary>
    public class SlaveHandler :
        IHandleMessages<SlaveStopOverallMigrationCommand>,
        IHandleMessages<SlaveStartItemMigrationCommand>,
        IHandleMessages<SlaveStopMigrationItemRequest>,
        IHandleMessages<SlaveRestartMigrationItemRequest>,
        IHandleMessages<MigrationCompletedRequest>,
        IHandleMessages<KillMigrationProcessCommand>

    {
        /// <summary>
        /// Shared by all six handlers; it is assigned only in the constructor, so every message
        /// type reaches the same node.
        /// </summary>
        private readonly IMigrationServiceNode _serviceNode;

        /// <summary>
        /// The node is stored as given, without a null check.
        /// </summary>
        public SlaveHandler(IMigrationServiceNode serviceNode)
        {
            _serviceNode = serviceNode;
        }

        private static readonly Logger logger = LogManager.GetLogger("ObbeNo.SlaveService.NServiceBus.SlaveHandler");

        /// <summary>
        /// Only the migration id is forwarded, unlike the item handlers below, which pass the whole
        /// item.
        /// </summary>
        public void Handle(SlaveStopOverallMigrationCommand message)
        {
            var mesage = message;
            _serviceNode.Stop(mesage.MigrationId);
        }

        public void Handle(SlaveStartItemMigrationCommand message)
        {
            var mesage = message;
            _serviceNode.StartItemMigration(mesage.Item);
        }

        public void Handle(SlaveStopMigrationItemRequest message)
        {
            var mesage = message;
            _serviceNode.StopMigrateItem(mesage.Item);
        }

        public void Handle(SlaveRestartMigrationItemRequest message)
        {
            var mesage = message;
            _serviceNode.RestartMigrateItem(mesage.Item);
        }

        /// <summary>
        /// Completion is reported to the node by migration id alone.
        /// </summary>
        public void Handle(MigrationCompletedRequest message)
        {
            var mesage = message;
            _serviceNode.MigrationCompleted(mesage.MigrationId);
        }

        public void Handle(KillMigrationProcessCommand message)
        {
            var mesage = message;
            // Two values are passed, migration id first and the message's Id second; the node's
            // parameters depend on this order.
            _serviceNode.KillMigrationItemProcess(mesage.MigrationId, mesage.Id);
        }
    }
}
