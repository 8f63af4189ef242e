/*
 * Carries one private chat message in memory: sender name and email, body and an optional creation
 * time. It does not derive from InternalBase, so it has no configuration, user id or Save of its
 * own.
 */
using System;

namespace mireza.Migration.Core.InternalObjects
{
    public class InternalPrivateChatMessageEntry
    {
        private string m_fromUserDisplayName;
        private string m_fromUserEmail;
        private string m_body;
        private DateTimeOffset? m_createdDateTime;

        public string FromUserDisplayName
        {
            get => m_fromUserDisplayName;
            set => m_fromUserDisplayName = value;
        }

        public string FromUserEmail
        {
            get => m_fromUserEmail;
            set => m_fromUserEmail = value;
        }

        public string Body
        {
            get => m_body;
            set => m_body = value;
        }

        /// <summary>
        /// Nullable, so a message without a known creation time stays null rather than taking a
        /// default value.
        /// </summary>
        public DateTimeOffset? CreatedDateTime
        {
            get => m_createdDateTime;
            set => m_createdDateTime = value;
        }
    }
}
