/*
 * Runs the delegated-admin OAuth2 authorization-code flow with Microsoft Graph for an Office
 * connection. OAuth2 builds the sign-in URL and packs the connection id and the anti-forgery
 * header token into a JSON state parameter. The provider then redirects the browser to one of two
 * CallBack overloads. The error overload reports failure. The code overload checks the
 * anti-forgery token, redeems the code, stores the raw token response in the auth data repository
 * and saves the new key on the connection. Either way, the outcome is pushed to the browser as an
 * event and the reply is localized text.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using mireza.Migration.Core.SqlDatabase.Models;
using NLog;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Connections;
using PoweredBy.Web.Models.Notifications;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Helpers;
using System.Web.Http;
using Microsoft.Owin;
using Newtonsoft.Json;


namespace PoweredBy.Web.Controllers
{
    public class ConnectionsOfficeDelegatedAdController : StandardConnectionsController<ConnectionDetailsOfficeModel>
    {
        /// <summary>
        /// Holds token responses per connection and key; it is built from the configured connection
        /// string and this instance's id.
        /// </summary>
        private readonly IAuthDataRepository _authDataRepository;
        // The request header that carries the anti-forgery form token (the one ValidateAntiForgeryAttribute reads).
        private static readonly string _antiForgeryHttpHeaderName = StringResolver.ResolveString(-755337351);
        /// <summary>
        /// Carries each OAuth2 outcome to the browser as an event, separately from the plain text
        /// the callback returns.
        /// </summary>
        private readonly IWebEventsToBrowser _webEventsToBrowser;
        public ConnectionsOfficeDelegatedAdController(ICommonWebDependencies dependencies, IWebEventsToBrowser webEventsToBrowser, IRepositoryFactory repositoryFactory) : base(dependencies)
        {
            if (repositoryFactory == null)
                throw new ArgumentNullException(nameof(repositoryFactory));

            _authDataRepository = repositoryFactory.BuildAuthDataRepository(dependencies.ConnectionFactory.ConnectionString, InstanceHelper.GetInstanceId());

            _webEventsToBrowser = webEventsToBrowser ?? throw new ArgumentNullException(nameof(webEventsToBrowser));
        }

        private static readonly Logger Logger = LogManager.GetLogger("Web.ConnectionsOfficeDelegatedAD");

        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Get_Connection_Action", "Office")]
        public override ActionResult<ConnectionDetailsOfficeModel> Get(int id = 0, PlatformConnectionType platformConnectionType = PlatformConnectionType.Source)
        {
            return base.Get(id, platformConnectionType);
        }

        [AuthorizeAction(AccessLevel.Default)]
        [AuditAction("Audit_Post_Connection_Action", "Office")]
        public override NotificationActionResult<int> Post(ConnectionDetailsOfficeModel model)
        {
            try
            {
                return base.Post(model);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                _dependencies.AuditManager.AuditError(AuditMessage.Create(AuditMessageKeys.Generic_Error, new object[] { "Office" }), e);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Returns the authorize URL as the value instead of redirecting. Failures come back as a
        /// failed status carrying the exception's message, not as an exception.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Default)]
        public ActionResult<string> OAuth2([FromBody] ConnectionDetailsOfficeModel model)
        {
            var callbackUrl = GetCallBackUrl();

            string redirectUrl, state, url;

            try
            {
                var stateModel = new OfficeDelegatedOAuth2StateModel { ConnectionId = model.Id };
                // The callback arrives as a plain redirect without this header, so the token
                // travels in the state and is checked there against the anti-forgery cookie. A
                // missing header leaves it null.
                if (Request.Headers.TryGetValues(_antiForgeryHttpHeaderName, out var headers))
                {
                    stateModel.VerificationToken = headers.FirstOrDefault();
                }

                // Scheme, host, port and application path are used for the redirect URL; it must
                // match the one sent again when redeeming the code.
                redirectUrl = GetCallBackUrl() + UrlsHelper.OfficeOAuth2CallBack;
                state = JsonConvert.SerializeObject(stateModel);
                // State is JSON, URL-encoded and passed as the state parameter.
                url = GetGraphAuthUrl(model.MicrosoftGraphClientIdDelegated, redirectUrl, state);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                _dependencies.AuditManager.AuditError("Microsoft Graph OAuth2 obtain authorization code failed", e);
                return new ActionResult<string>
                {
                    Status = new Status { Message = e.Message, Success = false }
                };
            }

            return new ActionResult<string>
            {
                Status = new Status(true, null), Value = url
            };
        }


        /// <summary>
        /// Web API picks this overload when the provider's redirect carries error parameters
        /// instead of a code; it always reports failure.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [Marker]
        public string CallBack(string error, string error_description, string error_uri, string state)
        {
            try
            {
                var stateModel = JsonConvert.DeserializeObject<OfficeDelegatedOAuth2StateModel>(state);
                var oAuth2CompletedEvent = new OfficeDelegatedOAuth2CompletedEvent
                {
                    UserId = _dependencies.UserInfoProvider.CurrentUser.UserId,
                    ConnectionId = stateModel.ConnectionId,
                    Success = false
                };

                // CheckVerificationToken returns true when the check fails. A token mismatch is
                // reported in place of the provider's error code, and the error description goes
                // only to the log.
                if (CheckVerificationToken(stateModel.VerificationToken, out var errorMessage))
                {
                    oAuth2CompletedEvent.ErrorMessage = errorMessage;
                    _webEventsToBrowser.OnOfficeDelegatedOAuth2Completed(oAuth2CompletedEvent);
                }
                else
                {
                    oAuth2CompletedEvent.ErrorMessage = error;
                    _webEventsToBrowser.OnOfficeDelegatedOAuth2Completed(oAuth2CompletedEvent);
                }

                Logger.Info("Office 365 delegated admin OAuth2 failed ConnectionId:{0}, error:{1}, error description:{2}", stateModel.ConnectionId, error, error_description);

                return string.Format(LocalizationProvider.Get(AuditMessageKeys.Office_Delegated_OAuth2_Failed), oAuth2CompletedEvent.ErrorMessage);
            }
            catch (Exception e)
            {
                // A state that fails to parse ends here, with the generic error text and no
                // browser event.
                _dependencies.AuditManager.AuditError("Microsoft Graph OAuth2 request failed", e);
                Logger.Error(e);
            }

            return LocalizationProvider.Get(AuditMessageKeys.Office_Delegated_OAuth2_Generic_Error);
        }

        /// <summary>
        /// The anti-forgery check comes before redeeming the code, so a code arriving with a token
        /// that doesn't match the cookie is never sent to the token endpoint.
        /// </summary>
        [HttpGet]
        [Marker]
        [AuthorizeAction(AccessLevel.Default)]
        public string CallBack(string code, string state, string session_state)
        {
            // This parse is outside the try, so a malformed state leaves the action as an
            // exception instead of as the generic error text.
            var stateModel = JsonConvert.DeserializeObject<OfficeDelegatedOAuth2StateModel>(state);
            var oAuth2CompletedEvent = new OfficeDelegatedOAuth2CompletedEvent
            {
                UserId = _dependencies.UserInfoProvider.CurrentUser.UserId,
                ConnectionId = stateModel.ConnectionId
            };

            if (CheckVerificationToken(stateModel.VerificationToken, out var errorMessage))
            {
                oAuth2CompletedEvent.ErrorMessage = errorMessage;
                _webEventsToBrowser.OnOfficeDelegatedOAuth2Completed(oAuth2CompletedEvent);
                return string.Format(LocalizationProvider.Get(AuditMessageKeys.Office_Delegated_OAuth2_Failed), oAuth2CompletedEvent.ErrorMessage);
            }

            try
            {
                // The stored connection, loaded as a destination, supplies the client id, secret,
                // domain and environment used to redeem the code.
                var connectionResult = base.Get(stateModel.ConnectionId, PlatformConnectionType.Destination);
                UpdateConnectionBaseOnCode(code, connectionResult.Value, stateModel.ConnectionId);

                // Success is reported only when redeeming the code succeeded, since
                // UpdateConnectionBaseOnCode logs and rethrows its own errors.
                oAuth2CompletedEvent.Success = true;
                _webEventsToBrowser.OnOfficeDelegatedOAuth2Completed(oAuth2CompletedEvent);
            }
            catch (Exception e)
            {
                _dependencies.AuditManager.AuditError("Microsoft Graph OAuth2 request failed", e);
                Logger.Error(e);
                return LocalizationProvider.Get(AuditMessageKeys.Office_Delegated_OAuth2_Generic_Error);
            }

            return LocalizationProvider.Get(AuditMessageKeys.Office_Delegated_OAuth2_Success);
        }

        /// <summary>
        /// Compares the anti-forgery cookie token with the token carried in the state. Returns true
        /// with the exception message when validation fails, and false when it passes. Without the
        /// cookie, cookieToken stays null and goes to the validation as is.
        /// </summary>
        private bool CheckVerificationToken(string verificationToken, out string errorMessage)
        {
            string cookieToken = null;
            errorMessage = null;
            var cookie = Request.Headers.GetCookies(AntiForgeryConfig.CookieName).FirstOrDefault();
            if (cookie != null)
                cookieToken = cookie[AntiForgeryConfig.CookieName].Value;

            try
            {
                AntiForgery.Validate(cookieToken, verificationToken);
            }
            catch (System.Web.Mvc.HttpAntiForgeryException e)
            {
                Logger.Error(e);
                errorMessage = e.Message;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Redeems the code at the token endpoint and stores the raw response under a key built
        /// from the Graph parameters. It then replaces any older key and saves that key on the
        /// connection. Every failure is logged, audited and rethrown, which is why CallBack reports
        /// success only when all of these steps complete.
        /// </summary>
        private void UpdateConnectionBaseOnCode(string code, ConnectionDetailsOfficeModel model, int connectionId)
        {
            try
            {
                using (var client = new WebClient())
                {
                    // The redirect_uri is built from this callback request, so the host and path
                    // the browser came back on must be the same as when OAuth2 ran.
                    var data = new NameValueCollection
                    {
                        { "code", code },
                        { "client_id", model.MicrosoftGraphClientIdDelegated },
                        { "client_secret", model.MicrosoftGraphClientSecret },
                        { "grant_type", "authorization_code" },
                        { "Scopes", "Directory.Read.All Policy.Read.ConditionalAccess Domain.Read.All RoleManagement.Read.Directory User.Read.All" },
                        { "redirect_uri", GetCallBackUrl() + UrlsHelper.OfficeOAuth2CallBack }
                    };

                    // Sends the fields form-encoded; a non-success status surfaces as a
                    // WebException, whose body the catch below reads.
                    var response = client.UploadValues(new Uri("https://login.microsoftonline.com/common/oauth2/token"), "POST", data);

                    var responseString = Encoding.UTF8.GetString(response);

                    var tenant = model.DomainName;
                    var obtainGraphParameters = new ObtainGraphAccessTokenParametersDelegated
                    {
                        Scope = mireza.Migration.SharePoint.Common.Authentication.MicrosoftAuthenticationManager.MicrosoftGraphScope(model.AzureEnvironment),
                        ClientId = model.MicrosoftGraphClientIdDelegated,
                        ClientSecret = model.MicrosoftGraphClientSecret,
                        Tenant = tenant,
                        Environment = model.AzureEnvironment
                    };

                    // The identifier is built from scope, client id, secret, tenant and
                    // environment. It links the stored entry, whose data is the response JSON
                    // unparsed, to the key saved on the connection.
                    var identification = obtainGraphParameters.BuildKey();

                    var authData = new AuthDataEntry
                    {
                        ConnectionId = connectionId,
                        Data = responseString,
                        Identifier = identification
                    };

                    // Inserts the new entry before removing the old one, e.g. saved key k1 and new
                    // key k2 insert k2 and then delete k1, while an unchanged key deletes nothing.
                    _authDataRepository.InsertOrUpdate(authData);

                    if (!string.IsNullOrEmpty(model.MicrosoftGraphDelegatedIdentificator) && string.Compare(identification, model.MicrosoftGraphDelegatedIdentificator) != 0)
                    {
                        _authDataRepository.Delete(connectionId, model.MicrosoftGraphDelegatedIdentificator);
                    }

                    model.MicrosoftGraphDelegatedIdentificator = identification;

                    // Saves the new key on the connection; a failed save is thrown as an error.
                    var saveResult = base.Post(model);
                    // A missing status counts as a failed save as well.
                    if (saveResult.Status?.Success != true)
                        throw new InvalidOperationException(saveResult.Status?.Message);
                }
            }
            catch (Exception e)
            {
                // For a WebException, the server's response body is read so that the token
                // endpoint's error text reaches the log and the audit, wrapped in
                // ObtainTokenAccessException. Other errors are audited as they are.
                string response = null;
                if (e is WebException webException)
                {
                    using (var serverResponse = webException.Response?.GetResponseStream())
                    {
                        if (serverResponse != null)
                        {
                            using (var reader = new StreamReader(serverResponse))
                            {
                                response = reader.ReadToEnd();
                            }
                        }
                    }
                }

                Logger.Error(e, "Obtain authorization challenge answer has failed. Response {0}", string.IsNullOrEmpty(response) ? "empty" : response);

                _dependencies.AuditManager.AuditError("Microsoft Graph resolve challenge flow failed", response != null ? new ObtainTokenAccessException(response) : e);
                // Rethrows with the original stack, so the catch in CallBack reports the generic
                // error.
                throw;
            }
        }

        /// <summary>
        /// For example, with host h, port 8443 and application root /app the result ends in
        /// h:8443/app. At the site root the lone / trims to empty, and the result ends in h:8443.
        /// </summary>
        private string GetCallBackUrl()
        {
            // Scheme, host, port and application path.
            return Request.RequestUri.GetLeftPart(UriPartial.Authority) + (Request.GetRequestContext()?.VirtualPathRoot ?? string.Empty).TrimEnd('/');
        }

        /// <summary>
        /// Builds the authorize URL asking for an authorization code; the escaped state is sent
        /// back unchanged on the callback.
        /// </summary>
        private static string GetGraphAuthUrl(string clientId, string callbackUrl, string state)
        {
            return $"https://login.microsoftonline.com/common/oauth2/authorize?response_type=code&client_id={clientId}&redirect_uri={Uri.EscapeDataString(callbackUrl)}&state={Uri.EscapeDataString(state)}";
        }
    }
}
