/*
 * Records a mailbox identity and three lists of delegate addresses: send-as, send-on-behalf and
 * full-access. Id is overridden onto m_userId with the PrimaryKey attribute. The configured
 * constructor sets Id to the user id, so the user id serves as this record's key.
 */
using mireza.Common;

using System.Collections.Generic;

namespace mireza.Migration.Core.InternalObjects
{
    public class InternalMailDelegateSettings : InternalBase
    {
        /// <summary>
        /// Backing field of the overridden Id; the parameterless constructor leaves it null.
        /// </summary>
        private string m_userId;
        private string m_mailboxIdentity;
        /// <summary>
        /// Each delegate list starts empty, so callers can add entries without a null check; the
        /// setters accept any list, including null.
        /// </summary>
        private List<string> m_sendAsDelegates = new List<string>();
        private List<string> m_sendOnBehalfDelegates = new List<string>();
        private List<string> m_fullAccessDelegates = new List<string>();

        public InternalMailDelegateSettings()
        {

        }

        public InternalMailDelegateSettings(Configuration configuration, string userId) : base(configuration, userId)
        {
            Id = userId;
        }

        [PrimaryKey(true, false)]
        public override string Id
        {
            get => m_userId;
            set => m_userId = value;
        }

        public string MailboxIdentity
        {
            get => m_mailboxIdentity;
            set => m_mailboxIdentity = value;
        }

        public List<string> SendAsDelegates
        {
            get => m_sendAsDelegates;
            set => m_sendAsDelegates = value;
        }

        public List<string> SendOnBehalfDelegates
        {
            get => m_sendOnBehalfDelegates;
            set => m_sendOnBehalfDelegates = value;
        }

        public List<string> FullAccessDelegates
        {
            get => m_fullAccessDelegates;
            set => m_fullAccessDelegates = value;
        }
    }
}
