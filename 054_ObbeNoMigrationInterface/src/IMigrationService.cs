/*
 * Declares the caller-facing migration contract. Commands return void while most queries return
 * tasks, so callers await state but not the commands themselves. Many methods mirror
 * IMasterMigrationService in a changed shape: Start returns Task<bool>, device-flow and token
 * saving also take customerId, and environment scans become StartReporting and StopReporting.
 * Beyond that contract it adds migration readiness, drive readiness and Office co-existence
 * commands, plus cloud config MSI generation.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using PoweredBy.Common.Models;
using PoweredBy.MigrationInterface.Models;
using PoweredBy.MigrationInterface.NServiceBus;

namespace PoweredBy.MigrationInterface
{
    public interface IMigrationService
    {
        Task<bool> Start(StartMigrationRequest request);

        void RestartMigrateItem(ItemToMigrate item);
        void BulkRestartMigrationItems(BulkRestartMigrationItems items);

        void StopMigrateItem(ItemToMigrate item);

        void Stop(string migrationId);

        Task<MigrationProcessState> GetMigrationProcessStateAsync(string applicationName);

        Task<MigrationStateInfo> GetMigrationProcessStateInfoAsync(string applicationName);

        Task<MigrationStateInfoExtended> GetMigrationProcessStateInfoExtendedAsync(string applicationName);

        Task<List<ActiveSecondaryServiceData>> GetConnectedServersAsync();

        Task<Dictionary<string, MigrationProcessState>> GetRunningOverallMigrations();

        void CreateDatabase(Guid configurationId, Guid customerId, bool isRequestForDesktop = false);

        void OAuth2Save(Guid customerId, Guid configurationId, string adminEmail, string json);

        /// <summary>
        /// Unlike IMasterMigrationService.MicrosoftGraphDeviceFlowDataSave, this takes customerId
        /// as well as configurationId.
        /// </summary>
        void SaveMicrosoftGraphDeviceFlowData(Guid customerId, Guid configurationId, string json);
        void SaveMicrosoftGraphTokens(Guid customerId, Guid configurationId, string tokenIdentifier, string json);

        void ScheduleMigration(Guid configurationId);

        void CancelScheduleMigration(ScheduleType scheduleType, Guid configurationId);

        void GenerateReportProcessingMigration(Guid configurationId, string migrationItemId);

        void ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryCommand command);

        Task<ExportMigrationHistoryFromRedisToSqliteState> CheckExportMigrationHistoryStateAsync();

        /// <summary>
        /// Takes the same EnvironmentScanRequest as IMasterMigrationService.StartEnvironmentScan,
        /// and StopReporting takes a configuration id just as StopEnvironmentScan does.
        /// </summary>
        void StartReporting(EnvironmentScanRequest request);

        void StopReporting(Guid configurationId);

        /// <summary>
        /// Synchronous, unlike the other state queries here, and takes no id, so it reports a
        /// single scan status.
        /// </summary>
        EnvironmentMigrationScanStatusModel GetEnvironmentScanState();

        /// <summary>
        /// The readiness commands are the same NServiceBus.MigrationReadiness types that
        /// IEventsPublisher publishes and IMigrationReadinessScanService consumes.
        /// </summary>
        void StartMigrationReadinessScan(NServiceBus.MigrationReadiness.StartMigrationReadinessScan options);
        void StopMigrationReadinessScan(NServiceBus.MigrationReadiness.StopMigrationReadinessScan options);
        void StartOfficeCoExistenceProcess(StartOfficeCoExistence options);
        void StopOfficeCoExistenceProcess(StopOfficeCoExistence options);

        GenerateCloudConfigMsiResult GenerateCloudConfigMsi(GenerateCloudConfigMsiParameters parameters);

        void StartDriveReadinessScan(NServiceBus.DriveReadiness.StartDriveReadinessScan command);
        void StopDriveReadinessScan(NServiceBus.DriveReadiness.StopDriveReadinessScan command);
        Task<NServiceBus.DriveReadiness.DriveReadinessScanStatus> GetDriveReadinessScanStatus(NServiceBus.DriveReadiness.DriveReadinessScanStatusRequest request);
    }
}
