using mireza.Common;
using mireza.Migration.Core;
using Microsoft.Graph;
using NLog;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using Team = mireza.Migration.ExchangeWS.O365Group.Team;

namespace mireza.Migration.ExchangeWS.O365Group
{
  /// <summary>
  ///   Service that will be used write to
  ///   Office 365 Groups using the MS Graph API
  /// </summary>
  internal sealed class GraphServiceWriter: GraphServiceBase, IGraphServiceWriter
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="GraphServiceWriter" /> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="args">The initialization arguments.</param>
    public GraphServiceWriter(Configuration configuration, GraphServiceInitArgs args) : base(configuration, args)
    {
    }

    /// <summary>
    /// The logger
    /// </summary>
    private static readonly Logger _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType?.ToString());

    /// <summary>
    ///   Adds a member to a group.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <param name="groupGuid">The group unique identifier.</param>
    /// <param name="retryCodes">The code types to retry.</param>
    /// <exception cref="ArgumentException">Argument error</exception>
    public void AddGroupMember(string userId, Guid groupGuid, List<HttpStatusCode> retryCodes = null)
    {
      ThrowIf.Argument.IsEmpty(userId, nameof(userId));
      ThrowIf.Argument.IsEmpty(groupGuid, nameof(groupGuid));
      var user = new User {Id = userId};

      // The client and request are built inside the lambda, so each time ExecuteWithRetry runs the
      // factory a new request is sent. The User carries only Id, because adding a member reference
      // needs just the directory object id. When retryCodes is null, the retry statuses are
      // whatever ExecuteWithRetry uses by default.
      ExecuteWithRetry(() => new GraphServiceClient(UserTokenKey)
        {
          RetryStatusCodes = retryCodes,
          Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Groups[groupGuid.ToString()].Members.References
                                      .Request().AddAsync(user)
        }
      , $"Add member {userId}");
    }

    /// <summary>
    ///   Adds an owner to a group.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <param name="groupGuid">The group unique identifier.</param>
    /// <param name="retryCodes">The code types to retry.</param>
    /// <exception cref="ArgumentException">Argument error</exception>
    public void AddGroupOwner(string userId, Guid groupGuid, List<HttpStatusCode> retryCodes = null)
    {
      ThrowIf.Argument.IsEmpty(userId, nameof(userId));
      ThrowIf.Argument.IsEmpty(groupGuid, nameof(groupGuid));
      var user = new User {Id = userId};

      // Same pattern as AddGroupMember, but it adds an owner reference. Being an owner does not
      // add the user to Members, so that needs its own call.
      ExecuteWithRetry(() => new GraphServiceClient(UserTokenKey)
      {
        RetryStatusCodes = retryCodes,
        Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Groups[groupGuid.ToString()].Owners.References
                                    .Request().AddAsync(user)
      }
      , $"Add owner {userId}");
    }

    /// <summary>
    /// Removes the group member.
    /// </summary>
    /// <param name="userId">The member identifier.</param>
    /// <param name="groupGuid">The group unique identifier.</param>
    public void RemoveGroupMember(string userId, Guid groupGuid)
    {
      ThrowIf.Argument.IsEmpty(userId, nameof(userId));
      ThrowIf.Argument.IsEmpty(groupGuid, nameof(groupGuid));
      _ = new User { Id = userId };

      // This deletes only the membership reference, not the user. No RetryStatusCodes is set, so
      // the defaults apply.
      ExecuteWithRetry(() => new GraphServiceClient(UserTokenKey)
      {
        Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Groups[groupGuid.ToString()].Members[userId].Reference.Request().DeleteAsync()
      }
        , $"Remove member {userId}");
    }

    /// <summary>
    /// Removes the group Owner.
    /// </summary>
    /// <param name="userId">The Owner identifier.</param>
    /// <param name="groupGuid">The group unique identifier.</param>
    public void RemoveGroupOwner(string userId, Guid groupGuid)
    {
      ThrowIf.Argument.IsEmpty(userId, nameof(userId));
      ThrowIf.Argument.IsEmpty(groupGuid, nameof(groupGuid));
      _ = new User { Id = userId };

      ExecuteWithRetry(() => new GraphServiceClient(UserTokenKey)
      {
        Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Groups[groupGuid.ToString()].Owners[userId].Reference.Request().DeleteAsync()
      }
        , $"Remove Owner {userId}");
    }

    /// <summary>
    /// Creates the group.
    /// </summary>
    /// <param name="group">The group.</param>
    /// <exception cref="ArgumentNullException">group</exception>
    public void CreateGroup(InternalO365Group group)
    {
      ThrowIf.Argument.IsNull(group, nameof(group));

      // Unified, mail-enabled and not security-enabled together make a Microsoft 365 group.
      // MailNickname comes from the ImportId, so two groups whose ImportIds share that part get
      // the same nickname.
      var newGroup = new Group
      {
        DisplayName = group.Name,
        MailNickname = group.ImportId.GetEmailNamePart(),
        Visibility = group.Visibility,
        SecurityEnabled = false,
        MailEnabled = true,
        GroupTypes = new List<string>
        {
          "Unified"
        }
      };
      // The description is left off the request when it is null or empty, rather than sent as an
      // empty value.
      if (!string.IsNullOrEmpty(group.Description)) newGroup.Description = group.Description;

      // Group creation and the team calls use the app token. Member, owner and group updates use
      // the user token.
      var createdGroup = ExecuteWithRetry(() => new GraphServiceClient<Group>(AppTokenKey)
        {
          Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Groups.Request().AddAsync(newGroup)
      }, "Create group");

      // This writes the new id back onto the caller's group object. Guid.Parse throws
      // FormatException if the returned Id is not a GUID.
      group.GroupId = Guid.Parse(createdGroup.Id);
    }

    /// <summary>
    /// Upgrades a group to a Team.
    /// </summary>
    /// <param name="group">The group.</param>
    public Microsoft.Graph.Team CreateTeamFromGroup(Guid group)
    {
      // The copy exists so that a failed check reports the parameter name groupGraphGuid.
      var groupGraphGuid = group;

      ThrowIf.Argument.IsEmpty(groupGraphGuid, nameof(groupGraphGuid));
      // BadRequest is retried here as well, so a 400 from the upgrade call is tried again rather
      // than failing at once. The PUT sends an empty Team, so the new team is created with default
      // settings.
      return ExecuteWithRetry(() => new GraphServiceClient<Microsoft.Graph.Team>(AppTokenKey)
      {
        RetryStatusCodes = new List<HttpStatusCode> {HttpStatusCode.BadRequest},
        Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Groups[groupGraphGuid.ToString()].Team
                            .Request().PutAsync(new Microsoft.Graph.Team())
      }, $"Upgrading to team with id: {groupGraphGuid}");
    }

    /// <summary>
    /// Adds a channel to a group in Microsoft Teams.
    /// </summary>
    /// <param name="group">The group.</param>
    /// <param name="newChannel">The channel.</param>
    /// <exception cref="ArgumentNullException">newChannel</exception>
    public Channel CreateChannel(Guid group, Channel newChannel)
    {
      var groupGraphGuid = group;

      ThrowIf.Argument.IsEmpty(groupGraphGuid, nameof(groupGraphGuid));
      ThrowIf.Argument.IsNull(newChannel, nameof(newChannel));

      return ExecuteWithRetry(() => new GraphServiceClient<Channel>(AppTokenKey)
      {
        Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Teams[groupGraphGuid.ToString()].Channels
                                    .Request().AddAsync(newChannel)
      }, $"create channel {newChannel.Id} - {newChannel.DisplayName}");
    }

    /// <summary>
    /// Creates the channel message in Microsoft Teams.
    /// </summary>
    /// <param name="groupGuid">The group unique identifier.</param>
    /// <param name="channelId">The channel identifier.</param>
    /// <param name="message">The message.</param>
    /// <exception cref="ArgumentNullException">message</exception>
    public ArchiveChannelMessage.Message CreateChannelMessage(Guid groupGuid, string channelId, ArchiveChannelMessage.Message message)
    {
      ThrowIf.Argument.IsEmpty(groupGuid, nameof(groupGuid));
      ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));
      ThrowIf.Argument.IsNull(message, nameof(message));

      // Success is HTTP 201 Created; other statuses go through the retry handling. The posted
      // message carries the user token, so it is written as that user.
      return ExecuteWithRetry<ArchiveChannelMessage.Message>(string.Format("/teams/{0}/channels/{1}/messages", groupGuid, channelId, PageSize), "create channel message", 
        UserTokenKey, message, Method.POST, new List<HttpStatusCode> {HttpStatusCode.Created}, null);
    }

    /// <summary>
    /// Updates the Microsoft Team of the group.
    /// </summary>
    /// <param name="groupGuid">The group unique identifier.</param>
    /// <param name="team">The team.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentException">The Guid is not initialized.;groupGuid</exception>
    /// <exception cref="ArgumentNullException">team</exception>
    public Microsoft.Graph.Team UpdateTeam(Guid groupGuid, Microsoft.Graph.Team team)
    {
      ThrowIf.Argument.IsEmpty(groupGuid, nameof(groupGuid));
      ThrowIf.Argument.IsNull(team, nameof(team));

      return ExecuteWithRetry(() => new GraphServiceClient<Microsoft.Graph.Team>(AppTokenKey)
      {
        Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Teams[groupGuid.ToString()]
                                    .Request().UpdateAsync(team)
      }, $"Updating team with id: {groupGuid}");
    }

    /// <summary>
    /// Updates the group.
    /// </summary>
    /// <param name="groupGuid">The group unique identifier.</param>
    /// <param name="group">The group.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentException">The Guid is not initialized.;groupGuid</exception>
    /// <exception cref="ArgumentNullException">group</exception>
    public Microsoft.Graph.Group UpdateGroup(Guid groupGuid, Microsoft.Graph.Group group)
    {
      ThrowIf.Argument.IsEmpty(groupGuid, nameof(groupGuid));
      ThrowIf.Argument.IsNull(group, nameof(group));

      return ExecuteWithRetry(() => new GraphServiceClient<Microsoft.Graph.Group>(UserTokenKey)
      {
        Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Groups[groupGuid.ToString()]
                                    .Request().UpdateAsync(group)
      }, $"Updating group with id: {groupGuid}");
    }

    /// <summary>
    /// Creates a Microsoft Team.
    /// </summary>
    /// <param name="team">The team.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException">team</exception>
    public mireza.Migration.ExchangeWS.O365Group.Team CreateTeam(Team team)
    {
      ThrowIf.Argument.IsNull(team, nameof(team));

      // Team creation counts HTTP 202 Accepted as success, not 201. A 202 means the service
      // accepted the request, so the team may not be fully provisioned when this returns.
      return ExecuteWithRetry<Team>("/teams",
        "Create Team",
        AppTokenKey, team, Method.POST, new List<HttpStatusCode>() { HttpStatusCode.Accepted }, null);
    }
  }
}
