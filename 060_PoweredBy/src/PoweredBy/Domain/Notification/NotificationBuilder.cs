/*
 * Factory that turns either a title and message or a stored NotificationEntry into one of four
 * BaseNotification subclasses chosen by MetaType, and validates each one before returning it. The
 * constructor fixes the shared dependencies and one Context (customer, user, configuration,
 * project). Every notification built on the title-and-message path reuses that Context, while
 * entry-based creation passes the entry instead. Only the failed-users path receives the
 * configuration repository.
 */
using System;
using mireza.Common.Mappers;
using MelveVia.Grpc.Common.Models.Enums;
using Microsoft.Extensions.Options;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Models.Notification;
using static PoweredBy.Domain.Models.Notification.BaseNotification;
using PoweredBy.Domain.Localization;

namespace PoweredBy.Domain.Notification
{
	public class NotificationBuilder : INotificationBuilder
	{
		private readonly INotificationRepository notificationRepository;
		private readonly IProjectRepository projectRepository;
		private readonly INotifier notifier;
		private readonly IMappingService mapper;
		private readonly IConfigurationRepository configurationRepository;
		private readonly Context context;
		private readonly IOptions<NotificationConfiguration> _notificationConfiguration;

		public NotificationBuilder(
			INotificationRepository notificationRepository,
			IOptions<NotificationConfiguration> notificationConfig,
			INotifier notifier,
			IMappingService mapper,
			IConfigurationRepository configurationRepository,
			Guid? customerId,
			Guid? userId,
			Guid? configurationId,
			Guid? projectId)
		{
			this.notificationRepository = notificationRepository ?? throw new ArgumentNullException(nameof(notificationRepository));
			this._notificationConfiguration = notificationConfig ?? throw new ArgumentNullException(nameof(notificationConfig));
			this.notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));
			this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
			this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));

			// Guid.Empty configuration or project ids become null, so Guid.Empty and null mean the
			// same thing downstream; for example, a configurationId of Guid.Empty gives a Context
			// with a null configuration. Customer and user ids are passed unchanged.
			context = new Context(
				customerId,
				userId,
				configurationId == Guid.Empty ? (Guid?)null : configurationId,
				projectId == Guid.Empty ? (Guid?)null : projectId);
		}

		public INotification Create(NotificationMessage title, NotificationMessage message, MetaType metaType = MetaType.Standard,
			NotificationLevel level = NotificationLevel.Information, NotificationType type = NotificationType.User, string itemId = null)
		{
			BaseNotification notification;

			switch (metaType)
			{
				// The failed-users notification is built only from itemId and the Context; title,
				// message, level and type are not used.
				case MetaType.FailedUsers:
					notification = CreateFailedUsersNotification(itemId);
					break;
				// InProgress and MigrationCompleted take the title and message but not the level
				// or type.
				case MetaType.InProgress:
					notification = new InProgressNotification(notificationRepository, notifier, mapper, context, title, message);
					break;
				case MetaType.MigrationCompleted:
					notification = new MigrationCompletedNotification(notificationRepository, notifier, mapper, context, title, message);
					break;
				// Both standard meta types share StandardNotification, which is also given
				// metaType, type, level and the notification configuration.
				case MetaType.Standard:
				case MetaType.RoleRecoveryRequiredStandard:
					notification = new StandardNotification(
						notificationRepository,
						_notificationConfiguration,
						notifier,
						mapper,
						context,
						title,
						message,
						type,
						level,
						metaType);
					break;
				default:
					throw new InvalidOperationException("Invalid meta type");
			}

			// Validation runs after every branch, so an invalid notification surfaces here before
			// the caller receives it.
			notification.Validate();
			return notification;
		}

		/// <summary>
		/// Rebuilds a notification from a persisted entry by switching on the entry's own MetaType.
		/// The builder's Context is not used here, so a builder created with all-null ids works.
		/// </summary>
		public INotification Create(NotificationEntry notification)
		{
			BaseNotification item;

			switch (notification.MetaType)
			{
				case MetaType.FailedUsers:
					item = new FailedUsersNotification(notificationRepository, notifier, mapper, notification);
					break;
				case MetaType.InProgress:
					item = new InProgressNotification(notificationRepository, notifier, mapper, notification);
					break;
				case MetaType.MigrationCompleted:
					item = new MigrationCompletedNotification(notificationRepository, notifier, mapper, notification);
					break;
				case MetaType.Standard:
				case MetaType.RoleRecoveryRequiredStandard:
					item = new StandardNotification(notificationRepository, _notificationConfiguration, notifier, mapper, notification);
					break;
				default:
					throw new InvalidOperationException("Invalid meta type");
			}

			item.Validate();

			return item;
		}

		/// <summary>
		/// When called directly, this returns the notification without the Validate call that
		/// Create applies.
		/// </summary>
		public FailedUsersNotification CreateFailedUsersNotification(string itemId)
		{
			return new FailedUsersNotification(notificationRepository, notifier, mapper, configurationRepository, context, itemId);
		}

		public INotification CreateErrorNotification(NotificationMessage title, NotificationMessage message, NotificationLevel level = NotificationLevel.Information)
		{
			// Always a Standard notification of type Error; the level still defaults to
			// Information unless one is given.
			return Create(title, message, MetaType.Standard, level, NotificationType.Error);
		}
	}
}
