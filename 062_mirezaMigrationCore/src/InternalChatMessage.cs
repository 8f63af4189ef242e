/*
 * Chat message record with body, subject, sender, reply and conversation links, attachments,
 * reactions, hosted contents and storage locations, persisted through the base class. Body may be
 * null and is marked for long-text storage. LastModified and CreatedDateTime default to
 * DateTimeUtility.EpochTime. ToString replaces the base property listing with a full JSON
 * serialization.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class InternalChatMessage : InternalBase
    {
        [NotNull]
        public string ChannelId { get; set; } = string.Empty;

        [CanBeNull]
        [LongText(true)]
        public string Body { get; set; } = string.Empty;

        [NotNull]
        public string Subject { get; set; } = string.Empty;

        [NotNull]
        public string ReplyToId { get; set; } = string.Empty;

        [NotNull]
        public string ConversationId { get; set; } = string.Empty;

        [NotNull]
        // ReSharper disable once InconsistentNaming
        public string FromUserEmail { get; set; } = string.Empty;

        [NotNull]
        public string FromUserDisplayName { get; set; } = string.Empty;

        [NotNull]
        public List<ChatAttachment> Attachments { get; set; } = new List<ChatAttachment>();

        [NotNull]
        public List<string> Reactions { get; set; } = new List<string>();

        [NotNull]
        public DateTime LastModified { get; set; } = DateTimeUtility.EpochTime;

        public DateTimeOffset? CreatedDateTime { get; set; } = DateTimeUtility.EpochTime;

        [NotNull]
        public List<StorageLocation> MessageLocation { get; set; } = new List<StorageLocation>();

        [NotNull]
        [PrimaryKey(true, false, false)]
        public override string Id { get; set; }
        /// <summary>
        /// Unlike the other lists in this class, HostedContents has no initializer, so it is null
        /// until set.
        /// </summary>
        public List<HostedContent> HostedContents { get; set; }

        public InternalChatMessage([NotNull] Configuration configuration, [CanBeNull] string userId) : base(configuration, userId)
        {
        }

        public InternalChatMessage()
        {
        }
        public override string ToString()
        {
            // Every public property, including the full Body and all attachments, goes into the
            // output, so it can be large.
            return JsonConvert.SerializeObject(this);
        }
    }
}
