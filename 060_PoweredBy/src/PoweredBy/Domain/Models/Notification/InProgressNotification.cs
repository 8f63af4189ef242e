/*
 * Represents the pinned, non-dismissible customer notice shown while a migration runs for a
 * configuration. Both constructors validate that customer and configuration ids are present, and
 * the stored-entry path then fixes the type, level and meta type. Publishing first removes an
 * earlier migration-completed notice for the same user and configuration, then goes through the
 * base publish path.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common.Mappers;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Localization;

namespace PoweredBy.Domain.Models.Notification
{
    public class InProgressNotification : BaseNotification
    {
        internal InProgressNotification(INotificationRepository notificationRepository, INotifier notifier, IMappingService mapper, Context context, NotificationMessage title, NotificationMessage message)
            : base(notificationRepository, notifier, mapper, context, title, message, NotificationType.MigrationProgress, NotificationLevel.Customer, MetaType.MigrationInProgress)
        {
            #region Validate
            Validate();
            #endregion
        }

        /// <summary>
        /// Validation uses the stored ids before the fixed type values are applied.
        /// </summary>
        internal InProgressNotification(INotificationRepository notificationRepository, INotifier notifier, IMappingService mapper, NotificationEntry dto)
            : base(notificationRepository, notifier, mapper, dto)
        {
            #region Validate
            Validate();
            #endregion

            Type = NotificationType.MigrationProgress;
            Level = NotificationLevel.Customer;
            MetaType = MetaType.MigrationInProgress;
        }

        public override DateTime? ExpirationDate => null;
        public override bool IsPinned => true;
        public override bool IsDismissible => false;

        #region Public methods
        /// <summary>
        /// UserId must be set: Value throws InvalidOperationException on null, and Validate does
        /// not check it. Only the MigrationCompleted meta type is searched and only the first match
        /// is deleted, so in-progress and error notices remain.
        /// </summary>
        public override void Publish()
        {
            var notification = _notificationRepository.GetNotifications(new NotificationFilter()
            {
                UserId = UserId.Value,
                ConfigurationId = ConfigurationId,

                // Don't delete another notification types
                // (e.g. Error notification related with migration)
                MetaTypes = new MetaType[] { MetaType.MigrationCompleted }
            }).FirstOrDefault();

            if (notification != null)
            {
                _notificationRepository.DeleteNotification(notification.Id);
            }

            base.Publish();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Sealed and level-independent, so both ids are required even though the base check for
        /// Customer level would need only CustomerId.
        /// </summary>
        internal sealed override void Validate()
        {
            if (!CustomerId.HasValue)
            {
                throw new InvalidOperationException("Could not add notification without customer id.");
            }

            if (!ConfigurationId.HasValue)
            {
                throw new InvalidOperationException("Could not add notification without configuration id.");
            }
        }
        #endregion
    }
}
