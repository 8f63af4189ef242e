/*
 * Converts between Graph TeamsTab objects and InternalTeamChannelTab. Export takes the name of the
 * owning channel, import builds a tab from a single internal tab, and an update is built from a
 * source and destination pair.
 */
using mireza.Migration.Core.InternalObjects;
using Microsoft.Graph.Models;

namespace mireza.Migration.SharePoint.O365Group.Interfaces
{
    public interface ITeamChannelTabBuilder
    {
        InternalTeamChannelTab BuildInternalTeamChannelTab(TeamsTab tab, string channelName);

        TeamsTab BuildTeamsTabUpdate(InternalTeamChannelTab srcTab, InternalTeamChannelTab destTab);

        TeamsTab BuildTeamsTab(InternalTeamChannelTab tab);
    }
}
