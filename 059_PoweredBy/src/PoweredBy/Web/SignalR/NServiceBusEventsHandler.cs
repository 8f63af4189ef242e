/*
 * Relays service events from NServiceBus to the browser through IWebEventsToBrowser, with one
 * Handle method per event type. Most events are wrapped in a small payload class that fixes their
 * camel-case JSON names. NewNotificationEvent is forwarded as is. SlavesUpdatedEvent carries
 * nothing and only triggers OnSlavesUpdated. The export completion passes just its state. No
 * handler catches exceptions, so any failure in the push goes back to NServiceBus.
 */
using MelveVia.Grpc.Common.Models.Events;
using PoweredBy.MigrationInterface.NServiceBus.Events;
using System;
using NServiceBus;

namespace PoweredBy.Web.SignalR
{
    /// <summary>
    /// NServiceBus message event handler
    /// Processes Events from the Service
    /// </summary>
    public class NServiceBusEventsHandler :
        IHandleMessages<OverallStateChangedEvent>,
        IHandleMessages<NewNotificationEvent>,
        IHandleMessages<SlavesUpdatedEvent>,
        IHandleMessages<GenerateReportCompletedEvent>,
        IHandleMessages<ExportRedisMigrationHistoryCompletedEvent>,
        IHandleMessages<EnvironmentScanStateChangedEvent>,
        IHandleMessages<ArchivedProjectDeletedEvent>
    {
        private readonly IWebEventsToBrowser _eventsToBrowser;

        public NServiceBusEventsHandler(IWebEventsToBrowser eventsToBrowser)
        {
            // A null browser-events sink is rejected at construction.
            _eventsToBrowser = eventsToBrowser ?? throw new ArgumentNullException(nameof(eventsToBrowser));
        }
        #region IHandleMessages<AppEvent> Members

        public void Handle(OverallStateChangedEvent message)
        {
            _eventsToBrowser.OnMigrationStateChanged(new MigrationStateInfo(message));
        }

        public void Handle(NewNotificationEvent message)
        {
            // Forwarded without a wrapper, so the browser gets the event object's own shape.
            _eventsToBrowser.OnNewNotification(message);
        }
        public void Handle(SlavesUpdatedEvent message)
        {
            // No message data is used; the browser is only told that the slaves changed.
            _eventsToBrowser.OnSlavesUpdated();
        }

        public void Handle(GenerateReportCompletedEvent message)
        {
            _eventsToBrowser.OnGenerateReportCompleted(new GenerateReportCompletedInfo(message));
        }

        public void Handle(ExportRedisMigrationHistoryCompletedEvent message)
        {
            // Only the state is forwarded; the rest of the event is dropped.
            _eventsToBrowser.OnExportRedisMigrationHistoryCompleted(new ExportRedisMigrationHistoryCompletedInfo(message.State));
        }

        public void Handle(EnvironmentScanStateChangedEvent message)
        {
            _eventsToBrowser.OnEnvironmentScanStateChanged(new EnvironmentScanStateChangedInfo(message));
        }

        public void Handle(ArchivedProjectDeletedEvent message)
        {
            _eventsToBrowser.OnArchivedProjectDeleted(new ArchivedProjectDeletedInfo(message));
        }

        #endregion
    }
}
