/*
 * Contract for a disposable manager that uploads scan reports and runs a stale-data watcher.
 */
using System;

namespace PoweredBy.Domain.EnvironmentScan
{
    public interface IEnvironmentScanReportManager : IDisposable
    {
        MelveVia.Grpc.Common.Models.UploadEnvScanReportStatus UploadReport(MelveVia.Grpc.Common.Models.UploadEnvironmentScanReportRequest request);

        void RunStaleDataWatcher();
    }
}
