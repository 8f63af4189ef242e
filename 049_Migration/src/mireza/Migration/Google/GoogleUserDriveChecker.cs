/*
 * Answers whether a Google user has Drive and may share outside the domain, consulting three
 * sources in order. It tries an in-memory LRU first, then a persisted InternalDriveUserStatus
 * loaded under a named mutex, and last the Drive About endpoint. The public methods all go through
 * UserDriveEnabled and differ only in which flag they return. A fresh API answer is saved to the
 * persisted status and added to the LRU. Sharing counts as allowed unless the domain sharing
 * policy is INTERNAL, PRIVATE or unknown.
 */
using mireza.Common;
using mireza.Migration.Core;
using Google.Apis.Drive.v2.Data;
using Google.GData.Client;
using NLog;
using System;
using System.Net;
using System.Threading;
using static mireza.Migration.Google.GoogleExtensions;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Checks User for Drive permissions, in cache or running a check against Google API
    /// </summary>
    /// <seealso cref="IUserDriveChecker" />
    public class GoogleUserDriveChecker : IUserDriveChecker
    {
        /// <summary>
        /// In-process LRU holding the two flags per email, with capacity 200; entries are added
        /// only after an API check, so it sits in front of both the persisted status and the Drive
        /// call.
        /// </summary>
        private readonly BitFaster.Caching.Lru.ConcurrentLru<string, (bool, bool)> _cache = new BitFaster.Caching.Lru.ConcurrentLru<string, (bool, bool)>(200);
        private readonly Configuration _configuration;
        private readonly string _domain;
        private readonly bool _export;

        private readonly GoogleServiceFactory _serviceFactory;
        public GoogleUserDriveChecker(Configuration configuration, bool export)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _export = export;
            // The export flag selects which domain keys the mutex name and the persisted status,
            // so export-side and import-side checks of the same address are kept apart.
            _domain = export ? configuration.GoogleExportDomain : configuration.GMailDomain;

            _serviceFactory = new GoogleServiceFactory(_configuration);
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public InternalDriveUserStatus GetUserDriveStatus(string userEmail)
        {
            var user = UserDriveEnabled(userEmail);

            return new InternalDriveUserStatus()
            {
                IsEnabled = user.Enabled,
                IsAllowedToShareExternally = user.IsAllowedShareExternal
            };
        }

        public bool ValidateUserHasDriveEnabled(string userEmail)
        {
            return UserDriveEnabled(userEmail).Enabled;
        }

        public bool ValidateUserIsAllowedToShareExternally(string userEmail)
        {
            return UserDriveEnabled(userEmail).IsAllowedShareExternal;
        }

        private (bool Enabled, bool IsAllowedShareExternal) UserDriveEnabled(string userEmail)
        {
            if (_cache.TryGet(userEmail, out var retval))
            {
                return retval;
            }

            // A named mutex per domain and email is held while the persisted status is read, the
            // API called and the result saved; it is released in the finally before the using
            // block disposes it.
            using (Mutex mutex = MutexLocker.GetAndWait(GetCachingMutexName(userEmail)))
            {
                try
                {
                    if (LoadCachedUserInfo(userEmail, out var userStatus))
                    {// user found in cache
                        return (userStatus.IsEnabled, userStatus.IsAllowedToShareExternally);
                    }

                    // check drive user 
                    var about = GetDriveUserInfo(userEmail);
                    // A null About means the API answered 401 or reported a disabled service; the
                    // user is then recorded as neither Drive-enabled nor allowed to share, and
                    // that negative result is saved and cached like a positive one.
                    if (about == null)
                    {
                        userStatus.IsEnabled = false;
                        userStatus.IsAllowedToShareExternally = false;
                    }
                    else
                    {
                        userStatus.IsEnabled = true;
                        userStatus.IsAllowedToShareExternally = GetAllowShareExternally(about);
                    }

                    // A failed save is only logged; the result is still cached in memory and
                    // returned.
                    if (userStatus.Save() == false)
                    {
                        _logger.Warn("Saving of cache value for {0} failed! User: {1}", userStatus.IsEnabled, userEmail);
                    }

                    // Cache value result
                    var tuple = (userStatus.IsEnabled, userStatus.IsAllowedToShareExternally);

                    _cache.AddOrUpdate(userEmail, tuple);
                    return tuple;
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// A status object for the domain and email is always created, even when Load fails, so the
        /// caller fills in and saves that same object.
        /// </summary>
        private bool LoadCachedUserInfo(string email, out InternalDriveUserStatus userStatus)
        {
            userStatus = new InternalDriveUserStatus(_configuration, _domain, email);
            if (userStatus.Load(email))
            {
                return true;
            }
            return false;
        }

        private About GetDriveUserInfo(string email)
        {
            try
            {
                _logger.Trace("Running Drive-User-Check for {0}", email);

                // Check Drive-User present
                return _serviceFactory
                    .Drive(email, _export, Core.MaaS.AdminPermissionType.Unknown)
                    .About
                    .Get()
                    .ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, scope: ScopeMessageType.Unknown, message: "ValidateUserIsAllowedToShareExternally");
            }
            catch (global::Google.GoogleApiException gex)
            {
                _logger.Warn(gex, "Unable to get Drive information for " + email + ". Check that the user is Drive-enabled.");
                // Only these two refusals turn into a null result; any other API error propagates,
                // so nothing is saved or cached for that user.
                if (IsAccessNotAllowedError(gex) || IsNotAccessableError(gex))
                {
                    _logger.Warn("Either access is not allowed, or the API is not activated.");
                    return null;
                }
                throw;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unable to drive-check user {userdomain}.", email);

                throw;
            }
        }

        private bool IsAccessNotAllowedError(global::Google.GoogleApiException gex)
        {
            return gex.HttpStatusCode == HttpStatusCode.Unauthorized;
        }
        private bool IsNotAccessableError(global::Google.GoogleApiException gex)
        {
            // Matches a 403 whose message contains service_disabled in any letter case, for
            // example SERVICE_DISABLED.
            return gex.HttpStatusCode == HttpStatusCode.Forbidden
                && !string.IsNullOrEmpty(gex.Message)
                && gex.Message.ToLower().Contains("service_disabled");
        }

        private string GetCachingMutexName(string userEmail)
        {
            return $"DRIVE-{_domain}-{userEmail}";
        }

        /// <summary>Domain sharing policies that GetAllowShareExternally counts (compared ignoring case).</summary>
        private const string INTERNAL = "INTERNAL";
        private const string PRIVATE = "PRIVATE";

        /// <summary>
        /// Example: a policy of Internal or private gives false, any other text such as ALLOWED
        /// gives true, and a null About or an empty policy gives false.
        /// </summary>
        private bool GetAllowShareExternally(About about)
        {
            if (about == null || string.IsNullOrEmpty(about.DomainSharingPolicy))
            {// domain setting unknown, return false so we know per user check what it is
                return false;
            }

            return !(string.Equals(INTERNAL, about.DomainSharingPolicy, StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(PRIVATE, about.DomainSharingPolicy, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
