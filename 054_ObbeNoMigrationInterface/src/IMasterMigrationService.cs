/*
 * Declares the synchronous control contract for migrations. It covers lifecycle calls, starting
 * and stopping a whole migration or single items, and state queries keyed by application name. It
 * also covers per-configuration work such as database creation, OAuth data storage, scheduling,
 * report generation, history export and environment scans. Queries return their results directly
 * rather than as tasks.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;
using PoweredBy.Common.Models;
using PoweredBy.MigrationInterface.Models;
using PoweredBy.MigrationInterface.NServiceBus;

namespace PoweredBy.MigrationInterface
{
    public interface IMasterMigrationService
    {
        void Initialize();
        /// <summary>
        /// Dispose takes a flag and the interface does not extend IDisposable, so a using block
        /// will not call it; callers must invoke it themselves after Initialize when done.
        /// </summary>
        void Dispose(bool isShutdown);

        bool Start(StartMigrationRequest request);

        void RestartMigrateItem(ItemToMigrate item);

        void BulkRestartMigrationItems(BulkRestartMigrationItems items);

        void StopMigrateItem(ItemToMigrate item);

        void Stop(string migrationId);

        MigrationProcessState GetMigrationProcessState(string applicationName);

        MigrationStateInfo GetMigrationProcessStateInfo(string applicationName);

        List<ActiveSecondaryServiceData> GetConnectedServers();

        Dictionary<string, MigrationProcessState> GetRunningOverallMigrations();

        void CreateDatabase(Guid configurationId, Guid customerId, bool isRequestForDesktop = false);

        void OAuth2Save(Guid customerId, Guid configurationId, string adminEmail, string json);


        void MicrosoftGraphDeviceFlowDataSave(Guid configurationId, string json);

        void ScheduleMigration(Guid configurationId);

        void CancelScheduleMigation(ScheduleType scheduleType, Guid configurationId);

        void GenerateReportProcessingMigration(Guid configurationId, string migrationItemId);

        void ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryCommand command);

        /// <summary>
        /// Polls the export begun by ExportMigrationHistoryFromRedisToSqlite; the same state type
        /// is sent by IEventsPublisher.PublishExportRedisMigrationHistoryCompleted.
        /// </summary>
        ExportMigrationHistoryFromRedisToSqliteState CheckExportMigrationHistoryState();

        MigrationStateInfoExtended GetMigrationProcessStateInfoExtended(string applicationName);

        void StartEnvironmentScan(EnvironmentScanRequest request);

        void StopEnvironmentScan(Guid configurationId);

        EnvironmentMigrationScanStatusModel GetEnvironmentScanStatus();

        void MicrosoftGraphTokenOAuth2Save(Guid customerId, Guid configurationId, string tokenIdentifier, string json);
}
}
