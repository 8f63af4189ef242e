using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using PoweredBy.MigrationInterface.Grpc;
using GrpcBrowser = MelveVia.Grpc.Common.Interfaces.IWebEventsToBrowser;

namespace PoweredBy.Web.SignalR
{
    /// <summary>
    /// The portal's browser side as the gRPC channel and the controllers name it
    /// (MelveVia.Grpc.Common.Interfaces.IWebEventsToBrowser): the events the services publish to
    /// the portal (GrpcWebServiceFactory) and the ones the controllers raise go to the same hub
    /// pushes as the portal's own IWebEventsToBrowser.
    /// </summary>
    public partial class WebEventsToBrowser : GrpcBrowser
    {
        Task GrpcBrowser.OnMigrationStateChanged(OverallMigrationStateInfo e) =>
            Run(() => OnMigrationStateChanged(new MigrationStateInfo { MigrationId = e?.MigrationId, State = e?.State ?? default }));

        Task GrpcBrowser.OnNewNotification(NewNotificationInfo notification) => Run(() => OnNewNotification(notification));

        Task GrpcBrowser.OnSlavesUpdated() => Run(OnSlavesUpdated);

        // The portal's own copies of these infos (PoweredBy.Web.SignalR) are older; the channel's
        // infos go out under the same client methods and to the same connections.
        Task GrpcBrowser.OnGenerateReportCompleted(MelveVia.Grpc.Common.Models.Events.GenerateReportCompletedInfo info) =>
            Run(() => _options.Clients.Clients(WebEventsHub.Connections.FilterConnections(e => e.ConfigurationInfo.ConfigurationId == info.ConfigurationId)).generateReportCompleted(info));

        Task GrpcBrowser.OnProjectConfigurationChanged(MelveVia.Grpc.Common.Models.Events.ProjectConfigurationChangedInfo info) =>
            Run(() => _options.Clients.Clients(WebEventsHub.Connections.FilterConnections(e => true)).projectConfigurationChanged(info));

        Task GrpcBrowser.OnExportRedisMigrationHistoryCompleted(MelveVia.Grpc.Common.Models.Events.ExportRedisMigrationHistoryCompletedInfo info) =>
            Run(() => _options.Clients.Clients(WebEventsHub.Connections.FilterConnections(e => true)).exportRedisMigrationHistoryCompleted(info));

        Task GrpcBrowser.OnEnvironmentScanStateChanged(MelveVia.Grpc.Common.Models.Events.EnvironmentScanStateChangedInfo info) =>
            Run(() => _options.Clients.Clients(WebEventsHub.Connections.FilterConnections(e => true)).environmentScanStateChanged(info));

        Task GrpcBrowser.OnPowerShellStopped(MelveVia.Grpc.Common.Models.Events.PowerShellEventResult request) =>
            Run(() => OnPowerShellStopped(new PowerShell.PowerShellEventResult { EventId = request?.EventId, ConfigurationId = request?.ConfigurationId ?? Guid.Empty, Output = request?.Output }));

        Task GrpcBrowser.OnArchivedProjectDeleted(MelveVia.Grpc.Common.Models.Events.ArchivedProjectDeletedInfo archivedProjectDeleted) =>
            Run(() => _options.Clients.Clients(WebEventsHub.Connections.FilterConnections(e => true)).archivedProjectDeleted(archivedProjectDeleted));

        Task GrpcBrowser.OnMigrationReadinessComplete(MelveVia.Grpc.Common.Models.Events.MigrationReadinessEventResult eventResult) =>
            Run(() => OnMigrationReadinessComplete(ToPortal(eventResult)));

        Task GrpcBrowser.OnMigrationReadinessPolling(MelveVia.Grpc.Common.Models.Events.MigrationReadinessEventResult eventResult) =>
            Run(() => OnMigrationReadinessPolling(ToPortal(eventResult)));

        Task GrpcBrowser.OnProjectRenamed(string projectName) =>
            Run(() => _options.Clients.Clients(WebEventsHub.Connections.FilterConnections(e => true)).projectRenamed(projectName));

        Task GrpcBrowser.OnProjectDeleted() =>
            Run(() => _options.Clients.Clients(WebEventsHub.Connections.FilterConnections(e => true)).projectDeleted());

        Task GrpcBrowser.OnLicenseApplied(bool licenseIsValid, string licenseMessage) =>
            Run(() => _options.Clients.Clients(WebEventsHub.Connections.FilterConnections(e => true))
                .licenseApplied(new LicenseInfoResultsModel { LicenseIsValid = licenseIsValid, LicenseMessage = licenseMessage }));

        // The OAuth answer belongs to the user who started the sign-in.
        Task GrpcBrowser.OnOfficeDelegatedOAuth2Completed(OfficeDelegatedOAuth2CompletedEvent eventResult) =>
            Run(() => _options.Clients.Clients(WebEventsHub.Connections.FilterConnections(e => e.UserId == eventResult.UserId)).officeDelegatedOAuth2Completed(eventResult));

        Task GrpcBrowser.OnLargeFileUploadCompleted(LargeFileUploadCompletedEventArgs eventResult) =>
            Run(() => _options.Clients.Clients(WebEventsHub.Connections.FilterConnections(e => true)).largeFileUploadCompleted(eventResult));

        Task GrpcBrowser.OnEnvScanReportUploadCompleted(EnvScanReportUploadCompletedEventArgs eventResult) =>
            Run(() => _options.Clients.Clients(WebEventsHub.Connections.FilterConnections(e => true)).envScanReportUploadCompleted(eventResult));

        private static MigrationReadiness.MigrationReadinessEventResult ToPortal(MelveVia.Grpc.Common.Models.Events.MigrationReadinessEventResult e) =>
            new MigrationReadiness.MigrationReadinessEventResult
            {
                EventId = e?.EventId,
                ConfigurationId = e?.ConfigurationId ?? Guid.Empty,
                ScanState = e?.ScanState as ActionResult<Models.MigrationReadiness.MigrationReadinessScanState>,
            };

        /// <summary>The pushes are synchronous; the channel awaits their completion (or failure).</summary>
        private static Task Run(Action push)
        {
            try
            {
                push();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Event push to the browsers failed");
                return Task.FromException(ex);
            }
        }
    }
}
