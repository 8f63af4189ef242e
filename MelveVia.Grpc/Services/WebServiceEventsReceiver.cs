using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;

namespace MelveVia.Grpc.Services
{
    /// <summary>
    /// The web portal's end of IWebServiceClient: each event the services publish is handed to the
    /// portal's IWebEventsToBrowser, which sends it on to the browsers.
    /// </summary>
    public class WebServiceEventsReceiver : IWebServiceClient
    {
        private readonly IWebEventsToBrowser _browser;

        public WebServiceEventsReceiver(IWebEventsToBrowser browser)
        {
            _browser = browser ?? throw new ArgumentNullException(nameof(browser));
        }

        public Task PublishArchivedProjectDeleted(ArchivedProjectDeletedInfo info) => _browser.OnArchivedProjectDeleted(info);

        public Task PublishEnvironmentScanStateChanged(EnvironmentScanStateChangedInfo info) => _browser.OnEnvironmentScanStateChanged(info);

        public Task PublishExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo info) => _browser.OnExportRedisMigrationHistoryCompleted(info);

        public Task PublishGenerateReportCompleted(GenerateReportCompletedInfo info) => _browser.OnGenerateReportCompleted(info);

        public Task PublishLargeFileUploadCompleted(LargeFileUploadCompletedRequest request) =>
            _browser.OnLargeFileUploadCompleted(new LargeFileUploadCompletedEventArgs
            {
                Id = request?.Id,
                State = request?.State ?? default,
                SignedUrl = request?.SignedUrl,
                FileName = request?.FileName,
            });

        public Task PublishEnvScanReportUploadCompleted(EnvScanReportUploadCompletedRequest request) =>
            _browser.OnEnvScanReportUploadCompleted(new EnvScanReportUploadCompletedEventArgs
            {
                Id = request?.Id,
                SignedUrl = request?.SignedUrl,
                State = request?.State ?? default,
                ReportName = request?.ReportName,
            });

        public Task PublishMigrationReadinessCompleted(PublishCompleteMigrationReadinessScanRequest request) =>
            _browser.OnMigrationReadinessComplete(new MigrationReadinessEventResult
            {
                EventId = request?.Id,
                ConfigurationId = request?.ConfigurationId ?? Guid.Empty,
                UserId = request?.UserId ?? Guid.Empty,
            });

        public Task PublishPollingMigrationReadinessScan(PublishPollingMigrationReadinessScanRequest request) =>
            _browser.OnMigrationReadinessPolling(new MigrationReadinessEventResult
            {
                EventId = request?.Id,
                ConfigurationId = request?.ConfigurationId ?? Guid.Empty,
                UserId = request?.UserId ?? Guid.Empty,
            });

        public Task PublishNewNotification(NewNotificationInfo notification) => _browser.OnNewNotification(notification);

        public Task PublishOverallStateChanged(OverallMigrationStateInfo info) => _browser.OnMigrationStateChanged(info);

        public Task PublishSecondaryMigrationServicesUpdated() => _browser.OnSlavesUpdated();

        public Task PublishStopPowerShellFunction(StopPowerShellFunction request) =>
            _browser.OnPowerShellStopped(new PowerShellEventResult
            {
                EventId = request?.Id,
                ConfigurationId = request?.ConfigurationId ?? Guid.Empty,
                Output = request?.Output,
            });
    }
}
