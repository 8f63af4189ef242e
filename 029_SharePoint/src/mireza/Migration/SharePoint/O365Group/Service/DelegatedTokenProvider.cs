using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Authentication;
using mireza.Migration.SharePoint.Common.Interfaces;
using Microsoft.Kiota.Abstractions.Authentication;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace mireza.Migration.SharePoint.O365Group.Service
{
    /// <summary>
    /// Authentication provider for delegated permissions.
    /// </summary>
    public class DelegatedTokenProvider : IAccessTokenProvider
    {
        #region Private Members

        /// <summary>
        /// The Microsoft authentication manager instance.
        /// </summary>
        private readonly IMicrosoftAuthenticationManager _authManager;

        /// <summary>
        /// The allowed hosts validator.
        /// </summary>
        private readonly AllowedHostsValidator _allowedHostsValidator;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegatedTokenProvider"/> class.
        /// </summary>
        /// <param name="configurationResolver">Configuration resolver.</param>
        public DelegatedTokenProvider(
            IConfigurationResolver configurationResolver)
        {
            // A fresh validator with no hosts set; Kiota treats an empty allowed-hosts set as
            // allowing every host.
            _allowedHostsValidator = new AllowedHostsValidator();

            // Each provider builds its own authentication manager instance.
            _authManager = new MicrosoftAuthenticationManager(configurationResolver);
        }

        #endregion Constructor

        #region IAccessTokenProvider

        /// <summary>
        /// Gets the authorization token.
        /// </summary>
        /// <param name="uri">The current request uri for which the auth token is being sent.</param>
        /// <param name="additionalAuthenticationContext">(Optional) A dictionary with additional parameters. Not used yet.</param>
        /// <param name="cancellationToken">(Optional) The <see cref="CancellationToken"/> for the current async request.</param>
        /// <returns>The authorization token.</returns>
        public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Same shape as the application provider, but asks for the delegated-permission Graph
            // token; uri and context are ignored.
            var authenticationResult = _authManager.GetGraphAccessTokenDelegated();
            var accessToken = authenticationResult.AccessToken;

            // The token is fetched synchronously and wrapped, so this call blocks until the
            // manager returns.
            return Task.FromResult(accessToken);
        }

        /// <summary>
        /// Gets the <see cref="AllowedHostsValidator"/> instance used by this service.
        /// </summary>
        public AllowedHostsValidator AllowedHostsValidator => _allowedHostsValidator;

        #endregion IAccessTokenProvider
    }
}
