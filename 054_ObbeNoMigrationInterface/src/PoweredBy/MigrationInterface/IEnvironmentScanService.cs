/*
 * Contract for environment scans tracked per configuration id: start one from a request, stop it
 * or check whether it runs, read overall status and publish state changes.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Threading.Tasks;

namespace PoweredBy.MigrationInterface
{
    public interface IEnvironmentScanService
    {
        Task StartScanAsync(EnvironmentScanRequest request);

        void StopScan(Guid configurationId);

        bool CheckIfRunning(Guid configurationId);

        EnvironmentMigrationScanStatusModel GetStatus();

        void PublishScanStateChangedEvent(Guid configurationId, EnvironmentScannerStatus status);
    }
}
