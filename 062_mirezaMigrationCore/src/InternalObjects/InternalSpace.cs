/*
 * Holds one space for migration: its name, its threaded and history state as strings, a
 * description, guidelines, its members and the messages to rehydrate into it. Id is overridden
 * onto its own field with the PrimaryKey attribute. Members and RehydrationMessages hold
 * InternalSpaceMember and InternalSpacesRehydrationMessage objects, which have no Save of their
 * own and are carried inside this record.
 */
using mireza.Common;

using System.Collections.Generic;

namespace mireza.Migration.Core.InternalObjects
{
    public class InternalSpace : InternalBase
    {
        /// <summary>
        /// Backing field for the overridden Id; null until set, since neither constructor assigns
        /// it.
        /// </summary>
        private string m_id;
        private string m_name;
        private string m_threadedState;
        private string m_description;
        private string m_guidelines;
        private string m_historyState;
        /// <summary>
        /// Both lists start empty so callers can add at once; the setters can replace them,
        /// including with null.
        /// </summary>
        private List<InternalSpaceMember> m_members = new List<InternalSpaceMember>();
        private List<InternalSpacesRehydrationMessage> m_rehydrationMessages = new List<InternalSpacesRehydrationMessage>();
        public InternalSpace()
        {
        }

        public InternalSpace(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        [PrimaryKey(true, false)]
        public override string Id
        {
            get => this.m_id;
            set => this.m_id = value;
        }

        public string Name
        {
            get => this.m_name;
            set => this.m_name = value;
        }

        public string ThreadedState
        {
            get => this.m_threadedState;
            set => this.m_threadedState = value;
        }

        public string Description
        {
            get => this.m_description;
            set => this.m_description = value;
        }

        public string Guidelines
        {
            get => this.m_guidelines;
            set => this.m_guidelines = value;
        }

        public string HistoryState
        {
            get => this.m_historyState;
            set => this.m_historyState = value;
        }

        public List<InternalSpaceMember> Members
        {
            get => this.m_members;
            set => this.m_members = value;
        }

        public List<InternalSpacesRehydrationMessage> RehydrationMessages
        {
            get => this.m_rehydrationMessages;
            set => this.m_rehydrationMessages = value;
        }
    }
}
