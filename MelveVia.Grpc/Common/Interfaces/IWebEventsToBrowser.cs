using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// IWebEventsToBrowser as its implementation (WebEventsToBrowser) and its callers use it.
    /// </summary>
    public interface IWebEventsToBrowser
    {
        Task OnMigrationStateChanged(OverallMigrationStateInfo e);
        Task OnNewNotification(NewNotificationInfo notification);
        Task OnSlavesUpdated();
        Task OnGenerateReportCompleted(GenerateReportCompletedInfo info);
        Task OnProjectConfigurationChanged(ProjectConfigurationChangedInfo info);
        Task OnProjectRenamed(string projectName);
        Task OnProjectDeleted();
        Task OnLicenseApplied(bool licenseIsValid, string licenseMessage);
        Task OnExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo info);
        Task OnEnvironmentScanStateChanged(EnvironmentScanStateChangedInfo info);
        Task OnPowerShellStopped(PowerShellEventResult request);
        Task OnArchivedProjectDeleted(ArchivedProjectDeletedInfo archivedProjectDeleted);
        Task OnMigrationReadinessComplete(MigrationReadinessEventResult eventResult);
        Task OnMigrationReadinessPolling(MigrationReadinessEventResult eventResult);
        Task OnOfficeDelegatedOAuth2Completed(OfficeDelegatedOAuth2CompletedEvent eventResult);
        Task OnLargeFileUploadCompleted(LargeFileUploadCompletedEventArgs eventResult);
        Task OnEnvScanReportUploadCompleted(EnvScanReportUploadCompletedEventArgs eventResult);
    }
}
