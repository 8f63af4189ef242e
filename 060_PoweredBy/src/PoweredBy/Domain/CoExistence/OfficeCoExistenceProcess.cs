/*
 * Holds the in-memory state of one co-existence run: its cancellation source, its current status,
 * the identifiers copied from the start request and an optional notification. The constructor
 * creates a new CancellationTokenSource and sets the status to Queueing. It then copies
 * CustomerId, ProjectId, UserId, ConfigurationId, Id and CleanupContacts from
 * StartOfficeCoExistence; after that they can only be read. Status and the cancellation source
 * stay settable from outside, and SetNotification fills the three notification values at any later
 * point.
 */
using System;
using System.Threading;
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common.Models.CoExistence;
using PoweredBy.Common.Notification;

namespace PoweredBy.Domain.CoExistence
{
    public class OfficeCoExistenceProcess
    {
        #region Fields
        /// <summary>
        /// The public setter lets callers replace this source, and tokens taken from an earlier
        /// source are not cancelled through a later one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private OfficeCoExistenceStatus _status;
        private Guid _customerId;
        private Guid _projectId;
        private Guid _userId;
        private Guid _configurationId;
        private string _id;
        private bool _cleanupContacts;

        private string _notificationTitleKey;
        private string _notificationMessageKey;
        private NotificationType _notificationType;
        #endregion

        #region Properties
        public CancellationTokenSource CancellationTokenSource
        {
            get => _cancellationTokenSource;
            set => _cancellationTokenSource = value;
        }

        /// <summary>
        /// Gets the status of the process
        /// </summary>
        public OfficeCoExistenceStatus Status
        {
            get => _status;
            set => _status = value;
        }

        public Guid CustomerId => _customerId;
        private void InitializeCustomerId(Guid customerId) => _customerId = customerId;

        public Guid ProjectId => _projectId;
        private void InitializeProjectId(Guid projectId) => _projectId = projectId;

        public Guid UserId => _userId;
        private void InitializeUserId(Guid userId) => _userId = userId;

        public Guid ConfigurationId => _configurationId;
        private void InitializeConfigurationId(Guid configurationId) => _configurationId = configurationId;

        public string Id => _id;
        private void InitializeId(string id) => _id = id;

        public bool CleanupContacts => _cleanupContacts;
        private void InitializeCleanupContacts(bool cleanupContacts) => _cleanupContacts = cleanupContacts;

        public string NotificationTitleKey => _notificationTitleKey;
        private void InitializeNotificationTitleKey(string notificationTitleKey) => _notificationTitleKey = notificationTitleKey;
        public string NotificationMessageKey => _notificationMessageKey;
        private void InitializeNotificationMessageKey(string notificationMessageKey) => _notificationMessageKey = notificationMessageKey;
        public NotificationType NotificationType => _notificationType;
        private void InitializeNotificationType(NotificationType notificationType) => _notificationType = notificationType;
        /// <summary>
        /// True only when both keys are non-null and non-empty; the type is not checked, so a
        /// notification set with an empty message key still counts as unset.
        /// </summary>
        public bool IsNotificationSet => !string.IsNullOrEmpty(NotificationTitleKey) && !string.IsNullOrEmpty(NotificationMessageKey);
        #endregion

        /// <summary>
        /// startOptions must not be null: the first Initialize call would throw a
        /// NullReferenceException after the token source and status were already assigned.
        /// </summary>
        public OfficeCoExistenceProcess(StartOfficeCoExistence startOptions)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            // Queueing is in the running-status list of OfficeCoExistenceUtils, so a newly built
            // process already counts as in progress there.
            Status = OfficeCoExistenceStatus.Queueing;

            InitializeCustomerId(startOptions.CustomerId);
            InitializeProjectId(startOptions.ProjectId);
            InitializeUserId(startOptions.UserId);
            InitializeConfigurationId(startOptions.ConfigurationId);
            InitializeId(startOptions.Id);
            InitializeCleanupContacts(startOptions.CleanupContacts);
        }

        /// <summary>
        /// Overwrites all three values together, so a second call replaces the earlier
        /// notification, and passing an empty key makes IsNotificationSet false again.
        /// </summary>
        public void SetNotification(string titleKey, string messageKey, NotificationType notificationType)
        {
            InitializeNotificationTitleKey(titleKey);
            InitializeNotificationMessageKey(messageKey);
            InitializeNotificationType(notificationType);
        }
    }
}
