using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;

namespace MelveVia.Grpc.Clients
{
    /// <summary>
    /// Client of the primary migration service. Its operations go to the primary's
    /// IPrimaryMigrationService, the Publish* calls of the secondaries to the primary's
    /// IEventsSubscriber (both hosted by GrpcPrimaryMigrationService).
    /// </summary>
    public class PrimaryMigrationServiceClient : IPrimaryMigrationServiceClient
    {
        private static readonly string Service = typeof(IPrimaryMigrationService).FullName;
        private static readonly string Events = typeof(IEventsSubscriber).FullName;
        private readonly GrpcServiceExecuter _executer;

        public PrimaryMigrationServiceClient(GrpcServiceExecuter executer)
        {
            _executer = executer ?? throw new ArgumentNullException(nameof(executer));
        }

        public IGrpcServiceExecuter GrpcServiceExecuter => _executer;

        public Task<bool> Start(StartMigrationRequest request) => Call<bool>(nameof(IPrimaryMigrationService.Start), request);

        public Task Stop(string migrationId) => Call(nameof(IPrimaryMigrationService.Stop), migrationId);

        public Task RestartMigrateItem(ItemToMigrate item) => Call(nameof(IPrimaryMigrationService.RestartMigrateItem), item);

        public Task StopMigrationItem(ItemToMigrate item) => Call(nameof(IPrimaryMigrationService.StopMigrateItem), item);

        public Task BulkRestartMigrationItems(BulkRestartMigrationItems items) => Call(nameof(IPrimaryMigrationService.BulkRestartMigrationItems), items);

        public Task CreateDatabase(string configurationId, string customerId, bool isRequestForDesktop = false) =>
            Call(nameof(IPrimaryMigrationService.CreateDatabase), ToGuid(configurationId), ToGuid(customerId), isRequestForDesktop);

        public Task GenerateReportProcessingMigration(string configurationId, string migrationItemId) =>
            Call(nameof(IPrimaryMigrationService.GenerateReportProcessingMigration), ToGuid(configurationId), migrationItemId);

        public Task GenerateFailureItemsReport(string configurationId, string migrationItemId) =>
            Call(nameof(IPrimaryMigrationService.GenerateFailureItemsReport), ToGuid(configurationId), migrationItemId);

        public Task<List<ActiveSecondaryServiceData>> GetConnectedServers() =>
            Call<List<ActiveSecondaryServiceData>>(nameof(IPrimaryMigrationService.GetConnectedServers));

        public Task<SecondaryServiceStateResult> GetSecondaryServiceState(string serviceId) =>
            Call<SecondaryServiceStateResult>(nameof(IPrimaryMigrationService.GetSecondaryServiceState), serviceId);

        public Task<EnvironmentMigrationScanStatusModel> GetEnvironmentScanState() =>
            Call<EnvironmentMigrationScanStatusModel>(nameof(IPrimaryMigrationService.GetEnvironmentScanStatus));

        public Task<MigrationProcessState> GetMigrationProcessState(string applicationName) =>
            Call<MigrationProcessState>(nameof(IPrimaryMigrationService.GetMigrationProcessState), applicationName);

        /// <summary>The primary keys a migration by its configuration id; the customer is not needed for it.</summary>
        public MigrationProcessState GetOverallMigrationStatus(Guid customerId, Guid configurationId) =>
            GetMigrationProcessState(configurationId.ToString()).GetAwaiter().GetResult();

        public Task<MigrationStateInfo> GetMigrationProcessStateInfo(string applicationName) =>
            Call<MigrationStateInfo>(nameof(IPrimaryMigrationService.GetMigrationProcessStateInfo), applicationName);

        public Task<MigrationStateInfoExtended> GetMigrationProcessStateInfoExtended(string applicationName) =>
            Call<MigrationStateInfoExtended>(nameof(IPrimaryMigrationService.GetMigrationProcessStateInfoExtended), applicationName);

        public Task<Dictionary<string, MigrationProcessState>> GetRunningOverallMigrations() =>
            Call<Dictionary<string, MigrationProcessState>>(nameof(IPrimaryMigrationService.GetRunningOverallMigrations));

        public Task MicrosoftGraphTokenOAuth2Save(string customerId, string configurationId, string tokenIdentifier, string json) =>
            Call(nameof(IPrimaryMigrationService.MicrosoftGraphTokenOAuth2Save), ToGuid(customerId), ToGuid(configurationId), tokenIdentifier, json);

        public Task MicrosoftGraphDeviceFlowDataSave(string configurationId, string json) =>
            Call(nameof(IPrimaryMigrationService.MicrosoftGraphDeviceFlowDataSave), ToGuid(configurationId), json);

        public Task StartEnvironmentScan(EnvironmentScanRequest request) => Call(nameof(IPrimaryMigrationService.StartEnvironmentScan), request);

        public Task StopEnvironmentScan(string configurationId) => Call(nameof(IPrimaryMigrationService.StopEnvironmentScan), ToGuid(configurationId));

        /// <summary>
        /// The report is stored by the primary like any large file; the status names the stored file.
        /// </summary>
        public async Task<UploadEnvScanReportStatus> UploadEnvironmentScanReport(UploadEnvironmentScanReportRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            var fileStatus = await Call<UploadLargeFileStatus>(nameof(IPrimaryMigrationService.UploadLargeFile), new UploadLargeFileRequest
            {
                FilePath = request.FilePath,
                FileName = request.ReportName,
                LookUpKey = request.ConfigurationId.ToString(),
            }).ConfigureAwait(false);
            return new UploadEnvScanReportStatus
            {
                Id = fileStatus?.Id ?? Guid.Empty,
                ReportName = request.ReportName,
                SignedUrl = fileStatus?.SignedUrl,
                State = fileStatus == null || fileStatus.State == LargeFileUploadState.Error
                    ? ScanReportUploadState.Error
                    : fileStatus.State == LargeFileUploadState.Ready ? ScanReportUploadState.Completed : ScanReportUploadState.InProgress,
            };
        }

        public Task StartMigrationReadinessScan(MigrationReadinessScanRequest request) => Call(nameof(IPrimaryMigrationService.StartMigrationReadinessScan), request);

        public Task StopMigrationReadinessScan(MigrationReadinessScanRequest request) => Call(nameof(IPrimaryMigrationService.StopMigrationReadinessScan), request);

        public Task StartOfficeCoExistenceProcess(StartOfficeCoExistence request) => Call(nameof(IPrimaryMigrationService.StartOfficeCoExistenceProcess), request);

        public Task StopOfficeCoExistenceProcess(StopOfficeCoExistence request) => Call(nameof(IPrimaryMigrationService.StopOfficeCoExistenceProcess), request);

        public Task ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryRequest command) =>
            Call(nameof(IPrimaryMigrationService.ExportMigrationHistoryFromRedisToSqlite), command);

        public Task<ExportMigrationHistoryFromRedisToSqliteState> CheckExportMigrationHistoryStateAsync() =>
            Call<ExportMigrationHistoryFromRedisToSqliteState>(nameof(IPrimaryMigrationService.CheckExportMigrationHistoryState));

        public Task StopLoadBalancer(Guid customerId, Guid projectId, Guid configurationId) =>
            Call(nameof(IPrimaryMigrationService.StopLoadBalancer), customerId, projectId, configurationId);

        public Task StartLoadBalancer(Guid customerId, Guid projectId) =>
            Call(nameof(IPrimaryMigrationService.StartLoadBalancer), customerId, projectId);

        public Task PublishStateChanged(string migrationId, string machineName, string itemId, ResultStatus resultStatus, bool failedOnStart) =>
            Publish(nameof(IEventsSubscriber.OnStateChanged), new StateChangedEventArgs
            {
                MigrationId = migrationId,
                MachineName = machineName,
                ItemId = itemId,
                ResultStatus = resultStatus,
                FailedOnStart = failedOnStart,
            });

        public Task PublishSecondaryMigrationServiceHeartbeat(HeartbeatEventArgs arguments) =>
            Publish(nameof(IEventsSubscriber.OnSecondaryMigrationServiceHeartbeat), arguments);

        public Task PublishMigrationStopped(string migrationId, string machineName) =>
            Publish(nameof(IEventsSubscriber.OnSlaveMigrationStopped), new MigrationStoppedEventArgs { MigrationId = migrationId, MachineName = machineName });

        public Task PublishSecondaryMigrationStoppedEvent(string machineName, DateTime timestampUtc) =>
            Publish(nameof(IEventsSubscriber.OnSecondaryMigrationServiceStopped), new SecondaryMigrationServiceStoppedEventArgs
            {
                ServiceId = machineName,
                SlaveName = machineName,
                Timestamp = timestampUtc,
            });

        public Task OnSecondaryMigrationServiceError(ErrorMessageEvent messageEvent) =>
            Publish(nameof(IEventsSubscriber.OnSecondaryMigrationServiceError), new ErrorMessageEventArgs(messageEvent));

        private static Guid ToGuid(string value)
        {
            return Guid.TryParse(value, out var id) ? id : throw new ArgumentException($"'{value}' is not an id", nameof(value));
        }

        private Task Call(string operation, params object[] arguments)
        {
            return _executer.CallAsync(Service, operation, arguments, null);
        }

        private async Task<T> Call<T>(string operation, params object[] arguments)
        {
            return (T)await _executer.CallAsync(Service, operation, arguments, typeof(T)).ConfigureAwait(false);
        }

        private Task Publish(string operation, object eventArgs)
        {
            return _executer.CallAsync(Events, operation, new[] { eventArgs }, null);
        }
    }
}
