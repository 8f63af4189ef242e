using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;

namespace MelveVia.Grpc.Clients.Interfaces
{
    /// <summary>
    /// The channel from the services to the web portal, which passes the events on to the browsers.
    /// </summary>
    public interface IWebServiceClient
    {
        Task PublishArchivedProjectDeleted(ArchivedProjectDeletedInfo info);
        Task PublishEnvironmentScanStateChanged(EnvironmentScanStateChangedInfo info);
        Task PublishExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo info);
        Task PublishGenerateReportCompleted(GenerateReportCompletedInfo info);
        Task PublishLargeFileUploadCompleted(LargeFileUploadCompletedRequest request);
        Task PublishEnvScanReportUploadCompleted(EnvScanReportUploadCompletedRequest request);
        Task PublishMigrationReadinessCompleted(PublishCompleteMigrationReadinessScanRequest request);
        Task PublishPollingMigrationReadinessScan(PublishPollingMigrationReadinessScanRequest request);
        Task PublishNewNotification(NewNotificationInfo notification);
        Task PublishOverallStateChanged(OverallMigrationStateInfo info);
        Task PublishSecondaryMigrationServicesUpdated();
        Task PublishStopPowerShellFunction(StopPowerShellFunction request);
    }
}
