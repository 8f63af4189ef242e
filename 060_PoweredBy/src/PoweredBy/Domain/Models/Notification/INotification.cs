/*
 * Describes one notification as its consumers read it: level, type, target ids, date, localized
 * title and message, count, pin and dismiss flags, and metadata, with Publish to send it. Id is
 * the only settable member; every other member is read-only.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Notification;
using PoweredBy.Domain.Localization;
using System;
using System.ComponentModel;

namespace PoweredBy.Domain.Models.Notification;

public interface INotification
{
	long Id { get; set; }

	NotificationLevel Level { get; }

	NotificationType Type { get; }

	MetaType MetaType { get; }

	DateTime? ExpirationDate { get; }

	Guid? CustomerId { get; }

	Guid? UserId { get; }

	Guid? ConfigurationId { get; }

	Guid? ProjectId { get; }

	string UserName { get; }

	DateTime Date { get; }

	NotificationMessage Title { get; }

	NotificationMessage Message { get; }

	long Count { get; }

	[Description( "High priority notification. Will be displayed at the top." )]
	bool IsPinned { get; }

	[Description( "Indicates whether user can mark notification as viewed." )]
	bool IsDismissible { get; }

	/// <summary>
	/// Extra data the browser shows with the notification; null when it has none.
	/// </summary>
	NotificationMetaData MetaData { get; }

	void Publish();
}
