/*
 * Wraps Google Chat (HangoutsChat v1) calls that read spaces, members and messages and that create
 * spaces, memberships, messages and reactions. Spaces are addressed by name strings, and only
 * FinalizeImportModeSpace is asynchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.HangoutsChat.v1.Data;

namespace mireza.Migration.Google.HangoutApi
{
  public interface IGoogleHangoutsServiceWrapper
  {
    List<Space> GetSpaces();

    /// <summary>
    /// By default a call fetches 25 messages per page, ordered newest first by createTime; to
    /// continue, pass the next page token from the previous response.
    /// </summary>
    ListMessagesResponse GetSpaceMessages(string spaceName, int pageSize = 25, string orderby = "createTime DESC", string nextPageToken = "");

    List<Membership> GetSpaceMembers(string spaceName);

    Space CreateSpace(Space body);

    Space SetupSpace(Space space, List<Membership> memberships);

    Membership AddSpaceMember(string spaceName, Membership membership);

    List<Membership> AddSpaceMemberships(string spaceName, List<Membership> membership);

    Message CreateSpaceMessage(Message message, string spaceName);

    Task<string> FinalizeImportModeSpace(string spaceName, int retryCount = 5);

    /// <summary>
    /// Metadata is passed separately from the message, and isReply defaults to false.
    /// </summary>
    Message CreateSpaceMessageWithMetadata(Message message, string spaceName, string metadata, bool isReply = false);

    Reaction CreateSpaceMessageReaction(Reaction reaction, string messageId);

    Space GetSpace(string spaceName);
  }
}
