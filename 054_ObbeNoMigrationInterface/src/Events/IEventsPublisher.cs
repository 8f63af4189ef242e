using ObbeNo.Common.Models;
using ObbeNo.MigrationInterface.Models;
using ObbeNo.MigrationInterface.NServiceBus;
using ObbeNo.MigrationInterface.NServiceBus.Events;
using ObbeNo.MigrationInterface.NServiceBus.MigrationReadiness;
using ObbeNo.MigrationInterface.NServiceBus.PowerShell;
using mireza.Common;

namespace ObbeNo.MigrationInterface.Events
{
    public interface IEventsPublisher
    {
        void PublishOverallStateChanged(string migrationId, MigrationProcessState state);

        void PublishStateChanged(string migrationId, string itemId, ResultStatus resultStatus = ResultStatus.Unknown, bool failedOnStart = false);

        void PublishSlaveMigrationStopped(string migrationId);

        void PublishSlaveHeartbeat(HeartbeatEvent heartbeatEvent);

        void PublishErrorMessage(ErrorMessageEvent messageEvent);

        void PublishNewNotification(NewNotificationEvent notification);

        void PublishSlaveStoppedEvent();

        void PublishSlavesUpdated();

        void PublishGenerateReportCompleted(GenerateReportCompletedEvent messageEvent);

        void PublishExportRedisMigrationHistoryCompleted(ExportMigrationHistoryFromRedisToSqliteState state);

        void PublishEnvironmentScanStateChanged(EnvironmentScanStateChangedEvent messageEvent);
        void PublishStartPowerShellFunction(StartPowerShellFunction startFunction);
        void PublishStopPowerShellFunction(StopPowerShellFunction stopFunction);
        void DeleteArchivedProject(DeleteArchivedProjectEvent deleteArchivedProjectEvent);
        void PublishArchivedProjectDeleted(ArchivedProjectDeletedEvent archivedProjectDeletedEvent);

        void PublishStartMigrationReadinessScan(StartMigrationReadinessScan startFunction);
        void PublishStopMigrationReadinessScan(StopMigrationReadinessScan stopFunction);
        void PublishPollingMigrationReadinessScan(PollingMigrationReadinessScan stopFunction);
        void PublishCompleteMigrationReadinessScan(CompleteMigrationReadinessScan stopFunction);
    }
}
