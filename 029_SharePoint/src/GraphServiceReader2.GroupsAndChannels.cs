/*
 * Reads directory and Teams data from Microsoft Graph with the application client and turns it
 * into the migration's own models: groups, rooms, user drives, channels, channel members, channel
 * files folders, group conversations and channel messages. Most public methods follow one pattern:
 * a first Graph request, usually with a retry-on-throttling option, is run through
 * TaskHelper.ExecuteSyncTask, then a Graph PageIterator follows every next page and a callback
 * adds each item to a local list. FetchUserGroupDetails and GetCachedUserOwnedObjects run their
 * work inside MutexLocker.LockAndExecute under a name built from a string table entry plus the
 * configured domain. GetCachedUserOwnedObjects also keeps results in an InternalObjectCache
 * between calls.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.Exceptions;
using mireza.Migration.SharePoint.O365Group;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Kiota.Abstractions;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Graph.Teams.Item.Channels.Item.Messages.Delta;
using Channel = mireza.Migration.Core.Channel;
using Message = mireza.Migration.SharePoint.Common.Models.ChannelMessage.Message;
using Group = Microsoft.Graph.Models.Group;
using UserType = mireza.Migration.Core.UserType;

internal sealed partial class GraphServiceReader2 : GraphClientBase, IGraphServiceReader
{
    /// <summary>
    /// Addes the group to dictionary.
    /// </summary>
    /// <param name="graphGroup">The graph group.</param>
    /// <param name="dic">The dic.</param>
    private static void AddGroupDetails(Group graphGroup, IDictionary<string, UserGroupDetailed> dic)
    {
        // The dictionary key is the group's mail when it is non-empty, otherwise its display name,
        // and an empty string when both are missing. With the case-insensitive dictionary built in
        // FetchUserGroupDetails, keys differing only in case count as the same group.
        var key = !string.IsNullOrEmpty(graphGroup.Mail) ? graphGroup.Mail : graphGroup.DisplayName ?? string.Empty;

        // When two groups share a key, the first one seen is kept and later ones are dropped
        // without notice.
        if (dic.ContainsKey(key))
        {
            return;
        }

        // Groups that have any GroupTypes entry, such as unified groups, stay "group". Only groups
        // without GroupTypes are split by their flags: security-only becomes "security",
        // mail-enabled plus security becomes "exchange", and mail-enabled without security stays
        // "group".
        var scope = "group";

        if (graphGroup.GroupTypes == null || !CollectionChecks.HasItems(graphGroup.GroupTypes))
        {
            if (graphGroup.MailEnabled != true && graphGroup.SecurityEnabled == true)
            {
                scope = "security";
            }
            else if (graphGroup.MailEnabled == true && graphGroup.SecurityEnabled == true)
            {
                scope = "exchange";
            }
        }

        var dirObject = new UserGroupDetailed
        {
            DisplayName = graphGroup.DisplayName,
            UniqueId = graphGroup.Id,
            Scope = scope,
            Email = graphGroup.Mail ?? string.Empty,
            InternalId = (graphGroup.Mail ?? graphGroup.DisplayName) + "," + scope,
            Description = graphGroup.Description ?? string.Empty,
            ProxyAddresses = graphGroup.ProxyAddresses != null ? new HashSet<string>(graphGroup.ProxyAddresses.Select(add => Regex.Replace(add, "^\\S+:", string.Empty, RegexOptions.IgnoreCase)), StringComparer.OrdinalIgnoreCase) : []
        };

        dic.Add(key, dirObject);
    }

    /// <summary>
    /// Gets the letters and digits.
    /// </summary>
    /// <returns></returns>
    private static List<string> GetAlphanumericTokens()
    {
        // Builds a fixed list of 39 strings: the three literals below, then the digits "0" to "9",
        // then the lowercase letters "a" to "z".
        List<string> letterList =
        [
            "\u007f",
            "!",
            "\"",
        ];


        int times = 0;
        while (times <= 9)
        {
            letterList.Add(string.Format("{0}", times));
            ++times;
        }

        // Character codes 97 through 122 are the ASCII letters 'a' through 'z'; the bound 123 is
        // exclusive.
        for (int i = 97; i < 123; ++i)
        {
            letterList.Add(string.Format("{0}", (char)i));
        }

        return letterList;
    }

    /// <summary>
    /// Tests for a mailbox by asking Graph for at most one of the user's mail folders. Any
    /// successful reply returns true and any exception returns false. The userId argument is only
    /// written to the log.
    /// </summary>
    public bool HasUserGotMailBoxEnabled(string userPrincipleName, string userId)
    {
        var userEmail = userPrincipleName;
        ThrowIf.Argument.IsEmpty(userEmail, "userPrincipleName");

        try
        {
            TaskHelper.ExecuteSyncTask(() => GetApplicationClient().Users[userEmail].MailFolders.GetAsync((arg) =>
            {
                arg.Options = [CreateRetryOption(StringTable.GetString(-1728277504), 10, null, null)];
                arg.QueryParameters.Top = 1;
            }));
            return true;
        }
        catch (Exception ex)
        {
            // Graph errors are logged at trace level with their code and message. Any other
            // exception is logged as a warning that the user has no mailbox.
            if (ex is ODataError oDataError)
            {
                logger.Trace("Trace-Exception in HasUserGotMailBoxEnabled: UPN = {0}, GraphUserId = {1}, Error Code = {2}, Msg = {3}",
                    userEmail, userId, oDataError.Error.Code, oDataError.Error.Message);
            }
            else
            {
                logger.Warn("UPN = {0}, GraphUserId = {1} - does not have mailbox sub-system enabled.", userEmail, userId);
            }

            return false;
        }
    }

    /// <summary>
    /// Rooms this instance.
    /// </summary>
    /// <returns></returns>
    public List<Room> GetRooms()
    {
        List<Room> rooms = [];

        var results = TaskHelper.ExecuteSyncTask(
            () => GetApplicationClient().Places.GraphRoom.GetAsync(
                requestConfiguration: requestConfiguration =>
                {
                    requestConfiguration.Options = [
                        new UseHttpRetryForStatusTooManyRequestsOption(policyType: RetryPolicyType.Handler500)
                    ];
                },
                cancellationToken: CancellationToken.None));

        var pageIterator = PageIterator<Room, RoomCollectionResponse>.CreatePageIterator(GetApplicationClient(), results,
            item =>
            {
                logger.Trace(() => $"Item Name = {item.DisplayName}");
                rooms.Add(item);
                return true;
            });
        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return rooms;
    }

    /// <summary>
    /// Returns the web URL of the user's OneDrive. With trim set, the last path segment is cut off,
    /// so ".../personal/name/Documents" becomes ".../personal/name".
    /// </summary>
    public string GetUserDrive(string userEmail, bool trim = true)

    {
        ThrowIf.Argument.IsEmpty(userEmail, "AD USER PRINCIPLE NAME");

        string result;

        try
        {
            var drive = TaskHelper.ExecuteSyncTask(
                () => GetApplicationClient().Users[userEmail].Drive.GetAsync(
                    requestConfiguration: requestConfiguration =>
                    {
                        requestConfiguration.Options = [
                            new UseHttpRetryForStatusTooManyRequestsOption(policyType: RetryPolicyType.Handler500)
                        ];
                    },
                    cancellationToken: CancellationToken.None));

            result = drive?.WebUrl;
            // A drive with no web URL counts as a failure and is thrown as an exception.
            if (string.IsNullOrEmpty(result))
            {
                throw new MicrosoftGroupTeamException(
                    @"Site url not found. for user drive with email = : " + userEmail);
            }
        }
        catch (Exception ex)
        {
            // Every failure, including the missing-URL exception just above and any Graph error,
            // is rethrown as OneDriveImporterException. Only the original message is passed on.
            throw new OneDriveImporterException(ex.Message);
        }

        if (!trim)
        {
            return result;
        }

        // With no '/' in the URL, the value is returned whole.
        var lastIndexOf = result.LastIndexOf('/');

        if (lastIndexOf != -1)
        {
            result = result.Substring(0, lastIndexOf);
        }

        return result;
    }

    /// <summary>
    /// Maps a Graph group to InternalO365Group. The mail address fills Email and Id, and its name
    /// part becomes ImportId.
    /// </summary>
    private static InternalO365Group MapToInternalGroup(Group @group)
    {
        ThrowIf.Argument.IsNull(@group, "group");

        UserType importUserType;
        // The same user type, team or unified group, is set for both export and import, based on
        // what the helper finds in the group's additional data.
        if (O365GroupHelper.IsMicrosoftTeam(@group.AdditionalData))
        {
            importUserType = UserType.MicrosoftTeam;
        }
        else
        {
            importUserType = UserType.UnifiedGroup;
        }

        // The match is exact and case-sensitive. Only the value "Private" gives Private; any other
        // visibility, or null, gives Public.
        var groupEmailPermission =
            @group.Visibility == "Private"
                ? GroupPermissionLevel.Private
                : GroupPermissionLevel.Public;

        var msGraphO365GroupInternal = new InternalO365Group
        {
            Name = @group.DisplayName,
            Description = @group.Description,
            Email = @group.Mail,
            Id = @group.Mail,
            ImportId = StringUtil.GetEmailNamePart(@group.Mail),
            ExportUserType = importUserType,
            ImportUserType = importUserType,
            EmailPermission = groupEmailPermission,
            GroupId = O365GroupHelper.ValidateGroupId(@group.Id),
            Visibility = @group.Visibility,
            // (the group's CreatedDateTime has no property in InternalO365Group and nothing reads it)
        };

        return msGraphO365GroupInternal;
    }


    /// <summary>
    /// Turns one page of directory objects into member records for a group. Only User objects are
    /// kept, and groups, devices and other kinds are skipped. Each member is identified by its user
    /// principal name.
    /// </summary>
    private List<InternalSystemGroupMember> ExtractUserMembers(List<DirectoryObject> membersCollectionPage, Guid groupId, string memberType)
    {
        ThrowIf.Argument.IsEmpty(groupId, "TeamId");
        ThrowIf.Argument.IsEmpty(memberType, "memberType");
        ThrowIf.Argument.IsNull(membersCollectionPage, "membersCollectionPage");


        var membersCollection = new List<InternalSystemGroupMember>();

        foreach (var member in membersCollectionPage)
        {
            if (member is not User user)
            {
                continue;
            }

            membersCollection.Add(new InternalSystemGroupMember
            {
                GroupId = groupId.ToString(),
                MemberType = memberType,
                MemberId = user.UserPrincipalName
            });
        }

        return membersCollection;
    }

    /// <summary>
    /// Loads every directory group into a case-insensitive dictionary keyed as AddGroupDetails
    /// decides. The optional delegate gets the running count with false each time the iterator asks
    /// for another page, then once more with the final count and true after the last page.
    /// </summary>
    private IDictionary<string, UserGroupDetailed> FetchUserGroupDetails(Action<int, bool> recordsReceivedDelegate)
    {
        IDictionary<string, UserGroupDetailed> groups = null;
        MutexLocker.LockAndExecute(() =>
        {
            // The dictionary is created inside the locked action, and that result is what the
            // method returns.
            groups = new Dictionary<string, UserGroupDetailed>(StringComparer.OrdinalIgnoreCase);
            logger.Trace(() => "get all groups list");

            var groupsCollection = TaskHelper.ExecuteSyncTask(
                () => GetApplicationClient().Groups.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.Options = [
                        new UseHttpRetryForStatusTooManyRequestsOption(policyType: RetryPolicyType.Handler500)
                    ];
                }, CancellationToken.None));

            var totalRecords = 0;
            var pageIterator = PageIterator<Group, GroupCollectionResponse>.CreatePageIterator(GetApplicationClient(), groupsCollection,
                item =>
                {
                    logger.Debug(() => $"Item Name = {item.DisplayName}");
                    AddGroupDetails(item, groups);
                    ++totalRecords;

                    return true;
                },
                request =>
                {
                    // This configurator runs on each next-page request. Progress is reported only
                    // when the request has a URI; otherwise the request headers are logged
                    // instead.
                    if (request.URI == null)
                    {
                        logger.Warn(
                            () =>
                                $"Looks like request.URI is null. Headers = [{string.Join(";", request.Headers.Values.Select(p => $"{p} : " + string.Join(";", p)))}]");
                    }
                    else
                    {
                        // The count sent here covers items from pages already processed. For
                        // example, with 100 groups per page, the delegate gets (100, false) before
                        // page two and (200, false) before page three.
                        recordsReceivedDelegate?.Invoke(totalRecords, false);
                    }

                    return request;
                });
            TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync(CancellationToken.None));
            recordsReceivedDelegate?.Invoke(totalRecords, true);

            logger.Trace(() => $"Total records: {totalRecords}");
        }, StringTable.GetString(-1728281728) + configurationResolver.Domain);

        return groups;
    }

    /// <summary>
    /// Returns the ids from GetMemberGroupIds for one user, caching them as JSON so later calls
    /// with the same direction and user id read the cache instead of calling Graph.
    /// </summary>
    public List<string> GetCachedUserOwnedObjects(string userId, Direction direction)
    {
        var userIdParam1 = userId;
        ThrowIf.Argument.IsEmpty(userIdParam1, "userId");

        logger.Debug("UsersCollection BEFORE LOCK");
        List<string> result = [];

        MutexLocker.LockAndExecute(() =>
        {
            var configuration = new InternalObjectCache(configurationResolver.Configuration);
            configuration.UserId = configurationResolver.AdminUserName;
            // The cache entry is keyed by the admin user name, the direction and the user id passed
            // in, so each user id keeps its own cached list.
            configuration.Id = string.Format("{0}_{1}_{2}", "getOwnedObjectsList", direction, userIdParam1);
            var cachedOwnedObject = configuration;
            cachedOwnedObject.Load("getOwnedObjectsList");

            // An empty cached value means nothing is stored yet, so the data is fetched live.
            if (string.IsNullOrEmpty(cachedOwnedObject.Value))
            {
                logger.Debug("SYNC process");
                // no cache
                result = GetMemberGroupIds(userIdParam1);

                // Only a non-empty result is saved. An empty result leaves the cache empty, so the
                // next call fetches again.
                if (result != null && result.Count > 0)
                {
                    logger.Debug("Results from GraphApi RetrieveOwnedObjectsFromUsers: resultsUsersArray Count = {0}", result.Count);

                    cachedOwnedObject.Value =
                        System.Text.Json.JsonSerializer.Serialize(result, jsonOptions);

                    cachedOwnedObject.Save();
                }
                else
                {
                    logger.Debug("RetrieveOwnedObjectsFromUsers result = 0");
                }
            }
            else
            {
                // A stored JSON null would deserialize to a null list. The log line below handles
                // that by reporting a count of 0.
                result = System.Text.Json.JsonSerializer.Deserialize<List<string>>(cachedOwnedObject.Value, jsonOptions);
            }

            logger.Debug("owner groups from CACHE: resultsUsersArray Count = {0}", result?.Count ?? 0);
        }, StringTable.GetString(-1728281760) + configurationResolver.Domain);

        return result;
    }

    /// <summary>
    /// Returns all channels of a team, across every page, each mapped to the migration's Channel
    /// model through FromGraph.
    /// </summary>
    public List<Channel> GetChannels(Guid teamId)
    {
        var teamIdValue = teamId;
        ThrowIf.Argument.IsEmpty(teamIdValue, "TeamId");

        List<Channel> resultChannelCollectionPages = [];

        var result = TaskHelper.ExecuteSyncTask(
            () => GetApplicationClient().Teams[teamIdValue.ToString()].Channels.GetAsync(
                requestConfiguration: requestConfiguration =>
                {
                    requestConfiguration.Options = [
                        new UseHttpRetryForStatusTooManyRequestsOption(policyType: RetryPolicyType.Handler500)
                    ];
                },
                cancellationToken: CancellationToken.None));

        var pageIterator = PageIterator<Microsoft.Graph.Models.Channel, ChannelCollectionResponse>.CreatePageIterator(GetApplicationClient(), result,
            item =>
            {
                logger.Debug(() => $"Item Name = {item.DisplayName}");
                resultChannelCollectionPages.Add(FromGraph<Channel>(item));
                return true;
            });
        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return resultChannelCollectionPages;
    }

    /// <summary>
    /// Returns the members of one channel. Only Azure AD user members and Microsoft-account user
    /// members are converted; any other conversation member type is skipped without notice.
    /// </summary>
    public List<ChannelMember> GetChannelMembers(Guid teamId, string channelId)
    {
        var teamIdValue = teamId;
        ThrowIf.Argument.IsEmpty(teamIdValue, "TeamId");
        ThrowIf.Argument.IsEmpty(channelId, "ChannelId");

        List<ChannelMember> resultPages = [];

        var result = TaskHelper.ExecuteSyncTask(
            () => GetApplicationClient().Teams[teamIdValue.ToString()].Channels[channelId].Members.GetAsync(
                requestConfiguration: requestConfiguration =>
                {
                    requestConfiguration.Options = [
                        new UseHttpRetryForStatusTooManyRequestsOption(policyType: RetryPolicyType.Handler500)
                    ];
                },
                cancellationToken: CancellationToken.None));

        var pageIterator = PageIterator<ConversationMember, ConversationMemberCollectionResponse>.CreatePageIterator(GetApplicationClient(), result,
            item =>
            {
                switch (item)
                {
                    case AadUserConversationMember aadUser:
                        logger.Debug(() => $"UserName = {aadUser.UserId}");
                        resultPages.Add(ToChannelMember(aadUser));
                        break;
                    case MicrosoftAccountUserConversationMember accountMember:
                        // Members signed in with a Microsoft account (guests) carry a user id but no mail.
                        logger.Debug(() => $"Guest UserName = {accountMember.UserId}");
                        resultPages.Add(ToChannelMember(accountMember));
                        break;
                }

                return true;
            });
        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return resultPages;
    }

    /// <summary>
    /// Returns the drive item for the channel's files folder, which locates where the channel's
    /// files are stored.
    /// </summary>
    public DriveItem GetChannelFileSystemInfo(Guid teamId, string channelId)
    {
        var teamIdValue = teamId;
        ThrowIf.Argument.IsEmpty(teamIdValue, "TeamId");
        ThrowIf.Argument.IsEmpty(channelId, "ChannelId");

        var channelFsInfo =
            TaskHelper.ExecuteSyncTask(() => GetApplicationClient().Teams[teamIdValue.ToString()].Channels[channelId]
                .FilesFolder.GetAsync(
                    requestConfiguration: requestConfiguration =>
                    {
                        requestConfiguration.Options = [
                            new UseHttpRetryForStatusTooManyRequestsOption(policyType: RetryPolicyType.Handler500)
                        ];
                    },
                    cancellationToken: CancellationToken.None));

        return channelFsInfo;
    }

    /// <summary>
    /// Fetches the group's document library drive in a single request. Unlike the other calls here,
    /// no retry option is set on it.
    /// </summary>
    public Drive GetGroupDrive(Guid groupId, List<HttpStatusCode> retryOnStatusCodes)
    {
        var groupIdArgument = groupId;
        ThrowIf.Argument.IsEmpty(groupIdArgument, "TeamId");

        var groupDrive =
            TaskHelper.ExecuteSyncTask(
                () => GetApplicationClient().Groups[groupIdArgument.ToString()].Drive.GetAsync(cancellationToken:
                    CancellationToken.None));

        return groupDrive;
    }

    /// <summary>
    /// Returns every conversation of a group, following all pages. The items are returned as Graph
    /// objects without mapping.
    /// </summary>
    public List<Conversation> GetGroupConversations(Guid groupId, int deltaSkipToken = 0, List<HttpStatusCode> retryOnStatusCodes = null)
    {
        var groupIdArgument = groupId;
        ThrowIf.Argument.IsEmpty(groupIdArgument, "TeamId");

        List<Conversation> resultConversationCollectionPages = [];

        var result = TaskHelper.ExecuteSyncTask(
            () => GetApplicationClient().Groups[groupIdArgument.ToString()].Conversations.GetAsync(
                requestConfiguration: requestConfiguration =>
                {
                    requestConfiguration.Options = [
                        new UseHttpRetryForStatusTooManyRequestsOption(policyType: RetryPolicyType.Handler500)
                    ];
                },
                cancellationToken: CancellationToken.None));

        var pageIterator =
            PageIterator<Conversation, ConversationCollectionResponse>.CreatePageIterator(GetApplicationClient(), result,
                itemConversation =>
                {
                    resultConversationCollectionPages.Add(itemConversation);
                    return true;
                });
        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return resultConversationCollectionPages;
    }

    /// <summary>
    /// Without a delta link, reads the channel's messages with their replies expanded, 50 per page.
    /// With a delta link, that URL is requested as it is and its pages are followed. The result is
    /// sorted by creation time.
    /// </summary>
    public List<Message> GetChannelMessages(Guid teamId, string channelId, List<HttpStatusCode> retryOnStatusCodes, string deltaLink = null)
    {
        var teamIdValue = teamId;
        ThrowIf.Argument.IsEmpty(teamIdValue, "TeamId");
        ThrowIf.Argument.IsEmpty(channelId, "ChannelId");

        var resultChatMessageCollectionPage = new List<Message>();

        ChatMessageCollectionResponse result = string.IsNullOrEmpty(deltaLink)
            ? TaskHelper.ExecuteSyncTask(
                () => GetApplicationClient().Teams[teamIdValue.ToString()].Channels[channelId].Messages.GetAsync(
                    requestConfiguration: requestConfiguration =>
                    {
                        requestConfiguration.Options = [
                            new UseHttpRetryForStatusTooManyRequestsOption(policyType: RetryPolicyType.Handler500)
                        ];

                        requestConfiguration.QueryParameters.Expand = ["replies"];
                        requestConfiguration.QueryParameters.Top = 50;
                        requestConfiguration.QueryParameters.Filter = "structuredbody";
                    },
                    cancellationToken: CancellationToken.None))
            : TaskHelper.ExecuteSyncTask(
                () => GetApplicationClient().Teams[teamIdValue.ToString()].Channels[channelId].Messages.WithUrl(deltaLink)
                    .GetAsync(cancellationToken: CancellationToken.None));

        var pageIterator = PageIterator<ChatMessage, ChatMessageCollectionResponse>.CreatePageIterator(GetApplicationClient(), result,
            itemChatMessage =>
            {
                logger.Trace(() => $"ChatMessage Descr = {itemChatMessage.Subject}");
                resultChatMessageCollectionPage.Add(FromGraph<Message>(itemChatMessage));
                return true;
            });
        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        // A first read (no delta link) that finds no messages falls back to the delta endpoint. A
        // call that was given a delta link never falls back.
        if (string.IsNullOrEmpty(deltaLink) && !CollectionChecks.HasItems(resultChatMessageCollectionPage))
        {
            resultChatMessageCollectionPage.AddRange(GetDeltaChannelMessages(teamId, channelId));
        }

        // The sort is ascending and stable. Messages with a null creation time sort before all
        // dated ones.
        return resultChatMessageCollectionPage.OrderBy(m => m.CreatedDateTime).ToList();
    }

    /// <summary>
    /// Reads the channel's messages through the delta function with replies expanded, 50 per page,
    /// following every page. Unlike the other calls here, no retry option is set on it.
    /// </summary>
    private List<Message> GetDeltaChannelMessages(Guid teamId, string channelId)
    {
        var teamIdValue = teamId;
        ThrowIf.Argument.IsEmpty(teamIdValue, "TeamId");
        ThrowIf.Argument.IsEmpty(channelId, "ChannelId");

        var resultChatMessageCollectionPage = new List<Message>();

        var result = TaskHelper.ExecuteSyncTask(
            () => GetApplicationClient().Teams[teamIdValue.ToString()].Channels[channelId].Messages.Delta.GetAsDeltaGetResponseAsync(
                requestConfiguration: requestConfiguration =>
                {
                    // QueryParameters is created first when it is null, so the Expand and Top
                    // assignments below cannot fail.
                    if (requestConfiguration.QueryParameters == null)
                    {
                        requestConfiguration.QueryParameters = new DeltaRequestBuilder.DeltaRequestBuilderGetQueryParameters();
                    }

                    requestConfiguration.QueryParameters.Expand = new[] { "replies" };
                    requestConfiguration.QueryParameters.Top = 50;

                },
                cancellationToken: CancellationToken.None));

        // The iterator follows next links until the last page. The delta link returned at the end
        // is not kept or returned.
        var pageIterator = PageIterator<ChatMessage, DeltaGetResponse>.CreatePageIterator(GetApplicationClient(), result,
            itemChatMessage =>
            {
                logger.Trace(() => $"ChatMessage Descr = {itemChatMessage.Subject}");
                resultChatMessageCollectionPage.Add(FromGraph<Message>(itemChatMessage));
                return true;
            });
        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return resultChatMessageCollectionPage;
    }
}
