using EmailNotificationType = PoweredBy.Common.Models.EmailNotificationType;
using StoredEmailNotificationType = PoweredBy.DataAccess.Models.EmailNotificationType;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// The templates are stored under the data layer's EmailNotificationType (the kinds the service
    /// sends) and shown under the portal's (PoweredBy.Common.Models): the scheduled summary is the
    /// "scheduled migration" template, the summary the user summary, a failed item the user failure.
    /// </summary>
    public partial class EmailTemplatesController
    {
        /// <summary>Keys of the template actions' audit and notification texts.</summary>
        private static class Messages
        {
            public const string Audit_List_Email_Templates_Action = "Audit_List_Email_Templates_Action";
            public const string Audit_Update_Email_Template_Error = "Audit_Update_Email_Template_Error";
            public const string Audit_Update_Email_Template_Success = "Audit_Update_Email_Template_Success";
        }

        private static EmailNotificationType ToTemplateType(StoredEmailNotificationType type)
        {
            switch (type)
            {
                case StoredEmailNotificationType.ScheduledEmailNotification:
                    return EmailNotificationType.ScheduledMigration;
                case StoredEmailNotificationType.UserCompleted:
                    return EmailNotificationType.UserCompleted;
                case StoredEmailNotificationType.Summary:
                    return EmailNotificationType.UserSummary;
                case StoredEmailNotificationType.MigrationItemFailed:
                    return EmailNotificationType.UserFailed;
                default:
                    throw new NotSupportedException(type.ToString());
            }
        }

        /// <summary>The e-mail builder lists the scheduled summary's placeholders under ScheduledEmailNotification.</summary>
        private static EmailNotificationType ToParametersType(EmailNotificationType type)
        {
            return type == EmailNotificationType.ScheduledMigration ? EmailNotificationType.ScheduledEmailNotification : type;
        }
    }
}
