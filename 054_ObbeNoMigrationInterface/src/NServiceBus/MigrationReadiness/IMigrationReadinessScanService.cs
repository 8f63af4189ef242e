/*
 * Starts a migration readiness scan asynchronously and stops it synchronously, each with its own
 * options message type.
 */
using System.Threading.Tasks;
using PoweredBy.MigrationInterface.NServiceBus.MigrationReadiness;

namespace PoweredBy.MigrationInterface.NServiceBus.MigrationReadiness
{
    public interface IMigrationReadinessScanService
    {
        Task Start(StartMigrationReadinessScan options);

        void Stop(StopMigrationReadinessScan options);
    }
}
