/*
 * Adds a Dropbox OAuth2 sign-in step to the standard import settings controller. OAuth2 creates a
 * PKCE verifier and challenge, saves them under the admin email from the request, and returns the
 * Dropbox authorize URL carrying the challenge, so the later code exchange can present the
 * matching verifier. Failures come back as an unsuccessful status holding the exception message
 * rather than as an HTTP error.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Linq;
using NLog;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Configuration;
using PoweredBy.Web.Utils;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Web.Http;
using mireza.Migration.Core;
using PoweredBy.Common;
using PoweredBy.Domain.ConfigurationModels;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class DropBoxImportController : StandardConfigController<DropBoxImportSettingsModel, DropBoxImportSettings, DropBoxImportAdvancedSettingsModel, DropBoxImportAdvancedSettings>
    {
        private static readonly Logger _logger = LogManager.GetLogger("SharePointImportController");

        public DropBoxImportController(ICommonWebDependencies dependencies) : base(dependencies)
        {
        }

        /// <summary>
        /// Generates an appropriate OAuth2 URL
        /// </summary>
        [HttpPost]
        [TrackingRequest(UsingIpAddress = false)]
        public ActionResult<string> OAuth2([FromBody] DropBoxImportSettingsModel model)
        {
            string url;
            try
            {
                IEnumerable<string> headerValues;
                if (Request.Headers.TryGetValues("Origin", out headerValues))
                {
                    headerValues.FirstOrDefault();
                }

                string code_verifier;
                string code_challenge;
                // Fills both out values. The verifier is kept on the server and only the challenge
                // goes into the URL.
                CodeVerifier.Verify(out code_verifier, out code_challenge);

                DropboxDatabaseHelper.GetDropboxPKCE(_dependencies.ConfigurationProvider.Configuration, model.AdminEmail);

                DropboxPKCE pkce = new DropboxPKCE
                {
                    CodeChallenge = code_challenge,
                    CodeVerifier = code_verifier
                };
                
                // Saving must happen before the URL is returned, because the verifier is never
                // sent to the browser and is needed when the authorization code comes back.
                DropboxDatabaseHelper.SaveDropboxPKCE(_dependencies.ConfigurationProvider.Configuration, model.AdminEmail, pkce);

                // code_challenge_method=S256 tells Dropbox the challenge is a SHA-256 hash of the
                // verifier, and token_access_type=offline requests a refresh token along with the
                // access token.
                url = $"{"https://www.dropbox.com"}/oauth2/authorize?client_id=YOUR_DROPBOX_APP_KEY&response_type=code&code_challenge={code_challenge}&code_challenge_method=S256&token_access_type=offline";
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                _dependencies.AuditManager.AuditError("Error constructing the OAuth URL for SharePoint admin account.", ex);
                return new ActionResult<string>
                {
                    Status = new Status
                    {
                        Message = ex.Message,
                        Success = false
                    }
                };
            }

            return new ActionResult<string>
            {
                Status = new Status(true),
                Value = url
            };
        }
    }
}
