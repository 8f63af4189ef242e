/*
 * Carries one outgoing message built by EmailBuilder: recipients, copy list, sender, subject, body
 * and named binary attachments. Each property reads and writes its backing field directly with no
 * validation, so callers share the list or dictionary they assign. EmailBuilder sets To, Subject,
 * Body and sometimes Attachments.
 */
using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.MasterService.EmailNotifications
{
    public class EmailNotification
    {
        private List<string> to;
        private List<string> cc;
        private string from;
        private string subject;
        private string body;
        private Dictionary<string, byte[]> attachments;
        public List<string> To
        {
            get { return this.to; }
            set { this.to = value; }
        }
        public List<string> Cc
        {
            get { return this.cc; }
            set { this.cc = value; }
        }
        public string From
        {
            get { return this.from; }
            set { this.from = value; }
        }
        public string Subject
        {
            get { return this.subject; }
            set { this.subject = value; }
        }
        public string Body
        {
            get { return this.body; }
            set { this.body = value; }
        }
        /// <summary>
        /// The key is the file name shown to the recipient and the value holds the file bytes. The
        /// property is null when nothing is attached.
        /// </summary>
        public Dictionary<string, byte[]> Attachments
        {
            get { return this.attachments; }
            set { this.attachments = value; }
        }
    }
}
