/*
 * Represents an ordinary, unpinned and dismissible notice of any type, level and meta type, whose
 * lifetime comes from configured timeouts. The context constructor requires the options object.
 * ExpirationDate picks the timeout for the notice's level and adds it, in minutes, to Date.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common.Mappers;
using Microsoft.Extensions.Options;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Localization;

namespace PoweredBy.Domain.Models.Notification
{
    public class StandardNotification : BaseNotification
    {
        /// <summary>
        /// The source of the per-level timeouts read by ExpirationDate.
        /// </summary>
        private readonly IOptions<NotificationConfiguration> _notificationConfig;

        /// <summary>
        /// Publishing goes through the base path unchanged, so the base level checks apply.
        /// </summary>
        internal StandardNotification(INotificationRepository notificationRepository, IOptions<NotificationConfiguration> notificationConfig, INotifier notifier, IMappingService mapper, Context context, NotificationMessage title, NotificationMessage message, NotificationType type, NotificationLevel level, MetaType metaType)
            : base(notificationRepository, notifier, mapper, context, title, message, type, level, metaType)
        {
            // Validate
            _notificationConfig = notificationConfig ?? throw new ArgumentNullException(nameof(notificationConfig));
        }

        /// <summary>
        /// A notice rebuilt from storage gets the same options object, so its ExpirationDate is
        /// read from the level's timeout as for a new one.
        /// </summary>
        internal StandardNotification(INotificationRepository notificationRepository, IOptions<NotificationConfiguration> notificationConfig, INotifier notifier, IMappingService mapper, NotificationEntry dto)
            : base(notificationRepository, notifier, mapper, dto)
        {
            _notificationConfig = notificationConfig;
        }

        #region Properties
        /// <summary>
        /// Timeouts are read as minutes on each access. With a UserTimeout of 60, a user-level
        /// notice expires 60 minutes after Date; a level outside Customer, User and System gets 180
        /// minutes.
        /// </summary>
        public override DateTime? ExpirationDate
        {
            get
            {
                double time;
                switch (Level)
                {
                    case NotificationLevel.Customer:
                        time = _notificationConfig.Value.CustomerTimeout;
                        break;
                    case NotificationLevel.User:
                        time = _notificationConfig.Value.UserTimeout;
                        break;
                    case NotificationLevel.System:
                        time = _notificationConfig.Value.SystemTimeout;
                        break;
                    default:
                        time = 180;
                        break;
                }

                return Date.AddMinutes(time);
            }
        }

        /// <summary>
        /// Not pinned and dismissible, unlike the migration and failed-user notices.
        /// </summary>
        public override bool IsPinned => false;
        public override bool IsDismissible => true;
        #endregion
    }
}
