using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models;
using System.Threading.Tasks;
using System;
using mireza.Common;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// IEventsPublisher as its implementation (EventsPublisher) and its callers use it.
    /// </summary>
    public interface IEventsPublisher
    {
        Task PublishArchivedProjectDeleted(ArchivedProjectDeletedEvent archivedProjectDeletedEvent);
        Task PublishPollingMigrationReadinessScan(PublishPollingMigrationReadinessScanRequest request);
        Task PublishCompleteMigrationReadinessScan(PublishCompleteMigrationReadinessScanRequest request);
        Task PublishEnvironmentScanStateChanged(EnvironmentScanStateChangedEvent messageEvent);
        Task PublishErrorMessage(ErrorMessageEvent messageEvent);
        Task PublishExportRedisMigrationHistoryCompleted(ExportMigrationHistoryFromRedisToSqliteState state);
        Task PublishGenerateReportCompleted(GenerateReportCompletedEvent messageEvent);
        Task PublishNewNotification(NewNotificationEvent notification);
        Task PublishOverallStateChanged(string migrationId, MigrationProcessState state);
        Task PublishSecondaryServiceHeartbeat(HeartbeatEventArgs arguments);
        Task PublishSecondaryServiceMigrationStopped(string migrationId);
        Task PublishSecondaryServiceStoppedEvent();
        Task PublishSecondaryServicesUpdated();
        Task PublishStateChanged(string migrationId, string itemId, ResultStatus resultStatus = default, bool failedOnStart = false);
        Task PublishStopPowerShellFunction(StopPowerShellFunction request);
        Task PublishLargeFileUploadCompleted(LargeFileUploadCompletedRequest request);
        Task PublishEnvScanReportUploadCompleted(EnvScanReportUploadCompletedRequest request);
    }
}
