/*
 * Action results that can carry a notification alongside the outcome, in plain and generic forms.
 */
using MelveVia.Grpc.Common.Models;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Localization;
using PoweredBy.Web.Utils;

namespace PoweredBy.Web.Models.Notifications
{
    public class NotificationActionResult : ActionResult
    {
        /// <summary>
        /// Leaves Notification null; only the other constructor fills it, since the setter is
        /// private.
        /// </summary>
        public NotificationActionResult()
        {
        }

        /// <summary>
        /// Builds the stored model once, here, by passing the domain notification and localizer to
        /// NotificationConverter.
        /// </summary>
        public NotificationActionResult(INotification notification, ILocalizationProvider localizer)
        {
            Notification = NotificationConverter.ToNotificationModel(notification, localizer);
        }

        public NotificationModel Notification { get; private set; }
    }

    /// <summary>
    /// Generic twin of the class above, with the same two constructors.
    /// </summary>
    public class NotificationActionResult<T> : ActionResult<T>
    {
        public NotificationActionResult()
        {
        }

        public NotificationActionResult(INotification notification, ILocalizationProvider localizer)
        {
            Notification = NotificationConverter.ToNotificationModel(notification, localizer);
        }

        public NotificationModel Notification { get; private set; }
    }
}
