/*
 * Keeps one pinned, non-dismissible error notice per customer and configuration that counts failed
 * items. The new-notice constructor validates ids, looks up the configuration name, starts Count
 * at 1 and remembers the first failed item id. Increment and decrement calls update the stored
 * counter through the repository, notify the customer, and keep the in-memory id set and Count in
 * step. RecoveryCount resets Count and the title without storing anything.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using mireza.Common.Mappers;
using NLog;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Localization;
using System.Reflection;

namespace PoweredBy.Domain.Models.Notification
{
    public class FailedUsersNotification : BaseNotification
    {
        #region .ctor
        private static readonly Logger Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        private readonly string _configurationName;
        /// <summary>
        /// Holds the ids this instance has already counted. It deduplicates increments and gates
        /// decrements, and the stored-entry constructor leaves it empty.
        /// </summary>
        private HashSet<string> _failedUsers = new HashSet<string>();

        /// <summary>
        /// Validate runs after the base constructor has turned empty Guids into null, so a missing
        /// or empty ConfigurationId throws before the configuration lookup. The title embeds the
        /// configuration name and Count 1.
        /// </summary>
        internal FailedUsersNotification(INotificationRepository notificationRepository, INotifier notifier, IMappingService mapper, IConfigurationRepository configRepository, Context context, string itemId)
            : base(notificationRepository, notifier, mapper, context, null, null, NotificationType.Error, NotificationLevel.Customer, MetaType.FailedUsers)
        {
            #region Validate
            Validate();
            #endregion

            Count = 1;

            var config = configRepository.GetById(context.ConfigurationId.GetValueOrDefault());
            _configurationName = config.Name;

            Title = NotificationMessage.Create("Importowanie [{0}]", _configurationName, Count);
            Message = Title;

            // Sending 'Context' of the same user, will update count instead of creating new notification
            _failedUsers.Add(itemId);
        }

        /// <summary>
        /// Validate runs before Type, Level and MetaType are fixed, and this path sets no
        /// configuration name or failed ids.
        /// </summary>
        internal FailedUsersNotification(INotificationRepository notificationRepository, INotifier notifier, IMappingService mapper, NotificationEntry dto)
            : base(notificationRepository, notifier, mapper, dto)
        {
            #region Validate
            Validate();
            #endregion

            Type = NotificationType.Error;
            Level = NotificationLevel.Customer;
            MetaType = MetaType.FailedUsers;
        }
        #endregion

        #region Properties
        public override DateTime? ExpirationDate => null;

        public override bool IsPinned => true;
        public override bool IsDismissible => false;
        #endregion

        #region Public methods
        /// <summary>
        /// Only changes this instance; the repository is not touched.
        /// </summary>
        public void RecoveryCount(long count)
        {
            Count = count;
            Title = NotificationMessage.Create("Importowanie [{0}]", _configurationName, Count);
            Message = Title;
        }

        /// <summary>
        /// Requires an Id from Publish or storage. Repeated ids are ignored: starting with "a" from
        /// the constructor, calls with "a" then "b" make one repository increment and raise Count
        /// from 1 to 2. The message passes the repository's LongFormatSymbol in the count slot
        /// rather than the local Count.
        /// </summary>
        public void IncrementFailsCount(string itemId)
        {
            if (!_failedUsers.Contains(itemId))
            {
                _notificationRepository.IncrementUpdateFailNotification(Id,
                    NotificationMessage.Create("Importowanie [{0}]", _configurationName,
                        _notificationRepository.LongFormatSymbol).ToString());
                _notifier.Notify(new NewNotificationEvent(NotificationLevel.Customer, CustomerId));
                _failedUsers.Add(itemId);
                Count++;

                Log.Debug("FailedUssersNotification.IncrementFailsCount: {0}, unique failed count: {1}", itemId,
                    _failedUsers.Count);
            }
        }

        /// <summary>
        /// Returns the repository's new count when the id was tracked; otherwise it returns null
        /// with no repository call or notification.
        /// </summary>
        public int? DecrementFailsCount(string itemId)
        {
            if (_failedUsers.Contains(itemId))
            {
                var newCount = _notificationRepository.DecrementUpdateFailNotification(Id,
                    NotificationMessage.Create("Importowanie [{0}]", _configurationName,
                        _notificationRepository.LongFormatSymbol).ToString());
                _notifier.Notify(new NewNotificationEvent(NotificationLevel.Customer, CustomerId));
                _failedUsers.Remove(itemId);
                Count--;

                Log.Debug("FailedUssersNotification.DecrementFailsCount: {0}, total failed count: {1}", itemId,
                    _failedUsers.Count);

                return newCount;
            }

            return null;
        }
        #endregion

        #region Private methods
        internal override sealed void Validate()
        {
            if (!CustomerId.HasValue)
            {
                throw new InvalidOperationException("Could not add notification without customer id.");
            }

            if (!ConfigurationId.HasValue)
            {
                throw new InvalidOperationException("Could not add notification without configuration id.");
            }
        }
        #endregion
    }
}
