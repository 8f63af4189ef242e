using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.O365Group;
using Microsoft.Graph.Models;
using Channel = mireza.Migration.Core.Channel;
using ChannelMember = mireza.Migration.Core.ChannelMember;

internal sealed partial class TeamsGroupImporter
{
    /// <summary>What CheckExistCreateGroup found for the group being imported: it was already on the
    /// target, or a former run of this migration made it. Its members are then cleaned up first.</summary>
    private bool _groupExistsInDestination;
    private bool _groupIdExistsInMigrationHistory;

    /// <summary>
    /// The target group of a source group: found by its mail address, else created (as a team when
    /// the source is one) with the migration admin as owner. A found group is reused as it is.
    /// </summary>
    private CheckExistCreateGroupResult CheckExistCreateGroup(InternalSystemGroup systemGroup, bool teamsDirectMigration)
    {
        ThrowIf.Argument.IsNull(systemGroup, nameof(systemGroup));
        var source = systemGroup as InternalO365Group;
        var result = new CheckExistCreateGroupResult();

        var existing = string.IsNullOrEmpty(systemGroup.Email) ? null : this._graphServiceReader.GetInternalGroupByEmail(systemGroup.Email);
        if (existing != null)
        {
            _logger.Debug("Group {0} exists in the destination ({1})", systemGroup.Email, existing.GroupId);
            existing.Members = systemGroup.Members;
            existing.Team = existing.Team ?? source?.Team;
            result.Group = existing;
            result.GroupExistsInDestination = true;
            return result;
        }

        var group = new InternalO365Group
        {
            Id = systemGroup.Id,
            ImportId = string.IsNullOrEmpty(systemGroup.ImportId) ? systemGroup.Email : systemGroup.ImportId,
            Name = systemGroup.Name,
            Email = systemGroup.Email,
            Description = systemGroup.Description,
            Aliases = systemGroup.Aliases,
            Members = systemGroup.Members,
            EmailPermission = systemGroup.EmailPermission,
            ExportUserType = systemGroup.ExportUserType,
            ImportUserType = systemGroup.ImportUserType,
            Visibility = source?.Visibility ?? "Private",
            CreateAsTeam = source?.CreateAsTeam ?? this._userConfiguration.ObjectType == mireza.Migration.Core.UserType.MicrosoftTeam,
            Team = source?.Team
        };

        // The admin owns the new group, so it can add the members, channels and messages.
        var ownersMembers = new Dictionary<string, object>();
        if (this._graphServiceReader.AllUsers != null
            && this._graphServiceReader.AllUsers.TryGetValue(this._configurationResolver.AdminUserName, out var admin))
        {
            ownersMembers[O365GroupConstants.OWNERS_ODATA_BIND] = new[] { string.Format(O365GroupConstants.USERS_V1, admin.UniqueId) };
        }

        this._statistics.UpdateStatus("Creating group " + group.Name, MigrationState.InProgress);
        this._graphServiceWriter.CreateGroup(group, ownersMembers);
        _logger.Debug("Group {0} created ({1})", group.Email, group.GroupId);

        if (group.CreateAsTeam)
        {
            this.ValidateTeamProvisioningAsync(group.GroupId);
            this._graphServiceWriter.CreateTeamFromGroup(group.GroupId);
        }

        result.Group = group;
        return result;
    }

    /// <summary>
    /// The channels of the source team on the target: General is the team's own, every other is
    /// created (private and shared ones keep their kind); each is remembered by its source name,
    /// its files location is set up, and the members of a private or shared channel are added
    /// with their roles.
    /// </summary>
    private void ProcessO365TeamChannelMembers(InternalO365Group o365Group)
    {
        var sourceChannels = o365Group?.Team?.Channels;
        if (sourceChannels == null || !CollectionChecks.HasItems(sourceChannels))
        {
            _logger.Debug("No channels to process for {0}", o365Group?.Name);
            return;
        }

        foreach (var sourceChannel in sourceChannels.Where(c => !string.IsNullOrEmpty(c?.DisplayName)))
        {
            try
            {
                var isGeneral = SharePointConstants.GeneralChannelName.Equals(sourceChannel.DisplayName, StringComparison.OrdinalIgnoreCase);
                var found = this._graphServiceReader.GetChannelByName(o365Group.GroupId.ToString(), sourceChannel.DisplayName);
                var target = found == null ? null : new Channel
                {
                    Id = found.Id,
                    DisplayName = found.DisplayName,
                    WebUrl = found.WebUrl,
                    MembershipType = found.MembershipType?.ToString().ToLowerInvariant()
                };
                if (target == null && !isGeneral)
                {
                    target = this._graphServiceWriter.CreateChannel(o365Group.GroupId, sourceChannel,
                        this._configurationResolver.Configuration.TeamsDirectMigration, new List<HttpStatusCode> { HttpStatusCode.Conflict });
                }

                if (target == null || string.IsNullOrEmpty(target.Id))
                {
                    _logger.Warn("Channel {0} could not be found or created in {1}", sourceChannel.DisplayName, o365Group.GroupId);
                    continue;
                }

                this._channelCacheBySource[sourceChannel.DisplayName] = target.Id;

                var membership = sourceChannel.MembershipType ?? target.MembershipType;
                var isPrivate = O365GroupConstants.PRIVATE_CHANNEL.Equals(membership, StringComparison.OrdinalIgnoreCase)
                                || O365GroupConstants.SHARED_CHANNEL.Equals(membership, StringComparison.OrdinalIgnoreCase);
                this.HandleChannelFileSystemInfoFromMigrationAttribute(o365Group.GroupId, target, target.Id, isPrivate);

                if (isPrivate && sourceChannel.ChannelMembers != null && sourceChannel.ChannelMembers.Count > 0)
                {
                    var members = sourceChannel.ChannelMembers.Where(m => m != null).Select(m => new ChannelMember
                    {
                        UserId = ResolveTargetUserId(m),
                        DisplayName = m.DisplayName,
                        Email = m.Email,
                        Roles = m.Roles ?? new List<string>()
                    }).Where(m => !string.IsNullOrEmpty(m.UserId)).ToList();
                    this.ProcessO365TeamChannelMemberAsync(o365Group, members, target);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Channel {0} of {1}: {2}", sourceChannel.DisplayName, o365Group.GroupId, ex.Message);
            }
        }
    }

    /// <summary>The target directory id of a source channel member: looked up by mail, else its own id.</summary>
    private string ResolveTargetUserId(ChannelMember member)
    {
        if (!string.IsNullOrEmpty(member.Email) && this._graphServiceReader.AllUsers != null
            && this._graphServiceReader.AllUsers.TryGetValue(member.Email, out var user))
        {
            return user.UniqueId;
        }

        return member.UserId;
    }

    /// <summary>
    /// Posts one message in the target channel that lists the chat-history files uploaded for it,
    /// each as a link, so the migrated conversation can be found from the channel.
    /// </summary>
    private void CreateChatMessageSummaryAsync(Guid groupId, string channelId, List<UploadedDocument> documents)
    {
        var uploaded = documents?.Where(d => d != null && !string.IsNullOrEmpty(d.DocumentUri)).ToList();
        if (uploaded == null || uploaded.Count == 0)
        {
            return;
        }

        var html = new StringBuilder("<p>Migrated conversation history:</p><ul>");
        foreach (var document in uploaded)
        {
            html.AppendFormat("<li><a href=\"{0}\">{1}</a></li>", WebUtility.HtmlEncode(document.DocumentUri), WebUtility.HtmlEncode(document.FileName ?? document.DocumentUri));
        }

        html.Append("</ul>");
        var message = new ChatMessage { Body = new ItemBody { ContentType = BodyType.Html, Content = html.ToString() } };
        this._graphServiceWriter.CreateChannelMessage(groupId, channelId, message);
        _logger.Debug("Summary of {0} chat files posted in channel {1} of {2}", uploaded.Count, channelId, groupId);
    }
}
