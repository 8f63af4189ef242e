/*
 * Initialises email notifications, reloads one template by integer id, and sends a project's
 * scheduled summary, with a checkIsEnabled flag that defaults to false.
 */
using System;
using System.Threading.Tasks;
using PoweredBy.MasterService;
using PoweredBy.MasterService.Events;

namespace PoweredBy.MasterService.EmailNotifications
{
    public interface IEmailNotificationsMonitor
    {
        Task InitializeAsync();
        Task ReloadEmailTemplateAsync(int id);
        Task SendScheduleSummaryEmailAsync(Guid projectId, bool checkIsEnabled = false);
    }
}
