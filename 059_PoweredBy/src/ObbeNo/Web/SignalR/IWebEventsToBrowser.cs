/*
 * Declares one callback per server event that browsers must hear about, covering migration state,
 * notifications, reports, configuration changes, scans, PowerShell stops, archived-project
 * deletion, and migration and drive readiness. WebEventsToBrowser implements it by selecting
 * matching connections and calling a client method on them.
 */
using PoweredBy.Common.Notification;
using MelveVia.Grpc.Common.Models;
using PoweredBy.Web.SignalR.MigrationReadiness;
using PoweredBy.Web.SignalR.PowerShell;

namespace PoweredBy.Web.SignalR
{
    public interface IWebEventsToBrowser
    {
        void OnMigrationStateChanged(MigrationStateInfo state);
        void OnNewNotification(NewNotificationInfo notification);
        /// <summary>
        /// Takes no argument, so listeners learn only that the slaves changed and get no details.
        /// </summary>
        void OnSlavesUpdated();
        void OnGenerateReportCompleted(GenerateReportCompletedInfo info);
        void OnProjectConfigurationChanged(ProjectConfigurationChangedInfo info);
        void OnExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo info);
        void OnEnvironmentScanStateChanged(EnvironmentScanStateChangedInfo info);
        void OnPowerShellStopped(PowerShellEventResult stopPowerShellFunction);
        void OnArchivedProjectDeleted(ArchivedProjectDeletedInfo archivedProjectDeleted);
        void OnMigrationReadinessComplete(MigrationReadinessEventResult eventResult);
        void OnMigrationReadinessPolling(MigrationReadinessEventResult eventResult);
        void OnDriveReadinessTestStatusChanged(PoweredBy.MigrationInterface.NServiceBus.DriveReadiness.DriveReadinessTestStatusChanged testStatus);
        void OnDriveReadinessScanStarted(PoweredBy.MigrationInterface.NServiceBus.DriveReadiness.DriveReadinessScanStarted scanStarted);
        void OnDriveReadinessScanStopped(PoweredBy.MigrationInterface.NServiceBus.DriveReadiness.DriveReadinessScanStopped scanStopped);
    }
}
