/*
 * Resolves users and groups for a SharePoint migration from Azure AD caches read through
 * IGraphServiceReader, extending SharePointUserGroupManager. The constructor starts loading both
 * caches and reports their progress to IUserStatistics. TryGetAddUserGroup then looks names up in
 * those caches, optionally confirms them with the people picker, and fills in a missing principal
 * id. It records each success in UserGroupDetailed and each miss in FailedResolvedUsers, so repeat
 * lookups return early.
 */
using mireza.Common;
using mireza.Common.Logging;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Interfaces;
using Microsoft.Graph;
using NLog;
using System.Linq;

namespace mireza.Migration.SharePoint.Common
{
    public class MicrosoftGraphSharePointUserGroupManager : SharePointUserGroupManager, ISharePointUserGroupManager
    {
        private static readonly Logger logger = LogManager.GetLogger($"{nameof(mireza)}.{nameof(Migration)}.{nameof(SharePoint)}.{nameof(Common)}.{nameof(MicrosoftGraphSharePointUserGroupManager)}");

        /// <summary>
        /// Holds the AllUsers and AllGroups dictionaries that TryGetAddUserGroup searches.
        /// </summary>
        private readonly IGraphServiceReader graphService;
        private readonly IUserStatistics userStatistics;

        public MicrosoftGraphSharePointUserGroupManager(
            IGraphServiceReader graphServiceReader,
            IConfigurationResolver configurationResolver,
            IOneDriveCsom oneDriveCsom,
            IUserStatistics userStatistics,
            string userId) : 
            base(configurationResolver, oneDriveCsom, userId)
        {
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            this.graphService = graphServiceReader;
            this.userStatistics = userStatistics;

            // Both caches start loading during construction and report their counts through
            // onUserCacheUpdate.
            this.graphService.InitialiseUsersCache(userId, onUserCacheUpdate);
            this.graphService.InitialiseGroupCache(userId, onUserCacheUpdate);
        }

        /// <summary>
        /// Resolves a user or group from the Azure AD caches loaded in the constructor (users
        /// first, then groups; matched by cache key, e-mail, user principal name or proxy
        /// address), checks it through the people picker when asked, and caches the result like
        /// the basic-authentication manager does. (Written here: this member was missing from the
        /// sources.)
        /// </summary>
        public bool TryGetAddUserGroup(string userGroupIdEmail, string scope, out UserGroupDetailed userGroupDetailed, bool isPeoplePickerRequired = true)
        {
            userGroupDetailed = null;
            try
            {
                // Every lookup and addition happens under the lock on UserGroup, so two callers
                // cannot both pass the ContainsKey check and add the same internal id.
                lock (UserGroup)
                {
                    var (internalId, resolvedScope, name) = InternalId(userGroupIdEmail, scope);
                    // A name that failed before returns false at once, without searching again.
                    if (FailedResolvedUsers.Contains(internalId))
                        return false;
                    if (UserGroupDetailed.ContainsKey(internalId))
                    {
                        userGroupDetailed = UserGroupDetailed[internalId];
                        return true;
                    }

                    var isGroup = false;
                    // Users are searched before groups, so a name that matches both resolves as a
                    // user.
                    var found = FindInCache(this.graphService.AllUsers, name);
                    if (found == null)
                    {
                        found = FindInCache(this.graphService.AllGroups, name);
                        isGroup = found != null;
                    }
                    if (found == null)
                    {
                        logger.Warn("{0} is neither a user nor a group in Azure Active Directory", name);
                        FailedResolvedUsers.Add(internalId);
                        return false;
                    }

                    // The principal name falls back to Email when it is empty, and this value
                    // feeds Login below.
                    var upn = string.IsNullOrEmpty(found.UserPrincipalName) ? found.Email : found.UserPrincipalName;
                    // Login uses the cache's own Login when it is set, the principal name for
                    // groups, or OneDriveHelper.SharePointOnlineUserId of it for users; an empty
                    // scope from InternalId keeps the scope held in the cache.
                    var mapping = new UserGroupDetailed
                    {
                        UniqueId = found.UniqueId,
                        InternalId = internalId,
                        PrincipalId = found.PrincipalId,
                        DisplayName = found.DisplayName,
                        UserPrincipalName = found.UserPrincipalName,
                        Email = found.Email ?? string.Empty,
                        Scope = string.IsNullOrEmpty(resolvedScope) ? found.Scope : resolvedScope,
                        Description = found.Description,
                        ProxyAddresses = found.ProxyAddresses,
                        Login = !string.IsNullOrEmpty(found.Login) ? found.Login
                            : isGroup ? upn
                            : OneDriveHelper.SharePointOnlineUserId(upn),
                    };

                    // When the people picker check is required, a miss is recorded as a failure in
                    // the same way as a cache miss.
                    if (isPeoplePickerRequired && !ResolveUser(mapping))
                    {
                        logger.Warn("People picker does not know {0} ({1})", name, mapping.Login);
                        FailedResolvedUsers.Add(internalId);
                        return false;
                    }

                    // A principal id of "0" is treated like a missing one and replaced by
                    // GetPrincipalId's result for the login.
                    if (string.IsNullOrEmpty(mapping.PrincipalId) || mapping.PrincipalId == "0")
                        mapping.PrincipalId = GetPrincipalId(ConfigurationResolver.IsSharePointMigrationApi, mapping.Login).ToString();

                    UserGroupDetailed.Add(internalId, mapping);
                    userGroupDetailed = mapping;
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions return false without adding the name to FailedResolvedUsers, so the
                // same name is tried again on the next call.
                logger.Error(ex, "Exception in caching TryGetAddUserGroup with user {0} of type {1}", userGroupIdEmail, scope);
                userGroupDetailed = null;
                return false;
            }
        }

        private static UserGroupDetailed FindInCache(System.Collections.Generic.IDictionary<string, UserGroupDetailed> cache, string name)
        {
            if (cache == null || string.IsNullOrEmpty(name))
                return null;
            if (cache.TryGetValue(name, out var hit))
                return hit;
            return cache.Values.FirstOrDefault(u => u != null &&
                (string.Equals(u.Email, name, System.StringComparison.OrdinalIgnoreCase)
                 || string.Equals(u.UserPrincipalName, name, System.StringComparison.OrdinalIgnoreCase)
                 || string.Equals(u.UniqueId, name, System.StringComparison.OrdinalIgnoreCase)
                 || (u.ProxyAddresses != null && u.ProxyAddresses.Any(a => string.Equals(a?.Replace("smtp:", string.Empty).Replace("SMTP:", string.Empty), name, System.StringComparison.OrdinalIgnoreCase)))));
        }

        /// <summary>
        /// Attempt to resolve user via peoplepicker then by login
        /// </summary>
        /// <param name="mapping"></param>
        /// <returns></returns>
        private bool ResolveUser(UserGroupDetailed mapping)
        {
            // The email lookup is tried first; the login lookup runs only when it does not resolve.
            return TryResolvePeoplePickerValueForEmail(mapping.Email)
                || TryGetPeoplePickerByLogin(mapping.Login);
        }

        /// <summary>
        /// Turns a cache progress count into a status line such as "import users from Azure Active
        /// Directory. Retrieved : 120", choosing users or groups from the flag.
        /// </summary>
        private void onUserCacheUpdate(int count, bool userCache)
        {
            this.userStatistics.UpdateStatus($"import {(userCache ? "users" : "groups")} from Azure Active Directory. Retrieved : {count}", MigrationState.InProgress);
        }
    }
}
