using System;
using NLog;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Notification;

namespace PoweredBy.Web.Helpers
{
    /// <summary>
    /// The steps that follow an uploaded configuration: once the upload is fulfilled (the
    /// configuration and its items are stored and anything brought with it handed on), the user
    /// is told with the notification that the given factory builds, and the step is audited.
    /// </summary>
    public class ExecutionWorkflow
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(ExecutionWorkflow));

        private readonly ICommonWebDependencies _dependencies;
        private readonly IDataAccessDependencies _dataAccessDependencies;
        private readonly Guid _configurationId;
        private readonly INotificationBuilder _notificationBuilder;
        private readonly Func<INotificationBuilder, INotification> _createCompleteNotification;

        public ExecutionWorkflow(ICommonWebDependencies dependencies, IDataAccessDependencies dataAccessDependencies, string configurationId,
            INotificationBuilder notificationBuilder, Func<INotificationBuilder, INotification> createCompleteNotification)
        {
            _dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            _dataAccessDependencies = dataAccessDependencies ?? throw new ArgumentNullException(nameof(dataAccessDependencies));
            _configurationId = Guid.TryParse(configurationId, out var id) ? id : throw new ArgumentException($"'{configurationId}' is not a configuration id", nameof(configurationId));
            _notificationBuilder = notificationBuilder ?? throw new ArgumentNullException(nameof(notificationBuilder));
            _createCompleteNotification = createCompleteNotification ?? throw new ArgumentNullException(nameof(createCompleteNotification));
        }

        /// <summary>
        /// The upload is complete: publishes the completion notification for the configuration,
        /// when it still exists.
        /// </summary>
        public void UploadFullfilled()
        {
            var configuration = _dataAccessDependencies.ConfigurationRepository.GetById(_configurationId);
            if (configuration == null)
            {
                Logger.Warn("The uploaded configuration {0} no longer exists; nothing to notify", _configurationId);
                return;
            }

            var notification = _createCompleteNotification(_notificationBuilder);
            notification?.Publish();
            _dependencies.AuditManager.AuditAction(AuditMessage.Create("System_Import_Wizard_Upload_Completed", configuration.Name), nameof(ExecutionWorkflow), nameof(UploadFullfilled));
            Logger.Info("Upload of configuration {0} ({1}) completed", configuration.Name, _configurationId);
        }
    }
}
