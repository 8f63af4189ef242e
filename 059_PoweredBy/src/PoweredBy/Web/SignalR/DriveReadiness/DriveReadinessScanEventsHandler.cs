/*
 * Relays drive readiness scan events from NServiceBus. NServiceBus calls the matching Handle
 * overload for each test-status-changed, scan-started or scan-stopped message. Each overload
 * passes the message unchanged to its counterpart on the injected IWebEventsToBrowser.
 */
using System;
using PoweredBy.MigrationInterface.NServiceBus.DriveReadiness;
using NServiceBus;

namespace PoweredBy.Web.SignalR.DriveReadiness
{
    public class DriveReadinessScanEventsHandler: IHandleMessages<DriveReadinessTestStatusChanged>,
        IHandleMessages<DriveReadinessScanStarted>, IHandleMessages<DriveReadinessScanStopped>
    {
        private readonly IWebEventsToBrowser _eventsToBrowser;

        public DriveReadinessScanEventsHandler(IWebEventsToBrowser eventsToBrowser)
        {
            // Rejecting null here means no Handle overload needs its own null check before
            // forwarding.
            _eventsToBrowser = eventsToBrowser ?? throw new ArgumentNullException(nameof(eventsToBrowser));
        }

        public void Handle(DriveReadinessTestStatusChanged message)
        {
            _eventsToBrowser.OnDriveReadinessTestStatusChanged(message);
        }

        public void Handle(DriveReadinessScanStarted message)
        {
            _eventsToBrowser.OnDriveReadinessScanStarted(message);
        }

        public void Handle(DriveReadinessScanStopped message)
        {
            _eventsToBrowser.OnDriveReadinessScanStopped(message);
        }
    }
}
