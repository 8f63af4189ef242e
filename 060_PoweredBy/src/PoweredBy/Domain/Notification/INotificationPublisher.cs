/*
 * Publishes localized notifications by title and message keys, with optional format parameters, at
 * user or customer scope and at info, warning, error or success level.
 */
using PoweredBy.Common.Notification;

namespace PoweredBy.Domain.Notification
{
    public interface INotificationPublisher
    {
        /// <summary>
        /// Only the customer-scoped methods take a meta type; none of the user-scoped ones do.
        /// </summary>
        void PublishUserInfoNotification(string titleKey, string messageKey,
            object[] titleParameters = null,
            object[] messageParameters = null);

        void PublishCustomerInfoNotification(string titleKey, string messageKey, MetaType metaType = MetaType.None,
            object[] titleParameters = null,
            object[] messageParameters = null);
        void PublishCustomerWarnNotification(string titleKey, string messageKey, MetaType metaType = MetaType.None,
            object[] titleParameters = null,
            object[] messageParameters = null);

        void PublishCustomerSuccessNotification(string titleKey, string messageKey, MetaType metaType = MetaType.None,
            object[] titleParameters = null,
            object[] messageParameters = null);

        /// <summary>
        /// There is no customer-level error method, so through this interface errors go only to
        /// users.
        /// </summary>
        void PublishUserErrorNotification(string titleKey, string messageKey, object[] titleParameters = null,
            object[] messageParameters = null);

        void PublishUserWarningNotification(string titleKey, string messageKey, object[] titleParameters = null,
            object[] messageParameters = null);

        void PublishUserSuccessNotification(string titleKey, string messageKey, object[] titleParameters = null,
            object[] messageParameters = null);
    }
}
