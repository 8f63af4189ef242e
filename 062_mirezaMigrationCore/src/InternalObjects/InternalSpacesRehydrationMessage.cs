/*
 * Carries one space message to rehydrate: its id, its thread, text, sender, an optional creation
 * time, whether it is a thread reply and the ids of its attachments. It has no Save of its own and
 * is held in InternalSpace.RehydrationMessages.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.InternalObjects
{
    public class InternalSpacesRehydrationMessage
    {
        private string m_id;
        private string m_threadId;
        private string m_text;
        private string m_sender;
        /// <summary>
        /// This and the reply flag are nullable, so an unknown creation time or reply status stays
        /// null rather than taking a default.
        /// </summary>
        private DateTime? m_createdDateTime;
        private bool? m_isThreadReply;
        /// <summary>
        /// Not initialised, so AttachmentIds is null until assigned and callers must check before
        /// enumerating.
        /// </summary>
        private List<string> m_attachments;

        public InternalSpacesRehydrationMessage()
        {
        }

        public string Id
        {
            get => this.m_id;
            set => this.m_id = value;
        }

        public string ThreadId
        {
            get => this.m_threadId;
            set => this.m_threadId = value;
        }

        public string Text
        {
            get => this.m_text;
            set => this.m_text = value;
        }

        public string Sender
        {
            get => this.m_sender;
            set => this.m_sender = value;
        }

        public DateTime? CreatedDateTime
        {
            get => this.m_createdDateTime;
            set => this.m_createdDateTime = value;
        }

        public bool? IsThreadReply
        {
            get => this.m_isThreadReply;
            set => this.m_isThreadReply = value;
        }

        public List<string> AttachmentIds
        {
            get => m_attachments;
            set => m_attachments = value;
        }
    }
}
