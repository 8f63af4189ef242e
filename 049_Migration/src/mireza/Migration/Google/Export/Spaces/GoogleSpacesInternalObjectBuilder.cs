/*
 * Turns Hangouts Chat API spaces, memberships and messages into the migration's internal objects
 * for one user. The user id given to the constructor is stored as importMessageId; it is passed to
 * every InternalSpace and appended to each message id. The cached user dictionary is searched by
 * value to turn a member id back into its key, which fills the Email and Sender fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using Google.Apis.HangoutsChat.v1.Data;

namespace mireza.Migration.Google.Export.Spaces
{
    /// <inheritdoc />
    public class GoogleSpacesInternalObjectBuilder : IGoogleSpacesInternalObjectBuilder
    {
        private readonly Configuration configuration;
        private readonly string importMessageId;
        /// <summary>
        /// Searched by value, with the key returned; see GetEmailFromMemberId.
        /// </summary>
        private readonly Dictionary<string, string> cachedUsers;

        public GoogleSpacesInternalObjectBuilder(Configuration configuration, string userId,
            Dictionary<string, string> cachedUsers)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(cachedUsers, nameof(cachedUsers));
            this.configuration = configuration;
            this.importMessageId = userId;
            this.cachedUsers = cachedUsers;
        }

        /// <summary>
        /// spaceId becomes the Id, while the stored user id goes to the InternalSpace constructor;
        /// a missing SpaceDetails gives an empty Description and Guidelines instead of null.
        /// </summary>
        public InternalSpace BuildInternalSpace(Space space, string spaceId)
        {
            ThrowIf.Argument.IsNull(space, nameof(space));
            ThrowIf.Argument.IsEmpty(spaceId, nameof(spaceId));

            var internalSpace = new InternalSpace(configuration, importMessageId)
            {
                Id = spaceId,
                Name = space.DisplayName,
                Description = space.SpaceDetails?.Description ?? string.Empty,
                Guidelines = space.SpaceDetails?.Guidelines ?? string.Empty,
                HistoryState = space.SpaceHistoryState,
                ThreadedState = space.SpaceThreadingState
            };
            return internalSpace;
        }

        /// <summary>
        /// An unknown user gets an empty Email but keeps its MemberId and Role.
        /// </summary>
        public InternalSpaceMember BuildInternalSpaceMember(Membership member)
        {
            ThrowIf.Argument.IsNull(member, nameof(member));

            var internalSpaceMember = new InternalSpaceMember
            {
                Email = GetEmailFromMemberId(member.Member.Name),
                MemberId = member.Member.Name,
                Role = member.Role
            };
            return internalSpaceMember;
        }

        /// <summary>
        /// Id is the message name plus "_" and the user id, e.g. "spaces/A/messages/B" with user
        /// "u1" gives "spaces/A/messages/B_u1". A message without a create time gets a null
        /// CreatedDateTime, and AttachmentIds starts empty.
        /// </summary>
        public InternalSpacesRehydrationMessage BuildInternalSpaceMessage(Message message, bool isThreadReply)
        {
            ThrowIf.Argument.IsNull(message, nameof(message));

            var r = new InternalSpacesRehydrationMessage
            {
                Id = $"{message.Name}_{importMessageId}",
                ThreadId = message.Thread.Name,
                Text = message.Text,
                Sender = GetEmailFromMemberId(message.Sender.Name),
                CreatedDateTime = message.CreateTimeDateTimeOffset.HasValue
                    ? message.CreateTimeDateTimeOffset.Value.UtcDateTime
                    : default(DateTime?),
                IsThreadReply = isThreadReply,
                AttachmentIds = new List<string>()
            };

            return r;
        }

        private string GetEmailFromMemberId(string memberId)
        {
            // Takes the second segment after splitting on "/" with empty parts dropped:
            // "users/123" gives "123".
            var memberKey = memberId
                .Split(new[] {"/"}, StringSplitOptions.RemoveEmptyEntries)[1];
            // Returns the key of the first entry whose value equals the member key; with no match,
            // FirstOrDefault yields a default pair whose null Key becomes an empty string.
            return cachedUsers.FirstOrDefault(kp => kp.Value == memberKey)
                .Key ?? string.Empty;
        }
    }
}
