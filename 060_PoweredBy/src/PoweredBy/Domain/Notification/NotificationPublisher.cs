/*
 * Turns localization keys plus optional format parameters into notifications and publishes them
 * through a builder obtained from the notification manager. Each public method rejects an empty
 * title or message key, then calls CreateNotification with a fixed level and type. The Customer
 * methods accept a MetaType and use NotificationLevel.User, as does PublishUserInfoNotification
 * with MetaType.None. PublishUserError, PublishUserWarning and PublishUserSuccess use
 * NotificationLevel.System with MetaType.None. No state is kept between calls beyond the three
 * injected dependencies, and the user info provider is handed to a new builder on each publish.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using Microsoft.Extensions.Logging;
using PoweredBy.Common.Notification;
using PoweredBy.Common.User;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using MetaType = PoweredBy.Common.Notification.MetaType;
using NotificationLevel = MelveVia.Grpc.Common.Models.Enums.NotificationLevel;

namespace PoweredBy.Domain.Notification;

/// <summary>
/// Dependencies come in through the primary constructor and are copied into readonly fields, so
/// they are fixed for the life of the instance.
/// </summary>
public class NotificationPublisher(
    IUserInfoProvider userInfoProvider,
    INotificationManager notificationManager,
    ILogger<NotificationPublisher> logger)
    : INotificationPublisher
{
    private readonly IUserInfoProvider _userInfoProvider = userInfoProvider;
    private readonly INotificationManager _notificationManager = notificationManager;
    private readonly ILogger<NotificationPublisher> _logger = logger;

    public void PublishUserInfoNotification(string titleKey, string messageKey, object[] titleParameters = null,
        object[] messageParameters = null)
    {
        // Both keys are checked before anything is built, so an empty key throws and nothing is
        // published; the parameter arrays default to null and are not checked.
        ThrowIf.Argument.IsEmpty(titleKey, nameof(titleKey));
        ThrowIf.Argument.IsEmpty(messageKey, nameof(messageKey));

        // Info type at User level with no meta, the same level the Customer methods use.
        CreateNotification(titleKey, messageKey, MetaType.None, NotificationLevel.User, global::PoweredBy.Common.Notification.NotificationType.Info, titleParameters, messageParameters);
    }

    public void PublishCustomerInfoNotification(string titleKey, string messageKey, MetaType metaType = MetaType.None, object[] titleParameters = null,
        object[] messageParameters = null)
    {
        ThrowIf.Argument.IsEmpty(titleKey, nameof(titleKey));
        ThrowIf.Argument.IsEmpty(messageKey, nameof(messageKey));

        // The caller's metaType is passed through unchanged, and it defaults to MetaType.None.
        CreateNotification(titleKey, messageKey, metaType, NotificationLevel.User, global::PoweredBy.Common.Notification.NotificationType.Info, titleParameters, messageParameters);
    }

    public void PublishCustomerWarnNotification(string titleKey, string messageKey, MetaType metaType = MetaType.None, object[] titleParameters = null,
        object[] messageParameters = null)
    {
        ThrowIf.Argument.IsEmpty(titleKey, nameof(titleKey));
        ThrowIf.Argument.IsEmpty(messageKey, nameof(messageKey));

        CreateNotification(titleKey, messageKey, metaType, NotificationLevel.User, global::PoweredBy.Common.Notification.NotificationType.Warning, titleParameters, messageParameters);
    }

    public void PublishCustomerSuccessNotification(string titleKey, string messageKey, MetaType metaType = MetaType.None, object[] titleParameters = null,
        object[] messageParameters = null)
    {
        ThrowIf.Argument.IsEmpty(titleKey, nameof(titleKey));
        ThrowIf.Argument.IsEmpty(messageKey, nameof(messageKey));

        CreateNotification(titleKey, messageKey, metaType, NotificationLevel.User, global::PoweredBy.Common.Notification.NotificationType.Success, titleParameters, messageParameters);
    }

    public void PublishUserErrorNotification(string titleKey, string messageKey, object[] titleParameters = null,
        object[] messageParameters = null)
    {
        ThrowIf.Argument.IsEmpty(titleKey, nameof(titleKey));
        ThrowIf.Argument.IsEmpty(messageKey, nameof(messageKey));

        // Error type at NotificationLevel.System, unlike PublishUserInfoNotification, which
        // publishes at NotificationLevel.User.
        CreateNotification(titleKey, messageKey, MetaType.None, NotificationLevel.System, global::PoweredBy.Common.Notification.NotificationType.Error, titleParameters, messageParameters);
    }

    public void PublishUserWarningNotification(string titleKey, string messageKey, object[] titleParameters = null,
        object[] messageParameters = null)
    {
        ThrowIf.Argument.IsEmpty(titleKey, nameof(titleKey));
        ThrowIf.Argument.IsEmpty(messageKey, nameof(messageKey));

        CreateNotification(titleKey, messageKey, MetaType.None, NotificationLevel.System, global::PoweredBy.Common.Notification.NotificationType.Warning, titleParameters, messageParameters);
    }

    public void PublishUserSuccessNotification(string titleKey, string messageKey, object[] titleParameters = null,
        object[] messageParameters = null)
    {
        ThrowIf.Argument.IsEmpty(titleKey, nameof(titleKey));
        ThrowIf.Argument.IsEmpty(messageKey, nameof(messageKey));

        CreateNotification(titleKey, messageKey, MetaType.None, NotificationLevel.System, global::PoweredBy.Common.Notification.NotificationType.Success, titleParameters, messageParameters);
    }

    /// <summary>
    /// Wraps each key with its own parameter array, builds one notification on a fresh builder for
    /// the current user info provider, publishes it, then writes a trace log. The last argument to
    /// Create is always null here.
    /// </summary>
    private void CreateNotification(string titleKey, string messageKey, MetaType meta, NotificationLevel level,
        global::PoweredBy.Common.Notification.NotificationType type, object[] titleParameters, object[] messageParameters)
    {
        var title = NotificationMessage.Create(titleKey, titleParameters);
        var message = NotificationMessage.Create(messageKey, messageParameters);

        // Create and Publish run as one chain on a new builder, so no builder is reused across
        // notifications.
        _notificationManager.CreateBuilder(_userInfoProvider)
            .Create(title, message, meta, level, type, null)
            .Publish();

        // The trace is written only after Publish returns, so a publish that throws leaves no
        // trace entry; null parameters render as the key followed by a colon and nothing else.
        _logger.LogTrace("Created notification: {TitleKey} {MessageKey}",
            $"{title.Key}: {title.Parameters?.ToString()}", $"{message.Key}: {message.Parameters?.ToString()}");
    }
}
