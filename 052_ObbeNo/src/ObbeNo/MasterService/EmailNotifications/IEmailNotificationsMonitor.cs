using System;
using System.Threading.Tasks;
using ObbeNo.MasterService;
using ObbeNo.MasterService.Events;

namespace ObbeNo.MasterService.EmailNotifications
{
    /// <summary>
    /// Drives notification emails; callers await InitializeAsync before the other calls.
    /// </summary>
    public interface IEmailNotificationsMonitor
    {
        Task InitializeAsync();
        Task ReloadEmailTemplateAsync(int id);
        /// <summary>
        /// checkIsEnabled defaults to false, so callers opt in to checking whether the summary is
        /// enabled.
        /// </summary>
        Task SendScheduleSummaryEmailAsync(Guid projectId, bool checkIsEnabled = false);
    }
}
