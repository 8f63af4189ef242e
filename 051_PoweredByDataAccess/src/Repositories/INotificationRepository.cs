/*
 * Declares reading, inserting, marking as viewed and deleting notification entries, with reads
 * selected by a NotificationFilter.
 */
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess.Models;
using System;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Repositories
{
    public interface INotificationRepository
    {
        IList<NotificationEntry> GetNotifications(NotificationFilter filter);
        NotificationEntry InsertNotification(NotificationEntry entry);
        void SetNotificationsAsViewed(Guid userId, long notificationId);
        void SetNotificationsAsViewed(Guid userId, List<long> notificationIds);
        void IncrementUpdateFailNotification(long id, string messageTempate);
        /// <summary>
        /// Unlike the increment, the decrement returns an int to its caller.
        /// </summary>
        int DecrementUpdateFailNotification(long id, string messageTempate);
        void DeleteNotification(long id);
        void DeleteNotificationsByPredicate(IList<MetaType> metaTypes);
        void CleanupOutDateNotifications();
        /// <summary>
        /// The nullable return lets the result be null instead of a date.
        /// </summary>
        DateTime? GetNotificationMinDate(Guid userId);
    }
}
