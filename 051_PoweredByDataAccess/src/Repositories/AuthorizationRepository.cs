/*
 * Answers whether a user may reach configuration, project, customer, archive or audit data, or
 * belongs to a customer. Each check runs a counting SQL query and caches the boolean result for 60
 * minutes. Each public check builds its own query delegate and hands it to CheckConditionInternal,
 * together with a cache kind and the values that identify the request. CheckConditionInternal
 * reads the cache first and calls the delegate only on a miss. Every key written on a miss is also
 * recorded in a per-user key set, so ClearCache can drop them together.
 */
using mireza.Common;
using NLog;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories
{
	public partial class AuthorizationRepository : BaseQueryRepository, IAuthorizationRepository
	{
		/// <summary>
		/// Its name, taken through ToString("G"), starts every cache key. Two checks given the same
		/// argument values therefore still get separate entries.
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

		/// <summary>
		/// It is static, so every instance in the process shares it. It guards the read, change and
		/// write of a user's key set in AddKey and ClearCache.
		/// </summary>
		private static object _syncRoot = new object();

		private static readonly Logger _logger = LogManager.GetLogger("AuthorizationRepository");

		private readonly ICacheProvider _cacheProvider;

		private readonly IUserInfoProvider _userInfoProvider;

		/// <summary>
		/// Format of the cache key that holds a user's set of authorization keys; AddKey and
		/// ClearCache build the same string inline.
		/// </summary>
		private const string KEYS_CACHE_KEY = "AUTHORIZATION-KEYS-{0}";

		private const int DEFAULT_CACHE_TIME_MINUTES = 60;

		public AuthorizationRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter, ICacheProvider cacheProvider, IUserInfoProvider userInfoProvider)
			: base(connectionFactory, retryExecuter)
		{
			_cacheProvider = (cacheProvider ?? throw new ArgumentNullException("cacheProvider"));
			_userInfoProvider = (userInfoProvider ?? throw new ArgumentNullException("userInfoProvider"));
		}

		public bool IsUserCanAccessToConfigurationData(Guid configurationId)
		{
			Guid userId = _userInfoProvider.CurrentUser.UserId;
			return CheckConditionInternal(CacheType.IsUserCanAccessToConfigurationData, () => ExecuteSingleQueryInternal<bool>("SELECT CASE WHEN COUNT(*)>0 THEN 1 ELSE 0 END FROM [dbo].[UserConfigurationsView] WHERE UserId=@UserId and ConfigurationId=@ConfigurationId", null, new
			{
				UserId = userId,
				ConfigurationId = configurationId
			}), userId, configurationId);
		}

		public bool IsUserCanAccessToProjectData(Guid projectId)
		{
			Guid userId = _userInfoProvider.CurrentUser.UserId;
			return CheckConditionInternal(CacheType.IsUserCanAccessToProjectData, () => ExecuteSingleQueryInternal<bool>("SELECT CASE WHEN COUNT(*)>0 THEN 1 ELSE 0 END FROM [dbo].[UserConfigurationsView] WHERE UserId=@UserId and ProjectId=@ProjectId", null, new
			{
				UserId = userId,
				ProjectId = projectId
			}), userId, projectId);
		}

		public bool IsUserCanAccessToCustomerData(Guid customerId)
		{
			Guid userId = _userInfoProvider.CurrentUser.UserId;
			return CheckConditionInternal(CacheType.IsUserCanAccessToCustomerData, () => IsUserExistsForCustomer(customerId, userId), userId, customerId);
		}

		/// <summary>
		/// The query matches on archiveId alone; configurationId only becomes part of the cache
		/// key.
		/// </summary>
		public bool IsUserCanAccessToArchiveData(Guid configurationId, int archiveId)
		{
			Guid userId = _userInfoProvider.CurrentUser.UserId;
			return CheckConditionInternal(CacheType.IsUserCanAccessToArchiveData, () => ExecuteSingleQueryInternal<bool>("SELECT CASE WHEN COUNT(*)>0 THEN 1 ELSE 0 END FROM [dbo].[UserConfigurationsView] WHERE UserId=@UserId and ArchiveId=@archiveId", null, new
			{
				UserId = userId,
				archiveId = archiveId
			}), userId, configurationId, archiveId);
		}

		public bool IsUserCanAccessToAuditDetails(Guid customerId, int auditId)
		{
			Guid userId = _userInfoProvider.CurrentUser.UserId;
			// True only when the audit row exists and the user has role 1, or role 2 and belongs
			// to the given customer, whose audit row it is.
			return CheckConditionInternal(CacheType.IsUserCanAccessToAuditDetails, () => ExecuteSingleQueryInternal<bool>("SELECT CASE WHEN COUNT([dbo].[Audit].[AuditId])>0 THEN 1 ELSE 0 END FROM [dbo].[Audit] inner join [dbo].[Users] on [dbo].[Users].[Id] = @UserId inner join [dbo].[Customers] on [dbo].[Users].[CustomerId] = [dbo].[Customers].[Id] inner join [dbo].[Roles] on [dbo].[Users].RoleId = [dbo].[Roles].[Id] WHERE [dbo].[Audit].[AuditId] = @AuditId and ([dbo].[Roles].[Id] = 1 or ([dbo].[Roles].[Id] = 2 and [dbo].[Customers].[Id] = @CustomerId and [dbo].[Audit].[CustomerId] = [dbo].[Customers].[Id]))", null, new
			{
				CustomerId = customerId,
				UserId = userId,
				AuditId = auditId
			}), userId, customerId, auditId);
		}

		/// <summary>
		/// Unlike the other checks, this one tests the given user rather than the current one. It
		/// shares IsUserExistsForCustomer with IsUserCanAccessToCustomerData, and the separate
		/// cache kind keeps their entries apart.
		/// </summary>
		public bool IsUserBelongCustomer(Guid checkedUserId, Guid customerId)
		{
			return CheckConditionInternal(CacheType.IsUserBelongCustomer, () => IsUserExistsForCustomer(customerId, checkedUserId), checkedUserId, customerId);
		}

		private bool CheckConditionInternal(CacheType cacheType, Func<bool> checkFunc, params object[] arguments)
		{
			try
			{
				// Example: kind IsUserCanAccessToArchiveData with user U, configuration C and
				// archive 5 gives the key "IsUserCanAccessToArchiveData_U_C_5".
				string argument = BuildCacheKey(cacheType, arguments.Select((object b) => b.ToString()).ToArray());
				bool? allowed = _cacheProvider.GetOrNull<bool>(argument);
				if (!allowed.HasValue)
				{
					_logger.Trace("No cached data found for operation: {CacheType}, cached key: {Key}. Executing sql-query.", cacheType.ToString("G"), argument);
					// Both true and false results are cached, so a denial also lasts until expiry
					// or until ClearCache runs.
					allowed = checkFunc();
					_cacheProvider.Add(argument, allowed.GetValueOrDefault(), DateTime.Now.AddMinutes(60.0));
					// The key is recorded in the current user's set, even when the check was for
					// another user, as in IsUserBelongCustomer.
					AddKey(argument);
				}
				return allowed.GetValueOrDefault();
			}
			catch (Exception exception)
			{
				_logger.Error(exception, "AuthorizationRepository something went wrong");
				throw exception;
			}
		}

		/// <summary>
		/// Removes every cached result recorded for the user, then the key set itself. When no set
		/// is cached, nothing is removed.
		/// </summary>
		public void ClearCache(Guid userId)
		{
			lock (_syncRoot)
			{
				try
				{
					_logger.Debug("Clearing cache for user: {UserId}", userId);
					string jeyForRemove = $"AUTHORIZATION-KEYS-{userId}";
					HashSet<string> keyList = _cacheProvider.Get<HashSet<string>>(jeyForRemove);
					if (keyList != null)
					{
						foreach (var i in keyList)
						{
							_cacheProvider.Remove(i);
						}
						_logger.Debug("Cleared keys: {KeysCount}", keyList.Count);
						_cacheProvider.Remove(jeyForRemove);
					}
				}
				catch (Exception exception)
				{
					_logger.Error(exception, "Clear cache for user {UserId} failed", userId);
					throw exception;
				}
			}
		}

		private string BuildCacheKey(CacheType cacheType, params string[] arguments)
		{
			return cacheType.ToString("G") + "_" + string.Join("_", arguments);
		}

		private void AddKey(string keyToAdd)
		{
			lock (_syncRoot)
			{
				// Each add rewrites the whole set and moves its expiry 60 minutes ahead. The set
				// can therefore outlive the earliest entries it lists.
				string keysCacheKey = $"AUTHORIZATION-KEYS-{_userInfoProvider.CurrentUser.UserId}";
				HashSet<string> keyList = _cacheProvider.Get<HashSet<string>>(keysCacheKey);
				if (keyList == null)
				{
					keyList = new HashSet<string>();
				}
				if (!keyList.Contains(keyToAdd))
				{
					keyList.Add(keyToAdd);
				}
				_cacheProvider.Add(keysCacheKey, keyList, DateTime.Now.AddMinutes(60.0));
			}
		}

		/// <summary>
		/// Returns true when at least one row in the view links the user to the customer. The CASE
		/// turns the count into 1 or 0, which is read as a bool.
		/// </summary>
		private bool IsUserExistsForCustomer(Guid customerId, Guid userId)
		{
			return ExecuteSingleQueryInternal<bool>("SELECT CASE WHEN COUNT(*)>0 THEN 1 ELSE 0 END FROM [dbo].[UserConfigurationsView] WHERE UserId=@UserId and CustomerId=@CustomerId", null, new
			{
				UserId = userId,
				CustomerId = customerId
			});
		}
	}
}
