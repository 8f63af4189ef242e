/*
 * Carries one email's subject, HTML body, sender, recipients and attachments; only the attachment
 * list starts non-null.
 */
using System.Collections.Generic;

namespace Torletra.MailMigration.Models
{
    public class EmailContext
    {
        public string Subject;
        public string HtmlBody;
        public string SenderAddr;
        public List<string> AllRecipientAddrs;
        public List<EmailAttachment> Attachments = new List<EmailAttachment>(); // guaranteed not to be null
    }
}
