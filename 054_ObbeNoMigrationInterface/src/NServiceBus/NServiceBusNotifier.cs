using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models;
using System;
using PoweredBy.Common.Notification;
using PoweredBy.MigrationInterface.Events;
using PoweredBy.MigrationInterface.NServiceBus.Events;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    /// <seealso cref="ObbeNo.Common.Notification.INotifier" />
    public class NServiceBusNotifier : INotifier
    {
        /// <summary>
        /// The events publisher
        /// </summary>
        private readonly IEventsPublisher _eventsPublisher;

        /// <summary>
        /// Initializes a new instance of the <see cref="NServiceBusNotifier" /> class.
        /// </summary>
        /// <param name="eventsPublisher">The events publisher.</param>
        /// <exception cref="System.ArgumentNullException">argument null</exception>
        public NServiceBusNotifier(IEventsPublisher eventsPublisher)
        {
            // The publisher is required, since Notify uses it with no further check.
            if (eventsPublisher == null)
            {
                throw new ArgumentNullException("argument null");
            }

            _eventsPublisher = eventsPublisher;
        }

        /// <summary>
        /// Notifies the specified notification.
        /// </summary>
        /// <param name="notification">The notification.</param>
        public void Notify(NewNotificationInfo notification)
        {
            // A notification that already is a NewNotificationEvent is published as is, avoiding a
            // second wrap.
            var publishEvent = notification as NewNotificationEvent;
            if (publishEvent == null)
            {
                publishEvent = new NewNotificationEvent(notification);
            }

            _eventsPublisher.PublishNewNotification(publishEvent);
        }
    }
}
