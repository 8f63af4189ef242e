using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;

namespace PoweredBy.MasterService.MigrationReadiness
{
    /// <summary>
    /// Runs and stops the migration readiness scan of a configuration for the primary service.
    /// </summary>
    public interface IMigrationReadinessScanService
    {
        Task Start(MigrationReadinessScanRequest request);

        void Stop(MigrationReadinessScanRequest request);
    }
}
