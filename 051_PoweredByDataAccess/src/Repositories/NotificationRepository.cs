/*
 * Manages user notifications through stored procedures. The operations cover filtered paged reads,
 * an insert that returns the stored row, marking notifications as viewed, raising and lowering
 * failure counts, deleting by id or by meta type, cleaning up outdated rows, and finding the
 * earliest notification date for a user. List arguments are sent as table-valued parameters
 * through DbHelpers.AsTableValuedParameter with a named SQL table type: [dbo].[Array] carries meta
 * types as integers, and [dbo].[NotificationIds] carries notification ids.
 */
using mireza.Common;
using Dapper;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class NotificationRepository : BaseRepository<NotificationEntry>, INotificationRepository
    {
        public string LongFormatSymbol { get; } = "%I64i";
        private const string GET_NOTIFICATIONS_SP = "GetNotifications";
        private const string INSERT_NOTIFICATION_SP = "InsertNotification";
        private const string DELETE_NOTIFICATION_SP = "DeleteNotification";
        private const string SET_NOTIFICATION_AS_VIEWED_SP = "SetNotificationAsViewed";
        private const string CLEANUP_OUTDATE_NOTIFICATIONS = "CleanupOutDateNotifications";
        private const string INCREMENT_FAILS_NOTIFICATION_SP = "IncrementFailedNotification";
        private const string DECREMENT_FAILS_NOTIFICATION_SP = "DecrementFailedNotification";
        private const string DELETE_NOTIFICATION_BY_PREDICATE_SP = "DeleteNotificationByPredicate";
        private const string GET_NOTIFICATION_MIN_DATE_SP = "GetNotificationMinDate";

        
        public NotificationRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        {
        }

        public IList<NotificationEntry> GetNotifications(NotificationFilter filter)
        {
            var parameters = new
            {
                filter.UserId,
                filter.ProjectId,
                filter.ConfigurationId,
                filter.DateFrom,
                filter.DateTo,
                filter.StartIndex,
                filter.MaxCount,
                MetaType = DbHelpers.AsTableValuedParameter(
                    (filter.MetaTypes ?? Array.Empty<MetaType>()).Select(id => (int)id),
                    "[dbo].[Array]")
            };
            return GetList(GET_NOTIFICATIONS_SP, parameters).ToList();
        }

        public NotificationEntry InsertNotification(NotificationEntry entry)
        {
            // The returned entry is built from the procedure's result row, not from the passed-in
            // object.
            var result = ExecuteQuerySingle(INSERT_NOTIFICATION_SP, new
            {
                entry.CustomerId,
                entry.UserId,
                entry.Level,
                entry.Type,
                entry.Title,
                entry.Message,
                entry.Date,
                entry.ExpirationDate,
                entry.ConfigurationId,
                entry.ProjectId,
                entry.Count,
                entry.Data,
                entry.MetaType
            });
            return result;
        }

        public void SetNotificationsAsViewed(Guid userId, long notificationId)
        {
            // Wraps the single id in a one-element list so both overloads share one procedure
            // call.
            SetNotificationsAsViewed(userId, new List<long> { notificationId });
        }

        public void SetNotificationsAsViewed(Guid userId, List<long> notificationIds)
        {
            Execute(SET_NOTIFICATION_AS_VIEWED_SP, new
            {
                UserId = userId,
                NotificationIds = DbHelpers.AsTableValuedParameter(notificationIds.Select(b => new { Id = b }).ToList(), "[dbo].[NotificationIds]")
            });
        }

        public void IncrementUpdateFailNotification(long id, string messageTempate)
        {
            // The parameter is sent under the name MessageTempate exactly as spelled, which the
            // procedure's parameter name must match.
            Execute(INCREMENT_FAILS_NOTIFICATION_SP, new { Id = id, MessageTempate = messageTempate });
        }

        public int DecrementUpdateFailNotification(long id, string messageTempate)
        {
            // Returns the int that the procedure yields first.
            return ExecuteScalar<int>(DECREMENT_FAILS_NOTIFICATION_SP, new { Id = id, MessageTempate = messageTempate });
        }

        public void DeleteNotification(long id)
        {
            Execute(DELETE_NOTIFICATION_SP, new { Id = id });
        }

        public void DeleteNotificationsByPredicate(IList<MetaType> metaTypes)
        {
            // A null list is not replaced here as it is in GetNotifications, so Select throws
            // ArgumentNullException.
            Execute(DELETE_NOTIFICATION_BY_PREDICATE_SP, new { MetaType = DbHelpers.AsTableValuedParameter(metaTypes.Select(id => (int)id), "[dbo].[Array]") });
        }

        public void CleanupOutDateNotifications()
        {
            Execute(CLEANUP_OUTDATE_NOTIFICATIONS);
        }

        public DateTime? GetNotificationMinDate(Guid userId)
        {
            // The nullable result type lets an empty or null scalar come back as null instead of a
            // default date.
            return ExecuteScalar<DateTime?>(GET_NOTIFICATION_MIN_DATE_SP, new { userId });
        }
    }
}
