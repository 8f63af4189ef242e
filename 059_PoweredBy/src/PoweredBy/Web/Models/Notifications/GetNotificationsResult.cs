/*
 * Notifications returned with total counts of notifications and of failed users, plus the id of
 * the current user.
 */
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.Notifications
{
    public class GetNotificationsResult
    {
        public List<NotificationModel> Notifications { get; set; }
        public long TotalFailedUsersCount { get; set; }
        public long TotalNotificationsCount { get; set; }
        public Guid CurrentUserId { get; set; }
    }
}
