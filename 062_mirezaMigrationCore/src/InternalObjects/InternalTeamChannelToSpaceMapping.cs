/*
 * Links a team channel, by ChannelId, to a space, by SpaceName. It does not override Id, so it
 * uses InternalBase's own, and both strings start null.
 */
namespace mireza.Migration.Core.InternalObjects
{
    public class InternalTeamChannelToSpaceMapping : InternalBase
    {
        private string m_channelId;
        private string m_spaceName;

        public InternalTeamChannelToSpaceMapping()
        {
        }

        public InternalTeamChannelToSpaceMapping(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        public string ChannelId
        {
            get => this.m_channelId;
            set => this.m_channelId = value;
        }

        public string SpaceName
        {
            get => this.m_spaceName;
            set => this.m_spaceName = value;
        }
    }
}
