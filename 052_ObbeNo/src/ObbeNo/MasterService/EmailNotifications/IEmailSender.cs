using System.Threading.Tasks;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.MasterService;
using ObbeNo.MasterService.Events;

namespace ObbeNo.MasterService.EmailNotifications
{
    /// <summary>
    /// Sends a built notification email under a configuration.
    /// </summary>
    public interface IEmailSender
    {
        Task SendNotificationEmailAsync(Configuration configuration, EmailNotification emailNotification);
        /// <summary>
        /// Synchronous overload that takes the send service from the caller.
        /// </summary>
        void SendNotificationEmail(IEmailSendService emailSendService, Configuration configuration, EmailNotification emailNotification);
    }
}
