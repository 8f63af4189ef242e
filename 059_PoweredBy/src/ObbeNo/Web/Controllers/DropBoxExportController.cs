/*
 * Starts a Dropbox OAuth2 authorization that uses PKCE for the portal's Dropbox export settings,
 * while the settings handling itself comes from StandardConfigController. The OAuth2 action makes
 * a code verifier and a challenge, stores both against the admin email through
 * DropboxDatabaseHelper so a later step can present the verifier, and returns the Dropbox
 * authorize URL carrying the challenge. Failures are logged, audited and returned as an
 * unsuccessful result holding the exception message.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

using mireza.Migration.Core;
using MelveVia.Grpc.Common.Models;

using NLog;

using PoweredBy.Common.Models;

using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Domain.Models;


using PoweredBy.Web.Helpers;


using DropBoxExportSettingsModel = PoweredBy.Web.Models.Configuration.DropBoxExportSettingsModel;  // the portal's view model (the domain has an advanced model of the same name)
using DropBoxExportAdvancedSettingsModel = PoweredBy.Web.Models.Configuration.DropBoxExportAdvancedSettingsModel;  // the portal's view model (the domain has an advanced model of the same name)
namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class DropBoxExportController : StandardConfigController<DropBoxExportSettingsModel, DropBoxExportSettings, DropBoxExportAdvancedSettingsModel, DropBoxExportAdvancedSettings>
    {
        public DropBoxExportController(ICommonWebDependencies dependencies)
            : base(dependencies)
        {
        }
        private static readonly Logger Logger = LogManager.GetLogger(nameof(DropBoxExportController));

        [HttpPost]
        [AuthorizeAction(AccessLevel.Standard)]
        public ActionResult<string> OAuth2([FromBody] DropBoxExportSettingsModel model)
        {
            ActionResult<string> actionResult;
            try
            {
                var keys = Request.Headers.TryGetValues("X-Forwarded-Proto", out var values) ? values.FirstOrDefault() : null;
                // Verify hands back the verifier and challenge through out parameters; only the
                // challenge leaves the server, inside the URL below.
                CodeVerifier.Verify(out var codeVerifier, out var codeChallenge);
                var dropboxPKCE = DropboxDatabaseHelper.GetDropboxPKCE(_dependencies.ConfigurationProvider.Configuration, model.AdminEmail);
                dropboxPKCE = new DropboxPKCE
                {
                    CodeChallenge = codeChallenge,
                    CodeVerifier = codeVerifier
                };
                // The pair is stored before the URL is returned, so the stored verifier is the one
                // matching the challenge the user will authorize.
                DropboxDatabaseHelper.SaveDropboxPKCE(_dependencies.ConfigurationProvider.Configuration, model.AdminEmail, dropboxPKCE);

                // token_access_type=offline asks Dropbox for a refresh token, and
                // code_challenge_method=S256 declares the challenge to be the SHA-256 form of the
                // verifier.
                var authUrl = $"https://www.dropbox.com/oauth2/authorize?response_type=code&client_id=YOUR_DROPBOX_APP_KEY&token_access_type=offline&code_challenge_method=S256&code_challenge={codeChallenge}&redirect_uri=obbeno:///dropbox/oauth/redirect";

                return new ActionResult<string> { Status = new Status(true, null), Value = authUrl };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                _dependencies.AuditManager.AuditError("DropBoxExportController failed on OAuth2", e);
                // Errors are not rethrown; the caller gets Success false with the exception text
                // as the message.
                actionResult = new ActionResult<string> { Status = new Status { Message = e.Message, Success = false } };
            }
            return actionResult;
        }        
    }
}
