using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Tells the portal that a new notification is waiting for a customer (and user), so the
    /// browsers reload their notification list.
    /// </summary>
    public class NewNotificationInfo
    {
        public NewNotificationInfo()
        {
        }

        public NewNotificationInfo(NotificationLevel level, Guid? customerId, Guid? userId)
        {
            Level = level;
            CustomerId = customerId ?? Guid.Empty;
            UserId = userId ?? Guid.Empty;
        }

        public NotificationLevel Level { get; set; }
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        public Guid ConfigurationId { get; set; }
    }
}
