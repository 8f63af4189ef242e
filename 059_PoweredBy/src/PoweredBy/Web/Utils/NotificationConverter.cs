using PoweredBy.Common.Notification;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Localization;
using PoweredBy.Web.Models.Notifications;
using System;

namespace PoweredBy.Web.Utils
{
    public class NotificationConverter
    {
        /// <summary>
        /// Maps a stored notification to its display model; message and title are localized through
        /// the provider passed in.
        /// </summary>
        public static NotificationModel ToNotificationModel(INotification entry, ILocalizationProvider localizer)
        {
            var model = new NotificationModel()
            {
                Id = entry.Id,
                Message = entry.Message.Localize(localizer),
                Title = entry.Title.Localize(localizer),
                Type = entry.Type
            };

            // The date is converted to UTC and gets a literal Z suffix, so
            // clients read it as UTC.
            model.Date = entry.Date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
            model.UserId = entry.UserId;
            model.User = entry.UserName;
            model.Icon = GetIcon(entry.Type, entry.MetaType);
            model.Css = GetCss(entry.Type, entry.MetaType);
            model.IsPinned = entry.IsPinned;
            model.IsDismissible = entry.IsDismissible;
            model.ConfigurationId = entry.ConfigurationId;
            model.MetaData = entry.MetaData;
            model.MetaType = entry.MetaType;

            return model;
        }

        /// <summary>
        /// Error and Warning map to "warning", every other type to "info" (MetaType has no
        /// front-end or back-end meta kind, so no notification gets the "dark" style).
        /// </summary>
        private static string GetCss(NotificationType type, MetaType metaType)
        {
            switch (type)
            {
                case NotificationType.Error:
                    return "warning";
                case NotificationType.Message:
                    return "info";
                case NotificationType.Warning:
                    return "warning";
                default:
                    return "info";
            }
        }

        /// <summary>
        /// Every notification gets the arrow icon (MetaType has no front-end or back-end meta kind,
        /// which had the warning triangle).
        /// </summary>
        private static string GetIcon(NotificationType type, MetaType metaType)
        {
            switch (metaType)
            {
                default:
                    switch (type)
                    {
                        case NotificationType.Error:
                            return "fa fa-right-arrow-alt";
                        case NotificationType.Message:
                            return "fa fa-right-arrow-alt";
                        case NotificationType.Warning:
                            return "fa fa-right-arrow-alt";
                        default:
                            return "fa fa-right-arrow-alt";
                    }
            }
        }
    }
}
