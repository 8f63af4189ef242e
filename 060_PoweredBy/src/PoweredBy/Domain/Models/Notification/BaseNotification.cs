/*
 * Base for in-app notifications that are built either from a caller's Context or from a stored
 * NotificationEntry, and are then published. Publish validates the instance, stamps the UTC date,
 * maps itself to an entry with the injected mapper, inserts it through the repository, raises a
 * NewNotificationEvent through the notifier and copies back the stored Id. Subclasses fix the
 * type, level and meta type, supply expiry, pin and dismiss behaviour, and may override Validate
 * or Publish. The repository and notifier fields are protected, and subclasses use them directly.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using mireza.Common.Mappers;
using Microsoft.Extensions.Options;
using NLog;
using PoweredBy.Common.Notification;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Localization;
using System.Text.Json;

namespace PoweredBy.Domain.Models.Notification
{
    public abstract class BaseNotification : INotification
    {
        #region .ctor
        protected readonly INotificationRepository _notificationRepository;
        protected readonly INotifier _notifier;
        private readonly IMappingService _mapper;

        public abstract DateTime? ExpirationDate { get; }
        public abstract bool IsPinned { get; }
        public abstract bool IsDismissible { get; }
        
        /// <summary>
        /// Empty Guids for the configuration and project are stored as null. For example, a Context
        /// with ConfigurationId Guid.Empty yields a null ConfigurationId, which subclass checks
        /// that require it will reject. CustomerId and UserId are copied unchanged. Id, Date and
        /// Count stay at their defaults until Publish or a subclass sets them.
        /// </summary>
        protected BaseNotification(INotificationRepository notificationRepository, INotifier notifier, IMappingService mapper, Context context, NotificationMessage title, NotificationMessage message, NotificationType type, NotificationLevel level, MetaType metaType)
        {
            _notificationRepository = notificationRepository;
            _notifier = notifier;
            _mapper = mapper;

            CustomerId = context.CustomerId;
            UserId = context.UserId;
            ConfigurationId = context.ConfigurationId != null && context.ConfigurationId != Guid.Empty ? context.ConfigurationId : null;
            ProjectId = context.ProjectId != null && context.ProjectId != Guid.Empty ? context.ProjectId : null;
            Type = type;
            Level = level;
            MetaType = metaType;
            Title = title;
            Message = message;
            UserName = string.Empty;
        }
        
        /// <summary>
        /// Rebuilds a stored notification with its Id, Date and Count, parsing Title and Message
        /// from their stored string form. The empty-Guid normalization is not applied on this path.
        /// </summary>
        protected BaseNotification(INotificationRepository notificationRepository, INotifier notifier, IMappingService mapper, NotificationEntry dto)
        {
            _notificationRepository = notificationRepository;
            _notifier = notifier;
            _mapper = mapper;

            Id = dto.Id;
            CustomerId = dto.CustomerId;
            UserId = dto.UserId;
            ConfigurationId = dto.ConfigurationId;
            ProjectId = dto.ProjectId;
            Type = dto.Type;
            Level = dto.Level;
            MetaType = dto.MetaType;
            Title = NotificationMessage.Deserialize(dto.Title);
            Message = NotificationMessage.Deserialize(dto.Message);
            UserName = dto.UserName;
            Date = dto.Date;
            Count = dto.Count;
        }
        #endregion

        #region Properties
        #region Base properties
        public long Id { get; set; }
        public NotificationLevel Level { get; protected set; }
        public NotificationType Type { get; protected set; }
        public MetaType MetaType { get; protected set; }
        public Guid? CustomerId { get; protected set; }
        public Guid? UserId { get; protected set; }
        public Guid? ConfigurationId { get; protected set; }
        public Guid? ProjectId { get; protected set; }
        public string UserName { get; protected set; }
        public DateTime Date { get; protected set; }
        public NotificationMessage Title { get; protected set; }
        public NotificationMessage Message { get; protected set; }
        public long Count { get; protected set; }
        public NotificationMetaData MetaData { get; protected set; }
        #endregion
        #endregion


        #region Class definitions
        /// <summary>
        /// Carries the four optional ids. The properties are get-only, so the parameterless
        /// constructor leaves all of them null.
        /// </summary>
        public class Context
        {
            public Context() { }

            public Context(Guid? customerId, Guid? userId, Guid? configurationId, Guid? projectId)
            {
                CustomerId = customerId;
                UserId = userId;
                ConfigurationId = configurationId;
                ProjectId = projectId;
            }

            #region Properties
            #region Custom properties
            public Guid? CustomerId { get; }
            public Guid? UserId { get; }
            public Guid? ConfigurationId { get; }
            public Guid? ProjectId { get; }
            #endregion
            #endregion
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The order matters. Date is set before mapping so the inserted entry carries it, and Id
        /// is read from the entry the insert returns, so a caller sees it only after Publish
        /// completes. A Validate failure throws before anything is stored or announced.
        /// </summary>
        public virtual void Publish()
        {
            #region Validate
            Validate();
            #endregion

            #region Push notification
            Date = DateTime.UtcNow;
            var entry = MapToEntry();

            entry = _notificationRepository.InsertNotification(entry);

            _notifier.Notify(new NewNotificationEvent(Level, CustomerId, UserId));

            Id = entry.Id;
            #endregion
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Customer-level notices need a CustomerId and user-level ones need a UserId; any other
        /// level passes without checks.
        /// </summary>
        internal virtual void Validate()
        {
            if (Level == NotificationLevel.Customer)
            {
                if (!CustomerId.HasValue)
                {
                    throw new InvalidOperationException("Could not add notification without customer id.");
                }
            }

            if (Level == NotificationLevel.User)
            {
                if (!UserId.HasValue)
                {
                    throw new InvalidOperationException("Could not add notification without user id.");
                }
            }
        }

        /// <summary>
        /// Relies on the mapper having an INotification to NotificationEntry mapping registered;
        /// the stored fields are whatever that mapping copies from this instance.
        /// </summary>
        private NotificationEntry MapToEntry()
        {
            var entry = _mapper.Map<INotification, NotificationEntry>(this);
            return entry;
        }
        #endregion
    }
}
