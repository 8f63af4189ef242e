using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// The primary migration service: what its gRPC host (IGrpcPrimaryMigrationService) hands each
    /// call to, and what the service process starts.
    /// </summary>
    public interface IPrimaryMigrationService
    {
        void Initialize();
        void Dispose(bool isShutdown);
        bool Start(StartMigrationRequest request);
        void RestartMigrateItem(ItemToMigrate item);
        void BulkRestartMigrationItems(BulkRestartMigrationItems items);
        void StopMigrateItem(ItemToMigrate item);
        void Stop(string migrationId);
        MigrationProcessState GetMigrationProcessState(string applicationName);
        List<ActiveSecondaryServiceData> GetConnectedServers();
        SecondaryServiceStateResult GetSecondaryServiceState(string serviceId);
        Dictionary<string, MigrationProcessState> GetRunningOverallMigrations();
        void CreateDatabase(Guid configurationId, Guid customerId, bool isRequestForDesktop = false);
        void OAuth2Save(Guid customerId, Guid configurationId, string adminEmail, string json);
        void MicrosoftGraphTokenOAuth2Save(Guid customerId, Guid configurationId, string tokenIdentifier, string json);
        void MicrosoftGraphDeviceFlowDataSave(Guid configurationId, string json);
        void ScheduleMigration(Guid configurationId);
        void CancelScheduleMigation(ScheduleType scheduleType, Guid configurationId);
        /// <summary>
        /// The portal has just stored a schedule for the configuration: it is no longer balanced
        /// now but started by its schedule, which the primary takes up at once.
        /// </summary>
        void StopLoadBalancer(Guid customerId, Guid projectId, Guid configurationId);
        /// <summary>
        /// The portal has cancelled a schedule in the project: the primary takes up the project's
        /// stored schedules again, so a cancelled one no longer holds its configuration.
        /// </summary>
        void StartLoadBalancer(Guid customerId, Guid projectId);
        void GenerateReportProcessingMigration(Guid configurationId, string migrationItemId);
        void GenerateFailureItemsReport(Guid configurationId, string migrationItemId);
        void ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryRequest command);
        ExportMigrationHistoryFromRedisToSqliteState CheckExportMigrationHistoryState();
        MigrationStateInfo GetMigrationProcessStateInfo(string applicationName);
        MigrationStateInfoExtended GetMigrationProcessStateInfoExtended(string applicationName);
        UploadLargeFileStatus UploadLargeFile(UploadLargeFileRequest request);
        void StartEnvironmentScan(EnvironmentScanRequest request);
        void StopEnvironmentScan(Guid configurationId);
        EnvironmentMigrationScanStatusModel GetEnvironmentScanStatus();
        void StartMigrationReadinessScan(MigrationReadinessScanRequest request);
        void StopMigrationReadinessScan(MigrationReadinessScanRequest request);
        /// <summary>X11: the Drive readiness page's status, start and stop of a configuration's scan (052's IDriveReadinessScanService).</summary>
        PoweredBy.MigrationInterface.NServiceBus.DriveReadiness.DriveReadinessScanStatus GetDriveReadinessScanStatus(PoweredBy.MigrationInterface.NServiceBus.DriveReadiness.DriveReadinessScanStatusRequest request);
        void StartDriveReadinessScan(PoweredBy.MigrationInterface.NServiceBus.DriveReadiness.StartDriveReadinessScan command);
        void StopDriveReadinessScan(PoweredBy.MigrationInterface.NServiceBus.DriveReadiness.StopDriveReadinessScan command);
        void StartOfficeCoExistenceProcess(StartOfficeCoExistence request);
        void StopOfficeCoExistenceProcess(StopOfficeCoExistence request);
        PrimaryServiceSettingsDefaults GetPrimaryServiceSettingsDefaults();
        SecondaryServiceSettingsDefaults GetSecondaryServiceSettingsDefaults(string secondaryId);
        /// <summary>M14: builds (or finds) the Cloud Config installer of a project (CloudConfigBuildManager).</summary>
        PoweredBy.Common.Models.GenerateCloudConfigMsiResult GenerateCloudConfigMsi(PoweredBy.Common.Models.GenerateCloudConfigMsiParameters parameters);
    }
}
