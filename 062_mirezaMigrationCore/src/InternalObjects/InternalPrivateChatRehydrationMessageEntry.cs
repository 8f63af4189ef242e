/*
 * Persists one rehydrated chat message: its body as long text, its sender and an optional creation
 * time. InternalPrivateChatRehydrationMessage.Save creates and saves one of these for each held
 * message with a non-empty body. It sets the entry's Id to that message's Id.
 */
using mireza.Common;

using System;

namespace mireza.Migration.Core.InternalObjects
{
    public class InternalPrivateChatRehydrationMessageEntry : InternalBase
    {
        /// <summary>
        /// Starts at epoch rather than null, although the type allows null.
        /// </summary>
        private DateTimeOffset? m_messageCreationDate = DateTimeUtility.EpochTime;
        private string m_body = string.Empty;
        private string m_emailFrom = string.Empty;
    
        public InternalPrivateChatRehydrationMessageEntry(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        public InternalPrivateChatRehydrationMessageEntry()
        {
        }
 
        public DateTimeOffset? MessageCreationDate
        {
            get => this.m_messageCreationDate;
            set => this.m_messageCreationDate = value;
        }

        [LongText(true)]
        public string Body
        {
            get => this.m_body;
            set => this.m_body = value;
        }

        public string EmailFrom
        {
            get => this.m_emailFrom;
            set => this.m_emailFrom = value;
        }
    }
}
