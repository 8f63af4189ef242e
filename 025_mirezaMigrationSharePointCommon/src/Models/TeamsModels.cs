using Microsoft.Graph.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.SharePoint.Common.Interfaces;
using System;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.Common.Models
{
    /// <summary>
    /// What the Graph API tells of a private chat: its name, type, creation date and members.
    /// </summary>
    public class TeamsPrivateChatDetails
    {
        public string ChatId { get; set; }
        public string ChatName { get; set; }
        public ChatType ChatType { get; set; }
        public DateTimeOffset? ChatCreationDate { get; set; }
        public List<ConversationMember> Participants { get; set; } = new List<ConversationMember>();
    }

    /// <summary>
    /// What turning a channel message into a mail needs: the message, its channel, sender and
    /// recipients, the thread references and the users known to the tenant.
    /// </summary>
    public class BuildChannelMessageArgs
    {
        public ChannelMessage.Message Message { get; set; }
        public string ChannelName { get; set; }
        public string Subject { get; set; }
        public string FromEmailAddress { get; set; }
        public List<string> ToEmailAddress { get; set; } = new List<string>();
        public List<string> References { get; set; } = new List<string>();
        public string ImportUserId { get; set; }
        public Configuration Configuration { get; set; }
        public UserConfiguration UserConfiguration { get; set; }
        public IDictionary<string, UserGroupDetailed> AllUsers { get; set; }
    }

    /// <summary>
    /// What checking (and making) the admin an owner and member of a group needs.
    /// </summary>
    public class CheckAddAdminOwnerMemberGroupArgs
    {
        public bool IsExport { get; set; }
        public string AdminEmail { get; set; }
        public Guid GroupId { get; set; }
        public bool IsOwnedObject { get; set; }
        public IGraphServiceReader GraphServiceReader { get; set; }
        public IGraphServiceWriter GraphServiceWriter { get; set; }
    }
}
