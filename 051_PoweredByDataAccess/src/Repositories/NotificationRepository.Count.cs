using System;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class NotificationRepository
    {
        private const string GET_NOTIFICATIONS_TOTAL_COUNT_SP = "GetNotificationsTotalCount";

        public long GetNotificationsTotalCount(Guid userId)
        {
            return ExecuteScalar<long>(GET_NOTIFICATIONS_TOTAL_COUNT_SP, new { UserId = userId });
        }
    }
}
