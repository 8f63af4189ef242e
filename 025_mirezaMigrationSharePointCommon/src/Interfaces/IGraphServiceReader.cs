/*
 * Declares the read contract over Microsoft Graph used by the SharePoint migration code: lookups
 * for users, groups, teams, channels, channel and chat messages, Planner items, SharePoint sites,
 * lists and drives. Two Initialise methods take a user and an (int, bool) progress callback, and
 * two properties expose string-keyed user and group dictionaries. The aliases bind Channel, Team
 * and User to the Graph models but Message to the project's own channel message model, so a
 * signature reading Message does not mean Graph's type.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Models;
using mireza.Migration.SharePoint.Common.Models.ChannelMessage;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;
using System.Net;
using Channel = Microsoft.Graph.Models.Channel;
using Message = mireza.Migration.SharePoint.Common.Models.ChannelMessage.Message;
using Team = Microsoft.Graph.Models.Team;
using User = Microsoft.Graph.Models.User;

namespace mireza.Migration.SharePoint.Common.Interfaces
{
    public interface IGraphServiceReader
    {
        List<ChannelMember> GetChannelMembers(Guid groupId, string channelId);

        /// <summary>
        /// stripLibrary defaults to true, so a caller passing only an email gets that variant of
        /// the returned drive string.
        /// </summary>
        string GetUserDrive(string userEmail, bool stripLibrary = true);

        /// <summary>
        /// progress is optional here and defaults to null, unlike InitialiseGroupCache, where it
        /// must be passed.
        /// </summary>
        void InitialiseUsersCache(string user, Action<int, bool> progress = null);

        string GetO365GroupSharePointUrl(Guid groupId);

        /// <summary>
        /// Lookup behaviour, such as case sensitivity of the string key, depends on the dictionary
        /// instance the implementation supplies.
        /// </summary>
        IDictionary<string, UserGroupDetailed> AllUsers { get; }

        IDictionary<string, UserGroupDetailed> AllGroups { get; }

        /// <summary>
        /// With no arguments, groupEmail is null and office365GroupOnly is true.
        /// </summary>
        List<Group> GetOffice365Groups(string groupEmail = null, bool office365GroupOnly = true);

        List<InternalSystemGroup> GetGroups();

        InternalO365Group GetInternalGroupByEmail(string groupEmail);

        Group GetUnifiedGroupById(Guid groupId);

        /// <summary>
        /// The status-code list defaults to null, so callers need not build an empty list to use
        /// the default handling.
        /// </summary>
        Team GetTeam(Guid groupId, List<HttpStatusCode> nonRetryableStatusCodes = null);

        List<DirectoryObject> GetAllGroupMembers(Guid groupId);

        List<DirectoryObject> GetAllGroupOwners(Guid groupId);

        List<InternalSystemGroupMember> GetGroupOwnerMembers(Guid groupId);

        List<InternalSystemGroupMember> GetGroupsOwners(Guid groupId);

        /// <summary>
        /// maxRetry defaults to -1 rather than a positive count; the implementation decides what
        /// that value means.
        /// </summary>
        User GetUser(string userEmail, int maxRetry = -1);

        /// <summary>
        /// Results come as a sequence of sequences, so callers loop twice; being IEnumerable, the
        /// outer sequence may be produced lazily while it is iterated.
        /// </summary>
        IEnumerable<IEnumerable<User>> GetAllUsers();

        bool HasUserGotMailBoxEnabled(string id, string userDisplayName);

        List<Room> GetRooms();

        /// <summary>
        /// Fully qualified because the Channel alias above points at the Graph model; this returns
        /// the Core channel type instead.
        /// </summary>
        List<mireza.Migration.Core.Channel> GetChannels(Guid groupId);

        List<Message> GetChannelMessages(Guid groupId, string channelId, List<HttpStatusCode> nonRetryableStatusCodes = null, string messageId = null);

        List<List> GetO365GroupSharePointLists(Guid groupId);

        List<InternalSystemGroupMember> GetGroupMembers(Guid groupId);

        bool TestConnection(bool isExport);

        /// <summary>
        /// top defaults to 0, and this list is named retryStatusCodes, the opposite sense of the
        /// nonRetryableStatusCodes lists elsewhere, so the two must not be swapped.
        /// </summary>
        List<Conversation> GetGroupConversations(Guid groupId, int top = 0, List<HttpStatusCode> retryStatusCodes = null);

        List<List> GetSiteSharePointLists(string siteId, string selectFields = null);

        void RemoveSiteSharePointList(string siteId, string listId);

        Site GetSharePointSite(string path, string host);

        DriveItem GetChannelFileSystemInfo(Guid groupId, string channelId);

        /// <summary>
        /// Here the retry list has no default and must always be supplied, even if empty.
        /// </summary>
        Drive GetGroupDrive(Guid groupId, List<HttpStatusCode> retryStatusCodes);

        void InitialiseGroupCache(string user, Action<int, bool> progress);
            
        List<string> GetCachedUserOwnedObjects(string activeDirectoryId, Direction direction);

        TeamsTab GetTeamTabDetails(string groupId, string channelId, string tabId);

        List<PlannerPlan> GetTeamPlans(string groupId, List<HttpStatusCode> nonRetryableStatusCodes = null);

        List<PlannerBucket> GetTeamPlanBuckets(string planId);

        List<PlannerTask> GetTeamPlanTasks(string planId);

        PlannerTaskDetails GetTeamPlanTaskDetails(string taskId);

        PlannerPlan GetTeamPlanById(string planId);

        PlannerPlanDetails GetTeamPlanDetails(string planId);

        PlannerBucket GetTeamPlanBucketById(string bucketId);

        /// <summary>
        /// Channel here resolves through the alias to the Graph model, not the Core type used by
        /// GetChannels.
        /// </summary>
        Channel GetChannelByName(string groupId, string name);

        PlannerBucketTaskBoardTaskFormat GetBucketTaskBoardFormat(string taskId);

        List<TeamsTab> GetTeamChannelTabs(Guid teamId, string channelId);


        // private chats
        IEnumerable<IEnumerable<Message>> GetAllMessagesForAllChats(string userUniqueId, TeamsApiLicensingModelType licenseModel, DateTime from, DateTime to, int batchSize = 0);
        void TestPrivateChatsApi();
        /// <summary>
        /// top defaults to 50, the same number as CHANNEL_MESSAGE_MAX_PAGE_SIZE in the constants
        /// class.
        /// </summary>
        List<ChatMessage> GetLatestChatMessages(string chatId, int top = 50);
        List<ConversationMember> GetChatMembers(string userId, string chatId);
        Chat GetChat(string chatId);
        List<Chat> ListChats(string userId);
        TeamsPrivateChatDetails GetPrivateChatDetails(string userId, string chatId);

        // get share point drives
        List<Drive> GetSiteSharePointDrives(string siteId, string selectFields = null);

        /// <summary>
        /// selectProperties defaults to the single property name "mail"; extra properties are
        /// passed in the same string.
        /// </summary>
        List<User> GetUserQuery(string userEmail, string selectProperties = "mail");
        User GetUserDelegated();

        PlannerTask GetTeamPlanTaskById(string taskId);
        /// <summary>
        /// Takes a list of group ids and returns strings, so callers compare the returned ids
        /// against the ones they sent.
        /// </summary>
        List<string> CheckMemberGroups(string userId, List<string> groupIds);
    }
}
