/*
 * Carries the completed-user email's Delay, created non-null by default, and a migration report
 * flag.
 */
namespace PoweredBy.Domain.Models.EmailNotifications
{
    public class UserCompletedEmailNotificationData
    {
        public UserCompletedEmailNotificationData() { }

        public Delay Delay { get; set; } = new Delay();

        public bool GenerateMigrationReport { get; set; }
    }
}
