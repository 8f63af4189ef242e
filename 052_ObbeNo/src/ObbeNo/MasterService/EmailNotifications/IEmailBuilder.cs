/*
 * Turns a notification model plus migration data into an EmailNotification, one asynchronous
 * method per kind of message: start, progress summary, failure, scheduled summary, and items
 * completed or failed. Each result is available only after awaiting its Task, and IEmailSender
 * takes the same EmailNotification type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PoweredBy.Domain.Models.EmailNotifications;
using PoweredBy.MasterService;
using PoweredBy.MasterService.Events;

namespace PoweredBy.MasterService.EmailNotifications
{
    public interface IEmailBuilder
    {
        Task<EmailNotification> BuildMigrationStartEmailAsync(EmailNotificationModel emailNotificationModel,
            BaseMigrationDataEventArgs migrationData);

        Task<EmailNotification> BuildMigrationSummaryEmailAsync(MigrationSummaryEmailNotificationModel emailNotificationModel,
            MigrationProgressChangedEventArgs migrationData);

        Task<EmailNotification> BuildMigrationFailedEmailAsync(EmailNotificationModel emailNotificationModel,
            BaseMigrationDataEventArgs migrationData, string errorMessage);

        /// <summary>
        /// Unlike the other methods this takes no event data; a project id, domain name and licence
        /// key stand in for it.
        /// </summary>
        Task<EmailNotification> BuildScheduledSummaryEmailAsync(ScheduledEmailNotificationModel emailNotificationModel,
            Guid projectId, string domainName, string licenceKey);
            
        /// <summary>
        /// The items list carries the names or ids to report; the failed variant below has the same
        /// shape.
        /// </summary>
        Task<EmailNotification> BuildMigrationItemsCompletedEmailAsync(EmailNotificationModel emailNotificationModel,
            BaseMigrationDataEventArgs migrationData, List<string> items);
            
        Task<EmailNotification> BuildMigrationItemsFailedEmailAsync(EmailNotificationModel emailNotificationModel,
            BaseMigrationDataEventArgs migrationData, List<string> items);
    }
}
