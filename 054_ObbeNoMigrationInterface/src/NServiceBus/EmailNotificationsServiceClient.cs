/*
 * Implements the email notification service by sending each call as a one-way bus command, with no
 * reply awaited.
 */
using MelveVia.Grpc.Common.Interfaces;
using NServiceBus;
using System;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class EmailNotificationsServiceClient : IEmailNotificationsService
    {
        private readonly IBus _bus;

        public EmailNotificationsServiceClient(IBus bus)
        {
            _bus = bus;
        }

        public void ProjectScheduleSummarySendEmail(Guid projectId)
        {
            // Sends the bare request, not the wrapper type declared alongside it.
            _bus.Send(new ProjectScheduleSummarySendEmailRequest { ProjectId = projectId });
        }

        public void ReloadEmailTemplate(int id)
        {
            _bus.Send(new ReloadEmailTemplateRequest { Id = id });
        }
    }
}
