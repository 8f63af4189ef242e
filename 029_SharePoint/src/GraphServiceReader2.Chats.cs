using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.OneDriveSharePoint;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.Chats.GetAllMessages;
using ChannelMessage = mireza.Migration.SharePoint.Common.Models.ChannelMessage;

internal sealed partial class GraphServiceReader2
{
    /// <summary>
    /// The private-chat messages of a user, page by page as the iterator's callback collects them:
    /// each step runs (or resumes) the iterator until it pauses at a full page or ends, converts the
    /// collected messages (inactive ones are dropped) and yields them.
    /// </summary>
    private IEnumerable<IEnumerable<ChannelMessage.Message>> GetAllPrivateChatMessages(string userId, TeamsApiLicensingModelType model,
        PageIterator<ChatMessage, GetAllMessagesGetResponse> pageIterator, int pageSize, List<ChatMessage> collected)
    {
        do
        {
            if (pageIterator.State == PagingState.NotStarted)
                mireza.Migration.Core.TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());
            else
                mireza.Migration.Core.TaskHelper.ExecuteSyncTask(() => pageIterator.ResumeAsync());

            var page = new List<ChannelMessage.Message>();
            foreach (var chatMessage in collected)
                this.AddConvertedMessage(chatMessage, page);
            collected.Clear();
            logger.Trace(() => $"Private chat messages of {userId} (model {model}): {page.Count}");
            if (page.Count > 0)
                yield return page;
        }
        while (pageIterator.State == PagingState.Paused);
    }

    /// <summary>The groups of the tenant keyed as the group cache keeps them.</summary>
    private IDictionary<string, UserGroupDetailed> BuildUserGroups(System.Action<int, bool> update) => this.FetchUserGroupDetails(update);
}
