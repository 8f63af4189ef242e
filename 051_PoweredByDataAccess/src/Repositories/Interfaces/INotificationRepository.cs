/*
 * Notification store: filtered reads, inserts that return the stored entry, marking notifications
 * as viewed per user, fail counters, deletion, cleanup, and per-user counts and minimum date.
 */
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface INotificationRepository
    {

        IList<NotificationEntry> GetNotifications(NotificationFilter filter);

        NotificationEntry InsertNotification(NotificationEntry entry);

        void SetNotificationsAsViewed(Guid userId, long notificationId);

        void SetNotificationsAsViewed(Guid userId, List<long> notificationIds);

        /// <summary>
        /// Increment and Decrement work on the same long id and message template; only the
        /// decrement returns an int.
        /// </summary>
        void IncrementUpdateFailNotification(long id, string messageTempate);

        int DecrementUpdateFailNotification(long id, string messageTempate);

        void DeleteNotification(long id);

        void DeleteNotificationsByPredicate(IList<MetaType> metaTypes);

        void CleanupOutDateNotifications();

        /// <summary>
        /// The result is nullable, so callers must handle null for a user.
        /// </summary>
        DateTime? GetNotificationMinDate(Guid userId);

        long GetNotificationsTotalCount(Guid userId);

        string LongFormatSymbol { get; }
    }
}
