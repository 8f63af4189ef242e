/*
 * Wraps the Google Admin Directory API and the Drive API for a migration: it lists, reads and
 * creates users, aliases, groups, group members and domains, and it lists shared drives. Both API
 * clients are built once in the constructor for a single user email, and each API call goes
 * through the ExecuteWithRetry helper with a trace category. Methods that need the customer id
 * call EnsureAdminAccountId first, which looks the id up once per instance from that user. The
 * cached loaders keep results in caches loaded and saved by key under a named mutex, and they call
 * the API only when the loaded cache is empty. User checks map a directory user to a
 * UserCheckState, and CheckCommonUserCheckStates turns a blocking state into a failed status and
 * an exception.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Google.DomainUsers;
using Google;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using User = Google.Apis.Admin.Directory.directory_v1.Data.User;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Service to work with Admin API.
    /// </summary>
    public class GoogleAdminService : ServiceBase
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger((string)"mireza.Migration.Google.GoogleAdminService");
        /// <summary>
        /// Static, so it is shared by every instance: GetUser takes it, which means user lookups
        /// from all instances in the process run one at a time.
        /// </summary>
        private static readonly object standardCacheLock = new object();
        /// <summary>
        /// Directory client built for userEmail in the constructor; every user, alias, group,
        /// member and domain call in this class uses it.
        /// </summary>
        private readonly DirectoryService directoryService;
        /// <summary>
        /// Message per blocking user state, filled in the constructor. Only the four states that
        /// CheckCommonUserCheckStates rejects have entries, so indexing it with any other state
        /// would throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<UserCheckState, string> userCheckMessages;
        /// <summary>
        /// Lower-cased in the constructor. Bare names without an at sign are completed with it, and
        /// it forms part of every cache key and mutex name below.
        /// </summary>
        private readonly string domain;
        private readonly string userEmail;
        /// <summary>
        /// Per-instance lock that guards the lazy lookup of customerId in EnsureAdminAccountId.
        /// </summary>
        private readonly object dnsLock = new object();
        private readonly DriveService driveService;
        /// <summary>
        /// Chooses between the exporter and importer exception types in CheckCommonUserCheckStates,
        /// and is passed on to the client factory and to the user lookup parameters.
        /// </summary>
        private bool export;
        /// <summary>
        /// Null until EnsureAdminAccountId runs; after that it holds the customer id of the
        /// userEmail account for the life of the instance.
        /// </summary>
        private string customerId;
        /// <summary>
        /// Chosen in the constructor; GetUserList hands all user listing to it.
        /// </summary>
        private readonly IGoogleDirectoryUserLookupService userLookupService;

        /// <summary>
        /// Creates new instance of the GoogleAdminService class.
        /// </summary>
        /// <param name="configuration">Migration configuration instance.</param>
        /// <param name="domain">
        /// Actual domain, which is being imported. If is not specified, will be the one of configured
        /// user.
        /// </param>
        /// <param name="userEmail"> User account email address to work with.</param>
        /// <param name="export">Whether the service is used for export.</param>
        public GoogleAdminService(
            mireza.Migration.Core.Configuration configuration,
            string domain,
            string userEmail,
            bool export) : base(configuration)
        {
            // Lower-casing keeps cache keys and completed addresses consistent whatever case the
            // caller used; a null domain stays null.
            this.domain = domain?.ToLowerInvariant();
            this.userEmail = userEmail;
            this.export = export;
            // Both clients come from one factory for the same user and export flag, so directory
            // and drive calls act as that same account.
            var serviceFactory = new GoogleServiceFactory(_configuration);
            this.directoryService = serviceFactory.Directory(userEmail, export);
            this.driveService = serviceFactory.Drive(userEmail, export);

            // The messages are later passed through string.Format with the user email as the only
            // argument.
            this.userCheckMessages = new Dictionary<UserCheckState, string>
            {
                { UserCheckState.Suspended, "加 User is suspended." },
                { UserCheckState.NonPrimary, "加 User is not primary." },
                { UserCheckState.BadDomain, "加 Primary account does not have the same domain." },
                { UserCheckState.Archived, "加 User is archived." },
            };

            // The lookup service is resolved from the DI container only in MAAS migration mode
            // with deprovisioning on; every other combination gets a new
            // GoogleDirectoryUserLookupService.
            if (MigrationModeResolver.IsMaasMigrationMode &&
                this._configuration.IsDeprovisioningMode)
            {
                this.userLookupService =
                    DIProvider.Resolve<IGoogleDirectoryUserLookupService>();
            }
            else
            {
                this.userLookupService = new GoogleDirectoryUserLookupService();
            }
        }

        /// <summary>
        /// Gets the nicknames of the given user.
        /// </summary>
        /// <returns>List of the nicknames of the user.</returns>
        public List<string> GetNicknames(string userName)
        {
            if (!StringUtil.IsValidEmail(userName))
            {
                userName = $"{userName}@{domain}";
            }

            var nicknames = new List<string>();

            var request = directoryService.Users.Aliases.List(userName);

            // The alias list is read in a single request; no page token is followed here.
            var response = request.ExecuteWithRetry<Aliases>(this._configuration,
                traceCategory: "GoogleAdminService.GetNickNames");

            // A null response or a null alias list yields an empty list rather than an exception.
            if (response != null && response.AliasesValue != null)
            {
                foreach (var item in response.AliasesValue)
                {
                    // Entries can come back either as typed Alias objects or as raw JSON objects,
                    // so both shapes are read; an entry of any other type is skipped.
                    if (item is Alias nameObject)
                    {
                        nicknames.Add(nameObject.AliasValue);
                    }
                    else if (item is Newtonsoft.Json.Linq.JObject jObject)
                    {
                        nicknames.Add((string)jObject["alias"]);
                    }
                }
            }

            // Removes aliases whose value was missing, for example a JSON entry without an "alias"
            // property.
            return nicknames.Where(x => x != null).ToList();
        }

        /// <summary>
        /// Creates a new nickname for the given user.
        /// </summary>
        /// <param name="nickname">
        /// The nickname which the current user will be set to have. Ex: test
        /// </param>
        public void CreateNickname(string userName, string notused, string nickname)
        {
            // The second parameter is not read; only userName and nickname matter.
            if (!StringUtil.IsValidEmail(userName))
            {
                userName = $"{userName}@{domain}";
            }

            // Rewrites the nickname from the export domain to the import domain before it is
            // inserted, so an alias carried over from the source domain lands on the target
            // domain.
            DomainReplacer.ReplaceDomainAddreses(ref nickname,
                DomainReplacementType.ExportToImport,
                _configuration);

            // Create the nickname.

            var request = directoryService.Users.Aliases.Insert(
                new Alias
                {
                    AliasValue = nickname
                }, userName);

            // Conflict is passed with ReturnBehaviour.Null, and the returned alias is discarded,
            // so the caller gets no result either way.
            request.ExecuteWithRetry<Alias>(this._configuration,
                new List<HttpStatusCode>() { HttpStatusCode.Conflict },
                ReturnBehaviour.Null,
                traceCategory: "GoogleAdminService.CreateNickname");
        }

        /// <summary>Returns a list of all user groups.  </summary>
        /// <returns> The list of all user gropus if found.</returns>
        public List<InternalSystemGroup> GetGroups(
            string userId,
            UsersObtainedHandler handler = null,
            bool testOnly = false)
        {
            // Runs without cancellation; see the overload below for the paging rules.
            return this.GetGroups(userId, CancellationToken.None, handler, testOnly);
        }

        /// <summary>
        /// Pages through every group of the customer, 200 per request. A cancelled token returns
        /// the groups collected so far, a null page ends the loop, and testOnly stops after the
        /// first page.
        /// </summary>
        public List<InternalSystemGroup> GetGroups(
            string userId,
            CancellationToken token,
            UsersObtainedHandler handler = null,
            bool testOnly = false)
        {
            // Groups are listed by customer, so the customer id has to be known before the request
            // is built.
            this.EnsureAdminAccountId();
            var request = directoryService.Groups.List();
            request.Customer = customerId;
            request.MaxResults = 200;

            var result = new List<InternalSystemGroup>();

            do
            {
                if (token.IsCancellationRequested)
                {
                    // Cancellation is checked once per page, so a request already sent completes
                    // before the partial list is returned.
                    return result;
                }

                var groups = request.ExecuteWithRetry<Groups>(this._configuration,
                    traceCategory: "GoogleAdminService.GetGroups");

                if (groups != null)
                {
                    // The next token is stored on the same request object, which makes the
                    // following ExecuteWithRetry fetch the next page.
                    request.PageToken = groups.NextPageToken;

                    if (groups.GroupsValue != null && groups.GroupsValue.Any())
                    {
                        foreach (var entry in groups.GroupsValue)
                        {
                            result.Add(new InternalSystemGroup()
                            {
                                Id = entry.Email,
                                ImportId = this.FormImportGroupId(entry.Email),
                                Name = entry.Name,
                                Description = entry.Description,
                                EmailPermission = GroupPermissionLevel.Member, // 'Member'
                                Email = entry.Email
                            });
                        }
                        // The handler gets the running total after each non-empty page, not the
                        // page size; with pages of 200 and 50 groups it is called with 200 and
                        // then 250. The other two arguments are always -1.
                        handler?.Invoke(userId, -1, result.Count, -1);
                    }
                }
                else
                {
                    // Clearing the token ends the loop when a page comes back null.
                    request.PageToken = null;
                }
            } while (!string.IsNullOrEmpty(request.PageToken) && !testOnly);
            return result;
        }

        private string FormImportGroupId(string email)
        {
            return $"{StringUtil.GetEmailNamePart(email)}@{this._configuration.ImportDomain}";
        }

        /// <summary>Retrieves the members of a user group.  </summary>
        /// <returns> The list of user members if found.</returns>
        public List<InternalSystemGroupMember> GetGroupMembers(string groupId)
        {
            // Runs without cancellation; see the overload below.
            return this.GetGroupMembers(groupId, CancellationToken.None);
        }

        /// <summary>
        /// Pages through all members of one group, using the same token loop, null-page handling
        /// and cancellation check as GetGroups, but with no page size set.
        /// </summary>
        public List<InternalSystemGroupMember> GetGroupMembers(
            string groupId,
            CancellationToken token)
        {
            if (!StringUtil.IsValidEmail(groupId))
            {
                groupId = $"{groupId}@{domain}";
            }

            var request = directoryService.Members.List(groupId);
            var result = new List<InternalSystemGroupMember>();

            do
            {
                if (token.IsCancellationRequested)
                {
                    return result;
                }

                var members = request.ExecuteWithRetry<Members>(this._configuration,
                    traceCategory: "GoogleAdminService.GetGroupMembers");

                if (members != null)
                {
                    request.PageToken = members.NextPageToken;

                    if (members.MembersValue != null && members.MembersValue.Any())
                    {
                        foreach (var entry in members.MembersValue)
                        {
                            // MemberType takes the API role and MemberStatus takes the API member
                            // type; AddGroupMember later tests MemberStatus for "EXTERNAL".
                            result.Add(new InternalSystemGroupMember()
                            {
                                MemberId = entry.Email,
                                MemberType = entry.Role,
                                MemberStatus = entry.Type
                            });
                        }
                    }
                }
                else
                {
                    request.PageToken = null;
                }
            } while (!string.IsNullOrEmpty(request.PageToken));
            return result;
        }

        /// <param name="groupId">Group to check for existence</param>
        /// <returns>True when group exits</returns>
        public bool GroupExists(string groupId)
        {
            // Every exception, including one from the request, becomes false, so a failing call
            // cannot be told apart from a missing group.
            try
            {
                logger.Debug("Checking for existence of group .", groupId);
                if (!StringUtil.IsValidEmail(groupId))
                {
                    groupId = $"{groupId}@{domain}";
                }

                // NotFound is passed with ReturnBehaviour.Null, so a null group is read as "does
                // not exist".
                var group = this.directoryService.Groups.Get(groupId).ExecuteWithRetry<Group>(this._configuration,
                    new List<HttpStatusCode>() { HttpStatusCode.NotFound },
                    ReturnBehaviour.Null,
                    "GoogleAdminService.GroupExists");

                return group != null;
            }
            catch (Exception ex)
            {
                logger.Warn(
                    "  Checking for group caused an error, we assume it does not exist {1}.",
                    groupId,
                    ex.Message);
                return false;
            }
        }

        /// <param name="groupId">Group to return</param>
        /// <returns>Groupobject if exits</returns>
        public InternalSystemGroup GetGroup(string groupId)
        {
            try
            {
                // GroupHelper.GetGroupId turns the given id into the address used for the lookup
                // and for the member listing below.
                groupId = GroupHelper.GetGroupId(groupId, this.domain);

                var group = this.directoryService.Groups.Get(groupId)
                    .ExecuteWithRetry<Group>(this._configuration,
                        new List<HttpStatusCode>() { HttpStatusCode.NotFound },
                        ReturnBehaviour.Null,
                        "GoogleAdminService.GetGroup");
                // A null result, for example from the NotFound case, ends the method with null
                // before any members are read.
                if (group == null)
                {
                    logger.Debug(
                        "Getting group caused an error, we assume it does not exist {groupId}.",
                        groupId);
                    return null;
                }

                // Id and ImportId both hold only the local part of the group address, unlike
                // GetGroups, which puts the full address into Id.
                InternalSystemGroup resultGroup = new InternalSystemGroup()
                {
                    Id = StringUtil.GetEmailNamePart(group.Email),
                    ImportId = StringUtil.GetEmailNamePart(group.Email),
                    Name = group.Name,
                    Description = group.Description,
                    EmailPermission = GroupPermissionLevel.Member,
                    Email = group.Email,
                    Aliases = group.Aliases
                };

                // Members are fetched with a second, paged call, so a large group costs several
                // requests; an exception there makes the whole method return null.
                resultGroup.Members = this.GetGroupMembers(groupId);

                return resultGroup;
            }
            catch (Exception ex)
            {
                logger.Error(
                    ex,
                    "Getting group {groupId} caused an error, we assume it does not exist {errorMessage}.",
                    groupId);
                return null;
            }
        }

        /// <param name="group"></param>
        /// <returns>Groupobject if exits</returns>
        public InternalSystemGroup CreateGroup(InternalSystemGroup group)
        {
            // The address of the new group is built from ImportId, not from Id.
            var groupId = GroupHelper.GetGroupId(group.ImportId, this.domain);

            // When the group has no name, its address is used as the name, so the insert always
            // carries a name.
            var request = this.directoryService.Groups.Insert(
                new Group()
                {
                    Email = groupId,
                    Name = (string.IsNullOrEmpty(group.Name)) ? groupId : group.Name,
                    Description = group.Description
                });

            var googleGroup = request.ExecuteWithRetry<Group>(this._configuration,
                traceCategory: "GoogleAdminService.CreateGroup");

            // Only Id, ImportId, Name and Description are copied back; Email, Aliases and Members
            // stay unset on the result.
            var result = new InternalSystemGroup()
            {
                Id = StringUtil.GetEmailNamePart(googleGroup.Email),
                ImportId = StringUtil.GetEmailNamePart(googleGroup.Email),
                Name = googleGroup.Name,
                Description = googleGroup.Description
            };

            return result;
        }

        /// <param name="group"></param>
        /// <param name="member">Membererdata</param>
        /// <returns>Groupobject if exits</returns>
        public InternalSystemGroupMember AddGroupMember(InternalSystemGroup group,
            InternalSystemGroupMember member)
        {
            // memberId starts as the member's address and is replaced below when the member is
            // marked external.
            string memberId = member.MemberId;
            bool targetMemberEmail = false;

            // "EXTERNAL" is the member type that GetGroupMembers stores in MemberStatus. In that
            // case the request sends an Id, set to the customer id, in place of an email.
            if ("EXTERNAL".Equals(member.MemberStatus))
            {
                // We assume this is a target domain member, can only be added as Id's
                this.EnsureAdminAccountId();
                memberId = customerId;
                targetMemberEmail = true;
            }

            // ImportId is used as given when it is already an address; otherwise the instance
            // domain is appended to it.
            var groupId = StringUtil.IsValidEmail(group.ImportId) ? group.ImportId :
                $"{group.ImportId}@{this.domain}";

            // The domain rewrite runs on memberId in both branches, so a source-domain address is
            // moved to the import domain before the insert.
            DomainReplacer.ReplaceDomainAddreses(ref memberId,
                DomainReplacementType.ExportToImport,
                _configuration);

            // If the user exists in source domain replace with target domain

            var request = directoryService.Members.Insert(
                new Member()
                {
                    Email = targetMemberEmail ? null : memberId,
                    Id = targetMemberEmail ? memberId : null, // Use when user is in target domain
                    Role = member.MemberType
                }, groupId);

            // Conflict and BadRequest are passed with ReturnBehaviour.Throw. The result is read
            // without a null check just below, so a null member would end in a
            // NullReferenceException.
            var googleMember = request.ExecuteWithRetry<Member>(this._configuration,
                new List<HttpStatusCode>() { HttpStatusCode.Conflict, HttpStatusCode.BadRequest },
                ReturnBehaviour.Throw,
                traceCategory: "GoogleAdminService.AddGroupMember");

            // MemberId comes from the API reply, not from the request, so it reflects what the
            // service stored.
            var result = new InternalSystemGroupMember()
            {
                GroupId = groupId,
                MemberId = googleMember.Email,
                MemberType = googleMember.Role
            };

            return result;
        }

        /// <param name="groupId"></param>
        /// <param name="alias"></param>
        public void AddGroupAlias(string groupId, string alias)
        {
            // groupId is passed as given; unlike the other group methods, no domain is appended
            // here.
            var request = directoryService.Groups.Aliases.Insert(new Alias { AliasValue = alias },
                groupId);

            // Conflict is passed with ReturnBehaviour.Throw, and the returned alias is not used.
            request.ExecuteWithRetry<Alias>(this._configuration,
                new List<HttpStatusCode>() { HttpStatusCode.Conflict },
                ReturnBehaviour.Throw,
                traceCategory: "GoogleAdminService.AddGroupAlias");
        }

        /// <summary>
        /// Lazily fills customerId from the userEmail account. The check runs inside the lock, so
        /// concurrent callers on one instance make at most one successful lookup. If the lookup
        /// throws, customerId stays null and the next call tries again.
        /// </summary>
        private void EnsureAdminAccountId()
        {
            lock (this.dnsLock)
            {
                if (this.customerId == null)
                {
                    // We need to find the Customer Id of the admin account of the current domain.
                    // We can find it using the acountby querying for the user.
                    var user = this.directoryService.Users.Get(this.userEmail)
                        .ExecuteWithRetry<User>(this._configuration,
                            traceCategory: "GoogleAdminService.GetUser.AccountId");
                    // The result is used without a null check; a null user would throw here and
                    // leave customerId unset.
                    this.customerId = user.CustomerId;
                }
            }
        }

        /// <summary>Returns a current full user list </summary>
        /// <returns>a current full user list if found</returns>
        public List<UserConfiguration> GetUserList(
            UsersObtainedHandler usersObtainedHandler = null,
            string userId = null,
            string query = null,
            bool allDomains = true)
        {
            // Runs without cancellation; see the overload below.
            return this.GetUserList(CancellationToken.None, usersObtainedHandler, userId, query, allDomains);
        }

        /// <summary>
        /// Needs the customer id first, then passes all filters and the handler to the lookup
        /// service chosen in the constructor, and drops null entries from what it returns.
        /// </summary>
        public List<UserConfiguration> GetUserList(
            CancellationToken token,
            UsersObtainedHandler usersObtainedHandler = null,
            string userId = null,
            string query = null,
            bool allDomains = true)
        {
            this.EnsureAdminAccountId();

            var serviceParameters = new UsersLookupServiceParameters(this._configuration,
                    this.directoryService, this.domain, usersObtainedHandler, userId,
                    query, allDomains, this.export)
            {
                CustomerId = this.customerId
            };

            return this.userLookupService.GetUserList(token, serviceParameters)
                        .Where(x => x != null).ToList();
        }

        /// <summary>
        /// Retrieves the user names on the domain with Caching.
        /// </summary>
        /// <param name="allUsers">The all users.</param>
        /// <param name="suspendedUsers">The suspended users.</param>
        public void LoadCachedUsers(string userId, out Dictionary<string, string> allUsers,
            out Dictionary<string, string> suspendedUsers,
            UsersObtainedHandler usersObtainedHandler,
            bool allDomains = false)
        {
            logger.Debug("Loading cached users for domain {0}", this.domain);
            // Both result dictionaries ignore case, so later lookups by address match whatever
            // case the caller uses.
            var allUsersResult = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var suspendedUsersResult = new Dictionary<string, string>(
                StringComparer.OrdinalIgnoreCase);

            // The mutex name "UserCache" plus the domain is also used by
            // LoadActiveCachedUsersEmailAndId and LoadCachedGroups, so those three loaders never
            // run at the same time for one domain.
            MutexLocker.LockAndExecute(() =>
            {
                // The plain domain key holds the list for this domain, and the "-FULL" suffix
                // holds the list for all domains, so the two never overwrite each other. For
                // example, "example.com" becomes "example.com-FULL".
                string cacheKey = this.domain;
                if (allDomains)
                {
                    cacheKey += "-FULL";
                }

                var cache = new InternalUserCache(this._configuration, cacheKey);

                cache.Load();

                // A cache with at least one user is returned as is and is never refreshed here. An
                // empty cache, including one saved after an empty API result, causes a new API
                // listing on each call.
                if (cache.Items.Count > 0)
                {
                    logger.Debug(
                        "Cached users found returning immediately from cache for domain {0}",
                        this.domain);
                }
                else
                {
                    logger.Debug(
                        "No cached users found for the domain {0}, will check with admin API",
                        this.domain);

                    // The query argument is null, so the whole user list is fetched.
                    var users = GetUserList(CancellationToken.None, usersObtainedHandler, userId,
                        null, allDomains);

                    // Store all users returned.

                    cache.Items = users.ToDictionary(
                        x => x.OriginalEmail,
                        x => x.Name);

                    // Store all suspended users specifically also.

                    cache.SuspendedItems = users.Where(x => x.IsSuspended).ToDictionary(
                        x => x.OriginalEmail,
                        x => x.Name);

                    cache.Save();
                }

                // The copies use a case-insensitive comparer whatever comparer the cache
                // dictionaries have.
                allUsersResult =
                    new Dictionary<string, string>(
                        cache.Items, StringComparer.OrdinalIgnoreCase);
                suspendedUsersResult =
                    new Dictionary<string, string>(
                        cache.SuspendedItems, StringComparer.OrdinalIgnoreCase);
            }, "UserCache" + this.domain);

            // The out parameters are assigned outside the lambda, because a lambda cannot assign
            // out parameters directly.
            allUsers = allUsersResult;
            suspendedUsers = suspendedUsersResult;

            logger.Debug(
                "Loaded cached users. Found {0} active users, {1} suspended users for domain {2} - {3}.",
                allUsers.Count,
                suspendedUsers.Count,
                this.domain,
                allDomains);
        }

        /// <summary>
        /// Returns active users only, mapped from address to ObjectRef. It uses its own
        /// "-ActiveIds" cache key but the same mutex name as LoadCachedUsers, so the two loaders
        /// wait for each other.
        /// </summary>
        public Dictionary<string, string> LoadActiveCachedUsersEmailAndId(
            UsersObtainedHandler usersObtainedHandler = null,
            bool allDomains = false)
        {
            logger.Debug("Loading cached users for domain {0}", this.domain);
            var allUsersResult = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            MutexLocker.LockAndExecute(() =>
            {
                string cacheKey = this.domain + "-ActiveIds";
                if (allDomains)
                {
                    cacheKey += "-FULL";
                }

                var cache = new InternalUserCache(this._configuration, cacheKey);
                cache.Load();

                if (cache.Items.Count > 0)
                {
                    logger.Debug(
                        "Cached users found returning immediately from cache for domain {0}",
                        this.domain);
                }
                else
                {
                    logger.Debug("No cached users found for the domain {0}, will check with admin API",
                        this.domain);

                    // userId and query are left at null, so the full list is requested.
                    var users = GetUserList(
                        usersObtainedHandler: usersObtainedHandler,
                        allDomains: allDomains);

                    // Store all users returned.
                    cache.Items = users.Where(x => !x.IsSuspended).ToDictionary(
                        x => x.OriginalEmail,
                        x => x.ObjectRef);

                    cache.Save();
                }

                allUsersResult =
                    new Dictionary<string, string>(cache.Items, StringComparer.OrdinalIgnoreCase);
            }, "UserCache" + this.domain);

            logger.Debug(
                "Loaded cached users. Found {0} active users for domain {1} - {2}.",
                allUsersResult.Count,
                this.domain,
                allDomains);

            return allUsersResult;
        }

        /// <summary>Retrieves the group emails on the domain with Caching</summary>
        /// <param name="allGroups">The all groups.</param>
        public void LoadCachedGroups(string userId, CancellationToken token,
            out HashSet<string> allGroups, UsersObtainedHandler usersObtainedHandler = null)
        {
            // Fills allGroups with group addresses, using the domain-keyed group cache and the
            // shared "UserCache" mutex name.
            logger.Debug("Loading cached groups for domain {0}", this.domain);

            var allGroupsResult = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            MutexLocker.LockAndExecute(() =>
            {
                // The group cache is keyed by the plain domain. It is a different cache type from
                // the user caches, so it does not clash with their plain-domain key.
                var cache = new InternalGroupCache(this._configuration, this.domain);

                cache.Load();

                if (cache.Items.Count > 0)
                {
                    logger.Debug(
                        "Cached groups found returning immediately from cache for domain {0}",
                        this.domain);
                }
                else
                {
                    logger.Debug("No cached groups found for the domain {0}, will check with admin API",
                        this.domain);

                    // If cancellation stops the listing early, the partial group list is returned
                    // but not saved to the cache.
                    var groups = this.GetGroups(userId, token, usersObtainedHandler);

                    // Store all groups returned.
                    cache.Items = new HashSet<string>(
                        groups.Select(x => x.Email));

                    if (!token.IsCancellationRequested)
                    {
                        cache.Save();
                    }
                }

                // When cancellation left the cache unsaved, this still returns the partial list
                // loaded in this call.
                allGroupsResult = new HashSet<string>(cache.Items, StringComparer.OrdinalIgnoreCase);
            }, "UserCache" + this.domain);

            allGroups = allGroupsResult;

            logger.Debug(
                "Loaded cached groups. Found {0} groups for domain {1}.",
                allGroups.Count,
                this.domain);
        }

        // https://developers.google.com/admin-sdk/directory/v1/reference/domains/list
        /// <summary>Gets the list of domains for this account.  </summary>
        /// <returns>List of domain names.</returns>
        public List<string> GetDomains()
        {
            // Domains are listed per customer, so the customer id has to be resolved first.
            this.EnsureAdminAccountId();
            var request = this.directoryService.Domains.List(this.customerId);

            var response = request.ExecuteWithRetry<Domains2>(this._configuration,
                traceCategory: "GoogleAdminService.GetDomains");

            // A null response, a null list or an empty list all produce an empty result.
            if (response != null && response.Domains != null && response.Domains.Count > 0)
            {
                return response.Domains.Select(x => x.DomainName).ToList();
            }

            // Domain was removed in the meanwhile.
            return new List<string>();
        }

        /// <summary>Gets the list of domains for this account Cached.  </summary>
        /// <returns>List of domain names.</returns>
        public HashSet<string> GetCachedDomains(string traceUser)
        {
            // Cached under the "-Domains" key with its own "DomainCache" mutex name, so it does
            // not wait on the user and group loaders.
            var cacheKey = this.domain + "-Domains";

            return MutexLocker.LockAndExecute(() =>
            {
                var cache = new InternalUserCache(this._configuration, cacheKey);
                cache.Load();

                if (cache.Items.Count > 0)
                {
                    // The log text shows customerId, which is still null if no method has resolved
                    // it yet on this instance.
                    logger.Trace(
                        "{0}: Found cached domains for domain {1}, returning immediately",
                        traceUser, this.customerId);
                }
                else
                {
                    logger.Trace(
                        "{0}: No cached domains found for the domain {1}, will look up",
                        traceUser, this.customerId);

                    // Only domain names matter; each one is stored as a key with an empty value.
                    var domains = this.GetDomains();
                    cache.Items = domains.ToDictionary(x => x, x => string.Empty);
                    cache.Save();
                }

                // Callers get a fresh case-insensitive set, so changing it does not affect the
                // cache.
                return new HashSet<string>(cache.Items.Keys, StringComparer.OrdinalIgnoreCase);
            }, "DomainCache" + this.domain);
        }

        /// <summary>Tests both Admin Directory API.  </summary>
        public void TestUsers()
        {
            // Requests one page of users for the domain. The response is not read, so only a
            // failure raised by the call tells the caller something is wrong.
            var request = directoryService.Users.List();

            request.Domain = this.domain;

            request.ExecuteWithRetry<global::Google.Apis.Admin.Directory.directory_v1.Data.Users>(
                this._configuration,
                traceCategory: "AdminService.TestUsers");
        }

        /// <summary>Tests both Admin Groups API.  </summary>
        public void TestGroups()
        {
            // This binds to the overload without a token: an empty user id, no handler and
            // testOnly set, so at most one page of groups is read.
            this.GetGroups(string.Empty, null, true);
        }

        /// <summary>
        /// Creates a new user on the Google Account with the info given.
        /// </summary>
        /// <param name="userName">The user name. Ex: test@gmail.com</param>
        /// <param name="givenName">Desired first name.</param>
        /// <param name="familyName">Desired last name.</param>
        /// <param name="password">Desired password.</param>
        public void CreateUser(string userName, string givenName, string familyName, string password)
        {
            // The domain is appended before the required-field check below.
            if (!StringUtil.IsValidEmail(userName))
            {
                userName = $"{userName}@{this.domain}";
            }

            logger.Debug(
                "Creating user {0}, with details {1},{2}",
                userName,
                givenName,
                familyName);

            // All four values must be non-empty; a missing name or password stops the method
            // before any API call.
            if (string.IsNullOrEmpty(userName)
                || string.IsNullOrEmpty(givenName)
                || string.IsNullOrEmpty(familyName)
                || string.IsNullOrEmpty(password))
            {
                throw new InvalidDataValueException("Missing required parameters for user ");
            }

            var request = this.directoryService.Users.Insert(
                new global::Google.Apis.Admin.Directory.directory_v1.Data.User()
                {
                    Name = new global::Google.Apis.Admin.Directory.directory_v1.Data.UserName()
                    {
                        FamilyName = familyName,
                        GivenName = givenName
                    },
                    Password = password,
                    PrimaryEmail = userName
                });

            // The created user is returned by the API but not used; the method returns nothing.
            var user = request.ExecuteWithRetry<User>(this._configuration, traceCategory:
                "GoogleAdminService.CreateUser");
        }

        /// <summary>
        /// Updates a new user on the Google Account with the info given.
        /// </summary>
        /// <param name="userName">The user name. Ex: test@gmail.com</param>
        /// <param name="changePasswordNextLogin">Password will be changed on next login</param>
        public void UpdateUser(string userName, bool changePasswordNextLogin)
        {
            // With the flag off there is nothing to change, so no request is made.
            if (!changePasswordNextLogin)
            {
                return;
            }

            if (!StringUtil.IsValidEmail(userName))
            {
                userName = $"{userName}@{this.domain}";
            }

            {
                // The patch body sets only ChangePasswordAtNextLogin, so the user's other
                // properties are left as they are.
                var request = this.directoryService.Users.Patch(
                    new global::Google.Apis.Admin.Directory.directory_v1.Data.User()
                    {
                        ChangePasswordAtNextLogin = true,
                    }, userName);

                var user = request.ExecuteWithRetry<User>(this._configuration, traceCategory:
                    "GoogleAdminService.UpdateUser.ChangePassword");
            }
        }

        /// <summary>Reports and rejects user check states that block the migration.</summary>
        /// <param name="statistics">The user statistics to update.</param>
        /// <param name="userEmail">The user email.</param>
        /// <param name="state">The user check state.</param>
        public void CheckCommonUserCheckStates(UserStatistics statistics, string userEmail,
            UserCheckState state)
        {
            // Only Suspended, NonPrimary, BadDomain and Archived stop the migration; every other
            // state, including Error and DoesNotExist, returns with no effect.
            switch (state)
            {
                case UserCheckState.DoesNotExist:
                case UserCheckState.Exists:
                case UserCheckState.Error:
                case UserCheckState.Services:
                default:
                    break;
                case UserCheckState.Suspended:
                case UserCheckState.NonPrimary:
                case UserCheckState.BadDomain:
                case UserCheckState.Archived:
                    // Both branches first mark the statistics as failed and then throw; only the
                    // exception type differs, chosen by the export flag.
                    if (this.export)
                    {
                        statistics.UpdateStatus(
                            string.Format(this.userCheckMessages[state],
                                userEmail),
                            MigrationState.Failed);
                        throw new GoogleExporterException(
                            string.Format(this.userCheckMessages[state],
                                userEmail));
                    }
                    else
                    {
                        statistics.UpdateStatus(
                            string.Format(this.userCheckMessages[state],
                                userEmail),
                            MigrationState.Failed);
                        throw new GoogleImporterException(
                            string.Format(this.userCheckMessages[state],
                                userEmail));
                    }
            }
        }

        /// <summary>Checks the user services.</summary>
        /// <param name="user">The user.</param>
        /// <returns>If everything is ok</returns>
        public bool CheckServices(
            UserConfiguration user,
            out List<string> serviceErrors,
            out List<string> serviceExceptions)
        {
            // The importer is built for the given user, with TestDomain taken from the configured
            // GMail domain, and its services are set up before any test runs.
            var userImporter = new GoogleUserImporter(this._configuration, user)
            {
                TestDomain = this._configuration.GMailDomain
            };

            userImporter.SetupServices(false);

            serviceErrors = new List<string>();
            serviceExceptions = new List<string>();

            // Each selected service is tested in its own try block, so one failing service does
            // not stop the others from being tested.
            if (user.ProcessMail)
            {
                try
                {
                    userImporter.TestEmailGMailApi(userImporter.UserEmail, false);
                }
                catch (Exception ex)
                {
                    // The short service name goes into serviceErrors, and a longer text with the
                    // status and messages goes into serviceExceptions.
                    serviceErrors.Add("GMail");
                    this.PopulateServiceException("GMail", ex, ref serviceExceptions);
                }
            }

            if (user.ProcessCalendar)
            {
                try
                {
                    userImporter.TestCalendarService(false);
                }
                catch (Exception ex)
                {
                    serviceErrors.Add("Calendar");
                    this.PopulateServiceException("Calendar", ex, ref serviceExceptions);
                }
            }

            if (user.ProcessContacts)
            {
                try
                {
                    userImporter.TestContactsService();
                }
                catch (Exception ex)
                {
                    serviceErrors.Add("Contacts");
                    this.PopulateServiceException("Contacts", ex, ref serviceExceptions);
                }
            }

            if (user.ProcessDocuments)
            {
                try
                {
                    userImporter.TestDriveService(false);
                }
                catch (Exception ex)
                {
                    serviceErrors.Add("Drive");
                    this.PopulateServiceException("Drive", ex, ref serviceExceptions);
                }
            }

            if (user.ProcessTasks)
            {
                try
                {
                    userImporter.TestTasksService(false);
                }
                catch (Exception ex)
                {
                    serviceErrors.Add("Tasks");
                    this.PopulateServiceException("Tasks", ex, ref serviceExceptions);
                }
            }

            // True only when no selected service failed. For example, if GMail and Drive fail,
            // serviceErrors is ["GMail", "Drive"] and the result is false. A user with no services
            // selected always passes.
            return serviceErrors.Count == 0;
        }

        /// <summary>
        /// Returns whether a user exists in the domain the domain of the admin account
        /// </summary>
        /// <param name="userName">Username to check.</param>
        /// <returns></returns>
        public UserCheckState UserExists(
            string userName)
        {
            // Any exception becomes UserCheckState.Error, so callers can tell a failed check apart
            // from a missing user.
            try
            {
                logger.Debug("Checking existence of user.");

                if (!StringUtil.IsValidEmail(userName))
                {
                    userName = $"{userName}@{this.domain}";
                }

                // GetUser returns null on any failure, so a failure inside it shows up here as
                // DoesNotExist, not as Error.
                var user = GetUser(userName);

                if (user != null)
                {
                    // A missing Suspended value counts as not suspended.
                    if (user.Suspended.HasValue)
                    {
                        if (user.Suspended.Value)
                        {
                            return UserCheckState.Suspended;
                        }
                    }

                    if (!userName.Equals(user.PrimaryEmail, StringComparison.OrdinalIgnoreCase))
                    {
                        return UserCheckState.NonPrimary;
                    }

                    // Checked only after suspension and primary address, so a suspended, archived
                    // user reports Suspended.
                    if (user.Archived.HasValue)
                    {
                        if (user.Archived.Value)
                        {
                            return UserCheckState.Archived;
                        }
                    }

                    // BadDomain is never returned by this method; only the four outcomes above and
                    // Error can come back.
                    return UserCheckState.Exists;
                }

                return UserCheckState.DoesNotExist;
            }
            catch (Exception ex)
            {
                logger.Warn("  Checking for user caused an error {0}", ex.Message);
                return UserCheckState.Error;
            }
        }

        public void PopulateServiceException(string name, Exception ex, ref
            List<string> serviceExceptions)
        {
            // Google API errors get the HTTP status name and every detail message. For example,
            // "Drive" with status Forbidden and messages "a" and "b" gives "Drive: Forbidden a,
            // b.".
            if (ex is GoogleApiException gEx)
            {
                var error = $"{name}: {gEx.HttpStatusCode.ToString()}";

                var details = gEx?.Error?.Errors?.Select(x => x.Message);
                if (details != null)
                {
                    error += $" {string.Join(", ", details)}";
                }

                error += ".";

                serviceExceptions.Add(error);
            }
            else
            {
                // Any other exception gives its message only, as in "Tasks: some message.".
                serviceExceptions.Add($"{name}: {ex.Message}.");
            }
        }

        /// <summary>
        /// Returns the primary email of a user in the domain of the admin account
        /// </summary>
        /// <param name="userName">Username of the user; we can use central admin user here.</param>
        /// <returns></returns>
        public string GetUserEmail(string userName)
        {
            // Returns null both when the user does not exist and when the lookup fails.
            try
            {
                logger.Debug("Checking existence of user.");
                if (!StringUtil.IsValidEmail(userName))
                {
                    userName = $"{userName}@{this.domain}";
                }

                var user = GetUser(userName);
                // An alias resolves to the owner's primary address, so this can return an address
                // different from the one asked for.
                return user?.PrimaryEmail;
            }
            catch (Exception ex)
            {
                logger.Warn("  Checking for user caused an error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns>Google User</returns>
        public User GetUser(string userName)
        {
            // Holding the static lock makes every user lookup across all instances run one at a
            // time, including lookups made from inside the cached existence check.
            lock (standardCacheLock)
            {
                try
                {
                    logger.Debug($"Getting the user details for the staging user name {userName}.");

                    if (!StringUtil.IsValidEmail(userName))
                    {
                        userName = $"{userName}@{this.domain}";
                        logger.Debug($"Updating UserName {userName}.");
                    }

                    // NotFound is passed with ReturnBehaviour.Throw. Whatever reaches the catch
                    // below, a missing user or any other failure, ends as null.
                    var user = this.directoryService.Users.Get(userName).
                        ExecuteWithRetry<User>(this._configuration, new List<HttpStatusCode>() { HttpStatusCode.NotFound },
                            ReturnBehaviour.Throw,
                            traceCategory: "GoogleAdminService.GetUser");

                    return user;
                }
                catch (Exception ex)
                {
                    logger.Warn("  Checking for user caused an error {0}", ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns whether the user exists and is not suspended, using a cache.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns>True when the user exists and is not suspended</returns>
        public bool UserExistsAndNotSuspendedCached(string userName, string traceUserId,
            string displayName = null)
        {
            // Any exception, from the cache or from the API, is logged and ends as false.
            try
            {
                logger.Debug("Checking existence of user.");

                if (!StringUtil.IsValidEmail(userName))
                {
                    userName = $"{userName}@{this.domain}";
                }

                // Uses its own "-User-Exists" cache key and a separate mutex name, so it does not
                // wait on the list loaders for the same domain.
                return MutexLocker.LockAndExecute(() =>
                {
                    var cacheKey = this.domain + "-User-Exists";
                    var cache = new InternalUserCache(this._configuration, cacheKey);

                    // The cache is loaded again on every call, so results saved by another call
                    // are picked up.
                    cache.Load();
                    logger.Debug(
                        "Getting the user details for the staging user from the api for domain {0}.",
                        this.domain);

                    // Cache has normal user items first
                    if (cache.Items.ContainsKey(userName))
                    {
                        // Items holds only users already confirmed to be active, so a hit means
                        // true with no API call.
                        return true;
                    }

                    // Check Suspended users list
                    if (cache.SuspendedItems.ContainsKey(userName))
                    {
                        // SuspendedItems holds both suspended users and users that were not found,
                        // so either case answers false from the cache.
                        return false;
                    }

                    // Load from API

                    logger.Debug("Getting the user from the api for domain {0}.",
                        this.domain);

                    // Reached only for addresses not cached yet; the outcome is stored below so
                    // the next call for the same address needs no API call.
                    var user = this.GetUser(userName);

                    bool doesUserExist = false;

                    if (user == null)
                    {
                        logger.Debug("Could not find user {0} in API, assumed not existing {1}.",
                            userName,
                            this.domain);
                        // A missing user is stored among the suspended items with a placeholder
                        // value built from the address and domain, so later calls return false
                        // from the cache.
                        cache.SuspendedItems.Add(userName, $"{userName}_{this.domain}");
                    }
                    else if (user.Suspended.HasValue && user.Suspended.Value)
                    {
                        cache.SuspendedItems.Add(userName, user.Name.FullName);
                    }
                    else
                    {
                        // The address was not in either map, as checked above, so Add cannot hit a
                        // duplicate key within this call.
                        cache.Items.Add(userName, user.Name.FullName);
                        doesUserExist = true;
                    }

                    // The cache is saved after each new lookup, so each uncached address costs one
                    // save.
                    cache.Save();

                    return doesUserExist;
                }, "User-Exists-Cache_" + this.domain);
            }
            catch (Exception ex)
            {
                logger.Warn("  Checking for user caused an error {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns a list of all Drives that the main admin has full access to
        /// </summary>
        /// <returns>Dictionary of all drives </returns>
        public List<UserConfiguration> GetSharedDrives()
        {
            // Lists every shared drive in the domain through domain-admin access, 99 per page, and
            // turns each drive into a migration entry.
            var drives = new List<UserConfiguration>();

            var request = driveService.Drives.List();
            // Only the next-page token and the id, creation time and name of each drive are
            // requested.
            request.Fields = "nextPageToken, items(id,createdTime,name)";
            request.MaxResults = 99;
            request.UseDomainAdminAccess = true;

            do
            {
                var resultingDrives = request.ExecuteWithRetry<DriveList>(this._configuration,
                    traceCategory: "GoogleAdminService.ListDrives");

                if (resultingDrives != null)
                {
                    request.PageToken = resultingDrives.NextPageToken;

                    if (resultingDrives.Items != null && resultingDrives.Items.Any())
                    {
                        foreach (var entry in resultingDrives.Items)
                        {
                            // Each drive becomes an entry with only user and document processing
                            // turned on. The drive id goes into ExportName and the drive name into
                            // ImportName.
                            drives.Add(new UserConfiguration()
                            {
                                ExportObjectType = UserType.TeamDrive,
                                ObjectType = _configuration.MigrationPlatformImport ==
                                 MigrationPlatformImport.Team ? UserType.MicrosoftTeam : UserType.TeamDrive,
                                ExportName = entry.Id,
                                ImportName = entry.Name,
                                ProcessMail = false,
                                ProcessCalendar = false,
                                ProcessContacts = false,
                                ProcessUser = true,
                                ProcessDocuments = true,
                                ProcessSites = false,
                                ProcessTasks = false,
                                Password = PasswordGenerator.Generate(10)
                            });
                        }
                    }
                }
                else
                {
                    // A null page clears the token and ends the loop with the drives collected so
                    // far.
                    request.PageToken = null;
                }
            } while (!string.IsNullOrEmpty(request.PageToken));

            return drives;
        }

        public void EnsureIMAP(string userName)
        {
        }
    }
}
