/*
 * Declares the outgoing side of migration messaging. Each method publishes one kind of notice,
 * built either from plain identifiers and a state value or from a ready-made event or command
 * object. Implementations choose the transport, so callers only pick the method. Some types here
 * are shared with other contracts: ExportMigrationHistoryFromRedisToSqliteState is also what
 * IMasterMigrationService.CheckExportMigrationHistoryState returns, and the readiness scan
 * commands are the ones IMigrationService accepts.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;
using PoweredBy.MigrationInterface.Models;
using PoweredBy.MigrationInterface.NServiceBus;
using PoweredBy.MigrationInterface.NServiceBus.Events;
using PoweredBy.MigrationInterface.NServiceBus.MigrationReadiness;
using mireza.Common;

namespace PoweredBy.MigrationInterface.Events
{
    public interface IEventsPublisher
    {
        void PublishOverallStateChanged(string migrationId, MigrationProcessState state);

        /// <summary>
        /// Only migrationId and itemId are required; leaving out the rest sends
        /// ResultStatus.Unknown and failedOnStart as false.
        /// </summary>
        void PublishStateChanged(string migrationId, string itemId, ResultStatus resultStatus = ResultStatus.Unknown, bool failedOnStart = false);

        void PublishSlaveMigrationStopped(string migrationId);

        void PublishSlaveHeartbeat(HeartbeatEvent heartbeatEvent);

        void PublishErrorMessage(ErrorMessageEvent messageEvent);

        void PublishNewNotification(NewNotificationEvent notification);

        /// <summary>
        /// Takes no arguments, so whatever this message carries must come from the implementation
        /// itself.
        /// </summary>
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
