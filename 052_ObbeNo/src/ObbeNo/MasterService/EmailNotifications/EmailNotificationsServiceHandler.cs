/*
 * Receives two bus message types and passes each message's id to the matching email notifications
 * service call. Each call goes through the base class Handle helper together with the shared
 * logger, the message type name and a label naming the service method that runs.
 */
using MelveVia.Grpc.Common.Interfaces;
using NLog;
using NServiceBus;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.NServiceBus;

namespace PoweredBy.MasterService.EmailNotifications
{
    public class EmailNotificationsServiceHandler : BaseNServiceBusHandle, IHandleMessages<ProjectScheduleSummarySendEmailRequest>, IHandleMessages<ReloadEmailTemplateRequest>
    {
        private readonly IEmailNotificationsService _emailNotificationsService;
        public EmailNotificationsServiceHandler(IEmailNotificationsService emailNotificationsService)
        {
            _emailNotificationsService = emailNotificationsService;
        }

        private static readonly Logger Logger = LogManager.GetLogger(nameof(EmailNotificationsServiceHandler));
        public void Handle(ProjectScheduleSummarySendEmailRequest message)
        {
            // The label comes out as "IEmailNotificationsService.ProjectScheduleSummarySendEmail",
            // because nameof gives only the method name even when it is reached through the field.
            Handle(Logger, () => _emailNotificationsService.ProjectScheduleSummarySendEmail(message.ProjectId), nameof(ProjectScheduleSummarySendEmailRequest), $"{typeof(IEmailNotificationsService).Name}.{nameof(_emailNotificationsService.ProjectScheduleSummarySendEmail)}");
        }

        public void Handle(ReloadEmailTemplateRequest message)
        {
            // Only the message Id reaches the service; the rest of the message is not used.
            Handle(Logger, () => _emailNotificationsService.ReloadEmailTemplate(message.Id), nameof(ReloadEmailTemplateRequest), $"{typeof(IEmailNotificationsService).Name}.{nameof(IEmailNotificationsService.ReloadEmailTemplate)}");
        }
    }
}
