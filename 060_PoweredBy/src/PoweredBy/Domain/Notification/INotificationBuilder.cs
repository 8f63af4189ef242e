/*
 * Creates notifications from a title and message, from a stored entry, or as error or failed-users
 * notifications.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Common.Notification;

namespace PoweredBy.Domain.Notification;

public interface INotificationBuilder
{
	/// <summary>
	/// With its defaults this gives an information-level notification of type Both, with no meta
	/// type and no item id.
	/// </summary>
	INotification Create( NotificationMessage title, NotificationMessage message, MetaType metaType = MetaType.None, NotificationLevel level = NotificationLevel.Information, NotificationType type = NotificationType.Both, string itemId = null );
	INotification Create( NotificationEntry notification );
	FailedUsersNotification CreateFailedUsersNotification( string itemId );
	INotification CreateErrorNotification( NotificationMessage title, NotificationMessage message, NotificationLevel level = NotificationLevel.Information );
}
