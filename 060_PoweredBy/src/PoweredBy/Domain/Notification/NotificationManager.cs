/*
 * Service that hands out NotificationBuilder instances carrying different Context ids, and passes
 * reads, deletes and viewed-flag updates straight to the notification repository. Reading stored
 * notifications combines the two: entries come from the repository and are turned into
 * notification objects through a builder that has no ids.
 */
using mireza.Common.Mappers;
using Microsoft.Extensions.Options;
using PoweredBy.Common.Notification;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Models.Notification;
using System;
using System.Collections.Generic;
using System.Linq;
using PoweredBy.Domain.Localization;

namespace PoweredBy.Domain.Notification
{
	public class NotificationManager : INotificationManager
	{
		private readonly INotificationRepository notificationRepository;
		private readonly INotifier notifier;
		private readonly IMappingService mapper;
		private readonly IConfigurationRepository configurationRepository;
		private readonly IOptions<NotificationConfiguration> _notificationConfiguration;

		public NotificationManager(
			INotificationRepository notificationRepository,
			IOptions<NotificationConfiguration> notificationConfig,
			INotifier notifier,
			IMappingService mapper,
			IConfigurationRepository configurationRepository)
		{
			if (notificationRepository == null)
				throw new ArgumentNullException(nameof(notificationRepository));
			if (notifier == null)
				throw new ArgumentNullException(nameof(notifier));
			if (configurationRepository == null)
				throw new ArgumentNullException(nameof(configurationRepository));

			this.notificationRepository = notificationRepository;
			this.notifier = notifier;
			this.mapper = mapper;
			this.configurationRepository = configurationRepository;
			this._notificationConfiguration = notificationConfig ?? throw new ArgumentNullException(nameof(notificationConfig));
		}

		/// <summary>
		/// All four ids are null, which suits entry-based Create because that path takes its data
		/// from the stored entry.
		/// </summary>
		public INotificationBuilder CreateBuilder()
		{
			return new NotificationBuilder(
				notificationRepository,
				_notificationConfiguration,
				notifier,
				mapper,
				configurationRepository,
				null,
				null,
				null,
				null);
		}

		public INotificationBuilder CreateBuilder(
			Guid? customerId,
			Guid? userId,
			Guid? configurationId,
			Guid? projectId)
		{
			return new NotificationBuilder(
				notificationRepository,
				_notificationConfiguration,
				notifier,
				mapper,
				configurationRepository,
				customerId,
				userId,
				configurationId,
				projectId);
		}

		/// <summary>
		/// Reads the ids from the current user and its ConfigurationInfo; if either of these is
		/// null, this throws NullReferenceException.
		/// </summary>
		public INotificationBuilder CreateBuilder(IUserInfoProvider context)
		{
			var config = context.CurrentUser.ConfigurationInfo;
			var user = context.CurrentUser;

			return new NotificationBuilder(
				notificationRepository,
				_notificationConfiguration,
				notifier,
				mapper,
				configurationRepository,
				user.CustomerId, user.UserId,
				config.ConfigurationId,
				config.ProjectId);
		}

		public IList<INotification> GetNotifications(NotificationFilter filter)
		{
			var entries = notificationRepository.GetNotifications(filter);
			var builder = CreateBuilder();

			// ToList runs the conversion at once. An entry with an unrecognized MetaType makes
			// Create throw InvalidOperationException, so the whole call fails rather than
			// returning a partial list.
			return entries.Select(builder.Create).ToList();
		}

		public long GetNotificationsTotalCount(Guid userId)
		{
			return notificationRepository.GetNotificationsTotalCount(userId);
		}

		public void DeleteNotification(long id)
		{
			notificationRepository.DeleteNotification(id);
		}

		public void DeletePerServiceNotifications()
		{
			// Only InProgress and FailedUsers go into the list passed to the repository; Standard,
			// RoleRecoveryRequiredStandard and MigrationCompleted are not included.
			var metaTypes = new List<MetaType>
			{
				MetaType.InProgress,
				MetaType.FailedUsers,
			};

			notificationRepository.DeleteNotificationsByPredicate(metaTypes);
		}

		public void SetNotificationsAsViewed(Guid userId, List<long> ids)
		{
			notificationRepository.SetNotificationsAsViewed(userId, ids);
		}

		public void CleanupOutDateNotifications()
		{
			notificationRepository.CleanupOutDateNotifications();
		}

		public DateTime? GetNotificationMinDate(Guid userId)
		{
			return notificationRepository.GetNotificationMinDate(userId);
		}
	}
}
