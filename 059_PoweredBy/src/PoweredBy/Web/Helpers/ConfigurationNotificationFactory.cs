using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Notification;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Notification;

namespace PoweredBy.Domain.Helpers
{
    /// <summary>
    /// Notifications of the configuration upload workflow (ExecutionWorkflow takes them as a
    /// factory). The texts come from the localization tables under these keys.
    /// </summary>
    public static class ConfigurationNotificationFactory
    {
        public const string ExtractCompleteTitleKey = "Notification_Import_Wizard_Extract_Complete_Title";
        public const string ExtractCompleteMessageKey = "Notification_Import_Wizard_Extract_Complete_Message";

        public static INotification CreateExtractCompleteWorkflowNotification(INotificationBuilder builder)
        {
            return builder.Create(NotificationMessage.Create(ExtractCompleteTitleKey),
                                  NotificationMessage.Create(ExtractCompleteMessageKey),
                                  MetaType.None,
                                  NotificationLevel.Info,
                                  NotificationType.Success);
        }
    }
}
