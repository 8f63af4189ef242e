/*
 * Represents the dismissible customer notice that a migration finished, expiring seven days after
 * its date. Construction does no validation; the checks run only when base Publish calls Validate.
 * Publishing deletes the first earlier completed notice for the same user and configuration before
 * inserting this one.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common.Mappers;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Localization;

namespace PoweredBy.Domain.Models.Notification
{
    public class MigrationCompletedNotification : BaseNotification
    {
        /// <summary>
        /// Unlike the in-progress notice, missing ids are not rejected here but only at Publish.
        /// </summary>
        internal MigrationCompletedNotification(INotificationRepository notificationRepository, INotifier notifier, IMappingService mapper, Context context, NotificationMessage title, NotificationMessage message)
            : base(notificationRepository, notifier, mapper, context, title, message, NotificationType.MigrationProgress, NotificationLevel.Customer, MetaType.MigrationCompleted)
        {
        }

        internal MigrationCompletedNotification(INotificationRepository notificationRepository, INotifier notifier, IMappingService mapper, NotificationEntry dto)
            : base(notificationRepository, notifier, mapper, dto)
        {
            Type = NotificationType.MigrationProgress;
            Level = NotificationLevel.Customer;
            MetaType = MetaType.MigrationCompleted;
        }

        #region Properties
        /// <summary>
        /// Date is set at Publish or loaded from storage. Before Publish it is DateTime's default,
        /// so the result is seven days after that default.
        /// </summary>
        public override DateTime? ExpirationDate => Date.AddDays(7);
        public override bool IsPinned => true;
        public override bool IsDismissible => true;
        #endregion

        #region Public methods
        /// <summary>
        /// The delete runs before base.Publish validates, and UserId.Value throws
        /// InvalidOperationException when UserId is null.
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
        /// Not sealed, unlike its siblings, so a further subclass can replace these checks.
        /// </summary>
        internal override void Validate()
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
