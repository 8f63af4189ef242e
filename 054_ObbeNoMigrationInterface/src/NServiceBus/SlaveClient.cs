/*
 * Forwards migration control operations to one slave node by sending a distinct NServiceBus
 * command for each operation to the destination fixed at construction. Each call is a one-way Send
 * that returns once the message is handed to the bus. No reply is awaited, so the result on the
 * slave is not reported back here. Item-level calls carry the whole ItemToMigrate, while
 * migration-level calls carry only identifiers.
 */
using MelveVia.Grpc.Common.Models;
using NServiceBus;
using PoweredBy.MigrationInterface.Models;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class SlaveClient : IMigrationServiceNode
    {
        private readonly IBus _bus;
        /// <summary>
        /// Address of the target node's endpoint. Every Send in this class uses it, so one instance
        /// talks to exactly one node.
        /// </summary>
        private readonly string _destination;

        public SlaveClient(IBus bus, string destination)
        {
            _bus = bus;
            _destination = destination;
        }

        public void StartItemMigration(ItemToMigrate item)
        {
            _bus.Send(_destination, new SlaveStartItemMigrationCommand
            {
                Item = item
            });
        }

        public void StopMigrateItem(ItemToMigrate item)
        {
            _bus.Send(_destination, new SlaveStopMigrationItemRequest
            {
                Item = item
            });
        }

        public void RestartMigrateItem(ItemToMigrate item)
        {
            _bus.Send(_destination, new SlaveRestartMigrationItemRequest
            {
                Item = item
            });
        }

        public void MigrationCompleted(string migrationId)
        {
            _bus.Send(_destination, new MigrationCompletedRequest
            {
                MigrationId = migrationId
            });
        }

        public void Stop(string migrationId)
        {
            _bus.Send(_destination, new SlaveStopOverallMigrationCommand {MigrationId = migrationId});
        }

        public void Dispose(bool isShutdown)
        {
        
        }

        public void KillMigrationItemProcess(string migrationId, string id)
        {
            _bus.Send(_destination, new KillMigrationProcessCommand()
                                        {
                                            MigrationId = migrationId,
                                            Id = id
                                        });
        }
    }
}
