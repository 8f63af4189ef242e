/*
 * Renders stored channel chat messages into one HTML archive page and builds the document record
 * that describes that page for migration. CreateConversationDocument builds the record. CreateFile
 * reads each conversation's messages from the database, renders top-level messages and replies
 * through the Generate helpers, and fills an embedded HTML template, returning UTF-8 bytes. Every
 * message body passes through ConvertImagesToLinks, which strips script elements and
 * script-bearing attributes and turns images into links. The class holds no state besides the
 * logger and the separator array, and both entry points log and return null when they throw.
 */
using HtmlAgilityPack;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class Office365ConversationBuilder
    {
        #region Constants

        public const string CHANNEL_NAME_KEY = "ChannelNameKey";

        public const string CHANNEL_ID_KEY = "ChannelIdKey";

        public const string DOCUMENT_LIBRARY_ID_KEY = "DocumentLibraryIdKey";

        public const string DOCUMENT_LIBRARY_NAME_KEY = "DocumentLibraryNameKey";

        /// <summary>
        /// Compared exactly and case-sensitively with each attachment's ContentType in CreateFile;
        /// attachments with any other content type are left out of the attachment rows.
        /// </summary>
        public const string FILE_CHAT_MESSAGE = "reference";

        /// <summary>
        /// Written into the template's {SHOWDOCNOTENABLED} slot when
        /// configuration.RecordDocumentIds is false; otherwise that slot becomes an empty string.
        /// </summary>
        public const string RECORD_DOCUMENT_IDS_WARNING_MESSAGE = "Record Document Ids has not been enabled. This must be enabled to add links to documents";

        #endregion Constants

        #region Private Members

        private static Logger logger = LogManager.GetLogger("Office365ConversationBuilder");

        /// <summary>
        /// Only the space character splits a display name into words for the initials header; tabs
        /// and other whitespace stay inside a word.
        /// </summary>
        private static char[] separators = new[] { ' ' };

        #endregion Private Members

        #region Public Methods

        /// <summary>
        /// Builds the record for a channel's archive page. The channel id is used as the id and as
        /// both original locations. File name and title are both "channelName - domain.html", e.g.
        /// channel General with export domain example.com gives "General - example.com.html". The
        /// hash is a new GUID on every call, so two records built for the same channel never share
        /// a hash. Returns null after logging if construction throws.
        /// </summary>
        public static InternalDocument CreateConversationDocument(Configuration configuration, string userId, string channelId, string channelName, string parentFolderId = null, string parentFolderName = null, SharePointDocumentLibrary sharePointDocumentLibrary = null)
        {
            try
            {
                var extension = ".html";

                InternalDocument internalDocumentToReturn = new InternalDocument(configuration, userId)
                {
                    Id = channelId,
                    OriginalLocation = channelId,
                    OriginalUriLocation = channelId,
                    IsFolder = false,
                    MimeType = StringUtil.GetMimeTypeFromExtension(".html"),
                    Extension = extension,
                    FileName = GenerateConversationFileName(channelName, configuration.ExchangeWsDomainNameExport, extension),
                    Title = GenerateConversationFileName(channelName, configuration.ExchangeWsDomainNameExport, extension),
                    LastModified = System.DateTime.Now,
                    Created = System.DateTime.Now,
                    AclList = new List<AclItem>(),
                    StreamType = DocumentLocationType.MicrosoftTeamChannelArchive,
                    SharePointMeta = new List<SharePointMetaData>(),
                    ForceRemigration = true,
                    Hash = Guid.NewGuid().ToString()
                };

                // Folder placement needs both an id and a name; if either is null or empty, both
                // lists are set to empty lists rather than left null.
                if (!string.IsNullOrEmpty(parentFolderId) && !string.IsNullOrEmpty(parentFolderName))
                {
                    internalDocumentToReturn.ParentFolders = new List<string> { parentFolderId };
                    internalDocumentToReturn.FolderNames = new List<string> { parentFolderName };
                }
                else
                {
                    internalDocumentToReturn.FolderNames = new List<string>();
                    internalDocumentToReturn.ParentFolders = new List<string>();
                }

                if (sharePointDocumentLibrary != null)
                {
                    internalDocumentToReturn.SharePointDocumentLibraryTitle = new List<SharePointDocumentLibrary> { sharePointDocumentLibrary };
                }

                return internalDocumentToReturn;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Create Conversation Document from Channel [Channel Id=" + channelId + ",Teams Channel Name=" + channelName + "] from our storage failed." + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Renders the listed conversations of one channel into a single HTML page. Each
        /// conversation id is looked up for the import user and channel, and every stored message
        /// is loaded and rendered. Each message's outcome is saved as an import result: 200 once
        /// its HTML is built, 500 when rendering it threw. Returns null for an empty id list, when
        /// a stop is requested, or when anything outside the per-message catch throws.
        /// </summary>
        public static byte[] CreateFile(
            Configuration configuration,
            UserStatistics userStatistics,
            string channelId,
            string channelName,
            List<string> conversationIds,
            string importUserName)
        {
            try
            {
                // An empty list returns here, before any database access or template work.
                if (conversationIds != null && conversationIds.Count == 0)
                {
                    logger.Debug("No conversations found to create file for channel " + channelId + ", " + channelName);
                    return null;
                }

                StringBuilder threadBuilderToReturn = new StringBuilder();

                // numberOfAttachments counts reference attachments with no migrated record, which
                // are shown by name only; numberOfFileIdsFound counts those resolved to a migrated
                // location. Both feed only the debug summary below.
                int numberOfAttachments = 0;
                int numberOfFileIdsFound = 0;

                IDbAccess dbAccess = DbAccessFactory.Create(configuration, typeof(InternalChatMessage), importUserName, true, false);

                foreach (var id in conversationIds)
                {
                    // Checked once per conversation, not per message; the throw lands in the outer
                    // catch, so a stopped run returns null and the partial page is discarded.
                    if (Controller.Stop)
                    {
                        throw new Exception("Exiting GetChannelConversations as requested by user");
                    }

                    // Filters on user, channel and id together; every entry returned is rendered
                    // as part of this conversation, in the order the store returns them.
                    var conversationEntries = dbAccess.GetEntries(new Dictionary<string, object>
                    {
                        {
                            DbAccess.USERID_FIELD,
                            importUserName
                        },
                        {
                            InternalChatMessage.DB_TEAM_CHANNEL_ID_KEY,
                            channelId
                        },
                        {
                            InternalChatMessage.DB_ID_KEY,
                            id
                        }
                    }, false);

                    // Top-level HTML and reply HTML are collected apart so the replies can be
                    // spliced into the {REPLYTOMESSAGES} slot after all entries are read, whatever
                    // order they arrive in.
                    StringBuilder threadBuilder = new StringBuilder();
                    StringBuilder replyToBuilder = new StringBuilder();

                    // Makes the Begin Replies divider appear once per conversation, just before
                    // its first reply.
                    bool replysHasBeenAdded = false;

                    for (var i = 0; i < conversationEntries.Length; i++)
                    {
                        var entry = conversationEntries[i];
                        InternalChatMessage internalChatMessageToWrite = new InternalChatMessage(configuration, importUserName);

                        try
                        {
                            // Load returning false means no message exists for the entry id; that
                            // entry is logged and gets no import result.
                            if (internalChatMessageToWrite.Load(entry.Id))
                            {
                                StringBuilder attachmentBuilder = new StringBuilder();

                                if (internalChatMessageToWrite.Attachments != null && internalChatMessageToWrite.Attachments.Count > 0)
                                {
                                    foreach (var attachment in internalChatMessageToWrite.Attachments)
                                    {
                                        InternalDocumentRecord currentMigratedInternalDocumentRecord = null;

                                        //Only process References and not emojis
                                        if (!string.IsNullOrEmpty(attachment.ContentType) && FILE_CHAT_MESSAGE.Equals(attachment.ContentType))
                                        {
                                            // An attachment that was already migrated is rendered
                                            // as a link using its stored name and destination;
                                            // otherwise the attachment's own name is shown without
                                            // a link.
                                            currentMigratedInternalDocumentRecord = InternalDocumentRecord.TryFindExistingMigratedDocument(configuration, importUserName, attachment.Id);
                                            if (currentMigratedInternalDocumentRecord != null)
                                            {
                                                attachmentBuilder.AppendLine(GenerateAttachmentHtml(currentMigratedInternalDocumentRecord.Name, currentMigratedInternalDocumentRecord.DestinationLocation, true));
                                                numberOfFileIdsFound++;
                                            }
                                            else
                                            {
                                                attachmentBuilder.AppendLine(GenerateAttachmentHtml(attachment.Name, null, true));
                                                numberOfAttachments++;
                                            }
                                        }
                                    }
                                }

                                // Only a ReplyToId of exactly "0" marks the top-level message; any
                                // other value, null included, files the message as a reply.
                                if (!"0".Equals(internalChatMessageToWrite.ReplyToId))
                                {
                                    if (!replysHasBeenAdded)
                                    {
                                        replyToBuilder.AppendLine("\r\n ------------- Begin Replies -------------");
                                        replysHasBeenAdded = true;
                                    }

                                    replyToBuilder.AppendLine(GenerateReplyHtml(internalChatMessageToWrite, attachmentBuilder.ToString()));
                                }
                                else
                                {
                                    threadBuilder.AppendLine(GenerateMainMessageHtml(internalChatMessageToWrite, attachmentBuilder.ToString()));
                                }

                                ItemResult.SaveChatMessageImportResult(configuration, userStatistics, internalChatMessageToWrite.Id, importUserName, "Imported into thread", null, 200);
                            }
                            else
                            {
                                logger.Debug("Unable to load message. Message not found with id " + entry.Id);
                            }
                        }
                        catch (Exception pex)
                        {
                            // A failure in one message is logged and recorded with status 500, and
                            // the loop moves on to the next entry. For example, a null display
                            // name throws in RemoveNonAlphabeticCharacters and ends here.
                            logger.Error(pex, "Process Conversation Exception: " + pex.Message);
                            ItemResult.SaveChatMessageImportResult(configuration, userStatistics, internalChatMessageToWrite.Id, importUserName, "Unable to process", null, 500);
                        }
                        finally
                        {
                            internalChatMessageToWrite = null;
                        }
                    }

                    // string.Replace fills every {REPLYTOMESSAGES} slot. With one top-level
                    // message the replies nest under it, and with two, both get the full reply
                    // block. With none, threadBuilder is empty and the replies are not written.
                    threadBuilderToReturn.AppendLine(threadBuilder.ToString().Replace("{REPLYTOMESSAGES}", replyToBuilder.ToString()));
                }

                string showDocumentIds = string.Empty;
                if (!configuration.RecordDocumentIds)
                {
                    showDocumentIds = RECORD_DOCUMENT_IDS_WARNING_MESSAGE;
                }

                logger.Debug(string.Format("Processed [{0}] document ids and [{1}] new documents for a total of [{2}] document references", numberOfFileIdsFound, numberOfAttachments, numberOfFileIdsFound + numberOfAttachments));

                string template;

                // The template is an embedded resource of this assembly. If the name does not
                // match, GetManifestResourceStream returns null, the StreamReader constructor
                // throws, and the outer catch returns null.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("mireza.Migration.Core.Documents.ConversationBuilder.Templates.html_TemplateLight.html"))
                using (var sr = new System.IO.StreamReader(stream))
                {
                    template = sr.ReadToEnd();
                    // The content block is inserted last, so placeholder-like text inside message
                    // bodies is not replaced by the earlier calls. The date is UTC, formatted with
                    // the current culture's default format.
                    template = template.Replace("{SHOWDOCNOTENABLED}", showDocumentIds)
                                        .Replace("{CHANNELNAME}", WebUtility.HtmlEncode(channelName))
                                        .Replace("{DOMAINNAME}", configuration.ExchangeWsDomainNameExport)
                                        .Replace("{CURRENTDATE}", System.DateTime.UtcNow.ToString())
                                        .Replace("{CONTENTPLACEHOLDER}", threadBuilderToReturn.ToString());
                    return Encoding.UTF8.GetBytes(template);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception occured while trying to create channel conversation file. Error: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Renders one reply with the same layout as a top-level message, prefixed by a literal
        /// [REPLY] marker. It has no {REPLYTOMESSAGES} slot, so replies never nest further. The
        /// header shows the initials in h1 and the encoded full display name in h5, followed by the
        /// created time, the reaction summary, the rewritten body and any attachment rows.
        /// </summary>
        private static string GenerateReplyHtml(InternalChatMessage i, string attachmentText)
        {
            StringBuilder threadBuilder = new StringBuilder("[REPLY]");

            threadBuilder.AppendLine();
            threadBuilder.AppendLine("<table style=\"background - color: #f5f5f5; border-color: #ff6347; border-style: dotted; margin-left:25px; margin-right:25px\" border=\"0\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\">");
            threadBuilder.AppendLine("<!-- start author -->");
            // Initials are the first character of each space-separated word, so "alpha beta gamma"
            // becomes "abg"; the shortened string is then HTML-encoded.
            threadBuilder.AppendLine("<tr><td><h1>" + WebUtility.HtmlEncode(RemoveNonAlphabeticCharacters(i.FromUserDisplayName, separators)) + "</h1></td></tr>");
            threadBuilder.AppendLine("<tr />");
            threadBuilder.AppendLine("<tr />");
            threadBuilder.AppendLine("<!-- end author -->");
            threadBuilder.AppendLine("<!-- start date -->");
            threadBuilder.AppendLine("<tr><td><h5>" + WebUtility.HtmlEncode(i.FromUserDisplayName) + "</h5></td></tr>");
            threadBuilder.AppendLine("<tr><td>" + i.Created + "</td></tr>");
            threadBuilder.AppendLine("<tr><td>" + GenerateEmojiHtml(i.Reactions) + "</td></tr>");
            threadBuilder.AppendLine("<tr />");
            threadBuilder.AppendLine("<!-- start article -->");
            // The body goes in as HTML, not encoded, after ConvertImagesToLinks has removed
            // scripts and rewritten images.
            threadBuilder.AppendLine(ConvertImagesToLinks(i.Body));
            if (!string.IsNullOrEmpty(attachmentText))
            {
                threadBuilder.AppendLine("<tr><td border=\"0\" cellspacing=\"0\" cellpadding=\"0\"><h4>Attachments:</h4></td></tr>");
                threadBuilder.AppendLine(attachmentText);
                threadBuilder.AppendLine("<tr />");
            }
            threadBuilder.AppendLine("<tr />");
            threadBuilder.AppendLine("<tr />");
            threadBuilder.AppendLine("<tr />");

            return threadBuilder.ToString();
        }

        /// <summary>
        /// Renders a top-level message. The {REPLYTOMESSAGES} token written after the attachments
        /// is where CreateFile later splices in that conversation's replies.
        /// </summary>
        private static string GenerateMainMessageHtml(InternalChatMessage i, string attachmentText)
        {
            StringBuilder threadBuilder = new StringBuilder("<!-- start top-level -->");
            threadBuilder.AppendLine();
            threadBuilder.AppendLine("<table style=\"background - color: #f5f5f5; border-color: #ff6347; border-style: dotted; margin-left:25px; margin-right:25px\" border=\"0\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\">");
            threadBuilder.AppendLine("<!-- start author -->");
            threadBuilder.AppendLine("<tr><td><h1>" + WebUtility.HtmlEncode(RemoveNonAlphabeticCharacters(i.FromUserDisplayName, separators)) + "</h1></td></tr>");
            threadBuilder.AppendLine("<tr />");
            threadBuilder.AppendLine("<tr />");
            threadBuilder.AppendLine("<!-- end author -->");
            threadBuilder.AppendLine("<!--start date -->");
            threadBuilder.AppendLine("<tr><td><h5>" + WebUtility.HtmlEncode(i.FromUserDisplayName) + "</h5></td></tr>");
            threadBuilder.AppendLine("<tr><td>" + i.Created + "</td></tr>");
            threadBuilder.AppendLine("<tr><td>" + GenerateEmojiHtml(i.Reactions) + "</td></tr>");
            threadBuilder.AppendLine("<tr />");
            threadBuilder.AppendLine("<!-- start article -->");
            threadBuilder.AppendLine(ConvertImagesToLinks(i.Body));
            if (!string.IsNullOrEmpty(attachmentText))
            {
                threadBuilder.AppendLine("<tr><td border=\"0\" cellspacing=\"0\" cellpadding=\"0\"><h4>Attachments:</h4></td></tr>");
                threadBuilder.AppendLine(attachmentText);
                threadBuilder.AppendLine("<tr />");
            }
            threadBuilder.AppendLine("{REPLYTOMESSAGES}");
            threadBuilder.AppendLine("<tr />");
            threadBuilder.AppendLine("<tr />");
            threadBuilder.AppendLine("<tr />");

            return threadBuilder.ToString();
        }

        /// <summary>
        /// Builds one table row for an attachment: a link when isSmall is true and a url is given,
        /// otherwise the encoded name alone. The url is HTML-encoded too, so an &amp; in it appears
        /// as &amp;amp; inside the href attribute.
        /// </summary>
        private static string GenerateAttachmentHtml(string name, string url, bool isSmall)
        {
            StringBuilder attachmentBuilder = new StringBuilder();

            if (isSmall)
            {
                if (!string.IsNullOrEmpty(url))
                {
                    attachmentBuilder.AppendLine("<tr><td><a href=\"" + WebUtility.HtmlEncode(url) + "\">" + WebUtility.HtmlEncode(name) + "</a></td></tr>");
                }
                else
                {
                    attachmentBuilder.AppendLine("<tr><td>" + WebUtility.HtmlEncode(name) + "</td></tr>");
                }
            }
            else
            {
                attachmentBuilder.AppendLine("<tr><td>" + WebUtility.HtmlEncode(name) + "</td></tr>");
            }

            return attachmentBuilder.ToString();
        }

        /// <summary>
        /// Writes one line per distinct reaction with its count, ordered from least to most
        /// frequent, and shows "like" as "+1". For example, like, heart, like gives ":heart: 1"
        /// then ":+1: 2". Ties keep first-appearance order because GroupBy and OrderBy both
        /// preserve order. A null list gives an empty string.
        /// </summary>
        private static string GenerateEmojiHtml(List<string> reactions)
        {
            StringBuilder threadBuilder = new StringBuilder();

            if (reactions != null)
            {
                foreach (var reaction in reactions.GroupBy(x => x).Select(x => new { Group = x, Count = x.Count() }).OrderBy(x => x.Count))
                {
                    var emojiName = reaction.Group.Key;
                    if ("like".Equals(emojiName))
                    {
                        emojiName = "+1";
                    }

                    threadBuilder.AppendLine(":" + WebUtility.HtmlEncode(emojiName) + ": " + reaction.Count);
                }
            }

            return threadBuilder.ToString();
        }

        /// <summary>
        /// Keeps the first character of each word split on the given separators and drops empty
        /// entries, so "  a  bc" gives "ab". A null text throws.
        /// </summary>
        private static string RemoveNonAlphabeticCharacters(string text, char[] separators)
        {
            string[] textArray = text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder formattedString = new StringBuilder();

            textArray.ToList().ForEach(x => formattedString.Append(x, 0, 1));

            return formattedString.ToString();
        }

        /// <summary>
        /// Parses the body, runs RemoveScriptContent on it, then replaces every img that has a src
        /// with an empty anchor whose href is that src. The src is entity-decoded before it is
        /// encoded, so an existing &amp;amp; is not encoded twice. An img without a src is left as
        /// it is, and null or empty text comes back unchanged.
        /// </summary>
        private static string ConvertImagesToLinks(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                HtmlDocument htmlDoc = new HtmlDocument();
                htmlDoc.LoadHtml(text);
                RemoveScriptContent(htmlDoc);

                var imageNodes = htmlDoc.DocumentNode.Descendants("img");
                if (imageNodes != null && imageNodes.Count() > 0)
                {
                    // ToList takes a snapshot of the images because ReplaceChild changes the tree
                    // that Descendants enumerates lazily.
                    foreach (var imageNode in imageNodes.ToList())
                    {
                        if (imageNode.Attributes.Contains("src"))
                        {
                            var newNode = HtmlNode.CreateNode($@"<a href=""{WebUtility.HtmlEncode(HtmlEntity.DeEntitize(imageNode.GetAttributeValue("src", string.Empty)))}""></a>");
                            imageNode.ParentNode.ReplaceChild(newNode, imageNode);
                        }
                    }
                }

                text = htmlDoc.DocumentNode.OuterHtml;
            }

            if (!string.IsNullOrEmpty(text))
            {
                // Any </br> left in the serialized HTML is rewritten to <br/>.
                text = text.Replace("</br>", "<br/>");
            }

            return text;
        }

        /// <summary>
        /// Removes every script element. From every other element it removes each attribute whose
        /// name starts with "on", or whose value starts with "javascript:" (ignoring case) after
        /// entity decoding and dropping whitespace and control characters. For example, href=" Java
        /// Script:x" collapses to "JavaScript:x" and is removed.
        /// </summary>
        private static void RemoveScriptContent(HtmlDocument htmlDoc)
        {
            // The node list is copied first because Remove detaches nodes while the loop is still
            // running.
            foreach (var node in htmlDoc.DocumentNode.Descendants().ToList())
            {
                if ("script".Equals(node.Name, StringComparison.OrdinalIgnoreCase))
                {
                    node.Remove();
                    continue;
                }

                foreach (var attribute in node.Attributes.ToList())
                {
                    var value = new string(HtmlEntity.DeEntitize(attribute.Value ?? string.Empty).Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).ToArray());
                    if (attribute.Name.StartsWith("on", StringComparison.OrdinalIgnoreCase) || value.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                    {
                        attribute.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// A null channel name or domain becomes an empty string in the concatenation.
        /// </summary>
        private static string GenerateConversationFileName(string channelName, string domain, string extension)
        {
            return channelName + " - " + domain + extension;
        }

        #endregion Public Methods
    }
}
