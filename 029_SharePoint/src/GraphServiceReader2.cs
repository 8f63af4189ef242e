/*
 * Reads Microsoft Graph data for a migration: group SharePoint sites, lists and drives, group
 * members and owners, teams, groups found by e-mail, and users. Every asynchronous SDK call is run
 * synchronously through TaskHelper.ExecuteSyncTask. Collection reads fetch the first page from
 * Client and hand it to a PageIterator, which uses the application client for any further pages
 * and adds each item to a local list. The user cache in allUsers is filled by
 * InitialiseUsersCache; the parallel loaders let several workers share one dictionary and
 * serialise every insert by locking it. Group searches by e-mail keep only Unified groups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.Common.Models;
using mireza.Migration.SharePoint.O365Group;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using NLog;
using Team = Microsoft.Graph.Models.Team;

internal sealed partial class GraphServiceReader2 : GraphClientBase, IGraphServiceReader
{
    /// <summary>
    /// User cache exposed through AllUsers; it stays null until InitialiseUsersCache completes, and
    /// a failed load leaves the previous value in place.
    /// </summary>
    private IDictionary<string, UserGroupDetailed> allUsers;

    private IDictionary<string, UserGroupDetailed> allGroups;

    private readonly Dictionary<string, TeamsPrivateChatDetails> chatDetailsCache =
        new Dictionary<string, TeamsPrivateChatDetails>();

    private readonly HashSet<string> failedChatIds = new HashSet<string>();

    public GraphServiceReader2(IConfigurationResolver c) : base(c)
    {
    }

    private static readonly Logger logger = LogManager.GetLogger("GraphServiceReader");

    /// <summary>
    /// Fills allUsers while the user statistics for stateFile show "Reading Users". The previous
    /// status is saved first and restored in the finally block, so it comes back even if the fetch
    /// throws. When no statistics exist for the state file, the load still runs without any status
    /// changes. cb receives progress as a count and a flag.
    /// </summary>
    public void InitialiseUsersCache(string stateFile, Action<int, bool> cb)
    {
        ThrowIf.Argument.IsEmpty(stateFile, nameof(stateFile));
        var userProgress = StatisticsManager.GetUserStatistics(configurationResolver.Configuration, stateFile);
        string previousStatus = null;
        if (userProgress != null)
        {
            previousStatus = userProgress.Status;
            userProgress.UpdateStatus("Reading Users", MigrationState.InProgress);
        }

        try
        {
            allUsers = FetchUserGroupDetails(cb);
        }
        finally
        {
            userProgress?.UpdateStatus(previousStatus, MigrationState.InProgress);
        }
    }

    public IDictionary<string, UserGroupDetailed> AllUsers
    {
        get { return allUsers; }
    }

    public IDictionary<string, UserGroupDetailed> AllGroups
    {
        get { return allGroups; }
    }

    /// <summary>
    /// Looks up the group's root site and returns its web URL. It throws
    /// MicrosoftGroupTeamException when the site comes back null or its WebUrl is empty, so callers
    /// never get an empty URL.
    /// </summary>
    public string GetO365GroupSharePointUrl(Guid unifiedGroupId)
    {
        ThrowIf.Argument.IsEmpty(unifiedGroupId, nameof(unifiedGroupId));

        var site = TaskHelper.ExecuteSyncTask(() =>
            this.Client.Groups[unifiedGroupId.ToString()].Sites["root"].GetAsync());

        if (string.IsNullOrEmpty(site?.WebUrl))
        {
            throw new MicrosoftGroupTeamException(
                $"Group with the id: {unifiedGroupId} does not have a SharePoint backend");
        }

        return site.WebUrl;
    }

    /// <summary>
    /// Gets the Lists within the Group SharePoint
    /// </summary>
    /// <param name="unifiedGroupId">The Group uniqueId</param>
    /// <returns>A list of SharePoint Lists</returns>
    public List<Microsoft.Graph.Models.List> GetO365GroupSharePointLists(Guid unifiedGroupId)
    {
        ThrowIf.Argument.IsEmpty(unifiedGroupId, nameof(unifiedGroupId));
        var results = new List<Microsoft.Graph.Models.List>();

        var listsPage = TaskHelper.ExecuteSyncTask(() =>
            this.Client.Groups[unifiedGroupId.ToString()].Sites["root"].Lists.GetAsync());

        // The first page comes from Client and later pages are fetched through
        // GetApplicationClient. The callback returns true so iteration goes on to the last page;
        // returning false would stop early.
        var pageIterator = PageIterator<Microsoft.Graph.Models.List, ListCollectionResponse>
            .CreatePageIterator(this.GetApplicationClient(), listsPage, list =>
            {
                results.Add(list);
                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return results;
    }

    /// <summary>
    /// Gets the SharePoint Site by its path on the given host
    /// </summary>
    /// <param name="sitePath">The SharePoint site path</param>
    /// <param name="hostname">The SharePoint host name</param>
    /// <returns>The SharePoint Site</returns>
    public Site GetSharePointSite(string sitePath, string hostname)
    {
        ThrowIf.Argument.IsEmpty(sitePath, nameof(sitePath));
        ThrowIf.Argument.IsEmpty(hostname, nameof(hostname));

        return TaskHelper.ExecuteSyncTask(() =>
            this.Client.Sites[$"{hostname}:/{sitePath}"].GetAsync());
    }

    /// <summary>
    /// Collects every list of the site across all pages, in the order Graph returns them.
    /// </summary>
    public List<Microsoft.Graph.Models.List> GetSiteSharePointLists(string siteId, string selectFilter = null)
    {
        ThrowIf.Argument.IsEmpty(siteId, nameof(siteId));

        var results = new List<Microsoft.Graph.Models.List>();

        var listsPage = TaskHelper.ExecuteSyncTask(() =>
            this.Client.Sites[siteId].Lists.GetAsync());

        var pageIterator = PageIterator<Microsoft.Graph.Models.List, ListCollectionResponse>
            .CreatePageIterator(this.GetApplicationClient(), listsPage, list =>
            {
                results.Add(list);
                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return results;
    }

    /// <summary>
    /// Collects every document library (drive) of the site across all pages, using the same paging
    /// pattern as the list readers.
    /// </summary>
    public List<Microsoft.Graph.Models.Drive> GetSiteSharePointDrives(string siteId, string selectFilter = null)
    {
        ThrowIf.Argument.IsEmpty(siteId, nameof(siteId));

        var results = new List<Microsoft.Graph.Models.Drive>();

        var drivesPage = TaskHelper.ExecuteSyncTask(() =>
            this.Client.Sites[siteId].Drives.GetAsync());

        var pageIterator = PageIterator<Microsoft.Graph.Models.Drive, DriveCollectionResponse>
            .CreatePageIterator(this.GetApplicationClient(), drivesPage, drive =>
            {
                results.Add(drive);
                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return results;
    }
    /// <summary>
    /// Deletes the list from the site. Graph errors surface through ExecuteSyncTask, and nothing is
    /// cached here that would need clearing afterwards.
    /// </summary>
    public void RemoveSiteSharePointList(string siteId, string listId)
    {
        ThrowIf.Argument.IsEmpty(siteId, nameof(siteId));
        ThrowIf.Argument.IsEmpty(listId, nameof(listId));

        TaskHelper.ExecuteSyncTask(() =>
            this.Client.Sites[siteId].Lists[listId].DeleteAsync());
    }

    /// <summary>
    /// Returns raw directory objects for every member of the group across all pages. These may be
    /// users or other object types; the user extraction happens later in ExtractUserMembers.
    /// </summary>
    public List<DirectoryObject> GetAllGroupMembers(Guid unifiedGroupId)
    {
        ThrowIf.Argument.IsEmpty(unifiedGroupId, nameof(unifiedGroupId));
        var results = new List<DirectoryObject>();

        var membersPage = TaskHelper.ExecuteSyncTask(() =>
            this.Client.Groups[unifiedGroupId.ToString()].Members.GetAsync());

        var pageIterator = PageIterator<DirectoryObject, DirectoryObjectCollectionResponse>
            .CreatePageIterator(this.GetApplicationClient(), membersPage, drive =>
            {
                results.Add(drive);
                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return results;
    }
    /// <summary>
    /// Same paging pattern as GetAllGroupMembers, but reads the group's Owners collection.
    /// </summary>
    public List<DirectoryObject> GetAllGroupOwners(Guid unifiedGroupId)
    {
        ThrowIf.Argument.IsEmpty(unifiedGroupId, nameof(unifiedGroupId));
        var results = new List<DirectoryObject>();

        var ownersPage = TaskHelper.ExecuteSyncTask(()=>this.Client.Groups[unifiedGroupId.ToString()].Owners.GetAsync());

        var pageIterator = PageIterator<DirectoryObject, DirectoryObjectCollectionResponse>
            .CreatePageIterator(this.GetApplicationClient(), ownersPage, drive =>
            {
                results.Add(drive);
                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return results;
    }

    /// <summary>
    /// Reads the team that shares the group's id.
    /// </summary>
    public Team GetTeam(Guid unifiedGroupId, List<HttpStatusCode> errorsToIgnore = null)
    {
        ThrowIf.Argument.IsEmpty(unifiedGroupId, nameof(unifiedGroupId));

        return TaskHelper.ExecuteSyncTask(() => this.Client.Teams[unifiedGroupId.ToString()].GetAsync());
    }

    /// <summary>
    /// Reads all members and converts them to InternalSystemGroupMember entries tagged "member".
    /// </summary>
    public List<InternalSystemGroupMember> GetGroupMembers(Guid unifiedGroupId)
    {
        ThrowIf.Argument.IsEmpty(unifiedGroupId, nameof(unifiedGroupId));

        var members = this.GetAllGroupMembers(unifiedGroupId);
        return this.ExtractUserMembers(members, unifiedGroupId, "member");
    }

    /// <summary>
    /// Owners are removed from the member list by Id, so each person appears once, with the owner
    /// role taking priority. For example, members A, B and C with owners B and D give A and C as
    /// "member" and B and D as "owner". Owners who are not members are still included.
    /// </summary>
    public List<InternalSystemGroupMember> GetGroupOwnerMembers(Guid unifiedGroupId)
    {
        ThrowIf.Argument.IsEmpty(unifiedGroupId, nameof(unifiedGroupId));

        var members = this.GetAllGroupMembers(unifiedGroupId);

        var owners = this.GetAllGroupOwners(unifiedGroupId);
        // This is a linear scan of owners for each member, so the cost grows with members times
        // owners.
        members.RemoveAll(member => owners.Any(owner => owner.Id == member.Id));

        var results = new List<InternalSystemGroupMember>();
        results.AddRange(this.ExtractUserMembers(members, unifiedGroupId, "member"));
        results.AddRange(this.ExtractUserMembers(owners, unifiedGroupId, "owner"));

        return results;
    }

    public List<InternalSystemGroup> GetGroups()
    {
        return this.GetSystemGroups();
    }

    /// <summary>
    /// Returns only the owners, converted and tagged "owner".
    /// </summary>
    public List<InternalSystemGroupMember> GetGroupsOwners(Guid unifiedGroupId)
    {
        ThrowIf.Argument.IsEmpty(unifiedGroupId, nameof(unifiedGroupId));

        var owners = this.GetAllGroupOwners(unifiedGroupId);
        return this.ExtractUserMembers(owners, unifiedGroupId, "owner");
    }

    /// <inheritdoc />
    public InternalO365Group GetInternalGroupByEmail(string email)
    {
        ThrowIf.Argument.IsEmpty(email, nameof(email));

        var result = this.GetOffice365Groups(email);

        if (result != null && result.Count == 1)
        {
            return MapToInternalGroup(result.First());
        }

        if (result != null && result.Count > 1)
        {
            logger.Warn("The e-mail {0} returned more the one result. Count: {1}. This is not allowed!", email,
                result.Count);
        }

        return null;
    }

    /// <summary>
    /// Maps every Unified group found by an unfiltered search. GetOffice365Groups throws when
    /// groups exist but none of them is Unified.
    /// </summary>
    public List<InternalSystemGroup> GetSystemGroups()
    {
        var result = new List<InternalSystemGroup>();

        foreach (var o365Group in this.GetOffice365GroupList())
        {
            result.Add(MapToInternalGroup(o365Group));
        }

        return result;
    }

    /// <summary>
    /// Fetches the group object by id with the default property set.
    /// </summary>
    public Group GetUnifiedGroupById(Guid unifiedGroupId)
    {
        ThrowIf.Argument.IsEmpty(unifiedGroupId, nameof(unifiedGroupId));

        return TaskHelper.ExecuteSyncTask(() => this.Client.Groups[unifiedGroupId.ToString()].GetAsync());
    }

    /// <inheritdoc />
    public List<string> CheckMemberGroups(string email, List<string> groupToCheck)
    {
        var results = new List<string>();

        var response = TaskHelper.ExecuteSyncTask(() => this.Client.Users[email].MemberOf.GetAsync());

        var pageIterator = PageIterator<DirectoryObject, DirectoryObjectCollectionResponse>
            .CreatePageIterator(this.GetApplicationClient(), response, result =>
            {
                if (groupToCheck.Contains(result.Id, StringComparer.OrdinalIgnoreCase))
                {
                    results.Add(result.Id);
                }
                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return results;
    }


    /// <summary>
    /// Collects the Id of every object in the user's OwnedObjects collection, across all pages.
    /// </summary>
    private List<string> GetMemberGroupIds(string email)
    {
        var results = new List<string>();

        var response = TaskHelper.ExecuteSyncTask(() => this.Client.Users[email].OwnedObjects.GetAsync());

        var pageIterator = PageIterator<DirectoryObject, DirectoryObjectCollectionResponse>
            .CreatePageIterator(this.GetApplicationClient(), response, result =>
            {
                results.Add(result.Id);
                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return results;
    }

    public List<Group> GetOffice365Groups(string email = null, bool onlyUnified = true)
    {
        var results = new List<Group>();
        // The e-mail is escaped here before it is used in the request lambda below, so the search
        // string contains the escaped value.
        var query = "?$select=displayName,id,proxyAddresses";
        if (!string.IsNullOrEmpty(email))
        {
            var name = StringUtil.GetEmailNamePart(email);
            
            //https://learn.microsoft.com/en-us/graph/aad-advanced-queries?tabs=http&view=graph-rest-1.0
            email = email.EscapeText();
            query += $"&$search=\"mail:{email}\" OR \"mailNickName:{name}\"";
        }
        else
        {
            logger.Debug("No search");
        }

        var groupsPage = TaskHelper.ExecuteSyncTask(() =>
            this.Client.Groups.GetAsync(r =>
                {
                    // The ConsistencyLevel eventual header is required for $search on directory
                    // objects; without it Graph rejects the query.
                    r.Headers.Add("ConsistencyLevel","eventual");
                    r.QueryParameters.Select =
                        new[] {nameof(Group.DisplayName).ToCamelCase(), nameof(Group.Id).ToCamelCase(), nameof(Group.ProxyAddresses).ToCamelCase(), nameof(Group.GroupTypes).ToCamelCase()};
                    
                    // A value that passes IsValidEmail searches mail plus the name part from
                    // GetEmailNamePart. Any other text searches displayName and mailNickName with
                    // the whole value. For example, "Sales Team" becomes "displayName:Sales Team"
                    // OR "mailNickName:Sales Team".
                    if (!string.IsNullOrEmpty(email))
                    {
                        // https://learn.microsoft.com/en-us/graph/aad-advanced-queries?tabs=http&view=graph-rest-1.0
                        
                        r.QueryParameters.Search = email.IsValidEmail()
                            ? $"\"mail:{email}\" OR \"mailNickName:{StringUtil.GetEmailNamePart(email)}\""
                            : $"\"displayName:{email}\" OR \"mailNickName:{email}\"";
                    }
                }
            )
        );

        var pageIterator = PageIterator<Group, GroupCollectionResponse>
            .CreatePageIterator(this.GetApplicationClient(), groupsPage, group =>
            {
                results.Add(group);
                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        // An empty result returns empty without throwing. A non-empty result with no Unified group
        // throws. Otherwise non-Unified groups are dropped, compared without regard to case. For
        // example, [Unified, Security] becomes [Unified].
        if (onlyUnified && results.Count > 0)
        {
            if (results.Any(r => r.GroupTypes != null && r.GroupTypes.Contains("Unified", StringComparer.OrdinalIgnoreCase)) == false)
            {
                throw new MicrosoftGroupTeamException($"The search on Graph did not return a unified group. Please verify.");
            }

            results.RemoveAll(r => r.GroupTypes == null || !r.GroupTypes.Contains("Unified", StringComparer.OrdinalIgnoreCase));
        }

        return results;
    }

    /// <summary>
    /// Searches users on the given property with the escaped query. For example, property
    /// "displayName" and query "Ann" give the search "displayName:Ann". ConsistencyLevel eventual
    /// is sent because $search needs it.
    /// </summary>
    public List<User> GetUserQuery(string query, string property)
    {
        ThrowIf.Argument.IsEmpty(query, nameof(query));

        var results = new List<User>();

        query = query.EscapeText();
        var search = StringTable.GetString(-1728279538) + query + "\" OR \"displayname:" + query + "\"";

        //https://learn.microsoft.com/en-us/graph/aad-advanced-queries?tabs=http&view=graph-rest-1.0
        var usersPage = TaskHelper.ExecuteSyncTask(() =>
            this.Client.Users.GetAsync(r =>
            {
                r.Headers.Add("ConsistencyLevel", "eventual");
                r.QueryParameters.Select = new[]
                {
                    nameof(User.Mail).ToCamelCase(), nameof(User.Id).ToCamelCase(), nameof(User.DisplayName),"ProvisionedPlans"
                };

                r.QueryParameters.Search = $"\"{property}:{query}\"";
            }));

        var pageIterator = PageIterator<User, UserCollectionResponse>
            .CreatePageIterator(this.GetApplicationClient(), usersPage, user =>
            {
                results.Add(user);
                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());


        return results;
    }

    /// <summary>
    /// Returns the signed-in user from GetCurrentUserAsync, run synchronously.
    /// </summary>
    public User GetUserDelegated()
    {
        return TaskHelper.ExecuteSyncTask(() => this.GetCurrentUserAsync());
    }

    public List<Group> GetOffice365GroupList()
    {
        return this.GetOffice365Groups(null, true);
    }

    /// <summary>
    ///     Gets the user.
    /// </summary>
    /// <param name="email"></param>
    /// <param name="retries"></param>
    /// <returns>Users</returns>
    public User GetUser(string email, int retries = -1)
    {
        ThrowIf.Argument.IsEmpty(email, StringTable.GetString(-1728279522));

        var domain = StringUtil.GetEmailDomainPart(email);
        var name = StringUtil.GetEmailNamePart(email);
        email = StringUtil.EscapeText(name) + StringTable.GetString(-1728279087) + domain;

        return TaskHelper.ExecuteSyncTask(() => this.Client.Users[email].GetAsync());
    }

    /// <summary>
    /// This is a lazy iterator, so no request is sent until the caller starts enumerating. Each
    /// yield hands back one page of up to 999 enabled users, excluding the named directory sync
    /// account. Enumeration stops when a page has no Value or no OdataNextLink. The $count=true
    /// option needs the eventual header.
    /// </summary>
    public IEnumerable<IEnumerable<User>> GetAllUsers()
    {
        var users = TaskHelper.ExecuteSyncTask(() => this.Client.Users.GetAsync(r =>
        {
            r.Headers.Add("ConsistencyLevel", "eventual");
            r.QueryParameters.Top = 999;
            r.QueryParameters.Filter = $"accountEnabled eq true and displayName ne 'On-Premises Directory Synchronization Service Account'";
            r.QueryParameters.Count = true;
            r.QueryParameters.Select = new[]
            {
                nameof(User.Mail), nameof(User.Id), nameof(User.DisplayName), "Country", nameof(User.ProxyAddresses),
                nameof(User.ProvisionedPlans).ToCamelCase(), nameof(User.UserPrincipalName)
            };

        }));

        while (users?.Value != null)
        {
            yield return users.Value;

            var nextLink = users.OdataNextLink;
            if (string.IsNullOrEmpty(nextLink))
            {
                yield break;
            }

            // Fetches the next page by its full next-link URL, which carries the original filter
            // and select.
            users = TaskHelper.ExecuteSyncTask(() => this.Client.Users.WithUrl(nextLink).GetAsync());
        }
    }

    /// <summary>
    /// Runs AddUsersFromQuery for each token with at most 10 at a time, all writing into the same
    /// result dictionary. After each token, cb gets the current dictionary size and false.
    /// </summary>
    private void LoadUsersInParallel(IDictionary<string, UserGroupDetailed> result, Action<int, bool> cb)
    {
        System.Threading.Tasks.Parallel.ForEach(GetAlphanumericTokens(),
            new ParallelOptions { MaxDegreeOfParallelism = 10 }, token =>
            {
                this.AddUsersFromQuery(token, result);
                cb?.Invoke(result.Count, false);
            });
    }

    /// <summary>
    /// Same fan-out as LoadUsersInParallel, but for groups through AddGroupsFromQuery.
    /// </summary>
    private void LoadGroupsInParallel(IDictionary<string, UserGroupDetailed> result, Action<int, bool> cb)
    {
        System.Threading.Tasks.Parallel.ForEach(GetAlphanumericTokens(),
            new ParallelOptions { MaxDegreeOfParallelism = 10 }, token =>
            {
                this.AddGroupsFromQuery(token, result);
                cb?.Invoke(result.Count, false);
            });
    }

    /// <summary>
    /// Uses filter as the $filter of one user query and pages through all matches. It returns how
    /// many users Graph returned, which can be more than the number added because keys already
    /// present are skipped.
    /// </summary>
    private int AddUsersFromQuery(string filter, IDictionary<string, UserGroupDetailed> result)
    {
        var usersPage = TaskHelper.ExecuteSyncTask(() =>
            this.Client.Users.GetAsync(r =>
            {
                r.QueryParameters.Top = 999;
                r.QueryParameters.Filter = filter;
                r.QueryParameters.Select = new[]
                {
                    nameof(User.Mail), nameof(User.Id), nameof(User.DisplayName), "Country", nameof(User.ProxyAddresses),
                    nameof(User.ProvisionedPlans).ToCamelCase(), nameof(User.UserPrincipalName)
                };
            }));

        var cnt = 0;
        var pageIterator = PageIterator<User, UserCollectionResponse>
            .CreatePageIterator(this.GetApplicationClient(), usersPage, user =>
            {
                cnt++;
                // The lock is needed because parallel workers share result; a Dictionary is not
                // safe for concurrent writes. cnt needs no lock because it is local to this call.
                lock (result)
                {
                    AddUserToDictionary(user, result);
                }

                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return cnt;
    }

    /// <summary>
    /// Uses filter as the group $filter with the eventual header and locks the shared dictionary
    /// for each group added through AddGroupDetails. It returns the number of groups Graph
    /// returned.
    /// </summary>
    private int AddGroupsFromQuery(string filter, IDictionary<string, UserGroupDetailed> result)
    {
        var groupsPage = TaskHelper.ExecuteSyncTask(() => this.Client.Groups.GetAsync(options =>
        {
            options.Headers.Add("ConsistencyLevel", "eventual");
            options.QueryParameters.Filter = filter;
            options.QueryParameters.Select = new []{"displayName","DisplayName","Mail","ProxyAddresses","Id"};
        }));

        var cnt = 0;
        var pageIterator = PageIterator<Group, GroupCollectionResponse>
            .CreatePageIterator(this.GetApplicationClient(), groupsPage, group =>
            {
                cnt++;
                lock (result)
                {
                    AddGroupDetails(group, result);
                }

                return true;
            });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync());

        return cnt;
    }

    #region private

    /// <summary>
    /// Keys users by Mail, falling back to UserPrincipalName, and the first entry stored for a key
    /// wins. For example, Mail null and UPN "a@x" give the key "a@x", Email "a@x" and InternalId
    /// "a@x-User". Proxy addresses go into a case-insensitive set, which is empty when Graph
    /// returns none.
    /// </summary>
    private static void AddUserToDictionary(User user, IDictionary<string, UserGroupDetailed> all)
    {
        var key = user.Mail ?? user.UserPrincipalName;

        if (all.ContainsKey(key))
        {
            return;
        }

        var value = new UserGroupDetailed
        {
            UniqueId = user.Id,
            DisplayName = user.DisplayName,
            UserPrincipalName = user.UserPrincipalName,
            Email = user.Mail ?? user.UserPrincipalName,
            Scope = StringTable.GetString(-1728278565),
            InternalId = (user.Mail ?? user.UserPrincipalName) + "-User",
            ProxyAddresses = user.ProxyAddresses != null
                ? new HashSet<string>(user.ProxyAddresses.Select(y => y), StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>()
        };

        all.Add(key, value);
    }
    #endregion
}
