/*
 * Starts a Dropbox sign-in using PKCE and saves Dropbox connections that already carry an
 * authorisation code. OAuth2 saves the connection first so it has an id. It then stores a freshly
 * made code verifier and challenge in the auth data repository under that id, and returns the
 * Dropbox authorise URL with the challenge in it. Post refuses to save without an authorisation
 * code. GetDropboxAccessToken exchanges a code and its verifier for a token at Dropbox's token
 * endpoint. The repository is created once per controller from the shared connection string and
 * the current instance id.
 */
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using mireza.Migration.Core.SqlDatabase.Models;
using Newtonsoft.Json;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using RestSharp;
using System;
using System.Net;
using System.Web.Http;

namespace PoweredBy.Web.Controllers
{
    public class ConnectionsDropboxAdditionalController : StandardConnectionsController<Domain.ConfigurationModels.Connections.ConnectionDetailsDropboxModel>
    {
        private readonly IAuthDataRepository authDataRepository;

        public ConnectionsDropboxAdditionalController(ICommonWebDependencies dependencies, IRepositoryFactory repositoryFactory) : base(dependencies)
        {
            if (repositoryFactory == null)
            {
                throw new ArgumentNullException(nameof(repositoryFactory));
            }

            // The repository is tied to this instance's id, so PKCE records are read and written
            // for this instance alone.
            authDataRepository = repositoryFactory.BuildAuthDataRepository(dependencies.ConnectionFactory.ConnectionString, mireza.Common.InstanceHelper.GetInstanceId());
        }

        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("controllers");

        [HttpGet]
        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_Get_Connection_Action", "Dropbox")]
        public override MelveVia.Grpc.Common.Models.ActionResult<Domain.ConfigurationModels.Connections.ConnectionDetailsDropboxModel> Get(int id = 0, mireza.Migration.Core.PlatformConnectionType platformConnectionType = mireza.Migration.Core.PlatformConnectionType.MigrationSource)
        {
            return base.Get(id, platformConnectionType);
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.Standard)]
        [AuditAction("Audit_DropBox_OAuth2_Action")]
        public MelveVia.Grpc.Common.Models.ActionResult<string> OAuth2([FromBody] Domain.ConfigurationModels.Connections.ConnectionDetailsDropboxModel model)
        {
            string url;
            try
            {
                string ConvertedCodeChallange, ConvertedCodeVerifier;
                // Verify hands back a new verifier and its challenge through out parameters. The
                // verifier is kept on the server and only the challenge goes into the URL.
                CodeVerifier.Verify(out ConvertedCodeVerifier, out ConvertedCodeChallange);

                //This will just insert the base connections details
                var saved = base.Post(model);
                // A new connection (Id 0) takes the id from the save, so the PKCE record below is
                // keyed to the stored connection and not to 0.
                if (model.Id == 0)
                {
                    model.Id = saved.Value;
                }

                //This is used for this connections migration only
                var DropArgs = new DropboxPKCE()
                {
                    CodeChallenge = ConvertedCodeChallange,
                    CodeVerifier = ConvertedCodeVerifier,
                    UserId = model.AdminEmail,
                    Id = model.AdminEmail,
                    Locker = Guid.NewGuid().ToString(),
                };

                // The verifier must be stored before the user is sent to Dropbox, because the
                // token exchange later needs the verifier that matches this challenge.
                CreateDropboxPKCECache(model.Id, DropArgs);

                // code_challenge_method=S256 tells Dropbox the challenge is a SHA-256 hash of the
                // verifier. token_access_type=offline asks for a token that can be refreshed
                // without the user.
                url = $"{mireza.Migration.Dropbox.DropboxService.OAuth2AuthorisePath}?response_type=code&token_access_type=offline&client_id={mireza.Migration.Dropbox.DropboxService.ClientIdBusiness}&code_challenge_method=S256&code_challenge={ConvertedCodeChallange}";
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _dependencies.AuditManager.AuditError("AuditGoogleOAuth2NextUrlError", e);
                // On any failure the caller gets a failed status carrying the exception message
                // instead of a URL.
                return new MelveVia.Grpc.Common.Models.ActionResult<string>
                {
                    Status = new MelveVia.Grpc.Common.Models.Status()
                    {
                        Message = e.Message,
                        Success = false
                    }
                };
            }

            return new MelveVia.Grpc.Common.Models.ActionResult<string>
            {
                Status = new MelveVia.Grpc.Common.Models.Status(true),
                Value = url
            };
        }

        [AuditAction("Audit_Post_Connection_Action", "Dropbox")]
        [AuthorizeAction(AccessLevel.Standard)]
        public override Web.Models.Notifications.NotificationActionResult<int> Post(Domain.ConfigurationModels.Connections.ConnectionDetailsDropboxModel model)
        {
            try
            {
                // A missing or empty code throws here and is caught below, so the caller gets the
                // standard error response and nothing is saved.
                if (string.IsNullOrEmpty(model.AuthorisationCode))
                {
                    throw new ArgumentNullException(nameof(model.AuthorisationCode));
                }

                {
                    // The save is inside the try block, so failures in base.Post are also logged
                    // and audited.
                    var result = base.Post(model);
                    return result;
                }
            }
            catch (Exception e)
            {
                // We log all unhandled exceptions
                _logger.Error(e);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(Domain.Localization.AuditMessage.auditConnectionErrorKey, "Dropbox"), e);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Both arguments are checked before any network call. The token request is sent as form
        /// parameters: the code, the verifier that matches the earlier challenge, grant_type
        /// authorization_code and access_type offline.
        /// </summary>
        private DropboxOAuthCache GetDropboxAccessToken(string code, string codeVerifier)
        {
            string grant_type = "authorization_code";

            if (string.IsNullOrEmpty(code))
            {
                throw new ArgumentNullException(nameof(code));
            }

            if (string.IsNullOrEmpty(codeVerifier))
            {
                throw new ArgumentNullException(nameof(codeVerifier));
            }

            // The request goes to the business host and sends the application's user agent string.
            var client = new RestClient(mireza.Migration.Dropbox.DropboxService.HostBusiness) { UserAgent = mireza.Common.VersionHelper.GetUserAgent() };

            var request = new RestRequest("oauth2/token", Method.POST);

            request.AddParameter("code", code);
            request.AddParameter("access_type", "offline");
            request.AddParameter("code_verifier", codeVerifier);
            request.AddParameter("grant_type", grant_type);

            var tokenInfo = client.Execute(request);

            // A null response or any status other than 200 OK throws, so no token is parsed from
            // an error body.
            if (tokenInfo == null || tokenInfo.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Do more error handling");
            }

            // The response body is read as JSON into the token cache type.
            return JsonConvert.DeserializeObject<DropboxOAuthCache>(tokenInfo.Content);
        }

        /// <summary>
        /// Each PKCE record is stored as JSON under the connection id and the fixed identifier
        /// "dropboxpkce", taken from the type name in lower case.
        /// </summary>
        private void CreateDropboxPKCECache(int connectionId, DropboxPKCE pkce)
        {
            var record = new AuthDataEntry
            {
                ConnectionId = connectionId,
                Identifier = nameof(mireza.Migration.Core.DropboxPKCE).ToLowerInvariant(),
                Data = JsonConvert.SerializeObject(pkce)
            };

            // InsertOrUpdate is used, so starting the sign-in again for the same connection goes
            // through this same call.
            authDataRepository.InsertOrUpdate(record);
        }
    }
}
