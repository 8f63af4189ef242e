/*
 * Exporter contract for Teams messages. The bulk entry points take a group Guid or no argument at
 * all, while the lower-level methods export a list of messages, a single message, or its replies,
 * and each of these takes an isPrivateChat flag.
 */
using mireza.Migration.SharePoint.Common.Models.ChannelMessage;
using System;
using System.Collections.Generic;
using Message = mireza.Migration.SharePoint.Common.Models.ChannelMessage.Message;

namespace mireza.Migration.SharePoint.O365Group.Interfaces
{
    /// <summary>
    /// Handles the export of both, private chat and channel messages.
    /// </summary>
    public interface ITeamMessageExporter
    {
        void ExportPrivateChatMessages();

        void ExportChannelMessagesEmail(List<Message> channelMessages, string conversationDisplayName, bool isPrivateChat);

        /// <summary>
        /// references is a ref parameter, so the callee may assign a new list to the caller's
        /// variable and not only add to the existing one; chatId is optional and defaults to null.
        /// </summary>
        bool ExportChannelMessageEmail(string subject, Message channelMessage, List<string> toEmail, string fromEmailAddress, ref List<string> references, string channelName, bool isPrivateChat, string chatId = null);

        /// <summary>
        /// emailReferences is also passed by ref, so any list the callee assigns replaces the one
        /// the caller holds.
        /// </summary>
        void ExportReplyMessages(List<string> toEmails, string subject, string channelName, ref List<string> emailReferences, IEnumerable<Message> channelMessageReplies, bool isPrivateChat);

        void ExportChannelMessages(Guid groupId);

        /// <summary>
        /// Exports rehydration messages for deleted Teams
        /// </summary>
        void ExportPrivateChatRehydrationMessages();

        void TestPrivateChatsApiConnection();
    }
}
