/*
 * Journal entry for one message, holding sender, subject, separate To, Cc and Bcc recipient lists,
 * and an obsolete single Recipient string. The Add methods append an address only when the list
 * does not already hold it. They use the list's default case-sensitive comparison, so "A@x" and
 * "a@x" are both kept. Delete creates the database accessor if needed and removes the stored
 * record by Id.
 */
using mireza.Common;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class InternalJournalRecord : InternalBase
    {
        string recipient = string.Empty;

        [Obsolete("Use the list recipient properties")]
        /// <summary>
        /// Old single recipient field. Deprecated          
        /// </summary>
        public string Recipient { get { return recipient; } set { recipient = value; } }

        string sender = string.Empty, subject = string.Empty;

        public string Sender { get { return sender; } set { sender = value; } }

        public string Subject { get { return subject; } set { subject = value; } }

        /// <summary>
        /// The lists start empty. If a setter replaces one with null, the matching Add method
        /// throws.
        /// </summary>
        List<string> toRecipients = new List<string>();
        List<string> ccRecipients = new List<string>();
        List<string> bccRecipients = new List<string>();

        public List<string> ToRecipients { get { return toRecipients; } set { toRecipients = value; } }
        public List<string> CcRecipients { get { return ccRecipients; } set { ccRecipients = value; } }
        public List<string> BccRecipients { get { return bccRecipients; } set { bccRecipients = value; } }

        public InternalJournalRecord(Configuration configuration, string userId) : base(configuration, userId)
        {
        }
        /// <summary>
        /// Contains is a linear scan, so adding n distinct addresses costs on the order of n
        /// squared comparisons.
        /// </summary>
        public void AddTo(string to)
        {
            if (!this.ToRecipients.Contains(to))
            {
                this.ToRecipients.Add(to);
            }
        }
        public void AddCc(string cc)
        {
            if (!this.CcRecipients.Contains(cc))
            {
                this.CcRecipients.Add(cc);
            }
        }
        public void AddBcc(string bcc)
        {
            if (!this.BccRecipients.Contains(bcc))
            {
                this.BccRecipients.Add(bcc);
            }
        }

        public virtual void Delete()
        {
            if (_dbAccess == null) CreateDbAccessors(this.UserId);

            _dbAccess.Delete(this.Id);
        }




    }
}
