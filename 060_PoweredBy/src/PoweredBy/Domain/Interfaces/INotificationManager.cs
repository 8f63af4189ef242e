/*
 * Declares notification creation through builders scoped by customer, user, configuration and
 * project ids or by a user info provider, plus per-user querying, counting, marking as viewed,
 * deletion and cleanup.
 */
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Notification;
using PoweredBy.Common.Notification;
using PoweredBy.Common.User;
using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.Domain.Interfaces;

public interface INotificationManager
{
	INotificationBuilder CreateBuilder( Guid? customerId, Guid? userId, Guid? configurationId, Guid? projectId );

	INotificationBuilder CreateBuilder( IUserInfoProvider context );
	IList<INotification> GetNotifications( NotificationFilter filter );

	long GetNotificationsTotalCount( Guid userId );

	/// <summary>
	/// Deletes one notification by its long id, the same id type that SetNotificationsAsViewed
	/// takes.
	/// </summary>
	void DeleteNotification( long id );

	void DeletePerServiceNotifications();

	void SetNotificationsAsViewed( Guid userId, List<long> ids );

	void CleanupOutDateNotifications();

	DateTime? GetNotificationMinDate( Guid userId );
}
