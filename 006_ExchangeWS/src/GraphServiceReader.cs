/*
 * Reads Office 365 groups, their members and owners, Teams, channels, channel messages, the
 * group's SharePoint site and lists, tenant users, owned objects and audit entries through
 * Microsoft Graph, and turns groups and members into the migration's internal types. Most reads
 * build an SDK request inside a lambda handed to ExecuteWithRetry with the app token, then follow
 * NextPageRequest until it is null, adding each page to one list. A few reads instead pass a
 * relative REST path and a token key to the other ExecuteWithRetry overload. The tenant user map
 * and each user's owned-object set are loaded from an InternalO365GroupCache under a named mutex.
 * They are filled from Graph only when the cached collection is empty, then saved back. Users
 * stays null until InitiateUsersCache has run.
 */
using System;
using System.Linq;
using mireza.Migration.ExchangeWS.O365Group;

/// <summary>
/// Reads groups, teams, members, owners, channels, channel messages and team-site lists through the
/// directory service. The tenant's user map and each user's owned-object set live in caches that
/// are guarded per domain.
/// </summary>
internal sealed class GraphServiceReader : GraphServiceBase, global::mireza.Migration.ExchangeWS.O365Group.IGraphServiceReader
{
    /// <summary>
    /// Map from user principal name to directory object id. InitiateUsersCache fills it and Users
    /// exposes it.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> users;

    /// <summary>
    /// GUID from the last InitiateUsersCache call, the same value used there to look up migration
    /// statistics.
    /// </summary>
    private string userGuid;

    private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(GraphServiceReader).FullName);

    /// <summary>
    /// Both arguments go straight to GraphServiceBase; this constructor adds no state of its own.
    /// </summary>
    public GraphServiceReader(mireza.Migration.Core.Configuration configuration, GraphServiceInitArgs  initgraphargs) : base(configuration, initgraphargs)
    {
    }


    /// <summary>
    /// Loads the user map while the user's statistics show a loading status. The earlier status is
    /// written back in the finally block, so it comes back even if loading throws. When no
    /// statistics exist for the GUID, the load runs with no status updates.
    /// </summary>
    public void InitiateUsersCache(string userGUID)
    {
        this.userGuid = userGUID;
        var statistics = mireza.Migration.Core.StatisticsManager.GetUserStatistics(MigrationConfig, userGUID);

        string oldStatus = null;
        if (statistics != null)
        {
            oldStatus = statistics.Status;
            statistics.UpdateStatus("Loading System Groups cache...", mireza.Migration.Core.MigrationState.Running);
        }

        try
        {
            // The map comes from the domain cache, so once a nonempty map has been saved, later
            // calls read it back instead of listing every user from Graph again.
            this.users = GetInternalGroupUsersDictionary();
        }
        finally
        {
            if (statistics != null)
                statistics.UpdateStatus(oldStatus, mireza.Migration.Core.MigrationState.Running);
        }
    }

    public System.Collections.Generic.Dictionary<string, string> Users
    {
        get
        {
            return users;
        }
    }

    /// <summary>
    /// Resolves the group's root SharePoint site and returns its web URL. A missing site or an
    /// empty WebUrl raises an exception rather than returning null.
    /// </summary>
    public string GetO365GroupSharePointUrl(System.Guid o365groupId)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(o365groupId, nameof(o365groupId));

        var site = ExecuteWithRetry<Microsoft.Graph.Site>(
            () => new GraphServiceClient<Microsoft.Graph.Site>(AppTokenKey)
            {
                Execute = new GraphServiceClientBase.BuildClient().GetServiceClient()
                .Groups[o365groupId.ToString()]
                .Sites["root"]
                .Request()
                .GetAsync()
            }, "[GetO365GroupSharePointUrl]");

        if (string.IsNullOrEmpty(site?.WebUrl))
            throw new System.Exception($"Failed to get a SharePoint Team site URL for O365 Group {o365groupId}."); // Throw on no SharePoint site

        return site.WebUrl;
    }

    public System.Collections.Generic.List<Microsoft.Graph.List> GetO365GroupSharePointLists(System.Guid o365groupId)
    {
        System.Guid o365groupID = o365groupId;
        mireza.Common.ThrowIf.Argument.IsEmpty(o365groupID, nameof(o365groupID));
        var returnList = new System.Collections.Generic.List<Microsoft.Graph.List>();

        // The first page is requested with Top(PageSize). Each later page comes from the previous
        // page's NextPageRequest, so the loop ends only when the service stops returning a next
        // request.
        Microsoft.Graph.ISiteListsCollectionPage lists = ExecuteWithRetry<Microsoft.Graph.ISiteListsCollectionPage>(
            () => new GraphServiceClient<Microsoft.Graph.ISiteListsCollectionPage>(AppTokenKey)
            {
                Execute = new GraphServiceClientBase.BuildClient().GetServiceClient()
                .Groups[o365groupID.ToString()]
                .Sites["root"]
                .Lists
                .Request()
                .Top(PageSize)
                .GetAsync()
            }, "[GetO365GroupSharePointLists]");

        if (lists != null)
            returnList.AddRange(lists.CurrentPage);

        while (lists != null && lists.NextPageRequest != null)
        {
            // The lambda captures the variable lists, not its value. When it runs it reads
            // NextPageRequest from the page the variable currently holds, which is still the
            // previous page until this assignment finishes.
            lists = ExecuteWithRetry<Microsoft.Graph.ISiteListsCollectionPage>(() => new GraphServiceClient<Microsoft.Graph.ISiteListsCollectionPage>(AppTokenKey)
            {
                Execute = lists.NextPageRequest.GetAsync()
            }, "[GetO365GroupSharePointLists NextPage]");

            returnList.AddRange(lists.CurrentPage);
        }

        return returnList;
    }

    /// <summary>
    /// Returns the group's membership as raw directory objects of every kind, gathered across all
    /// pages. ConvertGroupMembers narrows them to users later.
    /// </summary>
    public System.Collections.Generic.List<Microsoft.Graph.DirectoryObject> GetAllGroupMembers(System.Guid groupid)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(groupid, nameof(groupid));

        var returnList = new System.Collections.Generic.List<Microsoft.Graph.DirectoryObject>();

        Microsoft.Graph.IGroupMembersCollectionWithReferencesPage members = ExecuteWithRetry<Microsoft.Graph.IGroupMembersCollectionWithReferencesPage>(
            () => new GraphServiceClient<Microsoft.Graph.IGroupMembersCollectionWithReferencesPage>(AppTokenKey)
            {
                Execute = new GraphServiceClientBase.BuildClient().GetServiceClient()
                .Groups[groupid.ToString()]
                .Members
                .Request()
                .Top(PageSize)
                .GetAsync()
            }, "[GetAllGroupMembers]");

        if (members != null)
            returnList.AddRange(members.CurrentPage);

        while (members != null && members.NextPageRequest != null)
        {
            // The lambda captures members and reads the previous page's NextPageRequest. A null
            // result ends the loop through the while condition and keeps what was already
            // collected.
            members = ExecuteWithRetry<Microsoft.Graph.IGroupMembersCollectionWithReferencesPage>(() => new GraphServiceClient<Microsoft.Graph.IGroupMembersCollectionWithReferencesPage>(AppTokenKey) { Execute = members.NextPageRequest.GetAsync() }, "[GetAllGroupMembers NextPage]");

            if (members != null)
                returnList.AddRange(members.CurrentPage);
        }

        return returnList;
    }

    /// <summary>
    /// Uses the same paging as GetAllGroupMembers, over the Owners relation instead of Members.
    /// </summary>
    public System.Collections.Generic.List<Microsoft.Graph.DirectoryObject> GetAllGroupOwners(System.Guid groupid)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(groupid, nameof(groupid));

        var returnList = new System.Collections.Generic.List<Microsoft.Graph.DirectoryObject>();

        Microsoft.Graph.IGroupOwnersCollectionWithReferencesPage owners = ExecuteWithRetry<Microsoft.Graph.IGroupOwnersCollectionWithReferencesPage>(
            () => new GraphServiceClient<Microsoft.Graph.IGroupOwnersCollectionWithReferencesPage>(AppTokenKey)
            {
                Execute = new GraphServiceClientBase.BuildClient().GetServiceClient()
                .Groups[groupid.ToString()]
                .Owners
                .Request()
                .Top(PageSize)
                .GetAsync()
            }, "[GetAllGroupOwners]");

        if (owners != null)
            returnList.AddRange(owners.CurrentPage);

        while (owners != null && owners.NextPageRequest != null)
        {
            owners = ExecuteWithRetry<Microsoft.Graph.IGroupOwnersCollectionWithReferencesPage>(() => new GraphServiceClient<Microsoft.Graph.IGroupOwnersCollectionWithReferencesPage>(AppTokenKey) { Execute = owners.NextPageRequest.GetAsync() }, "[GetAllGroupOwners NextPage]");

            if (owners != null)
                returnList.AddRange(owners.CurrentPage);
        }

        return returnList;
    }

    /// <summary>
    /// The team is addressed by the group's id. The result is whatever ExecuteWithRetry returns for
    /// that single request.
    /// </summary>
    public Microsoft.Graph.Team GetTeam(System.Guid groupid)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(groupid, nameof(groupid));

        return ExecuteWithRetry<Microsoft.Graph.Team>(
            () => new GraphServiceClient<Microsoft.Graph.Team>(AppTokenKey)
            {
                Execute = new GraphServiceClientBase.BuildClient().GetServiceClient()
                .Teams[groupid.ToString()]
                .Request()
                .GetAsync()
            }, "[GetTeam]");
    }

    /// <summary>
    /// Fetches every page of members, then keeps only users, each tagged with the role "Member".
    /// </summary>
    public System.Collections.Generic.List<mireza.Migration.Core.InternalSystemGroupMember> GetGroupMembers(System.Guid o365groupId)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(o365groupId, nameof(o365groupId));

        System.Collections.Generic.List<Microsoft.Graph.DirectoryObject> members = GetAllGroupMembers(o365groupId);
        return ConvertGroupMembers(members, o365groupId, "Member");
    }

    /// <summary>
    /// Makes two fully paged Graph reads, members first and then owners, and appends them in that
    /// order. A user who is both member and owner appears twice: once as "Member" and once as
    /// "Owner".
    /// </summary>
    public System.Collections.Generic.List<mireza.Migration.Core.InternalSystemGroupMember> GetGroupOwnerMembers(System.Guid o365groupId)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(o365groupId, nameof(o365groupId));

        System.Collections.Generic.List<Microsoft.Graph.DirectoryObject> members = GetAllGroupMembers(o365groupId);
        System.Collections.Generic.List<Microsoft.Graph.DirectoryObject> owners = GetAllGroupOwners(o365groupId);

        System.Collections.Generic.List<mireza.Migration.Core.InternalSystemGroupMember> retval = new System.Collections.Generic.List<mireza.Migration.Core.InternalSystemGroupMember>();

        retval.AddRange(ConvertGroupMembers(members, o365groupId, "Member"));
        retval.AddRange(ConvertGroupMembers(owners, o365groupId, "Owner"));

        return retval;
    }

    /// <summary>
    /// Same result as GetInternalGroups: every group in the tenant, unfiltered, converted to the
    /// internal type.
    /// </summary>
    public System.Collections.Generic.List<mireza.Migration.Core.InternalSystemGroup> GetGroups()
    {
        return GetInternalGroups();
    }

    public System.Collections.Generic.List<mireza.Migration.Core.InternalSystemGroupMember> GetGroupsOwners(System.Guid o365groupId)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(o365groupId, nameof(o365groupId));
        System.Collections.Generic.List<Microsoft.Graph.DirectoryObject> owners = GetAllGroupOwners(o365groupId);
        return ConvertGroupMembers(owners, o365groupId, "Owner");
    }

    /// <summary>
    /// Matches the display name exactly and returns a converted group only when there is exactly
    /// one hit. Zero hits and several hits both return null, and several hits are also logged as a
    /// warning. GetOffice365Groups runs with its default flag here, so a nonempty result with no
    /// unified group throws instead.
    /// </summary>
    public InternalO365Group GetInternalGroupByName(string groupName)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(groupName, nameof(groupName));

        var unifiedGroups = GetOffice365Groups(groupName);
        if ((unifiedGroups != null) && (unifiedGroups.Count == 1))
        {
            Microsoft.Graph.Group unifiedGroup = unifiedGroups.First();
            return ConvertToInternalO365Group(unifiedGroup);
        }
        else if ((unifiedGroups != null) && (unifiedGroups.Count > 1))
        {
            logger.Warn($"Found more then one office 365 group ({unifiedGroups.Count}) with the same alias/name {groupName}");
        }
        return null;
    }
    /// <summary>
    /// Loads every group without a filter and converts each one. Teams-enabled groups come back
    /// typed as MicrosoftTeam and all others as O365Group.
    /// </summary>
    public System.Collections.Generic.List<mireza.Migration.Core.InternalSystemGroup> GetInternalGroups()
    {
        var unifiedGroups = GetUnifiedGroups();
        var returnGroups = new System.Collections.Generic.List<mireza.Migration.Core.InternalSystemGroup>();

        foreach (var item in unifiedGroups)
        {
            returnGroups.Add(ConvertToInternalO365Group(item));
        }

        return returnGroups;
    }

    public Microsoft.Graph.Group GetUnifiedGroupById(System.Guid o365groupId)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(o365groupId, nameof(o365groupId));

        // Unlike the SDK reads in this class, this call sends a REST GET for the group path and
        // uses the user token, not the app token.
        return ExecuteWithRetry<Microsoft.Graph.Group>($"/groups/{o365groupId}", "[GetUnifiedGroupById]", UserTokenKey, null, RestSharp.Method.GET, null, null);
    }

    /// <summary>
    /// Posts the candidate group ids to the user's checkMemberGroups action and collects the
    /// returned ids across pages. Graph returns only those ids from groupIds that the user belongs
    /// to.
    /// </summary>
    public System.Collections.Generic.List<string> CheckMemberGroups(string userId, System.Collections.Generic.List<string> groupIds)
    {
        var returnObjects = new System.Collections.Generic.List<string>();
        
        Microsoft.Graph.IDirectoryObjectCheckMemberGroupsCollectionPage checkMemberGroups = ExecuteWithRetry<Microsoft.Graph.IDirectoryObjectCheckMemberGroupsCollectionPage>(
            () => new GraphServiceClient<Microsoft.Graph.IDirectoryObjectCheckMemberGroupsCollectionPage>(AppTokenKey)
            {
                Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Users[userId].CheckMemberGroups(groupIds).Request().PostAsync()
            }, "[CheckMemberGroups]" + userId + " groupIds " + string.Join(",", groupIds));

        if (checkMemberGroups != null)
            returnObjects.AddRange(checkMemberGroups.CurrentPage);

        while (checkMemberGroups != null && checkMemberGroups.NextPageRequest != null)
        {
            // Later pages are also fetched with PostAsync, matching the POST of the first request.
            // The log tag repeats the user id and the joined group ids.
            checkMemberGroups = ExecuteWithRetry<Microsoft.Graph.IDirectoryObjectCheckMemberGroupsCollectionPage>(
                () => new GraphServiceClient<Microsoft.Graph.IDirectoryObjectCheckMemberGroupsCollectionPage>(AppTokenKey)
                {
                    Execute =  checkMemberGroups.NextPageRequest.PostAsync()
                }, "[CheckMemberGroups]" + userId + " groupIds " + string.Join(",", groupIds));

            if (checkMemberGroups != null)
                returnObjects.AddRange(checkMemberGroups.CurrentPage);
        }

        return returnObjects;
    }

    /// <summary>
    /// Gathers only the ids of owned objects into a set, so an id seen on two pages is kept once.
    /// No Top is set, so pages use the service's default size.
    /// </summary>
    private System.Collections.Generic.HashSet<string> GetUserOwnedObjects(string userId)
    {
        var userOwn = new System.Collections.Generic.HashSet<string>();
        
        Microsoft.Graph.IUserOwnedObjectsCollectionWithReferencesPage uOwned = ExecuteWithRetry<Microsoft.Graph.IUserOwnedObjectsCollectionWithReferencesPage>(
            () => new GraphServiceClient<Microsoft.Graph.IUserOwnedObjectsCollectionWithReferencesPage>(AppTokenKey)
            {
                Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Users[userId].OwnedObjects.Request().GetAsync()
            }, "[User Owned Objects]" + userId);

        // A page without CurrentPage is skipped, but its NextPageRequest is still followed by the
        // loop below.
        if (uOwned != null && uOwned.CurrentPage != null)
        {
            uOwned.CurrentPage.ToList().ForEach(item => userOwn.Add(item.Id));
        }

        while (uOwned != null && uOwned.NextPageRequest != null)
        {
            uOwned = ExecuteWithRetry<Microsoft.Graph.IUserOwnedObjectsCollectionWithReferencesPage>(
                () => new GraphServiceClient<Microsoft.Graph.IUserOwnedObjectsCollectionWithReferencesPage>(AppTokenKey)
                {
                    Execute = uOwned.NextPageRequest.GetAsync()
                }, "[User Owned Objects]" + userId);

            if (uOwned != null && uOwned.CurrentPage != null)
            {
                uOwned.CurrentPage.ToList().ForEach(item => userOwn.Add(item.Id));
            }
        }

        return userOwn;
    }

    /// <summary>
    /// With a filter, only groups whose displayName equals it exactly are requested. Without one,
    /// every group in the tenant is listed, which the debug log warns can be slow.
    /// </summary>
    public System.Collections.Generic.List<Microsoft.Graph.Group> GetOffice365Groups(string filter = null, bool throwErrorWhenNoOffice365Group = true)
    {
        var unifiedgroups = new System.Collections.Generic.List<Microsoft.Graph.Group>();

        var tempquery = "";
        // Single quotes are doubled so the value stays a valid OData string literal. For example,
        // a filter of R&D's team becomes displayName eq 'R&D''s team'.
        if (!string.IsNullOrEmpty(filter))
            tempquery = "displayName eq '" + filter.Replace("'", "''") + "'";
        else
            logger.Debug("Get all Groups, it may take 15 minutes");

        Microsoft.Graph.IGraphServiceGroupsCollectionPage groups = ExecuteWithRetry<Microsoft.Graph.IGraphServiceGroupsCollectionPage>(
            () => new GraphServiceClient<Microsoft.Graph.IGraphServiceGroupsCollectionPage>(AppTokenKey)
            {
                Execute = string.IsNullOrEmpty(tempquery)
                    ? new GraphServiceClientBase.BuildClient().GetServiceClient().Groups.Request().GetAsync()
                    : new GraphServiceClientBase.BuildClient().GetServiceClient().Groups.Request().Filter(tempquery).GetAsync()
            }, "[GetOffice365Groups]" + tempquery);

        if (groups != null)
            unifiedgroups.AddRange(groups.CurrentPage);

        while (groups != null && groups.NextPageRequest != null)
        {
            groups = ExecuteWithRetry<Microsoft.Graph.IGraphServiceGroupsCollectionPage>(() => new GraphServiceClient<Microsoft.Graph.IGraphServiceGroupsCollectionPage>(AppTokenKey)
            {
                Execute = groups.NextPageRequest.GetAsync()
            }, "[GetOffice365Groups]" + tempquery + " NextPage");

            if (groups != null)
                unifiedgroups.AddRange(groups.CurrentPage);
        }

        // Throws only when the flag is set, at least one group came back, and none of them lists
        // "Unified" in GroupTypes. An empty result never throws.
        if (throwErrorWhenNoOffice365Group && unifiedgroups.Count > 0)
        {
            if (!(unifiedgroups.Any(@do => @do.GroupTypes.Contains("Unified"))))
            {
                throw new System.Exception("O365 Groups are supported only in Office 365 not in previews version = teams groups.");
            }
        }

        return unifiedgroups;
    }

    public System.Collections.Generic.List<Microsoft.Graph.Group> GetUnifiedGroups()
    {
        return GetOffice365Groups();
    }

    /// <summary>
    /// Queries directoryAudits with the app token for 'Add group' entries logged by Core Directory
    /// whose target resources include this group's id.
    /// </summary>
    public AuditLog GetGroupAuditLogs(System.Guid o365GroupId)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(o365GroupId, nameof(o365GroupId));

        return ExecuteWithRetry<AuditLog>($"/directoryAudits?$filter=loggedByService eq 'Core Directory' and activityDisplayName eq 'Add group' and targetResources/any(d:d/id eq '{o365GroupId}')", $"[Groups Created Audit] Resource: {o365GroupId}", AppTokenKey, null, RestSharp.Method.GET, null, null);
    }

    public System.Collections.Generic.List<Microsoft.Graph.User> GetUsers()
    {
         var returnUsers = new System.Collections.Generic.List<Microsoft.Graph.User>();

        // Select limits each user to six properties. Of these, UserPrincipalName and Id feed the
        // user cache, and UserPrincipalName also identifies members in ConvertGroupMembers.
        Microsoft.Graph.IGraphServiceUsersCollectionPage users = ExecuteWithRetry<Microsoft.Graph.IGraphServiceUsersCollectionPage>(
            () => new GraphServiceClient<Microsoft.Graph.IGraphServiceUsersCollectionPage>(AppTokenKey)
            {
                Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Users.Request().Select("displayName,givenName,jobTitle,mail,userPrincipalName,id").GetAsync()
            }, "[GetUsers]");

        if (users != null)
            returnUsers.AddRange(users.CurrentPage);

        while (users != null && users.NextPageRequest != null)
        {
            users = ExecuteWithRetry<Microsoft.Graph.IGraphServiceUsersCollectionPage>(
                () => new GraphServiceClient<Microsoft.Graph.IGraphServiceUsersCollectionPage>(AppTokenKey)
                {
                    Execute = users.NextPageRequest.GetAsync()
                }, "[GetUsers NextPage]");

            if (users != null)
                returnUsers.AddRange(users.CurrentPage);
        }

        return returnUsers;
    }

    /// <summary>
    /// Email and Id both take the group's Mail, and ImportId is derived from Mail through
    /// StringUtil.GetEmailNamePart. Public visibility maps to the PowerUser email permission; any
    /// other value, null included, maps to Member. Export and import user types always get the same
    /// value.
    /// </summary>
    private InternalO365Group ConvertToInternalO365Group(Microsoft.Graph.Group unifiedGroup)
    {
        mireza.Common.ThrowIf.Argument.IsNull(unifiedGroup, nameof(unifiedGroup));

        mireza.Migration.Core.UserType type = O365GroupHelper.IsMicrosoftTeam(unifiedGroup.AdditionalData) ? mireza.Migration.Core.UserType.MicrosoftTeam : mireza.Migration.Core.UserType.O365Group;
        mireza.Migration.Core.GroupPermissionLevel groupPermission = (unifiedGroup.Visibility == "public") ? mireza.Migration.Core.GroupPermissionLevel.PowerUser : mireza.Migration.Core.GroupPermissionLevel.Member;

        return new InternalO365Group()
        {
            Name = unifiedGroup.DisplayName,
            Description = unifiedGroup.Description,
            Email = unifiedGroup.Mail,
            Id = unifiedGroup.Mail,
            ImportId = mireza.Common.StringUtil.GetEmailNamePart(unifiedGroup.Mail),
            ExportUserType = type,
            ImportUserType = type,
            EmailPermission = groupPermission,
            GroupId = O365GroupHelper.ValidateGroupId(unifiedGroup.Id),
            Visibility = unifiedGroup.Visibility
        };
    }

    /// <summary>
    /// Emits only the directory objects that cast to User; groups and any other kinds are skipped.
    /// Each member is identified by UserPrincipalName, not by object id, and every entry carries
    /// the group id as a string plus the given role.
    /// </summary>
    private System.Collections.Generic.List<mireza.Migration.Core.InternalSystemGroupMember> ConvertGroupMembers(System.Collections.Generic.List<Microsoft.Graph.DirectoryObject> members, System.Guid o365groupId, string role)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(o365groupId, nameof(o365groupId));
        mireza.Common.ThrowIf.Argument.IsEmpty(role, nameof(role));
        mireza.Common.ThrowIf.Argument.IsNull(members, nameof(members));

        System.Collections.Generic.List<mireza.Migration.Core.InternalSystemGroupMember> returnMembers = new System.Collections.Generic.List<mireza.Migration.Core.InternalSystemGroupMember>();
        foreach (Microsoft.Graph.DirectoryObject member in members)
        {
            var user = member as Microsoft.Graph.User;
            if (user != null)
            {
                returnMembers.Add(new mireza.Migration.Core.InternalSystemGroupMember()
                {
                    GroupId = o365groupId.ToString(),
                    MemberType = role,
                    MemberId = user.UserPrincipalName
                });
            }
        }

        return returnMembers;
    }

    /// <summary>
    /// Runs under the mutex "Cache-" + DomainName and loads the domain's cache. Only when its Users
    /// collection exists and is empty does it list all users from Graph, build the
    /// principal-name-to-id map and save it. If Users is null, nothing is fetched, and that null is
    /// what gets returned.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> GetInternalGroupUsersDictionary()
    {
        logger.Debug("[mireza.Migration.ExchangeWS InternalO365GroupCache.GetInternalGroupUsersDictionary]");
    
        System.Collections.Generic.Dictionary<string, string> val = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        mireza.Common.MutexLocker.LockAndExecute(() =>
        {
            var localCache = new mireza.Migration.Core.InternalO365GroupCache(MigrationConfig, DomainName);
            localCache.Load();

            if ((localCache.Users != null && localCache.Users.Count == 0))
            {
                logger.Debug("Users Cache is empty");
                var allUsers = GetUsers();
                if (allUsers != null && allUsers.Count > 0)
                {
                    var notesusers = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
                    foreach (var user in allUsers)
                    {
                        // Dictionary.Add throws on a repeated key. With OrdinalIgnoreCase, two
                        // principal names that differ only in letter case count as the same key.
                        notesusers.Add(user.UserPrincipalName, user.Id);
                    }

                    logger.Debug($"Total User updated in UserCache {notesusers.Count}");
                    localCache.Users = notesusers;
                    localCache.Save();
                }
                else
                {
                    // Nothing is saved in this branch, so the next call with an empty cache
                    // queries Graph again.
                    logger.Debug("No user/users found in azure ad !");
                }
            }
            logger.Debug($"Total User in local UserCache {(localCache != null && localCache.Users != null ? localCache.Users.Count : 0)}");
            // The cache's own collection replaces the empty dictionary created above. The caller
            // therefore receives exactly what the cache holds after any refresh.
            val = localCache.Users;
        }, "Cache-" + DomainName, -1);

        return val;
    }

    /// <summary>
    /// The cache is keyed by DomainName + userId, so each user has a separate saved set. The mutex
    /// name is still "Cache-" + DomainName, the same lock name the user map uses.
    /// </summary>
    public System.Collections.Generic.HashSet<string> GetCachedUserOwnedObjects(string userId)
    {
        logger.Debug("[mireza.Migration.ExchangeWS InternalO365GroupCache.GetCachedUserOwnedObjects]");

        System.Collections.Generic.HashSet<string> val = new System.Collections.Generic.HashSet<string>();
        mireza.Common.MutexLocker.LockAndExecute(() =>
        {
            var localCache = new mireza.Migration.Core.InternalO365GroupCache(MigrationConfig, DomainName + userId);
            localCache.Load();
            // An empty set triggers a Graph fetch and a null set does not. An empty fetch result
            // is not saved, so a user who owns nothing is looked up again on every call.
            if (localCache.UserOwnedObjects != null && localCache.UserOwnedObjects.Count == 0)
            {
                logger.Debug($"UserOwnedObjects Cache is empty.");
                var userOwnedObjects = GetUserOwnedObjects(userId);
                if (userOwnedObjects != null && userOwnedObjects.Count > 0)
                {
                    logger.Debug($"Total ownedusers updated in UserOwnedObjects Cache {userOwnedObjects.Count}");
                    localCache.UserOwnedObjects = userOwnedObjects;
                    localCache.Save();
                }
                else
                {
                    logger.Debug("No owner found in UserOwnedObjects.");
                }
            }
            logger.Debug($"Total User in local UserOwnedObjects Cache {(localCache != null && localCache.UserOwnedObjects != null ? localCache.UserOwnedObjects.Count : 0)}");
            val = localCache.UserOwnedObjects;
        }, "Cache-" + DomainName, -1);

        return val;
    }

    /// <summary>
    /// Channels are read by team id, which is the group id. No Top is set, and next pages are
    /// followed until none remain.
    /// </summary>
    public System.Collections.Generic.List<Microsoft.Graph.Channel> GetChannels(System.Guid o365groupId)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(o365groupId, nameof(o365groupId));
        var returnList = new System.Collections.Generic.List<Microsoft.Graph.Channel>();

        Microsoft.Graph.ITeamChannelsCollectionPage channels = ExecuteWithRetry<Microsoft.Graph.ITeamChannelsCollectionPage>(
            () => new GraphServiceClient<Microsoft.Graph.ITeamChannelsCollectionPage>(AppTokenKey)
            {
                Execute = new GraphServiceClientBase.BuildClient().GetServiceClient().Teams[o365groupId.ToString()].Channels.Request().GetAsync()
            }, "[GetChannels]");

        if (channels != null)
            returnList.AddRange(channels.CurrentPage);

        while (channels != null && channels.NextPageRequest != null)
        {
            channels = ExecuteWithRetry<Microsoft.Graph.ITeamChannelsCollectionPage>(() => new GraphServiceClient<Microsoft.Graph.ITeamChannelsCollectionPage>(AppTokenKey)
            {
                Execute = channels.NextPageRequest.GetAsync()
            }, "[GetChannels NextPage]");

            if (channels != null)
                returnList.AddRange(channels.CurrentPage);
        }

        return returnList;
    }

    /// <summary>
    /// Reads channel messages over REST with the user token. olderMessageId, when given, is sent as
    /// the $skiptoken of the first request.
    /// </summary>
    public System.Collections.Generic.List<ChannelMessage.Message> GetChannelMessages(System.Guid o365groupId, string channelId, string olderMessageId = null)
    {
        mireza.Common.ThrowIf.Argument.IsEmpty(o365groupId, nameof(o365groupId));
        mireza.Common.ThrowIf.Argument.IsEmpty(channelId, nameof(channelId));

        // The $top value is PageSize passed through O365GroupHelper.ValidateMaxPageSizeChannels,
        // not PageSize itself.
        string url = string.Format("/teams/{0}/channels/{1}/messages?$top={2}", o365groupId, channelId, O365GroupHelper.ValidateMaxPageSizeChannels(PageSize));
        if (!string.IsNullOrEmpty(olderMessageId))
        {
            // The placeholders are numbered, so the array order (group, channel, token, size)
            // still puts the size in $top and the token in $skiptoken.
            url = string.Format("/teams/{0}/channels/{1}/messages?$top={3}&$skiptoken={2}", new object[]
            {
                o365groupId,
                channelId,
                olderMessageId,
                O365GroupHelper.ValidateMaxPageSizeChannels(PageSize)
            });
        }

        var channelMessage = ExecuteWithRetry<ChannelMessage>(url, "[ChannelMessages]", UserTokenKey, null, RestSharp.Method.GET, null, null);

        var returnList = new System.Collections.Generic.List<ChannelMessage.Message>();
        // Later pages are followed only when the first page has messages. An empty or missing
        // first page returns an empty list.
        if (channelMessage != null && channelMessage.Messages != null && channelMessage.Messages.Count > 0)
        {
            returnList.AddRange(channelMessage.Messages);

            while (!string.IsNullOrEmpty(channelMessage.OdataNextLink))
            {
                // The first 32 characters of the next link are removed, and the rest is requested
                // as the next path with the same user token.
                url = channelMessage.OdataNextLink.Remove(0, 32);
                channelMessage = ExecuteWithRetry<ChannelMessage>(url, "[ChannelMessages]", UserTokenKey, null, RestSharp.Method.GET, null, null);

                returnList.AddRange(channelMessage.Messages);
            }
        }

        // Drops deleted messages, meaning those with DeletedDateTime set, and sorts the rest
        // oldest first. For example, messages created at 10:05 and 10:00, plus a deleted one at
        // 10:02, come back as 10:00 then 10:05.
        return returnList.Where(item => !(item.DeletedDateTime.HasValue)).OrderBy(item => item.CreatedDateTime).ToList();
    }

}
