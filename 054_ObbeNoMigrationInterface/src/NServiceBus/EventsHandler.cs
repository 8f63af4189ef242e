/*
 * Receives six bus event types and forwards each one to a single IEventsSubscriber, wrapping the
 * message in the matching event-args type. There is no filtering, ordering or state here beyond
 * the subscriber reference. Messages that EventsPublisher also publishes, such as
 * OverallStateChangedEvent or SlavesUpdatedEvent, are not handled by this class. Each Handle
 * method makes exactly one subscriber call per message.
 */
using MelveVia.Grpc.Common.Models.Events;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;
    using PoweredBy.MigrationInterface.Events;
    using PoweredBy.MigrationInterface.Models;
    using PoweredBy.MigrationInterface.NServiceBus.Events;

    public class EventsHandler : IHandleMessages<StateChangedEvent>, IHandleMessages<HeartbeatEvent>,
        IHandleMessages<ErrorMessageEvent>, IHandleMessages<SlaveStoppedEvent>,
        IHandleMessages<SlaveMigrationStoppedEvent>, IHandleMessages<ExportRedisMigrationHistoryCompletedEvent>
    {
        readonly IEventsSubscriber m_subscriber;

        public EventsHandler(IEventsSubscriber subscriber)
        {
            m_subscriber = subscriber;
        }

        public void Handle(StateChangedEvent message)
        {
            m_subscriber.OnStateChanged(new StateChangedEventArgs(message));
        }

        public void Handle(HeartbeatEvent message)
        {
            m_subscriber.OnSlaveHeartbeat(new HeartbeatEventArgs(message));   
        }

        public void Handle(ErrorMessageEvent message)
        {
            m_subscriber.OnErrorMessage(new ErrorMessageEventArgs(message));
        }

        public void Handle(SlaveStoppedEvent message)
        {
            m_subscriber.OnSlaveStopped(new SlaveStoppedEventArgs(message));
        }

        public void Handle(SlaveMigrationStoppedEvent message)
        {
            m_subscriber.OnSlaveMigrationStopped(new SlaveMigrationStoppedEventArgs(message));
        }

        public void Handle(ExportRedisMigrationHistoryCompletedEvent message)
        {
            // Unlike the other handlers, this one passes only the message's State on, not the
            // whole message.
            m_subscriber.OnExportRedisMigrationHistoryCompleted(new ExportRedisMigrationHistoryCompletedEventArgs(message.State));
        }
    }
}
