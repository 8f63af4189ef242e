using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;

namespace MelveVia.Grpc.Clients.Interfaces
{
    /// <summary>
    /// The channel to the primary migration service, used by the web portal, the secondary
    /// services and the workers. Ids travel as strings.
    /// </summary>
    public interface IPrimaryMigrationServiceClient
    {
        IGrpcServiceExecuter GrpcServiceExecuter { get; }

        Task<bool> Start(StartMigrationRequest request);
        Task Stop(string migrationId);
        Task RestartMigrateItem(ItemToMigrate item);
        Task StopMigrationItem(ItemToMigrate item);
        Task BulkRestartMigrationItems(BulkRestartMigrationItems items);
        Task CreateDatabase(string configurationId, string customerId, bool isRequestForDesktop = false);
        Task GenerateReportProcessingMigration(string configurationId, string migrationItemId);
        Task GenerateFailureItemsReport(string configurationId, string migrationItemId);
        Task<List<ActiveSecondaryServiceData>> GetConnectedServers();
        Task<SecondaryServiceStateResult> GetSecondaryServiceState(string serviceId);
        Task<EnvironmentMigrationScanStatusModel> GetEnvironmentScanState();
        Task<MigrationProcessState> GetMigrationProcessState(string applicationName);
        MigrationProcessState GetOverallMigrationStatus(Guid customerId, Guid configurationId);
        Task<MigrationStateInfo> GetMigrationProcessStateInfo(string applicationName);
        Task<MigrationStateInfoExtended> GetMigrationProcessStateInfoExtended(string applicationName);
        Task<Dictionary<string, MigrationProcessState>> GetRunningOverallMigrations();
        Task MicrosoftGraphTokenOAuth2Save(string customerId, string configurationId, string tokenIdentifier, string json);
        Task MicrosoftGraphDeviceFlowDataSave(string configurationId, string json);
        Task StartEnvironmentScan(EnvironmentScanRequest request);
        Task StopEnvironmentScan(string configurationId);
        Task<UploadEnvScanReportStatus> UploadEnvironmentScanReport(UploadEnvironmentScanReportRequest request);
        Task StartMigrationReadinessScan(MigrationReadinessScanRequest request);
        Task StopMigrationReadinessScan(MigrationReadinessScanRequest request);
        Task StartOfficeCoExistenceProcess(StartOfficeCoExistence request);
        Task StopOfficeCoExistenceProcess(StopOfficeCoExistence request);
        Task ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryRequest command);
        Task<ExportMigrationHistoryFromRedisToSqliteState> CheckExportMigrationHistoryStateAsync();
        Task StopLoadBalancer(Guid customerId, Guid projectId, Guid configurationId);
        Task StartLoadBalancer(Guid customerId, Guid projectId);

        Task PublishStateChanged(string migrationId, string machineName, string itemId, ResultStatus resultStatus, bool failedOnStart);
        Task PublishSecondaryMigrationServiceHeartbeat(HeartbeatEventArgs arguments);
        Task PublishMigrationStopped(string migrationId, string machineName);
        Task PublishSecondaryMigrationStoppedEvent(string machineName, DateTime timestampUtc);
        Task OnSecondaryMigrationServiceError(ErrorMessageEvent messageEvent);
    }
}
