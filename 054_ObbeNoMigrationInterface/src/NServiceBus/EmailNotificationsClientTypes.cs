/*
 * Nests a bus message type whose Request property carries a project schedule summary email
 * request.
 */
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class EmailNotificationsClientTypes
    {
        public class ProjectScheduleSummarySendEmailRequestWrapper : IMessage
        {
            public ProjectScheduleSummarySendEmailRequest Request { get; set; }
        }
    }
}
