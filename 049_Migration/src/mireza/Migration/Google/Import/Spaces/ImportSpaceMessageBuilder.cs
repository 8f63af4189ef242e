/*
 * Turns migrated Teams content and internal models into Google Chat API request objects: spaces,
 * memberships, channel messages, reactions and a card-based rehydration message. Membership
 * builders first rewrite each source email to the target domain with DomainReplacer. They then
 * look it up in a caller-supplied email-to-id map, and they log and skip, or return null, when the
 * email is absent instead of throwing. Channel message text comes from BuildMessageText, which
 * parses the HTML body with HtmlAgilityPack, rewrites mention links, strips markup and appends the
 * destination locations of matched inline images. A rehydration message is a single card whose
 * header alt text holds an MD5-based identifier built from the exported space id and the newest
 * message id. The emoji map, regex and format string are set when the instance is created, and no
 * shown method changes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Google.Apis.HangoutsChat.v1.Data;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using NLog;
using HtmlAgilityPack;
using mireza.Migration.Google.Models;

namespace mireza.Migration.Google.Import.Spaces
{
    public partial class ImportSpaceMessageBuilder : IImportSpaceMessageBuilder
    {
        /// <summary>
        /// Name of the metadata type used when indexing, storing and searching
        /// </summary>
        public const string METADATA_IDENTIFIER = "MelveVia";

        /// <summary>
        /// Key in google sent message metadata that holds last sent message entry id 
        /// </summary>
        public const string LATEST_MESSAGE_ENTRY_ID = "LatestEntryId";

        /// <summary>
        /// Key in google sent message metadata that holds the google triple hash id of the rehydration message 
        /// </summary>
        public const string REHYDRATION_MESSAGE_ID = "RehydrationMessageId";

        /// <summary>
        /// Key in google sent message metadata that holds the id of the exports space
        /// </summary>
        public const string EXPORTED_SPACE_ID = "ExportedSpaceId";

        private readonly NLog.Logger logger = LogManager.GetLogger(typeof(ImportSpaceMessageBuilder).FullName);

        /// <summary>
        /// Format used by BuildGoogleSpaceRehydrationMessageIdentifier to join two MD5 hashes with
        /// a dot, giving "&lt;hash of space id&gt;.&lt;hash of last message id&gt;".
        /// </summary>
        private string rehydrationMessageIdFormat = "{0}.{1}";

        /// <summary>
        /// Used only by ParseGoogleSpaceRehydrationMessageIdentifier. The match is unanchored, so
        /// it can be found inside longer text. Both groups accept only ASCII letters and digits, so
        /// an id with any other character cannot match at that point.
        /// </summary>
        private Regex rehydrationOriginGoogleSpaceMessageIdRegex = new Regex("melvevia:original_spaceid=(?<OriginalSpaceId>[0-9A-Za-z]+),original_entrymessageid=(?<MessageEntryId>[0-9A-Za-z]+)");

        #region supported emojis

        /// <summary>
        /// A list of Chat reactions we support
        /// according to https://developers.google.com/chat/reference/rest/v1/spaces.messages.reactions/create#body.request_body.FIELDS.emoji
        /// </summary>
        private Dictionary<string, string> supportedEmojis = new Dictionary<string, string>{
            {"raised_hands", "🙌"},
            {"fire", "🔥"},
            {"joy", "😂"},
            {"tada", "🎉"},
            {"heart", "❤️"},
            {"ok_hand", "👌"},
        };

        #endregion

        public ImportSpaceMessageBuilder()
        {

        }

        /// <summary>
        /// Builds a Google Space model from an internal space
        /// </summary>  
        /// <param name="internalSpace"></param>
        /// <returns></returns>
        public global::Google.Apis.HangoutsChat.v1.Data.Space BuildSpace(InternalSpace internalSpace)
        {
            // Values are copied as given, so a null description or guidelines stays null in the
            // request; the space type is always the plain space type.
            var destinationSpace = new global::Google.Apis.HangoutsChat.v1.Data.Space()
            {
                DisplayName = internalSpace.Name,
                SpaceDetails = new SpaceDetails()
                {
                    Description = internalSpace.Description,
                    Guidelines = internalSpace.Guidelines
                },
                SpaceType = GoogleSpaceTypeList.SpaceTypeSpace,
            };

            return destinationSpace;
        }

        /// <summary>
        ///  Builds a Google Space from a Teams Chat Channel
        /// </summary>
        /// <param name="userId">User's primary email address who owns the Space.</param>
        /// <param name="channel">The Team's channel.</param>
        /// <param name="importMode">Indicates if the space can be import from. NOTE - this cannot be true when adding a message.</param>
        /// <returns></returns>
        public GoogleSpace BuildSpaceFromTeamChannel(string userId, Channel channel, bool importMode = true)
        {
            // userId must be non-empty because it becomes the prefix of the display name.
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(channel, nameof(channel));

            // The display name has the form "<userId>;<channel name>", e.g. user u1 and channel
            // General give "u1;General".
            var space = new GoogleSpace()
            {
                DisplayName = BuildSpaceDisplayName(userId, channel.DisplayName),
            };

            space.SpaceDetails = new SpaceDetails
            {
                Description = channel.Description,
                Guidelines = string.Empty
            };

            // The static type is GoogleSpace, so this assigns the string SpaceType declared there,
            // which is serialized as spaceType.
            space.SpaceType = GoogleSpaceTypeList.SpaceTypeSpace;

            // A channel without a creation date gets DateTimeUtility.EpochTime, so CreateTime is
            // set in every case.
            space.CreateTime = DateTimeUtility.ConvertDateTimeOffsetToTimestamp(channel.CreatedDateTime ?? DateTimeUtility.EpochTime);

            space.ImportMode = importMode;

            return space;
        }

        /// <summary>
        /// Builds one Chat message. Its text comes from BuildMessageText, its create time is the
        /// Teams creation time or epoch when that is missing, and documentRecords provides the
        /// destination locations appended for inline images.
        /// </summary>
        public global::Google.Apis.HangoutsChat.v1.Data.Message BuildSpaceMessageFromTeamsMessage(
            InternalChatMessage internalChatMessage,
            List<InternalDocumentRecord> documentRecords,
            String threadId = null)
        {
            ThrowIf.Argument.IsNull(internalChatMessage, nameof(internalChatMessage));
            ThrowIf.Argument.IsNull(documentRecords, nameof(documentRecords));

            var message = new global::Google.Apis.HangoutsChat.v1.Data.Message
            {
                Text = BuildMessageText(internalChatMessage, documentRecords),
                CreateTimeRaw = DateTimeUtility.ConvertDateTimeOffsetToTimestamp(internalChatMessage.CreatedDateTime ?? DateTimeUtility.EpochTime),
                Thread = new global::Google.Apis.HangoutsChat.v1.Data.Thread
                {
                    // Without a threadId the thread name is an empty string, not null, so a Thread
                    // object is always attached.
                    Name = threadId ?? string.Empty,
                }
            };

            return message;
        }

        /// <summary>
        /// Returns a membership for one user. It returns null when the user's target-domain email
        /// has no destination id, so callers must handle null.
        /// </summary>
        public global::Google.Apis.HangoutsChat.v1.Data.Membership BuildSpaceMembershipFromTeamsMember(
            Configuration configuration,
            Dictionary<string, string> destinationEmailsAndIds,
            string userEmail, bool isManager)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(destinationEmailsAndIds, nameof(destinationEmailsAndIds));
            ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
            ThrowIf.Argument.IsNull(isManager, nameof(isManager));

            // The email is rewritten in place to its target-domain form before the lookup. The
            // dictionary's own comparer decides whether casing matters.
            DomainReplacer.ReplaceDomainAddreses(ref userEmail, DomainReplacementType.Target, configuration);

            if (!destinationEmailsAndIds.ContainsKey(userEmail))
            {
                logger.Warn("Email {0} wasn't found as a user in the destination environment", userEmail);
                return null;
            }

            var userId = destinationEmailsAndIds[userEmail];
            // Chat resource name of the user, e.g. id 123 gives "users/123".
            var userName = string.Format("users/{0}", userId);

            // The member is always typed as a human user; isManager picks the MANAGER role,
            // otherwise MEMBER.
            return new Membership()
            {
                Member = new User()
                {
                    Name = userName,
                    Type = SpaceUserTypeList.HumanUser,
                },
                Role = isManager ? MembershipRoleList.MembershipRoleMANAGER : MembershipRoleList.MembershipRoleMEMBER,
            };
        }

        /// <summary>
        /// Creates a Reaction from an Emoji
        /// looks up the Chat recognised unicode from our mapping of emoji:unicode
        /// </summary>
        /// <param name="emoji">The Teams emoji name eg thumsbup</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public global::Google.Apis.HangoutsChat.v1.Data.Reaction BuildMessageReaction(string emoji)
        {
            ThrowIf.Argument.IsEmpty(emoji, nameof(emoji));

            // Lookup uses the default case-sensitive string comparer, so only the exact keys above
            // map. Any other name is logged and gives null, not an exception.
            if (!supportedEmojis.ContainsKey(emoji))
            {
                logger.Error("Encountered an Emoji we didn't support");
                return null;
            }

            var reaction = new global::Google.Apis.HangoutsChat.v1.Data.Reaction
            {
                Emoji = new global::Google.Apis.HangoutsChat.v1.Data.Emoji
                {
                    Unicode = supportedEmojis[emoji]
                }
            };

            return reaction;
        }

        public string BuildSpaceDisplayName(string userId, string channelName)
        {
            // Plain concatenation with no escaping; a null channelName gives "userId;".
            return userId + ";" + channelName;
        }

        /// <summary>
        /// Members whose target-domain email has no destination id are skipped with a warning, so
        /// the result can be shorter than internalMembers. Each membership keeps the member's own
        /// Role string.
        /// </summary>
        public List<Membership> BuildSpaceMemberships(
            Configuration configuration,
            List<InternalSpaceMember> internalMembers,
            Dictionary<string, string> destinationEmailsAndIds, bool addBot = true)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(internalMembers, nameof(internalMembers));
            ThrowIf.Argument.IsNull(destinationEmailsAndIds, nameof(destinationEmailsAndIds));

            var memberships = new List<Membership>();

            foreach (InternalSpaceMember internalSpaceMember in internalMembers)
            {
                var memberEmail = internalSpaceMember.Email;

                DomainReplacer.ReplaceDomainAddreses(ref memberEmail, DomainReplacementType.Target, configuration);

                if (!destinationEmailsAndIds.ContainsKey(memberEmail))
                {
                    logger.Warn("Email {0} wasn't found as a user in the destination environment", memberEmail);
                    continue;
                }

                var userId = destinationEmailsAndIds[memberEmail];
                var userName = string.Format("users/{0}", userId);

                var googleSpaceMembership = new Membership()
                {
                    Member = new User()
                    {
                        Name = userName,
                        Type = SpaceUserTypeList.HumanUser,
                    },
                    Role = internalSpaceMember.Role,
                };

                memberships.Add(googleSpaceMembership);
            }

            if (addBot)
            {
                // Every membership built in the loop is typed HumanUser, so this check finds no
                // bot and exactly one bot membership, named BotIdentifier and with no role, is
                // appended whenever addBot is true.
                if (!memberships.Any(x => x.Member.Type == SpaceUserTypeList.Bot))
                {
                    memberships.Add(new Membership()
                    {
                        Member = new User()
                        {
                            Name = BotIdentifier,
                            Type = SpaceUserTypeList.Bot,
                        }
                    });
                }
            }
            return memberships;
        }

        #region rehydration messages

        /// <summary>
        /// Builds a message containing the original space rehydtation messages as cards
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="messages"></param>
        /// <param name="exportedSpaceId">the id of the exported space this rehydration message is attached to</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public global::Google.Apis.HangoutsChat.v1.Data.Message BuildMessage(Configuration configuration, List<InternalSpacesRehydrationMessage> messages, string exportedSpaceId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(messages, nameof(messages));
            // Only null is rejected here; an empty exportedSpaceId is rejected later by
            // BuildGoogleSpaceRehydrationMessageIdentifier.
            ThrowIf.Argument.IsNull(exportedSpaceId, nameof(exportedSpaceId));

            var message = new global::Google.Apis.HangoutsChat.v1.Data.Message();

            // Takes the Id of the newest message by CreatedDateTime, and the result is stored as
            // the header ImageAltText. An empty messages list makes First throw
            // InvalidOperationException.
            var message_google_original_id = BuildGoogleSpaceRehydrationMessageIdentifier(exportedSpaceId, messages.OrderByDescending(x => x.CreatedDateTime).First().Id);

            message.CardsV2 = new List<CardWithId>()
            {
                new CardWithId()
                { 
                    // Source platform constant, an underscore and a new Guid, so the card id
                    // differs on every call.
                    CardId = string.Format("{0}_{1}",SourcePlatform.SourcePlatformMSTeams, Guid.NewGuid()),
                    Card = new GoogleAppsCardV1Card()
                    {
                        Header = new GoogleAppsCardV1CardHeader()
                        {
                            Title = string.Format("{0} Rehydration Messages", messages.Count),
                            ImageAltText = message_google_original_id,
                            ImageUrl = "https://developers.google.com/chat/images/chat-product-icon.png"
                        },
                        Sections = new List<GoogleAppsCardV1Section>()
                        {
                           new GoogleAppsCardV1Section()
                           {
                               // All messages, top-level and replies, are rendered into this
                               // single section; the header title counts every entry in messages,
                               // replies included.
                               Widgets = buildCardWidgets(configuration, messages)
                           }
                        }
                    }
                }
            };

            return message;
        }

        /// <summary>
        /// Crafts a consitent identier to show along with the rehydration messages so 
        /// same message won't repeat
        /// 
        /// originalspaceidMD5.lastmessageidMD5
        /// </summary>
        /// <param name="exportedSpaceId"></param>
        /// <param name="lastMessageId"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public string BuildGoogleSpaceRehydrationMessageIdentifier(string exportedSpaceId, string lastMessageId)
        {
            ThrowIf.Argument.IsEmpty(exportedSpaceId, nameof(exportedSpaceId));
            ThrowIf.Argument.IsEmpty(lastMessageId, nameof(lastMessageId));

            // Hashing gives fixed-length parts whatever the input length, and the same two inputs
            // always give the same identifier.
            var md5_exported_spaceid = StringUtil.MD5(exportedSpaceId);
            var md5_lastmessageid = StringUtil.MD5(lastMessageId);

            return String.Format(rehydrationMessageIdFormat, md5_exported_spaceid, md5_lastmessageid);
        }

        /// <summary>
        /// Parses a rehydration message id parts
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public GoogleSpaceRehydrationMessageIdentifier ParseGoogleSpaceRehydrationMessageIdentifier(string value)
        {
            GoogleSpaceRehydrationMessageIdentifier messageIdenifier = null;
            // Null or empty input returns null without logging.
            if (String.IsNullOrEmpty(value))
            {
                return null;
            }

            try
            {
                // No match leaves messageIdenifier null, so the method returns null without
                // logging.
                var match = rehydrationOriginGoogleSpaceMessageIdRegex.Match(value);

                if (match.Success)
                {
                    var spaceid = match.Groups["OriginalSpaceId"].Value;
                    var entryid = match.Groups["MessageEntryId"].Value;
                    logger.Trace("Matched space {spaceid_group} to {spaceid} and entry {entryid_group} to {entryid}", "OriginalSpaceId", spaceid, "MessageEntryId", entryid);

                    // Both groups need at least one character, so after a successful match this
                    // check does not fire; it only guards the result.
                    if (String.IsNullOrEmpty(spaceid) || String.IsNullOrEmpty(entryid))
                    {
                        return null;
                    }

                    messageIdenifier = new GoogleSpaceRehydrationMessageIdentifier
                    {
                        SourceSpaceId = spaceid,
                        LastMessageEntryId = entryid
                    };
                }


            }
            catch (Exception ex)
            {
                // Any exception raised while matching is logged and becomes a null result, so the
                // caller does not see it.
                messageIdenifier = null;
                logger.Error(ex, "Failed to parse space rehydration google_migration_message_identifier");
            }
            return messageIdenifier;
        }

        #endregion rehydration messages

        #region construction helpers

        /// <summary>
        /// Builds a message identifer from a message id, to help further down processing
        /// 
        /// Uses MD5 and prefixes output with melvevia:msd_
        /// </summary>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public string BuildTeamToSpaceMessageIdentifier(string messageId)
        {
            // The MD5 text gets the melvevia:msd_ prefix and is then lower-cased as a whole, so
            // the result does not depend on the hash's letter case.
            var md5_messageid = StringUtil.MD5(messageId);

            var search_friendly_identifier = "melvevia:msd_" + md5_messageid;

            return search_friendly_identifier.ToLower();
        }



        /// <summary>
        /// Builds a message text from a Teams Chat Channel message
        /// </summary>
        /// <remarks>
        ///     Adds the message subject as the title to the destination message
        ///     Adds links to attachments as a links
        ///     
        /// Text structure
        /// 
        ///     Message title - only when set
        /// 
        ///     Message body 
        ///     
        ///     Links to any ey attachments
        ///                         
        /// </remarks>
        /// <param name="chatMessage"></param>
        /// <param name="documentRecords"></param>
        /// <returns></returns>
        private string BuildMessageText(InternalChatMessage chatMessage, List<InternalDocumentRecord> documentRecords)
        {
            // The body is parsed as HTML so that images and links can be inspected and changed
            // before StripHtml removes the markup.
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(chatMessage.Body);

            var nodes = htmlDoc.DocumentNode.Descendants("img");

            List<String> QueuedDocuments = new List<string>();

            foreach (var node in nodes)
            {
                // An img matches when a record's SourceId equals the element's id attribute. Only
                // the first such record is used, and unmatched images are skipped.
                var doc = documentRecords.FirstOrDefault(fev => fev.SourceId == node.Id);
                if (doc == null)
                {
                    logger.Trace("Unable to find image {imageid} in queued documents", node.Id);
                    continue;
                }
                
                // Locations are collected in document order of the img elements and are appended
                // after the body later.
                QueuedDocuments.Add(doc.DestinationLocation);
            }

            // ToList takes a snapshot before any replacement, so swapping children does not
            // disturb the loop.
            var selectLinksWithData = htmlDoc.DocumentNode.Descendants("a").ToList();
            foreach (var thisNode in selectLinksWithData)
            {
                // Links carrying data-targetmri are replaced by an anchor to that value with fixed
                // text. Other links stay as they are for StripHtml to handle.
                if (thisNode.Attributes.Contains("data-targetmri"))
                {
                    var link = thisNode.Attributes["data-targetmri"].Value;
                
                    HtmlNode newNode = HtmlNode.CreateNode($"<a href=\"{link}\" title=\"Team Link\">Reference to Team User</a>");

                    thisNode.ParentNode.ReplaceChild(newNode, thisNode);
                }
            }

            // A null subject is not equal to string.Empty, so it is still passed to StripHtml.
            string subject = chatMessage.Subject == string.Empty ? string.Empty : StringUtil.StripHtml(chatMessage.Subject);
            string body = StringUtil.StripHtml(htmlDoc.DocumentNode.OuterHtml);

            StringBuilder messageText = new StringBuilder();

            // Subject, then a blank line, then the body: e.g. subject "Plan" and body "Hi" give
            // "Plan", an empty line, and "Hi".
            if (subject.Length > 0)
            {
                messageText.Append(subject);
                messageText.AppendLine();
                messageText.AppendLine();
            }

            messageText.Append(body);

            // Each location goes on its own line after the body, with no newline at the end.
            foreach (var doc in QueuedDocuments)
            {
                messageText.AppendLine();
                messageText.Append(doc);
            }

            return messageText.ToString();
        }

        #region rehydration messages

        /// <summary>
        /// Each top-level message (IsThreadReply false) becomes one wrapped text widget followed by
        /// a divider, in creation order. Its replies are listed inside the same widget, also in
        /// creation order.
        /// </summary>
        private List<GoogleAppsCardV1Widget> buildCardWidgets(Configuration configuration, List<InternalSpacesRehydrationMessage> messages)
        {
            var widgets = new List<GoogleAppsCardV1Widget>();

            foreach (var message in messages.Where(m => m.IsThreadReply == false).OrderBy(m => m.CreatedDateTime))
            {
                var text = new StringBuilder();

                // Replies are found by scanning the whole list again for each top-level message. A
                // reply whose ThreadId matches no top-level message is not rendered.
                var threadReplies = messages.Where(to => string.Equals(to.ThreadId, message.ThreadId) && to.IsThreadReply == true).OrderBy(m => m.CreatedDateTime);

                var sender = message.Sender;
                // Sender addresses are rewritten to the target domain for display only; the
                // message objects are not changed.
                DomainReplacer.ReplaceDomainAddreses(ref sender, DomainReplacementType.Target, configuration);
                // E.g. sender s with text hi gives "Original message: (<created>)", then a new
                // line with a tab and "s:hi"; replies are indented one tab further.
                text.AppendLine($"Original message: ({message.CreatedDateTime})\n\t{sender}:{message.Text}");

                foreach (InternalSpacesRehydrationMessage threadMessage in threadReplies)
                {
                    var _sender = threadMessage.Sender;
                    DomainReplacer.ReplaceDomainAddreses(ref _sender, DomainReplacementType.Target, configuration);
                    text.AppendLine($"\tOriginal thread reply: ({threadMessage.CreatedDateTime})\n\t\t{_sender}:{threadMessage.Text}");
                }

                widgets.AddRange(new List<GoogleAppsCardV1Widget>()
                {
                    new GoogleAppsCardV1Widget()
                    {
                    DecoratedText = new GoogleAppsCardV1DecoratedText()
                    {
                            Text = text.ToString(),
                            WrapText = true
                        }
                    },
                    new GoogleAppsCardV1Widget()
                    {
                    Divider = new GoogleAppsCardV1Divider()
                    }
                });
            }

            return widgets;
        }

        #endregion rehydration messages

        #endregion construction helpers
    }
}
