/*
 * Turns an internal chat message into a Microsoft Graph ChatMessage that carries the body HTML,
 * hosted content, sender, reply id, subject and original creation time. The sender is matched
 * against a user map by email, ignoring case, to fill in the Graph user id. When attachments are
 * enabled, reference attachments are looked up among migrated documents. They are appended to the
 * body as an HTML table of links or plain names.
 */
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core.OneDriveSharePoint;
using System;
using System.Linq;
using Microsoft.Graph.Models;
using NLog;
using System.Net;
using System.Text;

namespace mireza.Migration.Core.Groups.Office365Group
{
    public class TeamsToTeamsChatMessageBuilder
    {
        private static readonly Logger Logger = LogManager.GetLogger("TeamsToTeamsChatMessageBuilder");

        public static ChatMessage BuildMessage(InternalChatMessage internalChatMessage, IDictionary<string, UserGroupDetailed> allUsers)
        {
            // A null configuration is passed only together with buildAttachments false, because
            // BuildAttachments reads configuration settings.
            return BuildMessage(null, null, internalChatMessage, allUsers, false);
        }

        public static ChatMessage BuildMessage(
            Configuration configuration,
            string userId,
            InternalChatMessage internalChatMessage, 
            IDictionary<string, UserGroupDetailed> allUsers, 
            bool buildAttachments = false)
        {
            ThrowIf.Argument.IsNull(internalChatMessage, nameof(internalChatMessage));
            ThrowIf.Argument.IsNull(allUsers, nameof(allUsers));

            var message = new ChatMessage();

            try
            {
                // Scans every entry. With no match, FirstOrDefault gives a default pair whose
                // Value is null, which the sender check below relies on.
                var user = allUsers.FirstOrDefault(o => o.Key.Equals(internalChatMessage.FromUserEmail,StringComparison.OrdinalIgnoreCase));

                var bodyContent = new StringBuilder(internalChatMessage.Body);

                // Set attachments related list in the body HTML
                if (buildAttachments)
                {
                    var attachmentsValue = BuildAttachments(configuration, userId, internalChatMessage);
                    if (!string.IsNullOrEmpty(attachmentsValue))
                    {
                        bodyContent.Append(attachmentsValue);
                    }
                }

                message.Body = new Microsoft.Graph.Models.ItemBody
                {
                    Content = bodyContent.ToString(),
                    ContentType = Microsoft.Graph.Models.BodyType.Html,
                };

                var hostedContents = new List<ChatMessageHostedContent>();
                // Hosted content is copied field by field; a null HostedContents list leaves an
                // empty list on the message.
                internalChatMessage.HostedContents?.ForEach(o =>
                {
                    hostedContents.Add(new Microsoft.Graph.Models.ChatMessageHostedContent()
                    {
                        ContentBytes = o.ContentBytes,
                        AdditionalData = o.AdditionalData,
                        ContentType = o.ContentType
                    });
                });

                message.HostedContents = hostedContents;

                message.From = new ChatMessageFromIdentitySet
                {
                    User = new Microsoft.Graph.Models.Identity
                    {
                        DisplayName = internalChatMessage.FromUserDisplayName
                    }
                };
                message.ReplyToId = internalChatMessage.ReplyToId;
                // The original creation time goes into AdditionalData as UTC, or null when the
                // source has none.
                message.AdditionalData = new Dictionary<string, object>()
                {
                    { ChatMessageAdditionalValues.MessageCreatedDateTime, internalChatMessage.CreatedDateTime?.UtcDateTime }
                };

                // Without a match or a UniqueId, the sender carries only its display name.
                if (user.Value != null && !string.IsNullOrEmpty(user.Value.UniqueId))
                {
                    message.From.User.Id = user.Value.UniqueId;
                }

                message.Subject = internalChatMessage.Subject;

                return message;
            }
            catch (Exception ex)
            {
                // Any failure while building is logged and returns null, so callers must handle a
                // null message.
                Logger.Error(ex, $"Problem building Chat Message {message?.Id}");
                return null;
            }
        }

        private static string BuildAttachments(Configuration o, string userId, InternalChatMessage internalChatMessage)
        {
            // Returns empty when document ids are not recorded or there are no attachments, so the
            // body stays unchanged.
            if (!o.RecordDocumentIds 
                || internalChatMessage == null)
            {
                return string.Empty;
            }

            if (internalChatMessage.Attachments == null || !internalChatMessage.Attachments.Any())
            {
                return string.Empty;
            }

            StringBuilder attachmentTable = new StringBuilder();

            try
            {
                attachmentTable.Append(@"<table class=""attachments""><tr>");
                
                // Only attachments whose ContentType is exactly "reference" (case-sensitive)
                // become table cells; all others are ignored.
                var fileAttachments = internalChatMessage.Attachments.Where(a => "reference".Equals(a.ContentType));
                foreach (var attachment in fileAttachments)
                {
                    try
                    {
                        // A migrated document gives a link to its destination; otherwise the
                        // source name appears without a link. Values are HTML-encoded so that
                        // names cannot break the markup.
                        var existing = InternalDocumentRecord.TryFindExistingMigratedDocument(o, userId, attachment.Id);

                        if (existing != null)
                        {
                            attachmentTable.Append(
                                "<td class=\"attach\"><a href=\""
                                + WebUtility.HtmlEncode(existing.DestinationLocation) + "\">"
                                + WebUtility.HtmlEncode(existing.Name)
                                + @"</a></td>");
                        }
                        else
                        {
                            attachmentTable.Append(
                                "<td class=\"attach\">"
                                + WebUtility.HtmlEncode(attachment.Name)
                                + @"</td>");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure for one attachment is logged and skips only that cell; the
                        // rest of the table is still built.
                        var name = attachment?.Name;
                        Logger.Error(ex, $"Getting the Document Details for attachment {name} failed.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Building attachments list for HTML body failed");
            }

            return attachmentTable.ToString();
        }
    }
}
