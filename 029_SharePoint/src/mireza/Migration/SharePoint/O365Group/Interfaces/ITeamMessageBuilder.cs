using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.SharePoint.Common.Models;
using mireza.Migration.SharePoint.Common.Models.ChannelMessage;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.O365Group.Interfaces
{
    /// <summary>
    /// Converts between Teams channel messages and mail items, and carries the rehydration messages
    /// that summarise private chats.
    /// </summary>
    public interface ITeamMessageBuilder
    {
        IInternalMailMessage BuildInternalMailFromChannelMessage(BuildChannelMessageArgs buildChannelMessageArg);

        /// <summary>
        /// The configuration and user id pick the mailbox context the message is built for.
        /// </summary>
        Message BuildChannelMessageFromInternalMailMessage(Configuration configuration, string userId, IInternalMailMessage internalMessage);

        /// <summary>
        /// Parses the quote author id from HTML body.
        /// </summary>
        /// <param name="htmlBody">The HTML body.</param>
        string ParseQuoteAuthorId(string htmlBody);

        /// <summary>
        /// Replaces the quote author in the HTML body.
        /// </summary>
        /// <param name="htmlBody">The HTML body.</param>
        /// <param name="domainReplacedUserName">Domain replaced User Name.</param>
        /// <returns>The HTML body (modified) from paramter 'htmlbody'</returns>
        string ReplaceQuoteAuthor(string htmlBody, string domainReplacedUserName);

        /// <summary>
        /// All source users are passed so chat member ids can be turned into user details in the
        /// export.
        /// </summary>
        InternalPrivateChatRehydrationMessage BuildPrivateChatRehydrationMessageExport(
            TeamsPrivateChatDetails chatDetails,
            IDictionary<string, UserGroupDetailed> allSourceUsers);

        /// <summary>
        /// maxMessageLength limits each body, which is why the result is a list of strings rather
        /// than one.
        /// </summary>
        List<string> BuildPrivateChatRehydrationMessageImport(
            IInternalObjectLoader loader,
            string rehydrationMessageId,
            List<string> messageIds,
            string emailFolderName,
            Configuration configuration,
            string userId,
            IDictionary<string, UserGroupDetailed> allUsers,
            int maxMessageLength);

        /// <summary>
        /// Makes one text line from a single rehydration entry.
        /// </summary>
        string BuildPrivateChatRehydrationMessageLine(InternalPrivateChatRehydrationMessageEntry internalMailMessage);

        /// <summary>
        /// Loads a rehydration message from user mailbox to get the export information from it.
        /// </summary>
        InternalPrivateChatRehydrationMessageEntry LoadRehydrationMessageEntry(string messageId, Configuration configuration, string userId);

        /// <summary>
        /// Reads the identifier back out of a message body that an earlier build wrote.
        /// </summary>
        PrivateChatRehydrationMessageIdentifier ParsePrivateChatRehydrationMessageIdentifier(string messageBody);
    }
}
