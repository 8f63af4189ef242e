using System.Collections.Generic;

namespace Torletra.MailMigration.Models
{
    public class EmailAttachment
    {
        public string Name { get; set; }
        public byte[] Data { get; set; }
        public string ContentType { get; set; }
    }

    public class EmailContext
    {
        public string Subject;
        public string HtmlBody;
        public string SenderAddr;
        //Don't put a HashSet here because order is important when encrypting in the Open pipeline
        public List<string> AllRecipientAddrs;
        /// <summary>
        /// The BCC addresses among AllRecipientAddrs, kept out of what every recipient can read.
        /// </summary>
        public List<string> BccAddrs = new List<string>();
        /// <summary>
        /// Starts as an empty list so that code can add attachments without a null check.
        /// </summary>
        public List<EmailAttachment> Attachments = new List<EmailAttachment>();
    }
}
