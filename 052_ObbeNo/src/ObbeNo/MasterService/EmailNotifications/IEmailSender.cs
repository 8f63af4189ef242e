/*
 * Sends a built EmailNotification for a Configuration, asynchronously or synchronously; the
 * synchronous form also takes the IEmailSendService to use.
 */
using System.Threading.Tasks;
using mireza.Migration.Core;
using PoweredBy.MasterService;
using PoweredBy.MasterService.Events;

namespace PoweredBy.MasterService.EmailNotifications
{
    public interface IEmailSender
    {
        Task SendNotificationEmailAsync(Configuration configuration, EmailNotification emailNotification);
        void SendNotificationEmail(IEmailSendService emailSendService, Configuration configuration, EmailNotification emailNotification);
    }
}
