/*
 * Relays events from the migration back end to browser clients through the SignalR hub `MainHub`.
 * Most handlers read the current connection ids from the static `MainHub.Connections` registry and
 * send a named message with the event payload to all of them. Two handlers narrow the audience:
 * slave updates go only to connections subscribed to project-selection events, and OAuth
 * completion goes only to the matching user. New notifications skip the hub and go to the injected
 * notifier.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using Microsoft.AspNetCore.SignalR;
using NLog;
using PoweredBy.Common.SignalR;
using PoweredBy.Common.User;

namespace PoweredBy.MigrationInterface.Grpc;

public class WebEventsToBrowser : MelveVia.Grpc.Common.Interfaces.IWebEventsToBrowser
{
    /// <summary>
    /// The hub context lets code outside the hub itself push messages to connected clients.
    /// </summary>
    private readonly IHubContext<MainHub> _hub;
    private readonly PoweredBy.Common.Notification.INotifier _notifier;
    /// <summary>
    /// Static, so one logger is shared by every instance.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetLogger(nameof(WebEventsToBrowser));

    public WebEventsToBrowser(IHubContext<MainHub> hub, PoweredBy.Common.Notification.INotifier notifier)
    {
        // Failing here at construction means no later handler can run without a hub or notifier.
        _hub = hub ?? throw new ArgumentNullException(nameof(hub));
        _notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));
    }

    public async Task OnMigrationStateChanged(OverallMigrationStateInfo e)
    {
        // Connections are read fresh on each call, so a browser that connects after an event fires
        // does not receive that event.
        var connections = MainHub.Connections.GetConnections();
        // The string is the client-side handler name and must match what the browser listens for;
        // any exception from the send reaches the caller through the awaited task.
        await _hub.Clients.Clients(connections).SendAsync("MigrationStateChanged", e);
    }

    public Task OnNewNotification(NewNotificationInfo notification)
    {
        // The notifier's `Notify` call is synchronous, so an already completed task is returned.
        _notifier.Notify(notification);
        return Task.CompletedTask;
    }

    public async Task OnSlavesUpdated()
    {
        // A connection is chosen only if its event list exists and includes `SelectProjectEvents`;
        // a connection with a null list is skipped, not treated as subscribed to everything.
        var connections = MainHub.Connections.FilterConnections(u => u.Events != null && u.Events.Contains(EventSignalR.SelectProjectEvents));
        await _hub.Clients.Clients(connections).SendAsync("SlavesUpdated");
        // Logging at Info only when recipients exist keeps empty broadcasts out of the log.
        if (connections.Count > 0)
            Logger.Info("OnSlavesUpdated: Sent to connections: {0}", string.Join(", ", connections));
    }

    public async Task OnGenerateReportCompleted(GenerateReportCompletedInfo info)
    {
        var connections = MainHub.Connections.GetConnections();
        await _hub.Clients.Clients(connections).SendAsync("GenerateReportCompleted", info);
    }

    public async Task OnProjectConfigurationChanged(ProjectConfigurationChangedInfo info)
    {
        var connections = MainHub.Connections.GetConnections();
        await _hub.Clients.Clients(connections).SendAsync("ProjectConfigurationChanged", info);
    }

    public async Task OnProjectRenamed(string projectName)
    {
        var connections = MainHub.Connections.GetConnections();
        await _hub.Clients.Clients(connections).SendAsync("ProjectRenamed", projectName);
    }

    public async Task OnProjectDeleted()
    {
        var connections = MainHub.Connections.GetConnections();
        await _hub.Clients.Clients(connections).SendAsync("ProjectDeleted");
    }

    public async Task OnLicenseApplied(bool licenseIsValid, string licenseMessage)
    {
        // The two arguments are packed into one model, so the client receives a single object.
        var model = new LicenseInfoResultsModel { LicenseIsValid = licenseIsValid, LicenseMessage = licenseMessage };
        var connections = MainHub.Connections.GetConnections();
        await _hub.Clients.Clients(connections).SendAsync("LicenseApplied", model);
    }

    public async Task OnExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo info)
    {
        var connections = MainHub.Connections.GetConnections();
        await _hub.Clients.Clients(connections).SendAsync("ExportRedisMigrationHistoryCompleted", info);
    }

    public async Task OnEnvironmentScanStateChanged(EnvironmentScanStateChangedInfo info)
    {
        var connections = MainHub.Connections.GetConnections();
        // The Trace entry is written before sending, so it appears even when the send then fails.
        Logger.Trace("OnEnvironmentScanStateChanged: Sent to connections: {0}", string.Join(", ", connections));
        await _hub.Clients.Clients(connections).SendAsync("EnvironmentScanStateChanged", info);
    }

    public async Task OnPowerShellStopped(PowerShellEventResult request)
    {
        var connections = MainHub.Connections.GetConnections();
        Logger.Trace("OnPowerShellStopped: Sent to connections: {0}", string.Join(", ", connections));
        // Several message names from here on keep the `On` prefix, unlike those above, and the
        // browser must listen for these exact strings.
        await _hub.Clients.Clients(connections).SendAsync("OnPowerShellStopped", request);
    }

    public async Task OnArchivedProjectDeleted(ArchivedProjectDeletedInfo archivedProjectDeleted)
    {
        var connections = MainHub.Connections.GetConnections();
        await _hub.Clients.Clients(connections).SendAsync("OnArchivedProjectDeleted", archivedProjectDeleted);
    }

    public async Task OnMigrationReadinessComplete(MigrationReadinessEventResult eventResult)
    {
        var connections = MainHub.Connections.GetConnections();
        Logger.Trace("OnMigrationReadinessComplete: Sent to connections: {0}", string.Join(", ", connections));
        await _hub.Clients.Clients(connections).SendAsync("OnMigrationReadinessComplete", eventResult);
    }

    public async Task OnMigrationReadinessPolling(MigrationReadinessEventResult eventResult)
    {
        var connections = MainHub.Connections.GetConnections();
        Logger.Trace("OnMigrationReadinessPolling: Sent to connections: {0}", string.Join(", ", connections));
        await _hub.Clients.Clients(connections).SendAsync("OnMigrationReadinessPolling", eventResult);
    }

    public async Task OnOfficeDelegatedOAuth2Completed(OfficeDelegatedOAuth2CompletedEvent eventResult)
    {
        // Only connections of the user named in the event receive it; if that user has no open
        // connection, the list is empty.
        var connections = MainHub.Connections.FilterConnections(u => u.UserId == eventResult.UserId);
        await _hub.Clients.Clients(connections).SendAsync("OnOfficeDelegatedOAuth2Completed", eventResult);
    }

    public async Task OnLargeFileUploadCompleted(LargeFileUploadCompletedEventArgs eventResult)
    {
        var connections = MainHub.Connections.GetConnections();
        await _hub.Clients.Clients(connections).SendAsync("OnLargeFileUploadCompleted", eventResult);
    }

    public async Task OnEnvScanReportUploadCompleted(EnvScanReportUploadCompletedEventArgs eventResult)
    {
        var connections = MainHub.Connections.GetConnections();
        await _hub.Clients.Clients(connections).SendAsync("OnEnvScanReportUploadCompleted", eventResult);
    }
}
