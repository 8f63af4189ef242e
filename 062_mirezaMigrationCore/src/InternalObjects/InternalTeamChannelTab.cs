/*
 * Persists one tab of a team channel: its display name, tab configuration, Teams app id and the
 * name of the channel it sits in. Id is overridden onto its own field with the PrimaryKey
 * attribute. Neither constructor sets it, so it stays null until a caller assigns it.
 */
using mireza.Common;

namespace mireza.Migration.Core.InternalObjects
{
    public class InternalTeamChannelTab : InternalBase
    {
        private string m_id;
        private string m_displayName;
        private TabConfiguration m_tabConfiguration;
        private string m_teamsAppId;
        private string m_channelName;

        public InternalTeamChannelTab(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        public InternalTeamChannelTab()
        {
        }

        [PrimaryKey(true, false)]
        public override string Id
        {
            get => this.m_id;
            set => this.m_id = value;
        }

        public string DisplayName
        {
            get => this.m_displayName;
            set => this.m_displayName = value;
        }

        public TabConfiguration TabConfiguration
        {
            get => this.m_tabConfiguration;
            set => this.m_tabConfiguration = value;
        }

        public string TeamsAppId
        {
            get => this.m_teamsAppId;
            set => this.m_teamsAppId = value;
        }

        public string ChannelName
        {
            get => this.m_channelName;
            set => this.m_channelName = value;
        }
    }
}
