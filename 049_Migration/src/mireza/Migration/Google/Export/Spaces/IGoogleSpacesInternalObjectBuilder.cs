/*
 * Converts Google Chat API spaces, memberships and messages into internal space, member and
 * rehydration-message objects; the space id is passed apart from the Space, and a flag marks
 * thread replies.
 */
using mireza.Migration.Core.InternalObjects;

namespace mireza.Migration.Google.Export.Spaces
{
  public interface IGoogleSpacesInternalObjectBuilder
  {
    InternalSpace BuildInternalSpace(global::Google.Apis.HangoutsChat.v1.Data.Space space, string spaceId);

    InternalSpaceMember BuildInternalSpaceMember(global::Google.Apis.HangoutsChat.v1.Data.Membership member);

    InternalSpacesRehydrationMessage BuildInternalSpaceMessage(global::Google.Apis.HangoutsChat.v1.Data.Message message, bool isThreadReply);
  }
}
