/*
 * Contracts for Microsoft Graph access. The factory builds readers and writers and initialises the
 * service token. The reader exposes queries for groups, teams, channels, messages, members,
 * owners, users, audit logs and SharePoint lists. Several reader methods come in pairs: one
 * returns raw Graph objects such as Group or DirectoryObject, the other returns internal group and
 * member models.
 */
using mireza.Migration.Core.Groups;
using Microsoft.Graph;
using System;
using System.Collections.Generic;

namespace mireza.Migration.ExchangeWS.O365Group
{
    public interface IGraphServiceFactory
    {
        /// <summary>
        /// All three factory methods take the same GraphServiceInitArgs type, so one args object
        /// can seed the token, the reader and the writer.
        /// </summary>
        IGraphServiceReader CreateServiceReader(GraphServiceInitArgs graphServiceInitArgs);
        IGraphServiceWriter CreateServiceWriter(GraphServiceInitArgs graphServiceInitArgs);
        void InitialiseServiceToken(GraphServiceInitArgs graphServiceInitArgs);
    }

    public interface IGraphServiceReader
    {
        void InitiateUsersCache(string user);
        string GetO365GroupSharePointUrl(Guid groupId);
        Dictionary<string, string> Users { get; }

        /// <summary>
        /// Optional filters: groupEmail defaults to null and office365GroupOnly defaults to true.
        /// </summary>
        List<Group> GetOffice365Groups(string groupEmail = null, bool office365GroupOnly = true);
        List<Core.InternalSystemGroup> GetGroups();

        InternalO365Group GetInternalGroupByName(string groupName);

        List<Core.InternalSystemGroup> GetInternalGroups();

        Group GetUnifiedGroupById(Guid groupId);
        Microsoft.Graph.Team GetTeam(Guid groupId);
        List<DirectoryObject> GetAllGroupMembers(Guid groupId);
        List<DirectoryObject> GetAllGroupOwners(Guid groupId);
        List<Group> GetUnifiedGroups();

        List<Core.InternalSystemGroupMember> GetGroupOwnerMembers(Guid groupId);
        List<Core.InternalSystemGroupMember> GetGroupsOwners(Guid groupId);
        List<User> GetUsers();
        List<Channel> GetChannels(Guid groupid);
        AuditLog GetGroupAuditLogs(Guid groupId);

        List<ChannelMessage.Message> GetChannelMessages(Guid groupId, string channelId, string messageId = null);

        List<Microsoft.Graph.List> GetO365GroupSharePointLists(Guid groupId);

        List<Core.InternalSystemGroupMember> GetGroupMembers(Guid groupId);

        List<string> CheckMemberGroups(string userId, List<string> groupIds);

        System.Collections.Generic.HashSet<string> GetCachedUserOwnedObjects(string activeDirectoryId);
    }
}
