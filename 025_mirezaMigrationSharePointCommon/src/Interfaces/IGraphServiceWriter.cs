/*
 * Declares the write operations the migration performs through Microsoft Graph models: creating
 * and updating groups, teams, channels, chats and messages, changing group membership, and
 * managing Planner plans, buckets, tasks and channel tabs. Every method returns its result
 * directly rather than a Task. The aliases settle which namespace's Channel, ChannelMember and
 * Team the signatures mean, since both the Graph and migration-core namespaces are imported.
 */
using Microsoft.Graph.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using System;
using System.Collections.Generic;
using System.Net;
using Task = System.Threading.Tasks.Task;
using Channel = mireza.Migration.Core.Channel;
using ChannelMember = mireza.Migration.Core.ChannelMember;
using Team = Microsoft.Graph.Models.Team;

namespace mireza.Migration.SharePoint.Common.Interfaces
{
    public interface IGraphServiceWriter
    {
        void CreateGroup(
            InternalO365Group group,
            Dictionary<string, object> ownersMembers);

        /// <summary>
        /// retryStatusCodes defaults to null, so callers may omit it.
        /// </summary>
        void AddGroupMember(
            Guid groupId,
            string groupMemberEmail,
            List<HttpStatusCode> retryStatusCodes = null);

        /// <summary>
        /// The owner's address is passed as groupMemberEmail and the retry list is named in the
        /// singular, unlike AddGroupMember.
        /// </summary>
        void AddGroupOwner(
            Guid groupId,
            string groupMemberEmail,
            List<HttpStatusCode> retryStatusCode = null);

        Team CreateTeamFromGroup(Guid groupId);

        Team UpdateTeam(Guid groupId, Team team);
        /// <summary>
        /// Unlike the other methods, this one takes status codes that must not be retried.
        /// </summary>
        Group UpdateGroup(
            Guid groupId,
            Group group,
            List<HttpStatusCode> nonRetryableStatusCodes = null);

        /// <summary>
        /// retryStatusCodes has no default here, so every caller must pass it, even if only as
        /// null.
        /// </summary>
        Channel CreateChannel(
            Guid groupId,
            Channel channel,
            bool isMigrationMode,
            List<HttpStatusCode> retryStatusCodes);

        /// <summary>
        /// The argument order is reversed in RemoveGroupOwner; because the types differ, a swapped
        /// call fails to compile.
        /// </summary>
        void RemoveGroupMember(Guid groupId, string activeDirectoryUserId);

        void RemoveGroupOwner(string activeDirectoryUserId, Guid groupId);

        (ChannelMember ChannelMember, string ChannelMemberUniversalId) UpdateChannelMember(
            Guid groupId,
            string channelId,
            ChannelMember channelMember,
            List<HttpStatusCode> retryStatusCodes = null);

        ChatMessage CreateChannelMessage(
            Guid groupId,
            string channelId,
            ChatMessage channelMessage);

        /// <summary>
        /// isReply defaults to false, so a reply has to set it explicitly.
        /// </summary>
        ChatMessage CreateChannelMessageInMigrationMode(
            Guid groupId,
            string channelId,
            ChatMessage channelMessage,
            bool isReply = false);

        Chat CreateChat(
            TeamsPrivateChatType type,
            string topic,
            List<string> conversationMemberIds);

        ChatMessage CreateChatMessage(
            string chatId,
            string message,
            BodyType bodyType);

        void CompleteTeamMigration(Guid groupId);

        void CompleteChannelMigration(Guid groupId, string channelId);

        /// <summary>
        /// Returns a string and also hands back an email through the out parameter; createdDateTime
        /// may be null.
        /// </summary>
        string CreateTeamInMigrationMode(
            DateTimeOffset? createdDateTime,
            string displayName,
            out string email);

        PlannerPlan CreateTeamPlan(PlannerPlan plan);

        /// <summary>
        /// The etag goes with the id because Graph requires it as the If-Match value on Planner
        /// updates; the other Planner update methods follow the same pattern.
        /// </summary>
        PlannerPlan UpdateTeamPlan(string planId, PlannerPlan plan, string etag);

        PlannerBucket CreateTeamPlanBucket(PlannerBucket bucket);

        PlannerBucket UpdateTeamPlanBucket(string bucketId, PlannerBucket bucket, string etag);

        PlannerTask CreateTeamPlanTask(PlannerTask task);

        PlannerTask UpdateTeamPlanTask(string taskId, PlannerTask task, string etag);

        /// <summary>
        /// The group id is a string here, not the Guid used by the group and channel methods.
        /// </summary>
        TeamsTab AddTeamChannelTab(
            TeamsTab plannerTab,
            string groupId,
            string channelId);

        PlannerTaskDetails UpdateTeamPlanTaskDetails(
            string taskId,
            PlannerTaskDetails newDetails,
            string etag);

        TeamsTab UpdateTeamChannelTab(TeamsTab tab, string groupId, string channelId);

        Channel CreateChannelWithAsyncOperation(Guid groupId, Channel channel, bool configurationTeamsDirectMigration);

        PlannerPlanDetails UpdateTeamPlanDetails(string planId, PlannerPlanDetails planDetails, string etag);

        /// <summary>
        /// The return type maps string keys to exceptions, so errors come back as data that the
        /// caller has to inspect.
        /// </summary>
        Dictionary<string, Exception> AddChannelConversationMembersBatch(Guid groupId, string channelId,
            Dictionary<string, IList<string>> conversationMembers);
    }
}
