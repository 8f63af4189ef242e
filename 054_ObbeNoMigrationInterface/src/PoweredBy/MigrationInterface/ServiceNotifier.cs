/*
 * Adapts INotifier to event publishing: every notification goes out through the injected
 * IEventsPublisher, which the constructor requires to be non-null.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using PoweredBy.Common.Notification;
using System;

namespace PoweredBy.MigrationInterface
{
    public class ServiceNotifier : INotifier
    {
        private readonly IEventsPublisher _eventsPublisher;

        public ServiceNotifier(IEventsPublisher eventsPublisher)
        {
            _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        }

        public void Notify(NewNotificationInfo notification)
        {
            // A notification that already is a NewNotificationEvent is published as it is; any
            // other is first wrapped in a new one.
            if (!(notification is NewNotificationEvent notificationEvent))
            {
                notificationEvent = new NewNotificationEvent(notification);
            }

            _eventsPublisher.PublishNewNotification(notificationEvent);
        }
    }
}
