/*
 * Gets and caches two Zimbra session tokens, an admin token and an optional one for a delegate
 * user, for a ZimbraSoap it creates with itself as the token source. ZimbraSoap reads them through
 * the getters and calls the Refresh methods when the server reports AUTH_EXPIRED. Each token has
 * its own lock, used for both reads and refreshes.
 */
using System;

namespace mireza.Migration.Zimbra
{
    using NLog;
    using Core;

    public class ZimbraToken
    {
        private readonly Configuration configuration;
        private static readonly Logger logger = LogManager.GetLogger("ZimbraToken");

        private string _adminAuthToken;
        private readonly object _adminAuthLock = new object();

        private string _adminDelegatedAuthToken;
        private readonly object _adminDelegatedAuthLock = new object();

        private readonly string user;
        private readonly string soapUrl;
        private readonly ZimbraSoap soap;

        /// <summary>
        /// The order matters: user and soapUrl must be set before the first refresh because the
        /// login call reads them, and the admin login must precede the delegate one, which is sent
        /// under the admin token.
        /// </summary>
        public ZimbraToken(Configuration configuration, string delegateUser = null)
        {
            this.configuration = configuration ?? throw new ArgumentNullException("Configuration");
            user = delegateUser;
            soapUrl = ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress);
            soap = new ZimbraSoap(this, configuration);

            RefreshAdminToken();

            if (!string.IsNullOrEmpty(delegateUser))
            {
                RefreshDelegateToken();
            }
        }

        internal string GetDelegateUser()
        {
            return user;
        }

        internal string GetAdminToken()
        {
            lock (_adminAuthLock)
            {
                return _adminAuthToken;
            }
        }

        internal string GetDelegateToken()
        {
            lock (_adminDelegatedAuthLock)
            {
                return _adminDelegatedAuthToken;
            }
        }

        internal string GetEmptyToken()
        {
            return string.Empty;
        }

        /// <summary>
        /// The lock is held across the network call, so readers of the admin token wait until the
        /// refresh finishes.
        /// </summary>
        internal void RefreshAdminToken()
        {
            lock (_adminAuthLock)
            {
                _adminAuthToken = soap.AuthenticateAdmin(soapUrl, configuration.ZimbraAdminName, configuration.ZimbraAdminPassword);
            }
        }

        /// <summary>
        /// With no delegate user this only logs a warning; otherwise it holds the delegate lock
        /// while the login call also takes the admin lock through GetAdminToken.
        /// </summary>
        internal void RefreshDelegateToken()
        {
            if (string.IsNullOrEmpty(GetDelegateUser()))
            {
                logger.Warn("user was null, no need to request delegate authentication token");
                return;
            }

            lock (_adminDelegatedAuthLock)
            {
                _adminDelegatedAuthToken = soap.AuthenticateDelegate(soapUrl, GetDelegateUser());
            }
        }
    }
}
