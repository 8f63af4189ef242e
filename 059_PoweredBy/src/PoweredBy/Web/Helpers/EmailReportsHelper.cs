using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Models.EmailNotifications;

namespace PoweredBy.Web.Helpers
{
    /// <summary>
    /// Sends the e-mail reports of a project that the primary service builds and mails.
    /// </summary>
    public static class EmailReportsHelper
    {
        /// <summary>
        /// Has the primary service send the schedule summary of the project to the address of the
        /// project's scheduled e-mail notification, and returns that address.
        /// </summary>
        public static async Task<string> SendProjectScheduleSummaryEmail(Guid projectId, ICommonWebDependencies dependencies)
        {
            if (dependencies == null) throw new ArgumentNullException(nameof(dependencies));
            var resolver = System.Web.Mvc.DependencyResolver.Current;
            var notificationsManager = resolver.GetService(typeof(IEmailNotificationsManager)) as IEmailNotificationsManager
                ?? throw new InvalidOperationException("No e-mail notifications manager is registered");
            var clientsFactory = resolver.GetService(typeof(IGrpcClientsFactory)) as IGrpcClientsFactory
                ?? throw new InvalidOperationException("No gRPC clients factory is registered");

            var recipient = notificationsManager.Get((Guid?)projectId)?.OfType<ScheduledEmailNotificationModel>().FirstOrDefault()?.Address;
            if (string.IsNullOrWhiteSpace(recipient))
            {
                throw new InvalidOperationException($"Project {projectId} has no scheduled e-mail notification to send the summary to");
            }

            await clientsFactory.BuildEmailNotificationsClientService().ProjectScheduleSummarySendEmail(projectId).ConfigureAwait(false);
            return recipient;
        }
    }
}
