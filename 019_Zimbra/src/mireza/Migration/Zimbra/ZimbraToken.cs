/*
 * Holds an admin token and, when a delegate user is given, a token for that account, both fetched
 * at construction through a ZimbraSoap that receives this instance. ZimbraSoap reads the tokens on
 * each request and calls the refresh methods when a token expires. Each token has its own lock, so
 * a read waits while that same token is being refreshed.
 */
using System;
using mireza.Migration.Core;
using mireza.Common;
using NLog;

namespace mireza.Migration.Zimbra
{
    public class ZimbraToken
    {
        private readonly Configuration _configuration;
        private readonly string soap;
        private readonly ZimbraSoap _request;
        private string _zimbraAdminToken;
        private string _zimbraSessionToken;
        private readonly string _account;
        private readonly object adminlock = new object();
        private readonly object sessionlock = new object();

        /// <summary>
        /// The SOAP URL is built from ZimbraServerAddress. Construction performs network logins, so
        /// a login that still fails after its retries throws from here.
        /// </summary>
        public ZimbraToken(Configuration configuration, string delegateUser = null)
        {
            _configuration = configuration ?? throw new ArgumentNullException("configuration");
            _account = delegateUser;
            soap = ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress);

            _request = new ZimbraSoap(this, configuration);

            RefreshAdminToken();


            if (!string.IsNullOrEmpty(delegateUser))
            {
                RefreshDelegateToken();

            }
        }

        private static readonly Logger logger = LogManager.GetLogger("zimbra");

        internal string GetDelegateUser()
        {
            return _account;
        }

        internal string GetAdminToken()
        {
            lock (adminlock)
            {
                return _zimbraAdminToken;
            }
        }

        internal string GetDelegateToken()
        {
            lock (sessionlock)
            {
                return _zimbraSessionToken;
            }
        }

        internal string GetEmptyToken()
        {
            return string.Empty;
        }

        internal void RefreshAdminToken()
        {
            lock (adminlock)
            {
                _zimbraAdminToken = _request.AuthenticateAdmin(soap, _configuration.ZimbraAdminName, _configuration.ZimbraAdminPassword);
            }
        }

        internal void RefreshDelegateToken()
        {
            // With no delegate user, only a warning is logged and the delegate token stays null.
            if (string.IsNullOrEmpty(GetDelegateUser()))
            {
                logger.Warn("ZimbraDelegateToken cant be initialized");
                return;
            }
            lock (sessionlock)
            {
                _zimbraSessionToken = _request.AuthenticateDelegate(soap, GetDelegateUser());
            }
        }
    }
}
