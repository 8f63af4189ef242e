/*
 * Builds Google Chat API spaces, memberships, messages and reactions, either from exported
 * internal space data or from Teams channels and chat messages. Membership builders map users
 * through a dictionary from destination emails to ids. It also parses and creates the string
 * identifiers used for rehydrated messages.
 */
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;

namespace mireza.Migration.Google.Import.Spaces
{
  public interface IImportSpaceMessageBuilder
  {
    global::Google.Apis.HangoutsChat.v1.Data.Space BuildSpace(InternalSpace internalSpace);

    /// <summary>
    /// addBot defaults to true; pass false to build the list without the bot membership.
    /// </summary>
    List<global::Google.Apis.HangoutsChat.v1.Data.Membership> BuildSpaceMemberships(Configuration configuration, List<InternalSpaceMember> internalMembers, Dictionary<string, string> destinationEmailsAndIds, bool addBot = true);

    global::Google.Apis.HangoutsChat.v1.Data.Message BuildMessage(Configuration configuration, List<InternalSpacesRehydrationMessage> messages, string exportedSpaceId);

    GoogleSpaceRehydrationMessageIdentifier ParseGoogleSpaceRehydrationMessageIdentifier(string value);

    /// <summary>
    /// importMode defaults to true; the result is the program's own GoogleSpace model, not the API
    /// Space.
    /// </summary>
    mireza.Migration.Google.Models.GoogleSpace BuildSpaceFromTeamChannel(string userId, Channel channel, bool importMode = true);

    /// <summary>
    /// threadId defaults to null; document records are passed alongside the chat message.
    /// </summary>
    global::Google.Apis.HangoutsChat.v1.Data.Message BuildSpaceMessageFromTeamsMessage(InternalChatMessage internalChatMessage, List<InternalDocumentRecord> documentRecords, string threadId = null);

    global::Google.Apis.HangoutsChat.v1.Data.Membership BuildSpaceMembershipFromTeamsMember(Configuration configuration, Dictionary<string, string> destinationEmailsAndIds, string userEmail, bool isManager);

    global::Google.Apis.HangoutsChat.v1.Data.Reaction BuildMessageReaction(string emoji);

    string BuildTeamToSpaceMessageIdentifier(string messageId);

    string BuildSpaceDisplayName(string userId, string channelName);
  }
}
