/*
 * Converts Teams messages to internal mail messages and back, and builds and reads the digest text
 * used to rehydrate private chats. Going to mail, a channel message's fields are copied, embedded
 * base64 images become related parts referenced by cid, and a folder and reply headers are chosen.
 * Going back, a mail message becomes a chat message: the Teams context JSON header gives thread
 * and sender, the HTML microdata gives the reply id, and Document-Reference headers give
 * attachments, which are matched against migrated document records. For rehydration, stored
 * entries are loaded by id, formatted as lines, split into chunks, and wrapped in a header and a
 * footer. The footer hides an identifier that ParsePrivateChatRehydrationMessageIdentifier later
 * reads back.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.SharePoint.Common.Models;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using Settings = mireza.Migration.SharePoint.Common.Settings;
using mireza.Migration.SharePoint.Common;
using NLog.Layouts;
using System.Xml.Linq;
using System.Web.UI;
using mireza.Migration.SharePoint.Common.Models.ChannelMessage;
using MoreLinq;
using OneDriveSharePoint = mireza.Migration.Core.OneDriveSharePoint;

namespace mireza.Migration.SharePoint.O365Group
{
    public class TeamMessageBuilder : ITeamMessageBuilder
    {

        public const string TEAM_CONTEXT_HEADER_NAME = "X-MS-Exchange-Organization-SupervisoryReview-TeamsContext";
        public const string DOCUMENT_REFERENCE_HEADER_NAME = "Document-Reference";

        public const string PRIVATE_CHAT_REHYDRATION_MESSAGE_HEADER_TEMPLATE = "<div> ==================== Last {0} messages ========================</br>";
        public const string PRIVATE_CHAT_REHYDRATION_MESSAGE_LINE_TEMPLATE = "<p><b><i>From: '{0}' (Date: '{1}')<i></b>: <br/> {2}</p>";
        public const string PRIVATE_CHAT_REHYDRATION_MESSAGE_FOOTER_TEMPLATE = "<br/>=== The whole conversation can be found in the Mailbox Folder: {0} === </div><div style=\"display:none\">{1}</div>";
        public const string BIG_MESSAGE_SEPARATOR = "<br/> ... <br/>";
        /// <summary>
        /// The prefix is followed by the latest entry id and the rehydration message id, separated
        /// by bars. The same layout is built as a literal in
        /// BuildPrivateChatRehydrationMessageImport and parsed by reMelveViaMessageHeaderRegEx, so
        /// the three must change together.
        /// </summary>
        public const string MESSAGE_IDENTIFIER = "MelveViaPrivateChatMessage|";
        public const string MESSAGE_IDENTIFIER_TEMPLATE = "MelveViaPrivateChatMessage|{0}|{1}";
        /// <summary>
        /// Default chunk limit handed to StringUtil.SplitString. It applies to the joined message
        /// lines before the header, footer and separators are added, so finished chunks can be
        /// longer than this.
        /// </summary>
        public const int MAX_MESSAGE_SIZE_BYTES = 16000;
        /// <summary>
        /// Day-first layout with a 12-hour clock and an AM/PM designator, used for each rehydration
        /// line's date.
        /// </summary>
        public const string MESSAGE_DATE_FORMAT = "dd-MM-yyyy hh:mm:ss tt";
        public const string BODY_TYPE_HTML = "text/html";
        public const string BODY_TYPE_TEXT = "text/plain";
        public const string REPLY_ID = "ReplyId";
        public const string QUOTE_ID = "QuoteId";
        public const string AUTHOR = "Author";
        public const string LATEST_MESSAGE_ENTRY_ID = "LatestEntryId";
        public const string REHYDRATION_MESSAGE_ID = "RehydrationMessageId";
        public const int MESSAGE_IDENTIFIER_LENGTH = 500;




        private readonly Logger logger = LogManager.GetLogger("TeamMessageBuilder");
        /// <summary>
        /// Each row pairs a source image URL prefix with a replacement. TryFindMigratedRecord hands
        /// this table to StringUtil.ApplyCustomConversions, and the result becomes the first
        /// candidate original location when searching for a migrated document.
        /// </summary>
        string[,] pictureSourceByLocation = new[,]
        {
          {"<img src=\"https://us-api.asm.skype.com/v1/objects/", "Documents/TeamsChatFiles/"},
          {"<img src=\"https://graph.microsoft.com/v1.0/teams/", "Documents/"}
        };

        /// <summary>
        /// Maps the same Graph prefix to an empty string. Its conversion result is the second
        /// candidate location in TryFindMigratedRecord.
        /// </summary>
        string[,] pictureSourceById = new[,]
        {
          {"<img src=\"https://graph.microsoft.com/v1.0/teams/", ""}
        };
        /// <summary>
        /// Captures the content attribute of the messageId microdata item. The lazy group stops at
        /// the next quote, and only the first match in the body counts. Used by ParseReplyToId.
        /// </summary>
        System.Text.RegularExpressions.Regex reReplyId = new System.Text.RegularExpressions.Regex(@"itemprop=""messageId"" content=""(.*?)""");
        /// <summary>
        /// Captures the itemid of the first mri microdata item, which ParseQuoteAuthorId returns.
        /// </summary>
        System.Text.RegularExpressions.Regex reAuthorId = new System.Text.RegularExpressions.Regex(@"itemprop=""mri"" itemid=""(.*?)""");
        /// <summary>
        /// Captures the text of the first displayName span, which ReplaceQuoteAuthor uses as the
        /// name to swap out.
        /// </summary>
        System.Text.RegularExpressions.Regex reAuthorRead = new System.Text.RegularExpressions.Regex(@"itemprop=""displayName"">(.*?)\</span>");
        /// <summary>
        /// The rehydrationMessageId group takes the characters after the second bar up to the next
        /// double quote or tag, such as the closing div of the footer.
        /// </summary>
        System.Text.RegularExpressions.Regex reMelveViaMessageHeaderRegEx = new System.Text.RegularExpressions.Regex(@"MelveViaPrivateChatMessage\|(?<messageEntryId>[^\|]+)\|(?<rehydrationMessageId>[^""<]+)");



        public TeamMessageBuilder()
        {
        }

        /// <summary>
        /// Builds a mail message from a channel message in a fixed order: header fields first, then
        /// the body with inline images converted to related parts, then the folder choice, then
        /// reply headers.
        /// </summary>
        public IInternalMailMessage BuildInternalMailFromChannelMessage(BuildChannelMessageArgs buildChannelMessageArg)
        {
            var mailMessage = MailMessageFactory.Create(buildChannelMessageArg.Configuration, buildChannelMessageArg.ImportUserId);
            // Id and MessageId both take the source message id.
            mailMessage.Id = buildChannelMessageArg.Message.Id;
            mailMessage.Categories = new List<ColoredCategory>() { new ColoredCategory() { Name = buildChannelMessageArg.ChannelName } };
            mailMessage.Subject = buildChannelMessageArg.Subject;
            mailMessage.FromAddress = buildChannelMessageArg.FromEmailAddress;
            mailMessage.MessageId = buildChannelMessageArg.Message.Id;

            // EmailDate is left at the factory's value when the message has no creation time.
            if (buildChannelMessageArg.Message.CreatedDateTime.HasValue)
            {
                mailMessage.EmailDate = buildChannelMessageArg.Message.CreatedDateTime.Value.UtcDateTime;
            }

            // Flagged whenever importance is not "normal" ignoring case. A null importance also
            // fails the comparison, so it is flagged too.
            mailMessage.IsFlagged = !Settings.IMPORTANCE_NORMAL.Equals(buildChannelMessageArg.Message.Importance, StringComparison.OrdinalIgnoreCase);
            // Recipients are joined with commas and only the outer commas are trimmed. For
            // example, "a@x", "b@x", "" gives "a@x,b@x,", which trims to "a@x,b@x".
            mailMessage.AddMultipleTo(string.Join(",", buildChannelMessageArg.ToEmailAddress).Trim(','));

            string htmlBody = O365GroupHelper.BuildEmailChannelBody(buildChannelMessageArg.Message, buildChannelMessageArg.FromEmailAddress, buildChannelMessageArg.AllUsers, buildChannelMessageArg.Configuration, buildChannelMessageArg.UserConfiguration);

            var htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(htmlBody);

            // HtmlAgilityPack returns null rather than an empty collection when no img has a src,
            // so that case skips image handling and keeps the body string untouched.
            var imageNodes = htmlDocument.DocumentNode.SelectNodes("//img[@src]");
            if (imageNodes != null)
            {
                foreach (var imageNode in imageNodes)
                {
                    var imageData = imageNode.Attributes["src"].Value;
                    var base64Prefix = "base64,";
                    // Only data URIs are converted; other image sources are left as they are. For
                    // "data:image/png;base64,iVBOR...", the text after "base64," is decoded, and
                    // the MIME type read from the whole src picks the file extension.
                    var indexOfBase64Prefix = imageData.IndexOf(base64Prefix, StringComparison.OrdinalIgnoreCase);
                    if (indexOfBase64Prefix != -1)
                    {
                        var base64 = imageData.Substring(indexOfBase64Prefix + base64Prefix.Length);
                        var mimeType = mireza.Common.StringUtil.GetMimeTypeFromBase64String(imageData);
                        var fileExtension = mireza.Common.MimeTypeLookup.GetExtensionForMimeType(mimeType);
                        // The name returned by AddRelatedData, not the generated one, goes into
                        // the cid reference, so the src points at the part that was actually
                        // stored.
                        var fileName = mailMessage.AddRelatedData($"{Guid.NewGuid()}{fileExtension}", Convert.FromBase64String(base64));
                        imageNode.SetAttributeValue("src", $"cid:{fileName}");
                    }
                }
                // The body is re-serialised from the DOM whenever any img with a src was found,
                // even if none of them was a data URI.
                htmlBody = htmlDocument.DocumentNode.OuterHtml;
            }

            mailMessage.SetHtmlBody(htmlBody);

            // With a top-level folder "Chats" and channel "General", the folder is
            // "Chats/General"; without a top-level folder it is just "General". With no channel
            // name, the message goes to the inbox.
            if (!string.IsNullOrEmpty(buildChannelMessageArg.ChannelName))
            {
                mailMessage.FolderName = string.IsNullOrEmpty(buildChannelMessageArg.Configuration.PrivateChatTopLevelFolderName) ? buildChannelMessageArg.ChannelName :
                   $"{buildChannelMessageArg.Configuration.PrivateChatTopLevelFolderName}/{buildChannelMessageArg.ChannelName}";
            }
            else
            {
                mailMessage.IsInbox = true;
            }

            // References gets only the first reference, while In-Reply-To gets all of them joined
            // by semicolons.
            if (buildChannelMessageArg.References != null && buildChannelMessageArg.References.Count > 0)
            {
                mailMessage.AddHeaderField(Settings.REFERENCES_HEADER_NAME, buildChannelMessageArg.References.First());
                mailMessage.AddHeaderField2(Settings.IN_REPLY_TO_HEADER_NAME, string.Join(";", buildChannelMessageArg.References).Trim());
            }


            return mailMessage;
        }

        /// <summary>
        /// Returns null when the Teams context header is missing or unreadable, or when any step
        /// throws, so callers must treat null as "not a chat message".
        /// </summary>
        public Common.Models.ChannelMessage.Message BuildChannelMessageFromInternalMailMessage(
            Configuration configuration,
            string userId,
            IInternalMailMessage internalMailMessage)
        {
            string messageId = internalMailMessage.MessageId;

            try
            {
                this.logger.Trace("Building Message: {0}", messageId);
                var chatMessage = new Common.Models.ChannelMessage.Message();

                var teamsContextHeader = ParseTeamsContextHeader(internalMailMessage);
                if (teamsContextHeader == null)
                {
                    return null;
                }

                chatMessage.Id = messageId;
                chatMessage.ChatId = teamsContextHeader.ThreadId;
                chatMessage.Subject = internalMailMessage.Subject;
                chatMessage.CreatedDateTime = internalMailMessage.EmailDate;
                // Importance is set to normal on every message built here, whatever the mail's
                // flag state.
                chatMessage.Importance = Settings.IMPORTANCE_NORMAL;
                chatMessage.From = new From() { User = new User() { Id = teamsContextHeader.SenderId, DisplayName = internalMailMessage.FromName } };
                chatMessage.ToAddresses = internalMailMessage.InternalToAddresses;
                chatMessage.Body = new Body();
                // The HTML body is preferred, and the reply id is looked for only in HTML. Plain
                // text bodies never get a ReplyToId.
                if (internalMailMessage.HasHtmlBody())
                {
                    chatMessage.Body.Content = internalMailMessage.GetHtmlBody();
                    chatMessage.Body.ContentType = BODY_TYPE_HTML;
                    string replyToId = ParseReplyToId(chatMessage.Body.Content);
                    if (!string.IsNullOrEmpty(replyToId))
                    {
                        chatMessage.ReplyToId = replyToId;
                    }
                }
                else
                {
                    chatMessage.Body.Content = internalMailMessage.GetPlainTextBody();
                    chatMessage.Body.ContentType = BODY_TYPE_TEXT;
                }

                chatMessage.Attachments = ParseAttachments(configuration, userId, internalMailMessage);

                return chatMessage;
            }
            catch (Exception ex)
            {
                this.logger.Error(ex, "Unable to convert internal mail to message.");
                return null;
            }
        }

        /// <summary>
        /// Returns an empty string when the body has no messageId microdata.
        /// </summary>
        public string ParseReplyToId(string htmlBody)
        {
            return GetRegExGroupValue(htmlBody, this.reReplyId, "1");
        }

        public string ParseQuoteAuthorId(string htmlBody)
        {
            return GetRegExGroupValue(htmlBody, this.reAuthorId, "1");
        }

        /// <summary>
        /// Returns an empty string, not the original body, when no display name is found or
        /// replacement fails, so callers must not use the result blindly. Every occurrence of the
        /// name anywhere in the body is replaced, not only the one inside the span.
        /// </summary>
        public string ReplaceQuoteAuthor(string htmlBody,  string domainReplacedUserName)
        {
            var modifiedBody = string.Empty;
            try
            {
                var userName = GetRegExGroupValue(htmlBody, this.reAuthorRead, "1");

                if(!string.IsNullOrEmpty(userName))
                    modifiedBody = htmlBody.Replace(userName, domainReplacedUserName);
            }
            catch(Exception exception)
            {
                this.logger.Error(exception, "Unable to replace quote author");
            }
            return modifiedBody;
        }

        /// <summary>
        /// Reads the Teams context header as JSON. Returns null when the header is absent or empty,
        /// or when parsing throws, including a header whose JSON is the literal null.
        /// </summary>
        public TeamsContextHeader ParseTeamsContextHeader(IInternalMailMessage internalMailMessage)
        {
            logger.Trace("Attempting to get '{headerName}' for: {messageId}", TEAM_CONTEXT_HEADER_NAME, internalMailMessage.Id);

            try
            {
                var teamsContextHeader = internalMailMessage.GetHeaderField(TEAM_CONTEXT_HEADER_NAME);

                if (string.IsNullOrEmpty(teamsContextHeader))
                {
                    logger.Trace("Member:'{headerName}' doesn't exist in message: {messageId}.", TEAM_CONTEXT_HEADER_NAME, internalMailMessage.Id);
                    return null;
                }
                var headerValue =  JsonConvert.DeserializeObject<TeamsContextHeader>(teamsContextHeader);
                // A sender id that parses as a GUID is rewritten in lowercase hyphenated form. For
                // example, "6F9619FF8B86D011B42D00C04FC964FF" becomes
                // "6f9619ff-8b86-d011-b42d-00c04fc964ff". Ids that are not GUIDs are kept
                // unchanged.
                if (Guid.TryParse(headerValue.SenderId, out var senderGuid))
                {
                    headerValue.SenderId = senderGuid.ToString();
                }

                return headerValue;
            }
            catch (Exception exception)
            {
                this.logger.Error(exception, "Unable to parse member:'{headerName}' from message: '{messageId}'", TEAM_CONTEXT_HEADER_NAME);
                return null;
            }
        }

        /// <summary>
        /// Each Document-Reference header, matched ignoring case, yields at most one attachment; a
        /// header with an empty value yields none. The value is split on semicolons, and the first
        /// piece becomes the content URL. Pieces that hold the file-name or document-type pair set
        /// Name and ContentType, and a later matching piece overrides an earlier one. ContentType
        /// stays "reference" when no type pair appears.
        /// </summary>
        public List<mireza.Migration.SharePoint.Common.Models.ChannelMessage.Attachment> ParseAttachments(Configuration configuration, string userId, IInternalMailMessage internalMailMessage)
        {
            var attachments = new List<mireza.Migration.SharePoint.Common.Models.ChannelMessage.Attachment>();

            for (var j = 0; j < internalMailMessage.NumHeaderFields; j++)
            {
                if (string.Equals(internalMailMessage.GetHeaderFieldName(j), DOCUMENT_REFERENCE_HEADER_NAME, StringComparison.InvariantCultureIgnoreCase))
                {
                    var documentReferences = internalMailMessage.GetHeaderFieldValue(j);

                    if (!string.IsNullOrEmpty(documentReferences))
                    {
                        var references = documentReferences.Split(';');

                        if (references != null && references.Any())
                        {
                            var attachment = new mireza.Migration.SharePoint.Common.Models.ChannelMessage.Attachment()
                            {
                                ContentUrl = references[0],
                                ContentType = "reference"
                            };

                            foreach (var reference in references)
                            {
                                if (reference.Contains(Settings.FILE_NAME_PAIR))
                                {
                                    var name = GetPairValue(reference, '=');
                                    attachment.Name = name;
                                }

                                if (reference.Contains(Settings.DOCUMENT_TYPE_PAIR))
                                {
                                    var contentType = GetPairValue(reference, '=');
                                    attachment.ContentType = contentType;
                                }
                            }

                            {
                                // The attachment is added whether or not a migrated record is
                                // found. Only Id depends on the lookup, and it stays unset when
                                // nothing matches.
                                var existingRecord = this.TryFindMigratedRecord(configuration, userId, attachment.Name, attachment.ContentUrl);

                                if (existingRecord != null)
                                {
                                    attachment.Id = existingRecord.SourceId;  // We need this record id to create an attachment reference
                                }

                                attachments.Add(attachment);
                            }
                        }
                    }
                }
            }
            return attachments;
        }

        /// <summary>
        /// Returns null for an empty location or when the lookup throws, so the caller keeps the
        /// attachment without an id.
        /// </summary>
        private InternalDocumentRecord TryFindMigratedRecord(Configuration config, string userId, string fileName, string originalLocation)
        {
            if (string.IsNullOrEmpty(originalLocation))
            {
                return null;
            }

            try
            {
                // Clean up the original location so we can make a match
                var decodedUrl = originalLocation.Split('?')[0];

                // Each user with permission would already have the file migrated so need to match it to all potentials.
                var parentPickerResultsBase = StringUtil.ApplyCustomConversions(decodedUrl, pictureSourceByLocation);
                var parentPickerResultsWeb = StringUtil.ApplyCustomConversions(decodedUrl, pictureSourceById);
                var originalLocations = new List<string>() { parentPickerResultsBase, parentPickerResultsWeb };

                return InternalDocumentRecord.TryFindExistingMigratedDocumentByNameAndBaseOriginalLocation(config, userId, fileName, originalLocations);
            }
            catch (Exception exception)
            {
                logger.Error(exception, "Error creating attachment for '{FileName}' User: '{UserId}' URL: '{OriginalLocation}'", fileName, userId, originalLocation);
                return null;
            }
        }

        /// <summary>
        /// Returns the part after the delimiter only when there is exactly one delimiter.
        /// "name=report.docx" gives "report.docx", while "a=b=c" or a string with no '=' gives an
        /// empty string.
        /// </summary>
        private string GetPairValue(string documentMap, char delimiter)
        {
            try
            {
                var keyValue = documentMap.Split(delimiter);
                if (keyValue != null && keyValue.Length == 2)
                {
                    return keyValue[1];
                }
            }
            catch (Exception exception)
            {
                this.logger.Warn(exception, "Can't get Pair Value for: {documentMap}", documentMap);
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses only the first match. A group name like "1" addresses the numbered group. No match
        /// gives an empty string, and so does an exception, such as Regex.Match rejecting a null
        /// input, which is logged as a warning.
        /// </summary>
        private string GetRegExGroupValue(string inputString, Regex regEx, string groupName)
        {
            string value = string.Empty;

            try
            {
                var m = regEx.Match(inputString);
                if (m.Success && m.Groups != null && m.Groups[groupName] != null)
                {
                    value = m.Groups[groupName].Value;
                }
            }
            catch (Exception exception)
            {
                this.logger.Warn(exception, "Can't parse group value from input.");
            }

            return value;
        }

        /// <summary>
        /// Null arguments throw before anything is built. Failures while resolving participants are
        /// only logged, so the returned message can carry a partial member list, keeping emails
        /// resolved before the exception.
        /// </summary>
        public InternalPrivateChatRehydrationMessage BuildPrivateChatRehydrationMessageExport(TeamsPrivateChatDetails chatDetails, IDictionary<string, OneDriveSharePoint.UserGroupDetailed> allSourceUsers)
        {
            ThrowIf.Argument.IsNull(chatDetails, nameof(chatDetails));
            ThrowIf.Argument.IsNull(allSourceUsers, nameof(allSourceUsers));
            var exportMessage = new InternalPrivateChatRehydrationMessage()
            {
                Id = chatDetails.ChatId,
                ConversationMemberEmails = new List<string>()
            };

            try
            {
                exportMessage.ChatCreationDate = chatDetails.ChatCreationDate;
                exportMessage.ChatName = chatDetails.ChatName;
                exportMessage.ChatType = (mireza.Migration.Core.Enums.TeamsPrivateChatType)chatDetails.ChatType; // same order: OneOnOne, Group, Meeting, UnknownFutureValue -> Unknown
                foreach (var participant in chatDetails.Participants)
                {
                    // Only Entra ID user members with a non-empty user id are resolved. Members
                    // whose email cannot be resolved are skipped, not added as blanks.
                    if (participant is Microsoft.Graph.Models.AadUserConversationMember participantMember)
                    {
                        var userIdKey = participantMember.UserId;
                        if (!string.IsNullOrEmpty(userIdKey))
                        {
                            var resultUserEmail = TeamsUserResolver.ResolveUserEmailByUniqueId(userIdKey, allSourceUsers);
                            if (!string.IsNullOrEmpty(resultUserEmail))
                            {
                                exportMessage.ConversationMemberEmails.Add(resultUserEmail);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                this.logger.Warn(exception, "Issue occured when trying to Resolve ChatParticipants");
            }

            return exportMessage;
        }

        /// <summary>
        /// A missing creation date becomes an empty date in the line, because String.Format writes
        /// null as empty. Formatting errors return an empty string, which
        /// BuildPrivateChatRehydrationMessageImport treats as failure.
        /// </summary>
        public string BuildPrivateChatRehydrationMessageLine(InternalPrivateChatRehydrationMessageEntry internalMailMessage)
        {
            try
            {
                var dateVar = internalMailMessage.MessageCreationDate?.ToString(MESSAGE_DATE_FORMAT);
                return String.Format(PRIVATE_CHAT_REHYDRATION_MESSAGE_LINE_TEMPLATE, internalMailMessage.EmailFrom, dateVar, internalMailMessage.Body);
            }
            catch (Exception exception)
            {
                this.logger.Error(exception);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns an empty list when there are no ids, when any entry fails to load or format, or
        /// when anything throws. Null or empty arguments throw before that.
        /// </summary>
        public List<string> BuildPrivateChatRehydrationMessageImport(IInternalObjectLoader loader, string rehydrationMessageId, List<string> messageIds, string emailFolderName, Configuration configuration, string userId, IDictionary<string, OneDriveSharePoint.UserGroupDetailed> allUsers, int maxMessageLength = MAX_MESSAGE_SIZE_BYTES)
        {
            ThrowIf.Argument.IsEmpty(rehydrationMessageId, nameof(rehydrationMessageId));
            ThrowIf.Argument.IsNull(messageIds, nameof(messageIds));
            ThrowIf.Argument.IsNull(emailFolderName, nameof(emailFolderName));
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsNull(userId, nameof(userId));
            ThrowIf.Argument.IsNull(allUsers, nameof(allUsers));

            if (!messageIds.Any())
            {
                return new List<string>();
            }

            try
            {
                var sbMessages = new StringBuilder();
                foreach (var messageId in messageIds)
                {
                    // Entries are loaded in the order given. A single missing entry abandons the
                    // whole digest rather than skipping that line.
                    var internalMailMessage = loader.Load<InternalPrivateChatRehydrationMessageEntry>(messageId, configuration, userId);
                    if (internalMailMessage == null)
                    {
                        return new List<string>();
                    }

                    // Falls back to the raw sender email when no display name resolves. The
                    // entry's EmailFrom is overwritten, so the line shows the name.
                    var fromName = TeamsUserResolver.ResolveUserNameByEmail(configuration, internalMailMessage.EmailFrom, allUsers, true);
                    if (string.IsNullOrEmpty(fromName))
                    {
                        fromName = internalMailMessage.EmailFrom;
                    }

                    internalMailMessage.EmailFrom = fromName;

                    var messageLine = BuildPrivateChatRehydrationMessageLine(internalMailMessage);
                    if (string.IsNullOrEmpty(messageLine))
                    {
                        this.logger.Error("Issue occurred while trying to build private Chat Rehydration Message");
                        return new List<string>();
                    }

                    sbMessages.Append(messageLine);
                    // Spacer between lines. It is part of the text being split, so it counts
                    // toward the chunk limit.
                    sbMessages.Append("<br/>&nbsp;<br/><br/>");
                }

                var messageList = StringUtil.SplitString(sbMessages.ToString(), maxMessageLength);
                if (messageList != null && messageList.Any())
                {
                    // The last id in the list is written as the latest entry id;
                    // ParsePrivateChatRehydrationMessageIdentifier reads it back together with the
                    // rehydration id. For the round trip, the entry id must not contain a bar, and
                    // the rehydration id must not contain a double quote or '<'.
                    var messageFooter = String.Format("MelveViaPrivateChatMessage|{0}|{1}", messageIds.Last(), rehydrationMessageId);
                    // The header counts the requested ids, not the chunks. With three ids split
                    // into two chunks, chunk 0 is header + part 0 + separator, and chunk 1 is part
                    // 1 + footer. With a single chunk, the header and footer land on the same
                    // string.
                    var messageHeader = string.Format(PRIVATE_CHAT_REHYDRATION_MESSAGE_HEADER_TEMPLATE, messageIds.Count);
                    var fixedMessageFooter = String.Format(PRIVATE_CHAT_REHYDRATION_MESSAGE_FOOTER_TEMPLATE, emailFolderName, messageFooter);
                    messageList[0] = messageHeader + messageList[0];
                    messageList[messageList.Count - 1] = messageList[messageList.Count - 1] + fixedMessageFooter;
                }

                // The separator goes on every chunk except the last, and empty chunks are skipped,
                // so it marks where a long digest continues.
                if (messageList != null && messageList.Count > 1)
                {
                    for (int i = 0; i < messageList.Count - 1; i++)
                    {
                        if (!string.IsNullOrEmpty(messageList[i]))
                        {
                            messageList[i] = messageList[i] + BIG_MESSAGE_SEPARATOR;
                        }
                    }
                }

                return messageList;
            }
            catch (Exception ex)
            {
                this.logger.Error(ex, "Unable to build private Chat Rehydration Message");
                return new List<string>();
            }
        }

        /// <summary>
        /// Returns null when the entry cannot be loaded for this user and configuration, instead of
        /// a partly filled object.
        /// </summary>
        public InternalPrivateChatRehydrationMessageEntry LoadRehydrationMessageEntry(string messageId, Configuration configuration, string userId)
        {
            var privateChatRehydrationMessage = new InternalPrivateChatRehydrationMessageEntry(configuration, userId);

            if (!privateChatRehydrationMessage.Load(messageId))
            {
                return null;
            }

            return privateChatRehydrationMessage;
        }

        /// <summary>
        /// Returns null for an empty body, for a body without the identifier, for an empty group,
        /// or when matching throws. Only the first identifier in the body is read; for a footer
        /// ending in "|m42|r7&lt;/div&gt;" it yields m42 and r7.
        /// </summary>
        public PrivateChatRehydrationMessageIdentifier ParsePrivateChatRehydrationMessageIdentifier(string messageBody)
        {
            PrivateChatRehydrationMessageIdentifier result = null;
            if (string.IsNullOrEmpty(messageBody)) { return null; }

            try
            {
                Match match = reMelveViaMessageHeaderRegEx.Match(messageBody);
                if (match.Success)
                {
                    string messageEntryId = match.Groups["messageEntryId"].Value;
                    string rehydrationMessageId = match.Groups["rehydrationMessageId"].Value;
                    logger.Trace("Extracted Rehydration Message details: MesageEntryId:: " + messageEntryId + " RehydrationMessageId: " + rehydrationMessageId);

                    if (string.IsNullOrEmpty(messageEntryId) || string.IsNullOrEmpty(rehydrationMessageId))
                    {
                        return null;
                    }

                    result = new PrivateChatRehydrationMessageIdentifier()
                    {
                        LatestMessageEntryId = messageEntryId,
                        RehydrationMessageId = rehydrationMessageId
                    };
                }
            }
            catch (Exception exception)
            {
                this.logger.Error(exception, "Unable To Parse PrivateChatRehydrationMessageIdentifier");
                return null;
            }

            return result;
        }
    }
}
