using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.Common.Models.ChannelMessage
{
    /// <summary>
    /// A Teams channel or chat message as the Graph API sends it (chatMessage resource), read and
    /// written as JSON.
    /// </summary>
    public class Message
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("replyToId")] public string ReplyToId { get; set; }
        [JsonProperty("etag")] public string Etag { get; set; }
        [JsonProperty("messageType")] public string MessageType { get; set; }
        [JsonProperty("createdDateTime")] public DateTimeOffset? CreatedDateTime { get; set; }
        [JsonProperty("lastModifiedDateTime")] public DateTimeOffset? LastModifiedDateTime { get; set; }
        [JsonProperty("lastEditedDateTime")] public DateTimeOffset? LastEditedDateTime { get; set; }
        [JsonProperty("deletedDateTime")] public DateTimeOffset? DeletedDateTime { get; set; }
        [JsonProperty("subject")] public string Subject { get; set; }
        [JsonProperty("summary")] public string Summary { get; set; }
        [JsonProperty("chatId")] public string ChatId { get; set; }
        [JsonProperty("importance")] public string Importance { get; set; }
        [JsonProperty("locale")] public string Locale { get; set; }
        [JsonProperty("webUrl")] public string WebUrl { get; set; }
        [JsonProperty("from")] public From From { get; set; }
        [JsonProperty("body")] public Body Body { get; set; }
        [JsonProperty("attachments")] public List<Attachment> Attachments { get; set; } = new List<Attachment>();
        [JsonProperty("mentions")] public List<Mention> Mentions { get; set; } = new List<Mention>();
        [JsonProperty("reactions")] public List<Reaction> Reactions { get; set; } = new List<Reaction>();
        [JsonProperty("hostedContents")] public List<HostedContent> HostedContents { get; set; } = new List<HostedContent>();
        [JsonProperty("policyViolation")] public object PolicyViolation { get; set; }
        /// <summary>The replies of a channel message.</summary>
        [JsonProperty("replies")] public List<Message> ReplyMessages { get; set; } = new List<Message>();
        /// <summary>Recipients of a message built from a mail (not a Graph field).</summary>
        [JsonProperty("toAddresses")] public List<string> ToAddresses { get; set; } = new List<string>();
    }

    public class Body
    {
        [JsonProperty("contentType")] public string ContentType { get; set; }
        [JsonProperty("content")] public string Content { get; set; }
    }

    /// <summary>An identity set: the user, application or device a message concerns.</summary>
    public class Identity
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("displayName")] public string DisplayName { get; set; }
        [JsonProperty("user")] public User User { get; set; }
        [JsonProperty("application")] public Application Application { get; set; }
        [JsonProperty("device")] public Application Device { get; set; }
    }

    /// <summary>Who sent a message.</summary>
    public class From : Identity
    {
    }

    public class User
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("displayName")] public string DisplayName { get; set; }
        [JsonProperty("userIdentityType")] public string UserIdentityType { get; set; }
        [JsonProperty("tenantId")] public string TenantId { get; set; }
    }

    public class Application
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("displayName")] public string DisplayName { get; set; }
        [JsonProperty("applicationIdentityType")] public string ApplicationIdentityType { get; set; }
    }

    public class Attachment
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("contentType")] public string ContentType { get; set; }
        [JsonProperty("contentUrl")] public string ContentUrl { get; set; }
        [JsonProperty("content")] public string Content { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("thumbnailUrl")] public string ThumbnailUrl { get; set; }
    }

    public class HostedContent
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("contentBytes")] public byte[] ContentBytes { get; set; } // Base64 in the JSON (Newtonsoft writes byte[] so)
        [JsonProperty("contentType")] public string ContentType { get; set; }
        [JsonProperty("@microsoft.graph.temporaryId")] public string TemporaryId { get; set; }
        [JsonExtensionData] public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
    }

    public class Mention
    {
        [JsonProperty("id")] public int? Id { get; set; }
        [JsonProperty("mentionText")] public string MentionText { get; set; }
        [JsonProperty("mentionedText")] public string MentionedText { get; set; }
        [JsonProperty("mentioned")] public Identity Mentioned { get; set; }
        [JsonExtensionData] public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
    }

    public class Reaction
    {
        [JsonProperty("reactionType")] public string ReactionType { get; set; }
        [JsonProperty("createdDateTime")] public DateTimeOffset? CreatedDateTime { get; set; }
        [JsonProperty("user")] public User User { get; set; }
    }
}
