/*
 * Answers whether the current user may reach a configuration, project, customer, archive, audit
 * entry or platform connection, and whether a given user belongs to a customer, by running a SQL
 * count and caching the boolean answer. Every public check goes through CheckConditionInternal,
 * which builds a key from the check type and its arguments and returns a cached answer if there is
 * one. Otherwise it runs the query, caches the result for sixty minutes and records the key in a
 * per-user key set. ClearCache walks that set to drop a user's answers, and AddKey and ClearCache
 * share one static lock.
 */
using mireza.Common;
using NLog;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    public class AuthorizationRepositoryPostgre : BaseQueryRepositoryPostgre, IAuthorizationRepository
    {
        /// <summary>
        /// Static, so the lock covers every instance in the process and keeps updates to a key set
        /// from interleaving with a clear.
        /// </summary>
        private static object _syncRoot = new object();
        private static readonly Logger _logger = LogManager.GetLogger(nameof(AuthorizationRepositoryPostgre));
        private readonly ICacheProvider _cacheProvider;
        private readonly IUserInfoProvider _userInfoProvider;
        /// <summary>
        /// Format for the cache entry holding a user's set of answer keys; for user U it becomes
        /// AUTHORIZATION-KEYS-U.
        /// </summary>
        private const string KEYS_CACHE_KEY = "AUTHORIZATION-KEYS-{0}";
        private const int DEFAULT_CACHE_TIME_MINUTES = 60;

        public AuthorizationRepositoryPostgre(
            IConnectionFactory connectionFactory,
            IRetryExecuter retryExecuter,
            ICacheProvider cacheProvider,
            IUserInfoProvider userInfoProvider) : base(connectionFactory, retryExecuter)
        {
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        }

        public bool IsUserCanAccessToConfigurationData(Guid configurationId)
        {
            var userId = _userInfoProvider.CurrentUser.UserId;

            return CheckConditionInternal(
                CacheType.IsUserCanAccessToConfigurationData,
                () => ExecuteQuerySingle<bool>(
                    "SELECT CASE WHEN COUNT(*)>0 THEN true ELSE false END FROM \"UserConfigurationsView\" WHERE \"UserId\"=@UserId and \"ConfigurationId\"=@ConfigurationId;",
                    new {UserId = userId,  ConfigurationId = configurationId }), userId  ,configurationId);
        }

        public bool IsUserCanAccessToProjectData(Guid projectId)
        {
            var userId = _userInfoProvider.CurrentUser.UserId;

            return CheckConditionInternal(
                CacheType.IsUserCanAccessToProjectData,
                () => ExecuteQuerySingle<bool>(
                    "SELECT CASE WHEN COUNT(*)>0 THEN true ELSE false END FROM \"UserConfigurationsView\" WHERE \"UserId\"=@UserId and \"ProjectId\"=@ProjectId;",
                    new {UserId = userId,  ProjectId = projectId }), userId, projectId);
        }

        public bool IsUserCanAccessToCustomerData(Guid customerId)
        {
            var userId = _userInfoProvider.CurrentUser.UserId;

            return CheckConditionInternal(
                CacheType.IsUserCanAccessToCustomerData,
                () => IsUserExistsForCustomer(customerId, userId), userId, customerId);
        }

        public bool IsUserCanAccessToArchiveData(Guid configurationId, int archiveId)
        {
            var userId = _userInfoProvider.CurrentUser.UserId;

            // The cache key is built from userId, configurationId and archiveId, so the same
            // archive checked under two configuration ids is cached as two entries.
            return CheckConditionInternal(
                CacheType.IsUserCanAccessToArchiveData,
                () => ExecuteQuerySingle<bool>(
                    "SELECT CASE WHEN COUNT(*)>0 THEN true ELSE false END FROM \"UserConfigurationsView\" WHERE \"UserId\"=@UserId and \"ArchiveId\"=@archiveId;",
                    new {UserId = userId,  ArchiveId = archiveId }), userId, configurationId, archiveId);
        }

        public bool IsUserCanAccessToAuditDetails(Guid customerId, int auditId)
        {
            var userId = _userInfoProvider.CurrentUser.UserId;

            // Grants access when the user holds the SuperAdmin role, or holds CustomerAdmin for
            // the given customer and the audit entry belongs to that customer.
            return CheckConditionInternal(
                CacheType.IsUserCanAccessToAuditDetails,
                () => ExecuteQuerySingle<bool>("SELECT CASE WHEN COUNT(\"Audit\".\"AuditId\")>0 THEN true ELSE false END FROM \"Audit\" " +
"inner join \"Users\" on \"Users\".\"Id\" = @UserId " +
"inner join \"Customers\" on \"Users\".\"CustomerId\" = \"Customers\".\"Id\" " +
"inner join \"AspNetUserRoles\" on \"Users\".\"Id\" = \"AspNetUserRoles\".\"UserId\" " +
"inner join \"AspNetRoles\" on \"AspNetUserRoles\".\"RoleId\" = \"AspNetRoles\".\"Id\" " +
"WHERE \"Audit\".\"AuditId\" = @AuditId and (\"AspNetRoles\".\"Name\" = 'SuperAdmin' or (\"AspNetRoles\".\"Name\" = 'CustomerAdmin' and \"Customers\".\"Id\" = @CustomerId and \"Audit\".\"CustomerId\" = \"Customers\".\"Id\"));",
                    new
                    {
                        UserId = userId,
                        CustomerId = customerId,
                        AuditId = auditId
                    }), userId, customerId, auditId);
        }

        public bool IsUserCanAccessToConnectionData(int connectionId)
        {
            var userId = _userInfoProvider.CurrentUser.UserId;

            // Access holds when the connection's customer is the customer of the current user's
            // Users row.
            return CheckConditionInternal(
                CacheType.IsUserCanAccessToPlatformConnectionData,
                () => ExecuteQuerySingle<bool>("SELECT CASE WHEN COUNT(\"PlatformConnections\".\"Id\") > 0 THEN TRUE ELSE FALSE END FROM \"PlatformConnections\" " +
"inner join \"Users\" on \"PlatformConnections\".\"CustomerId\" = \"Users\".\"CustomerId\"" +
"WHERE \"Users\".\"Id\" = @UserId AND \"PlatformConnections\".\"Id\" = @ConnectionId",
                new
                {
                    UserId = userId,
                    ConnectionId = connectionId,
                }), userId, connectionId );;
        }

        public bool IsUserBelongCustomer(Guid checkedUserId, Guid customerId)
        {
            // This check tests the user passed in, not the current user, yet AddKey files its key
            // under the current user's key set.
            return CheckConditionInternal(
                CacheType.IsUserBelongCustomer,
                () => IsUserExistsForCustomer(customerId, checkedUserId), checkedUserId, customerId);
        }

        /// <summary>
        /// Each argument is turned into a string with ToString, so none may be null, and their
        /// order is part of the key.
        /// </summary>
        private bool CheckConditionInternal(CacheType cacheType, Func<bool> checkFunc, params object[] arguments)
        {
            try
            {
                // Example: a project check for user U and project P gives the key
                // IsUserCanAccessToProjectData_U_P.
                var cacheKey = BuildCacheKey(cacheType, arguments.Select(x => x.ToString()).ToArray());

                var isAuthorized = _cacheProvider.GetOrNull<bool>(cacheKey);

                // A cached false counts as a hit, so a denial stays in force until it expires or
                // ClearCache runs for that user.
                if (isAuthorized.HasValue == false)
                {
                    _logger.Trace("No cached data found for operation: {CacheType}, cached key: {Key}. Executing sql-query.", cacheType.ToString("G"), cacheKey);

                    // The lookup and query run outside the lock, so two concurrent misses can both
                    // run the query and both write the same key.
                    isAuthorized = checkFunc();

                    // Expiry is an absolute time, sixty minutes after the local clock at the
                    // moment of caching.
                    _cacheProvider.Add(cacheKey, isAuthorized.Value, DateTime.Now.AddMinutes(DEFAULT_CACHE_TIME_MINUTES));
                    AddKey(cacheKey);
                }

                return isAuthorized.Value;
            }
            catch (Exception ex)
            {
                // Failures from the cache or the query are logged and thrown on, so a failed check
                // does not turn into a false answer.
                _logger.Error(ex, $"AuthorizationRepository something went wrong");
                throw ex;
            }
        }

        /// <summary>
        /// Removes each key in the user's key set, then the set itself; if no set is cached,
        /// nothing is removed. Keys from IsUserBelongCustomer sit in the caller's set, so clearing
        /// the checked user does not reach them.
        /// </summary>
        public void ClearCache(Guid userId)
        {
            lock (_syncRoot)
            {
                try
                {
                    _logger.Debug("Clearing cache for user: {UserId}", userId);

                    var keysSetKey = string.Format(KEYS_CACHE_KEY, userId);
                    var keysSet = _cacheProvider.Get<HashSet<string>>(keysSetKey);

                    if (keysSet != null)
                    {
                        foreach (var key in keysSet)
                        {
                            _cacheProvider.Remove(key);
                        }

                        _logger.Debug("Cleared keys: {KeysCount}", keysSet.Count);
                        _cacheProvider.Remove(keysSetKey);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Clear cache for user {UserId} failed", userId);
                    throw ex;
                }
            }
        }

        private string BuildCacheKey(CacheType cacheType, params string[] arguments)
        {
            return $"{cacheType:G}_{string.Join("_", arguments)}";
        }

        private void AddKey(string keyToAdd)
        {
            lock (_syncRoot)
            {
                // The set is chosen by the current user, not by the ids inside keyToAdd.
                var keysSetKey = string.Format(KEYS_CACHE_KEY, _userInfoProvider.CurrentUser.UserId);

                var keysSet = _cacheProvider.Get<HashSet<string>>(keysSetKey);

                if (keysSet == null)
                {
                    keysSet = new HashSet<string>();
                }

                if (keysSet.Contains(keyToAdd) == false)
                {
                    keysSet.Add(keyToAdd);
                }

                // The set is written back on every call with a fresh sixty-minute expiry, so it
                // lasts at least as long as its newest entry.
                _cacheProvider.Add(keysSetKey, keysSet, DateTime.Now.AddMinutes(DEFAULT_CACHE_TIME_MINUTES));
            }
        }

        /// <summary>
        /// Shared by the customer-access check and IsUserBelongCustomer; true when the view has any
        /// row pairing the user with the customer.
        /// </summary>
        private bool IsUserExistsForCustomer(Guid customerId, Guid userId)
        {
            return ExecuteQuerySingle<bool>(
                "SELECT CASE WHEN COUNT(*)>0 THEN true ELSE false END FROM \"UserConfigurationsView\" WHERE \"UserId\"=@UserId and \"CustomerId\"=@CustomerId;",
                new { UserId = userId, CustomerId = customerId });
        }

        /// <summary>
        /// Each member's name is the first segment of a cache key, so renaming a member changes the
        /// keys.
        /// </summary>
        private enum CacheType
        {
            IsUserCanAccessToConfigurationData,
            IsUserCanAccessToProjectData,
            IsUserCanAccessToCustomerData,
            IsUserCanAccessToArchiveData,
            IsUserCanAccessToAuditDetails,
            IsUserBelongCustomer,
            IsUserCanAccessToPlatformConnectionData
        }
    }
}
