/*
 * Reads Microsoft Teams chat data for a user through Microsoft Graph and blocks on each async call
 * with TaskHelper. ListChats collects every page of a user's chats. GetPrivateChatDetails builds a
 * display name, creation date, type and member list for one chat. It keeps results in
 * chatDetailsCache and remembers failing ids in failedChatIds, so each chat is fetched from Graph
 * at most once. IsActiveMessage filters out messages that carry no user content.
 */
using mireza.Migration.Core;
using mireza.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.Common.Models;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item;
using Microsoft.Kiota.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using User = Microsoft.Graph.Models.User;

/// <summary>
/// Uses Microsoft Graph SDK to read data from Microsoft 365 Groups, OneDrive etc.
/// </summary>
internal sealed partial class GraphServiceReader2 : GraphClientBase, IGraphServiceReader
{
    public List<Chat> ListChats(string userId)
    {
        List<Chat> chatList = new List<Chat>();

        try
        {
            // Only the first page comes back here; the page iterator below follows the
            // continuation links to load the rest.
            var chatsPage = TaskHelper.ExecuteSyncTask(() => GetApplicationClient().Users[userId]
             .Chats.GetAsync(requestConfiguration =>
            {
                requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
                {
                     CreateRetryOption($"~/users/{userId}/chats", 10, null, null)
                };
             }));

            var pageIterator = Microsoft.Graph.PageIterator<Chat, ChatCollectionResponse>
                    .CreatePageIterator(GetApplicationClient(), chatsPage, (chat) =>
                    {
                        chatList.Add(chat);
                        // Returning true tells the iterator to keep going, so every chat on every
                        // page is added.
                        return true;
                    });

            TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        }
        catch (Exception exc)
        {
            // Any failure is only logged, so callers receive whatever chats were gathered before
            // it, possibly none.
            logger.Error(exc, $"ListChats");
        }

        return chatList;

    }

    public TeamsPrivateChatDetails GetPrivateChatDetails(string userId, string chatId)
    {
       
        // "N/A" remains the name when the chat has no topic and no member with a display name.
        var chatDetails = new TeamsPrivateChatDetails{ ChatName = "N/A", Participants = new List<ConversationMember>() };
        try
        {
            logger.Trace("Get chat details for: ", chatId);

            // A chat that failed once returns null on every later call without another Graph
            // request.
            if (failedChatIds.Contains(chatId) == true)
            {
                logger.Error("ChatId has previously failed and will not retry: ", chatId);
                return null;
            }

            if (chatDetailsCache.TryGetValue(chatId, out var chat))
            {
                // The cached instance itself is returned, so every caller shares one object.
                chatDetails = chat;
            }
            else
            {
                string chatName;
                try
                {
                    var graphChat = this.GetChat(chatId);
                    chatDetails.ChatCreationDate = graphChat.CreatedDateTime;

                    // 1-1 have no topics
                    chatName = graphChat.Topic;

                    chatDetails.Participants = this.GetChatMembers(userId, chatId);
                    chatDetails.ChatId = chatId;

                    if (graphChat.ChatType != null)
                        chatDetails.ChatType = graphChat.ChatType.Value;

                }
                catch (Exception exc)
                {
                    logger.Error(exc, $"GetPrivateChat Error: {chatId}");
                    // Records the failure so that later calls skip this chat.
                    this.failedChatIds.Add(chatId);
                    return null;
                }

                if (!string.IsNullOrEmpty(chatName))
                {
                    chatDetails.ChatName = chatName;
                }
                else
                {
                    logger.Trace("GetPrivateChat ", chatId);

                    if (chatDetails.Participants != null && chatDetails.Participants.Any())
                    {
                        // Untitled chats are named after their members: display names are sorted
                        // and joined, so "Zoe" and "Adam" give "Adam, Zoe", and members with empty
                        // names are left out.
                        chatDetails.ChatName = String.Join(", ", chatDetails.Participants.Where(f => !string.IsNullOrEmpty(f.DisplayName)).Select(p => p.DisplayName).OrderBy(to => to).Select(to => to));
                    }
                }

                // Trim the name to 255 so it can be added to a Library
                if (!string.IsNullOrEmpty(chatDetails.ChatName) && chatDetails.ChatName.Length > 255)
                {
                    chatDetails.ChatName = StringUtil.Truncate(chatDetails.ChatName, 255);
                }

                // Guards Add, which would throw if the key were already present.
                if (!chatDetailsCache.ContainsKey(chatId))
                {
                    chatDetailsCache.Add(chatId, chatDetails);
                }
                  
            }

            logger.Trace("GetPrivateChat ", chatId, chatDetails.ChatName);
            
        }
        catch (Exception exc)
        {
            logger.Error(exc, $"GetPrivateChat Error: {chatId} {userId}");
            // Failures outside the Graph calls, such as a failure in naming or caching, also mark
            // the chat as failed.
            this.failedChatIds.Add(chatId);
            return null;
        }

        return chatDetails;
    }

    private Task<User> GetCurrentUserAsync()
    {
       
        // Uses the delegated client, so the result is the signed-in user, not one chosen by id.
        return GetDelegatedClient().Me.GetAsync();
    }

    internal static bool IsActiveMessage(ChatMessage message)
    {

        if (message is null)
        {
            return false;
        }
        
        if (message.DeletedDateTime.HasValue)
        {
            return false;
        }
        
        // Compares the whole body with an ordinal, case-sensitive match, so content that only
        // contains this tag still counts as active.
        if (string.Equals(message.Body?.Content, "<systemEventMessage/>"))
        {
            return false;
        }

        return true;
    }

    private void ConfigureUserItemRequest(RequestConfiguration<UserItemRequestBuilder.UserItemRequestBuilderGetQueryParameters> requestConfiguration)
    {
        // Assigns a new options list, replacing any options set before.
        requestConfiguration.Options = new List<Microsoft.Kiota.Abstractions.IRequestOption>
        {
            CreateRetryOption(StringTable.GetString(-1728270538), 10, null, null)
        };
    }
}
