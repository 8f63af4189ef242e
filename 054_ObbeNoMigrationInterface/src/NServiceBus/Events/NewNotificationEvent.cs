/*
 * Bus-publishable form of NewNotificationInfo. It can be built empty, from a level, customer and
 * optional user, or copied from an existing notification.
 */
using MelveVia.Grpc.Common.Models.Enums;
namespace MelveVia.Grpc.Common.Models.Events
{
    using System;
    using PoweredBy.Common.Notification;

    public class NewNotificationEvent : NewNotificationInfo
    {
        public NewNotificationEvent()
        {
            
        }

        public NewNotificationEvent(NotificationLevel level, Guid? customerId, Guid? userId = null) : base(level, customerId, userId)
        {
        }

        /// <summary>
        /// Copies only CustomerId, Level and UserId from the given notification. Passing null
        /// throws a NullReferenceException.
        /// </summary>
        public NewNotificationEvent(NewNotificationInfo notification)
        {
            CustomerId = notification.CustomerId;
            Level = notification.Level;
            UserId = notification.UserId;
        }
    }
}
