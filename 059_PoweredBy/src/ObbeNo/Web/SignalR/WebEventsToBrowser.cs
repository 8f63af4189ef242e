/*
 * Pushes server events to browsers over SignalR. Each method first builds a list of connection ids
 * from the shared WebEventsHub.Connections registry, using a predicate over each connection's
 * UserInfo, and then calls a client method on those ids through the hub context. Targets are
 * chosen in four ways: connections viewing a given configuration id, notification recipients by
 * level, connections that subscribed to the slaves page event, and every registered connection.
 * Client method names are resolved dynamically at runtime, so a mismatch with the browser's
 * handler name still compiles.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models;
using System;
using System.Linq;
using Microsoft.AspNet.SignalR;
using PoweredBy.Common.Notification;
using PoweredBy.Common.User;
using PoweredBy.Web.SignalR.MigrationReadiness;
using PoweredBy.Web.SignalR.PowerShell;

namespace PoweredBy.Web.SignalR
{
    public partial class WebEventsToBrowser : IWebEventsToBrowser
    {
        /// <summary>
        /// Hub context for WebEventsHub, which lets code outside a hub invocation reach clients. It
        /// is fetched once in the constructor from GlobalHost, so SignalR must be set up before an
        /// instance is created.
        /// </summary>
        readonly IHubContext _options;

        public WebEventsToBrowser()
        {
            _options = GlobalHost.ConnectionManager.GetHubContext<WebEventsHub>();
        }
        #region Implementation of IWebEventsToBrowser

        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        
        public void OnMigrationStateChanged(MigrationStateInfo e)
        {
            // A migration id that does not parse as a Guid drops the event silently.
            if (!Guid.TryParse(e.MigrationId, out var currentMigrationId))
                return;
            // The migration id is the id of the migrated configuration, so only connections
            // viewing that configuration receive the state change.
            var connectionIds = WebEventsHub.Connections.FilterConnections(info => info.ConfigurationInfo.ConfigurationId == currentMigrationId);
            // If no connection matches, the id list is empty and the call reaches no browser.
            _options.Clients.Clients(connectionIds).migrationStateChanged(e);
        }

        public void OnNewNotification(NewNotificationInfo notification)
        {
            // A level other than Alert, Customer or User matches no connection. A Customer
            // notification reaches every connection of that customer, whatever its user.
            var connectionIds = WebEventsHub.Connections.FilterConnections(e =>
            {
                //All
                if (notification.Level == NotificationLevel.Alert)
                    return true;
                //Only Customer
                if (notification.Level == NotificationLevel.Customer && e.CustomerId == notification.CustomerId)
                    return true;
                //Only User
                if (notification.Level == NotificationLevel.User)
                    return e.UserId == notification.UserId;
                return false;
            });
            // Sends no payload: browsers receive only the signal, not the notification itself.
            _options.Clients.Clients(connectionIds).newNotification();
        }
        public void OnSlavesUpdated()
        {
            // A connection with a null Events list is skipped, not dereferenced. Only connections
            // that listed SlavesPage get the event.
            var connectionIds = WebEventsHub.Connections.FilterConnections(e =>
            {
                //Is Connected on pages that use the slaves events
                return e.Events != null && e.Events.Contains(EventSignalR.SlavesPage);
            });
            _options.Clients.Clients(connectionIds).slavesUpdated();
            // Logged at Info and after the send, unlike the Trace logs elsewhere. It records the
            // targeted ids, not confirmed deliveries.
            Logger.Info("Rise Slaves States Changed in Javascript. ConnectionIds: {0}", string.Join(";", connectionIds));

        }
        public void OnGenerateReportCompleted(GenerateReportCompletedInfo info)
        {
            // The predicate reads ConfigurationInfo on every registered UserInfo, so each needs a
            // non-null ConfigurationInfo here and in the other configuration-targeted methods.
            var connectionIds = WebEventsHub.Connections.FilterConnections(e => e.ConfigurationInfo.ConfigurationId == info.ConfigurationId);
            _options.Clients.Clients(connectionIds).generateReportCompleted(info);
        }
        public void OnProjectConfigurationChanged(ProjectConfigurationChangedInfo info)
        {
            // The always-true predicate selects every registered connection, so all browsers get
            // the change whatever they are viewing.
            var connectionIds = WebEventsHub.Connections.FilterConnections(e => true);
            _options.Clients.Clients(connectionIds).projectConfigurationChanged(info);
        }
        public void OnExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo info)
        {
            // Broadcast to every registered connection.
            var connectionIds = WebEventsHub.Connections.FilterConnections(e => true);
            _options.Clients.Clients(connectionIds).exportRedisMigrationHistoryCompleted(info);
        }

        public void OnEnvironmentScanStateChanged(EnvironmentScanStateChangedInfo info)
        {
            var connectionIds = WebEventsHub.Connections.FilterConnections(e => true);
            // The ids are logged before the send, so the log still shows the targets if the send
            // throws.
            Logger.Trace("Rise EnvironmentScanStateChanged in Javascript. ConnectionIds: {0}", string.Join(";", connectionIds));
            _options.Clients.Clients(connectionIds).environmentScanStateChanged(info);
        }

        public void OnPowerShellStopped(PowerShellEventResult stopPowershellFunction)
        {
            var connectionIds = WebEventsHub.Connections.FilterConnections(e => e.ConfigurationInfo.ConfigurationId == stopPowershellFunction.ConfigurationId);
            Logger.Trace("Rise stopPowerShellFunction in Javascript. ConnectionIds: {0}", string.Join(";", connectionIds));
            // The client method is stopPowershellFunction, not a name derived from this callback,
            // so browsers must register under that name.
            _options.Clients.Clients(connectionIds).stopPowershellFunction(stopPowershellFunction);
        }

        public void OnArchivedProjectDeleted(ArchivedProjectDeletedInfo archivedProjectDeleted)
        {
            var connectionIds = WebEventsHub.Connections.FilterConnections(e => true);
            // Broadcast to every registered connection.
            _options.Clients.Clients(connectionIds).archivedProjectDeleted(archivedProjectDeleted);
        }

        public void OnMigrationReadinessComplete(MigrationReadinessEventResult eventResult)
        {
            // The completion and polling events use the same targeting, so one browser sees both
            // for its configuration.
            var connectionIds = WebEventsHub.Connections.FilterConnections(e => e.ConfigurationInfo.ConfigurationId == eventResult.ConfigurationId);
            Logger.Trace("MigrationReadinessComplete ConnectionIds: {0}", string.Join(";", connectionIds));
            _options.Clients.Clients(connectionIds).migrationReadinessComplete(eventResult);
        }
        
        public void OnMigrationReadinessPolling(MigrationReadinessEventResult eventResult)
        {
            var connectionIds = WebEventsHub.Connections.FilterConnections(e => e.ConfigurationInfo.ConfigurationId == eventResult.ConfigurationId);
            Logger.Trace("MigrationReadinessPolling ConnectionIds: {0}", string.Join(";", connectionIds));
            // The client method updateMigrationReadinessPollingStatus does not match this
            // callback's name.
            _options.Clients.Clients(connectionIds).updateMigrationReadinessPollingStatus(eventResult);
        }

        /// <summary>
        /// The drive readiness scan events go to the connections viewing the scanned configuration,
        /// as the migration readiness events do.
        /// </summary>
        public void OnDriveReadinessTestStatusChanged(PoweredBy.MigrationInterface.NServiceBus.DriveReadiness.DriveReadinessTestStatusChanged testStatus)
        {
            var connectionIds = WebEventsHub.Connections.FilterConnections(e => e.ConfigurationInfo.ConfigurationId == testStatus.ConfigurationId);
            _options.Clients.Clients(connectionIds).driveReadinessTestStatusChanged(testStatus);
        }

        public void OnDriveReadinessScanStarted(PoweredBy.MigrationInterface.NServiceBus.DriveReadiness.DriveReadinessScanStarted scanStarted)
        {
            var connectionIds = WebEventsHub.Connections.FilterConnections(e => e.ConfigurationInfo.ConfigurationId == scanStarted.ConfigurationId);
            _options.Clients.Clients(connectionIds).driveReadinessScanStarted(scanStarted);
        }

        public void OnDriveReadinessScanStopped(PoweredBy.MigrationInterface.NServiceBus.DriveReadiness.DriveReadinessScanStopped scanStopped)
        {
            // Connections are matched on the configuration they hold when the event fires, so a
            // browser that switched configuration earlier does not receive the stop.
            var connectionIds = WebEventsHub.Connections.FilterConnections(e => e.ConfigurationInfo.ConfigurationId == scanStopped.ConfigurationId);
            _options.Clients.Clients(connectionIds).driveReadinessScanStopped(scanStopped);
        }
        #endregion
    }
}
