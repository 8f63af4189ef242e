/*
 * Carries one chat message (channel, body, reply and conversation ids, sender, attachments,
 * reactions, timestamps and storage locations) for storage through InternalBase. The parameterless
 * constructor leaves configuration and user unset. In that case the accessor is only built on the
 * first Exists, Save, Load or Delete call, from whatever UserId holds then and a null
 * configuration.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalChatMessage : InternalBase
    {
        private string _channelId = string.Empty;
        private string _body = string.Empty;
        private string _replyToId = string.Empty;
        private string _conversationId = string.Empty;
        private string _fromUserEmail = string.Empty;
        private string _fromUserDisplayName = string.Empty;
        private List<ChatAttachment> _attachments = new List<ChatAttachment>();
        private List<string> _reactions = new List<string>();
        /// <summary>
        /// Both timestamps start at DateTimeUtility.EpochTime, so an unset time reads as that value
        /// rather than DateTime.MinValue.
        /// </summary>
        private DateTime _lastModified = DateTimeUtility.EpochTime;
        private DateTime _created = DateTimeUtility.EpochTime;
        private List<StorageLocation> _messageLocation = new List<StorageLocation>();

        public InternalChatMessage(Configuration configuration, string userId) : base(configuration, userId) { }

        public InternalChatMessage() : base() { }
        public string ChannelId { get => _channelId; set => _channelId = value; }
        public string Body { get => _body; set => _body = value; }
        public string ReplyToId { get => _replyToId; set => _replyToId = value; }
        public string ConversationId { get => _conversationId; set => _conversationId = value; }
        public string FromUserEmail { get => _fromUserEmail; set => _fromUserEmail = value; }
        public string FromUserDisplayName { get => _fromUserDisplayName; set => _fromUserDisplayName = value; }
        public List<ChatAttachment> Attachments { get => _attachments; set => _attachments = value; }
        public List<string> Reactions { get => _reactions; set => _reactions = value; }

        public DateTime LastModified { get => _lastModified; set => _lastModified = value; }
        public DateTime Created { get => _created; set => _created = value; }
        public List<StorageLocation> MessageLocation { get => _messageLocation; set => _messageLocation = value; }

        /// <summary>
        /// Restates the base Id with the same PrimaryKey arguments and the same backing field.
        /// </summary>
        [PrimaryKey(true, false)]
        public override string Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Replaces InternalBase's one-line-per-property listing with a single Json.NET object of
        /// all public properties, lists included.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
