/*
 * Write-side Graph contract for provisioning. It creates groups, teams and channels, posts channel
 * messages, updates groups and teams by group id, and adds or removes members and owners.
 */
using System;
using mireza.Migration.ExchangeWS.O365Group;
using Microsoft.Graph;
using System.Collections.Generic;
using System.Net;
using mireza.Migration.Core.Groups;

namespace mireza.Migration.ExchangeWS.O365Group
{
    public interface IGraphServiceWriter
    {
        void CreateGroup(InternalO365Group group);
        /// <summary>
        /// retryStatusCode defaults to null. Members and owners are added by email but removed by
        /// directory user id.
        /// </summary>
        void AddGroupMember(string groupMemberEmail, Guid groupId, List<HttpStatusCode> retryStatusCode = null);
        void AddGroupOwner(string groupMemberEmail, Guid groupId, List<HttpStatusCode> retryStatusCode = null);
        Microsoft.Graph.Team CreateTeamFromGroup(Guid groupId);
        Team CreateTeam(Team team);

        Microsoft.Graph.Team UpdateTeam(Guid groupId, Microsoft.Graph.Team team);
        Group UpdateGroup(Guid groupId, Group group);
        Channel CreateChannel(Guid groupId, Channel channel);
        ArchiveChannelMessage.Message CreateChannelMessage(Guid groupId, string channelId, ArchiveChannelMessage.Message channelMessage);
        void RemoveGroupMember(string activeDirectoryUserId, Guid groupId);
        void RemoveGroupOwner(string activeDirectoryUserId, Guid groupId);
    }
}
