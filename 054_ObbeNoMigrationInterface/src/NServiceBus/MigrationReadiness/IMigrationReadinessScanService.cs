using System.Threading.Tasks;
using ObbeNo.MigrationInterface.NServiceBus.MigrationReadiness;

namespace ObbeNo.MigrationInterface.NServiceBus.MigrationReadiness
{
    public interface IMigrationReadinessScanService
    {
        Task Start(StartMigrationReadinessScan options);

        void Stop(StopMigrationReadinessScan options);
    }
}
