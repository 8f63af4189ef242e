/*
 * Builds a single HTML archive page for one Teams channel out of chat messages already stored in
 * the database, along with the InternalDocument record that describes that page.
 * CreateConversationDocument fills in the page's metadata. CreateFile loads each conversation's
 * messages and renders them. Thread starters go through BuildParent and replies through
 * BuildReply. Each thread's replies are spliced into its parent at the "</-->" marker. All threads
 * are then poured into an embedded HTML template, which is returned as UTF-8 bytes. Message bodies
 * are cleaned by ExtractImagesInTags and RemoveScripts. Failures are logged and turn into a null
 * result rather than an exception.
 */
using mireza.Common;
using HtmlAgilityPack;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

namespace mireza.Migration.Core
{
    public class Office365ConversationBuilder
    {
        public const string CHANNEL_NAME_KEY = "ChannelNameKey";
        public const string CHANNEL_ID_KEY = "ChannelIdKey";
        public const string DOCUMENT_LIBRARY_ID_KEY = "DocumentLibraryIdKey";
        public const string DOCUMENT_LIBRARY_NAME_KEY = "DocumentLibraryNameKey";
        public const string IS_PRIVATE_CHANNEL_KEY = "IsPrivateChannel";
        /// <summary>
        /// Attachment content type that CreateFile treats as a file; attachments of any other type
        /// are left out of the page.
        /// </summary>
        public const string FILE_CHAT_MESSAGE = "reference";
        public const string IS_LAST_TEAMS_CHANNEL_TO_PROCESS = "IsLastTeamsChannelToProcess";
        /// <summary>
        /// ReplyToId value that marks a thread's opening message; any other ReplyToId, including
        /// null, makes the message a reply.
        /// </summary>
        public const string QUOTE_CHAT_MESSAGE = "messageReference";
        /// <summary>
        /// Text put into the template's {MessageWarning} placeholder when
        /// configuration.RecordDocumentIds is off; otherwise the placeholder becomes empty.
        /// </summary>
        public const string RECORD_DOCUMENT_IDS_WARNING_MESSAGE = "Record Document Ids has not been enabled. This must be enabled to add links to documents";

        private static readonly Logger logger = LogManager.GetLogger("Office365ConversationBuilder");

        /// <summary>
        /// Only a plain space splits display names for SplitCamelCase; tabs and other whitespace
        /// stay inside words.
        /// </summary>
        private static readonly char[] defaultSpaceChars = { ' ' };

        /// <summary>
        /// Returns null instead of throwing if any step fails. The channel id becomes the Id and
        /// both location fields. FileName and Title share one name, for example "General_abc.html".
        /// Hash is the SHA1 of a fresh GUID, so it differs on every call rather than reflecting the
        /// content. ForceRemigration is set to true.
        /// </summary>
        public static InternalDocument CreateConversationDocument(Configuration configuration, string userId, string channelId, string channelName, string parentFolderId = null, string parentFolderName = null, SharePointDocumentLibrary sharePointDocumentLibrary = null)
        {
            try
            {
                var extension = "html";
                var document = new InternalDocument(configuration, userId)
                {
                    Id = channelId,
                    OriginalLocation = channelId,
                    OriginalUriLocation = channelId,
                    IsFolder = false,
                    MimeType = StringUtil.GetMimeTypeFromExtension("html"),
                    Extension = extension,
                    FileName = CreateConversationPageName(channelName, channelId, extension),
                    Title = CreateConversationPageName(channelName, channelId, extension),
                    LastModified = DateTime.Now,
                    Created = DateTime.Now,
                    AclList = new List<AclItem>(),
                    StreamType = DocumentLocationType.MicrosoftTeamChannelArchive,
                    ForceRemigration = true,
                    Hash = StringUtil.SHA1(Guid.NewGuid().ToString())
                };

                // A parent folder is recorded only when both its id and name are present; one
                // without the other gives no folder at all.
                if (!String.IsNullOrEmpty(parentFolderId) && !String.IsNullOrEmpty(parentFolderName))
                {
                    document.ParentFolders = new List<string> { parentFolderId };
                    document.FolderNames = new List<string> { parentFolderName };
                }
                else
                {
                    // Empty lists rather than null, so later readers of FolderNames and
                    // ParentFolders never meet null from this method.
                    document.FolderNames = new List<string>();
                    document.ParentFolders = new List<string>();
                }

                if (sharePointDocumentLibrary != null)
                {
                    document.SharePointDocumentLibraryTitle = new List<SharePointDocumentLibrary> { sharePointDocumentLibrary };
                }

                return document;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to populate internal document for channel {0} name {1} exception {2}", channelId, channelName, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns null when conversationIds is null or empty, and when anything outside the
        /// per-message handler throws. A message that fails inside the handler is recorded with
        /// status 500, and the remaining messages still get rendered.
        /// </summary>
        public static byte[] CreateFile(Configuration configuration, IUserStatistics userStatistics, string channelId, string channelName, List<string> conversationIds, string importUserName)
        {
            try
            {
                if (conversationIds == null || conversationIds.Count == 0)
                {
                    logger.Debug("Skipping empty conversation channel {0} channelName {1}", channelId, channelName);
                    return null;
                }

                var html = new StringBuilder();

                var attachmentsPresentCount = 0;
                var attachmentsMissingCount = 0;
                // One data access object serves every conversation id; each id triggers its own
                // query.
                var dbAccess = DbAccessFactory.Create(configuration, typeof(InternalChatMessage), importUserName, true);
                foreach (var id in conversationIds)
                {
                    // The rows are matched on import user, channel and conversation together, so a
                    // conversation id shared with another channel does not pull in that channel's
                    // messages.
                    mireza.Common.TableEntry[] conversations = dbAccess.GetEntries(
                        new Dictionary<string, object> { { nameof(InternalChatMessage.UserId), importUserName }, { nameof(InternalChatMessage.ChannelId), channelId }, { nameof(InternalChatMessage.ConversationId), id } }, false);

                    var conversation = new StringBuilder();
                    var replies = new StringBuilder();
                    // Reset for every conversation, so each thread gets its own single separator
                    // before its first reply.
                    var repliesHeaderAdded = false;

                    for (int i = 0; i < conversations.Length; i++)
                    {
                        var chatMessage = new InternalChatMessage(configuration, importUserName);
                        try
                        {
                            // A message that cannot be loaded is only logged; unlike the success
                            // and failure paths, no import result is saved for it.
                            if (chatMessage.Load(conversations[i].Id))
                            {
                                var attachments = new StringBuilder();
                                if (chatMessage.Attachments != null && chatMessage.Attachments.Count > 0)
                                {
                                    foreach (var ca in chatMessage.Attachments)
                                    {
                                        InternalDocumentRecord docRecord = null;

                                        if (!String.IsNullOrEmpty(ca.ContentType) && FILE_CHAT_MESSAGE.Equals(ca.ContentType))
                                        {
                                            // The attachment's Id is looked up among documents
                                            // already migrated. A hit gives a link to its
                                            // DestinationLocation. A miss shows the bare name with
                                            // "(File not exported)".
                                            docRecord = InternalDocumentRecord.TryFindExistingMigratedDocument(configuration, importUserName, ca.Id);
                                            if (docRecord != null)
                                            {
                                                attachments.AppendWindowsEndOfLine(CreateDocumentAttachmentLink(docRecord.Name, docRecord.DestinationLocation, true));
                                                attachmentsPresentCount++;
                                            }
                                            else
                                            {
                                                attachments.AppendWindowsEndOfLine(CreateDocumentAttachmentLink(ca.Name, null, true));
                                                attachmentsMissingCount++;
                                            }
                                        }
                                    }
                                }

                                // Messages are sorted into the thread body or the reply list
                                // whatever order the rows come back in; the order of replies among
                                // themselves is kept.
                                if (!QUOTE_CHAT_MESSAGE.Equals(chatMessage.ReplyToId))
                                {
                                    if (!repliesHeaderAdded)
                                    {
                                        replies.AppendWindowsEndOfLine("<hr/>");
                                        repliesHeaderAdded = true;
                                    }
                                    replies.AppendWindowsEndOfLine(BuildReply(chatMessage, attachments.ToString()));
                                }
                                else
                                {
                                    conversation.AppendWindowsEndOfLine(BuildParent(chatMessage, attachments.ToString()));
                                }

                                // Every successfully rendered message is recorded as "Processed"
                                // with code 200.
                                ItemResult.SaveChatMessageImportResult(configuration, userStatistics, chatMessage.Id, importUserName, "Processed", null, 200);
                            }
                            else
                            {
                                logger.Debug("Unable to load chat message Id {0}", conversations[i].Id);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "Failed to process conversation {0} exception {1}", ex.Message);
                            // The message's failure is saved with code 500 and the exception;
                            // continue moves on to the next row of the same conversation.
                            ItemResult.SaveChatMessageImportResult(configuration, userStatistics, chatMessage.Id, importUserName, "Failed to process", ex, 500);
                            continue;
                        }
                        finally
                        {
                            chatMessage = null;
                        }
                    }

                    // BuildParent ends every thread with the "</-->" marker, and Replace swaps it
                    // for the collected replies. If a conversation has no opening message, there
                    // is no marker and its replies are not written. If it has two, each one
                    // receives the full reply list.
                    html.AppendWindowsEndOfLine(conversation.ToString().Replace("</-->", replies.ToString()));
                }

                var recordDocumentIdsWarningMessage = String.Empty;
                if (!configuration.RecordDocumentIds)
                {
                    recordDocumentIdsWarningMessage = RECORD_DOCUMENT_IDS_WARNING_MESSAGE;
                }

                // The first count covers reference attachments that resolved to a migrated
                // document; the second covers those that did not.
                logger.Debug("Supported missing attachments {0} unsupported attachments {1} found for {2}", attachmentsPresentCount, attachmentsMissingCount, attachmentsPresentCount + attachmentsMissingCount);

                string file;
                // If the template is not embedded, GetManifestResourceStream returns null,
                // StreamReader throws, and the outer catch makes the method return null.
                using (var resourceStrem = Assembly.GetExecutingAssembly().GetManifestResourceStream("mireza.Migration.Core.Office365ChatExport.html"))
                {
                    using (var reader = new StreamReader(resourceStrem))
                    {
                        file = reader.ReadToEnd();
                    }
                }
                // {Messages} is substituted last, so message text that happens to contain
                // "{ChannelName}" or "{Now}" is not rewritten. The channel name is HTML-encoded;
                // {Now} gets the UTC time.
                file = file.Replace("{MessageWarning}", recordDocumentIdsWarningMessage)
                    .Replace("{ChannelName}", WebUtility.HtmlEncode(channelName))
                    .Replace("{TeamsDomain}", configuration.ExchangeWsDomainNameExport)
                    .Replace("{Now}", DateTime.UtcNow.ToString())
                    .Replace("{Messages}", html.ToString());

                return Encoding.UTF8.GetBytes(file);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to application file for Teams channel export {0}", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Renders one reply as an indented blockquote. Its header holds the sender's initials,
        /// full name, creation time and reactions. Below come the cleaned body and, when present,
        /// the attachment list.
        /// </summary>
        private static string BuildReply(InternalChatMessage chatMessage, string attachments)
        {
            var reply = new StringBuilder();

            reply.AppendWindowsEndOfLine("<blockquote class='reply' style='margin: 8px 8px 16px 60px;'>");
            reply.AppendWindowsEndOfLine("<div class='author-details'>");
            reply.AppendWindowsEndOfLine("<ul class='info-group' style='list-style-type: none; display:inline-block; margin-left:-40px; margin-top:0px; margin-bottom:0px;'>");
            // Large header entry showing the sender's initials; SplitCamelCase turns "Ada
            // Lovelace" into "AL" before encoding.
            reply.AppendWindowsEndOfLine("<li style='-webkit-font-smoothing: subpixel-antialiased; color:rgb(97, 94, 92);font-family:Segoe UI,Segoe UI Web (West European),-apple-system,BlinkMacSystemFont,Roboto,Helvetica Neue,sans-serif;font-size:17px;font-weight:600;'>" + WebUtility.HtmlEncode(SplitCamelCase(chatMessage.FromUserDisplayName, defaultSpaceChars)) + "</li>");
            reply.AppendWindowsEndOfLine("<li>&nbsp</li>");
            reply.AppendWindowsEndOfLine("<li>&nbsp</li>");
            reply.AppendWindowsEndOfLine("<li style='-webkit-font-smoothing: subpixel-antialiased;color:rgb(97, 94, 92);font-family:Segoe UI,Segoe UI Web (West European),-apple-system,BlinkMacSystemFont,Roboto,Helvetica Neue,sans-serif;font-size:10pt;font-weight:400;'>");
            reply.AppendWindowsEndOfLine("<span>");
            reply.AppendWindowsEndOfLine("<span>" + WebUtility.HtmlEncode(chatMessage.FromUserDisplayName) + "</span></span></li>");
            reply.AppendWindowsEndOfLine("<li style='-webkit-font-smoothing: subpixel-antialiased;color:rgb(97, 94, 92);font-family:Segoe UI,Segoe UI Web (West European),-apple-system,BlinkMacSystemFont,Roboto,Helvetica Neue,sans-serif;font-size:9pt;font-weight:400;'><span>" + chatMessage.CreatedDateTime.ToString() + "</span></li>");
            reply.AppendWindowsEndOfLine("<li style='-webkit-font-smoothing: subpixel-antialiased;color:rgb(97, 94, 92);font-family:Segoe UI,Segoe UI Web (West European),-apple-system,BlinkMacSystemFont,Roboto,Helvetica Neue,sans-serif;font-size:9pt; cursor:pointer;font-weight:400;display: inline-block; padding-bottom: 9px;-webkit-user-select: none;vertical-align: middle;text-align: center;justify-content: center;user-select: none;'><div>(" + ConversionReactions(chatMessage.Reactions) + ")</div></li>");
            reply.AppendWindowsEndOfLine("</ul></div>");
            reply.AppendWindowsEndOfLine("<div itemprop='text' style='-webkit-font-smoothing: subpixel-antialiased;color:rgb(32, 31, 30);font-family:Segoe UI,Segoe UI Web (West European),-apple-system,BlinkMacSystemFont,Roboto,Helvetica Neue,sans-serif;font-size:9pt;font-weight:400;margin: 15px 0 15px 0;'>");
            // The body is emitted as HTML, not encoded, after scripts and event attributes are
            // stripped by ExtractImagesInTags.
            reply.AppendWindowsEndOfLine(ExtractImagesInTags(chatMessage.Body));
            // The attachment <dl> is written only when at least one reference attachment produced
            // a <dt> entry.
            if (!String.IsNullOrEmpty(attachments))
            {
                reply.AppendWindowsEndOfLine("<dl>");
                reply.AppendWindowsEndOfLine(attachments);
                reply.AppendWindowsEndOfLine("</dl>");
            }
            reply.AppendWindowsEndOfLine("</div>");
            reply.AppendWindowsEndOfLine("&nbsp;");
            reply.AppendWindowsEndOfLine("&nbsp;");

            return reply.ToString();
        }

        /// <summary>
        /// Renders a thread's opening message. It uses the same header as BuildReply plus an
        /// encoded subject heading. It finishes with the "&lt;/--&gt;" marker that CreateFile
        /// replaces with the thread's replies.
        /// </summary>
        private static string BuildParent(InternalChatMessage chatMessage, string attachments)
        {
            var parent = new StringBuilder();

            // This rule separates one thread from the previous one in the page.
            parent.AppendWindowsEndOfLine("<hr/><!-- hr should be used to separate threads -->");
            parent.AppendWindowsEndOfLine("<div class='author-details' style='margin: 8px 8px 16px 8px;'>");
            parent.AppendWindowsEndOfLine("<ul class='info-group' style='list-style-type: none; display:inline-block; margin-left:-40px; margin-top:0px; margin-bottom:0px;'>");
            parent.AppendWindowsEndOfLine("<li style='-webkit-font-smoothing: subpixel-antialiased; color:rgb(97, 94, 92);font-family:Segoe UI,Segoe UI Web (West European),-apple-system,BlinkMacSystemFont,Roboto,Helvetica Neue,sans-serif;font-size:17px;font-weight:600;'>" + WebUtility.HtmlEncode(SplitCamelCase(chatMessage.FromUserDisplayName, defaultSpaceChars)) + "</li>");
            parent.AppendWindowsEndOfLine("<li>&nbsp</li>");
            parent.AppendWindowsEndOfLine("<li>&nbsp</li>");
            parent.AppendWindowsEndOfLine("<li style='-webkit-font-smoothing: subpixel-antialiased;color:rgb(97, 94, 92);font-family:Segoe UI,Segoe UI Web (West European),-apple-system,BlinkMacSystemFont,Roboto,Helvetica Neue,sans-serif;font-size:10pt;font-weight:400;'>");
            parent.AppendWindowsEndOfLine("<span>");
            parent.AppendWindowsEndOfLine("<span>" + WebUtility.HtmlEncode(chatMessage.FromUserDisplayName) + "</span></span></li>");
            parent.AppendWindowsEndOfLine("<li style='-webkit-font-smoothing: subpixel-antialiased;color:rgb(97, 94, 92);font-family:Segoe UI,Segoe UI Web (West European),-apple-system,BlinkMacSystemFont,Roboto,Helvetica Neue,sans-serif;font-size:9pt;font-weight:400;'><span>" + chatMessage.CreatedDateTime.ToString() + "</span></li>");
            parent.AppendWindowsEndOfLine("<li style='-webkit-font-smoothing: subpixel-antialiased;color:rgb(97, 94, 92);font-family:Segoe UI,Segoe UI Web (West European),-apple-system,BlinkMacSystemFont,Roboto,Helvetica Neue,sans-serif;font-size:9pt; cursor:pointer;font-weight:400;display: inline-block; padding-bottom: 9px;-webkit-user-select: none;vertical-align: middle;text-align: center;justify-content: center;user-select: none;'><div>(" + ConversionReactions(chatMessage.Reactions) + ")</div></li>");
            parent.AppendWindowsEndOfLine("</ul></div>");
            // The subject is HTML-encoded; a null subject gives an empty heading, since
            // WebUtility.HtmlEncode returns null for null.
            parent.AppendWindowsEndOfLine("<h1 itemprop='title' style='color: #172b4d; font-family: Calibre-Semibold,Helvetica,Arial,sans-serif; font-size:16pt;font-weight: 600; line-height: 1.25; overflow-wrap: break-word; word-wrap: break-word;'>" + WebUtility.HtmlEncode(chatMessage.Subject) + "</h1>");
            parent.AppendWindowsEndOfLine("<div itemprop='text' style='-webkit-font-smoothing: subpixel-antialiased;color:rgb(32, 31, 30);font-family:Segoe UI,Segoe UI Web (West European),-apple-system,BlinkMacSystemFont,Roboto,Helvetica Neue,sans-serif;font-size:9pt;font-weight:400;margin: 15px 0 15px 0;'>");
            parent.AppendWindowsEndOfLine(ExtractImagesInTags(chatMessage.Body));
            if (!String.IsNullOrEmpty(attachments))
            {
                parent.AppendWindowsEndOfLine("<dl>");
                parent.AppendWindowsEndOfLine(attachments);
                parent.AppendWindowsEndOfLine("</dl>");
            }
            // Splice point for replies; this exact text must match the Replace call in CreateFile,
            // or replies are lost.
            parent.AppendWindowsEndOfLine("</-->");
            parent.AppendWindowsEndOfLine("&nbsp;");
            parent.AppendWindowsEndOfLine("&nbsp;");
            parent.AppendWindowsEndOfLine("&nbsp;");

            return parent.ToString();
        }

        /// <summary>
        /// Builds one &lt;dt&gt; entry. With checkLink set, a non-empty link gives an anchor
        /// opening in a new tab, and an empty link gives the name followed by "(File not
        /// exported)". Without checkLink, only the name is shown. Name and link are both
        /// HTML-encoded.
        /// </summary>
        private static string CreateDocumentAttachmentLink(string name, string link, bool checkLink)
        {
            var linkHtml = new StringBuilder();

            if (checkLink)
            {
                if (!String.IsNullOrEmpty(link))
                {
                    linkHtml.AppendWindowsEndOfLine("<dt><a href='" + WebUtility.HtmlEncode(link) + "' target='_blank'>" + WebUtility.HtmlEncode(name) + "</a></dt>");
                }
                else
                {
                    linkHtml.AppendWindowsEndOfLine("<dt>" + WebUtility.HtmlEncode(name) + " (File not exported)</dt>");
                }
            }
            else
            {
                linkHtml.AppendWindowsEndOfLine("<dt>" + WebUtility.HtmlEncode(name) + "</dt>");
            }
            return linkHtml.ToString();
        }

        /// <summary>
        /// Summarises reactions as one span per distinct reaction followed by a small count. A null
        /// list gives an empty string, which shows as "()" in the header.
        /// </summary>
        private static string ConversionReactions(List<string> reactions)
        {
            var reactionPretty = new StringBuilder();
            if (reactions != null)
            {
                // Example: ["like","heart","like"] groups to heart 1 and like 2, ordered by
                // ascending count, so heart is written first. Ties keep the order in which each
                // reaction first appears.
                var grouping = reactions.GroupBy(item => item).Select(group => new { group.Key, Users = group.Count() }).OrderBy(d => d.Users);
                foreach (var group in grouping)
                {
                    var reaction = WebUtility.HtmlEncode(group.Key);
                    // Only "heart" is swapped for an emoji; every other reaction key is shown as
                    // encoded text.
                    if ("heart".Equals(group.Key))
                    {
                        reaction = "❤️";
                    }
                    reactionPretty.AppendWindowsEndOfLine("<span style='font-size:13px'>" + reaction + "</span><span style='font-size:7px; margin-left:-12px margin-top:-8px; vertical-align: top;'>" + @group.Users + "</span> ");
                }
            }
            return reactionPretty.ToString();
        }

        /// <summary>
        /// Despite the name, returns the first character of each space-separated word, i.e.
        /// initials. original must not be null, or Split throws NullReferenceException.
        /// </summary>
        private static string SplitCamelCase(string original, char[] spaceChars)
        {
            StringBuilder result = new StringBuilder();

            // RemoveEmptyEntries drops runs of spaces: "Ada  Lovelace " splits to
            // ["Ada","Lovelace"], giving "AL"; an all-space name gives "".
            string[] words = original.Split(spaceChars, StringSplitOptions.RemoveEmptyEntries);
            words.ToList().ForEach(d => result.Append(d, 0, 1));

            return result.ToString();
        }

        /// <summary>
        /// Cleans a message body. It parses the body with HtmlAgilityPack, removes scripts and
        /// script-bearing attributes, wraps each img that has an id in an inline-block div, and
        /// collapses "&lt;p&gt;&lt;br&gt;&lt;/p&gt;" to "&lt;p&gt;&lt;/p&gt;". Null or empty input
        /// comes back unchanged.
        /// </summary>
        private static string ExtractImagesInTags(string html)
        {
            if (!String.IsNullOrEmpty(html))
            {
                var doc = new HtmlDocument();
                doc.LoadHtml(html);
                // Stripping runs before images are examined, so wrapped images never keep on*
                // handlers.
                RemoveScripts(doc);

                var listImages = doc.DocumentNode.Descendants("img");
                if (listImages != null && listImages.Count() > 0)
                {
                    // The list is copied first because ReplaceChild changes the tree while the
                    // loop runs.
                    foreach (var img in listImages.ToList())
                    {
                        // Images without an id attribute stay where they are, unwrapped.
                        if (img.Attributes.Contains("id"))
                        {
                            var div = HtmlNode.CreateNode("<div style='display:inline-block'>" + img.OuterHtml + "</div>");
                            img.ParentNode.ReplaceChild(div, img);
                        }
                    }
                }

                html = doc.DocumentNode.OuterHtml;
            }

            if (!String.IsNullOrEmpty(html))
            {
                // Plain text replacement on the serialized HTML, so only this exact spelling of an
                // empty paragraph is collapsed.
                html = html.Replace("<p><br></p>", "<p></p>");
            }

            return html;
        }

        /// <summary>
        /// Removes every &lt;script&gt; element, any attribute named on…, and any attribute whose
        /// value starts with "javascript:" once entities are decoded. The check is case-insensitive
        /// in each case.
        /// </summary>
        private static void RemoveScripts(HtmlDocument doc)
        {
            // The snapshot lets nodes be removed while looping; children of a removed script are
            // still visited, which does no harm.
            foreach (var node in doc.DocumentNode.Descendants().ToList())
            {
                if (node.Name.Equals("script", StringComparison.OrdinalIgnoreCase))
                {
                    node.Remove();
                    continue;
                }

                // The value is de-entitized and stripped of whitespace and control characters
                // before the test, so " Java Script:x" becomes "JavaScript:x" and is removed.
                foreach (var attribute in node.Attributes.Where(a => a.Name.StartsWith("on", StringComparison.OrdinalIgnoreCase)
                    || new string(HtmlEntity.DeEntitize(a.Value ?? "").Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).ToArray()).StartsWith("javascript:", StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    attribute.Remove();
                }
            }
        }

        /// <summary>
        /// Joins as name_id.extension, for example ("General", "abc", "html") gives
        /// "General_abc.html".
        /// </summary>
        private static string CreateConversationPageName(string name, string id, string extension)
        {
            return name + "_" + id + "." + extension;
        }
    }
}
