/*
 * Serves the settings page for importing into an Office 365 destination and drives the delegated
 * Microsoft Graph OAuth2 code flow for it. Get and Post wrap the shared configuration controller:
 * Get reduces the stored certificate path to its file name, and Post turns the file name back into
 * a full path through UpdateProjectFile before saving. OAuth2 saves the posted model and returns
 * an authorize URI whose state is the caller's anti-forgery token. The two CallBack overloads
 * check that state against the anti-forgery cookie and save the current model again. The code
 * overload then hands the code to SaveGraphAccessToken. Both overloads finish by redirecting the
 * browser to the Microsoft direct migration section of the settings page.
 */
using Autofac;
using MelveVia.Grpc.Clients.Extensions;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.OAuth.Microsoft;
using Newtonsoft.Json;
using NLog;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Web.Common;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Utils;
using Pri.LongPath;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.AccessControl;
using System.Text;
using System.Threading.Tasks;
using System.Web.Helpers;
using System.Web.Http;
using Microsoft.Extensions.Configuration;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Helpers;
using Path = System.IO.Path;  // Pri.LongPath's Path is System.IO's (stubs/Pri.LongPath)
using PoweredBy.Web.Enums;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Binds the main and advanced view models to their domain types, so loading, saving and
    /// response building come from the shared base controller.
    /// </summary>
    [Authorize]
    public class OfficeImportController : StandardConfigController<OfficeImportModel, PoweredBy.Domain.ConfigurationModels.Domain.OfficeImport, OfficeImportAdvancedModel, PoweredBy.Domain.ConfigurationModels.Domain.OfficeImportAdvanced>
    {
        private readonly IServiceCaller serviceCaller;
        /// <summary>
        /// Used only inside serviceCaller.SendCommand, to store the result of the token exchange.
        /// </summary>
        private readonly IPrimaryMigrationServiceClient migrationService;
        /// <summary>
        /// Takes the migration client and the call wrapper from the bundled dependencies, and
        /// checks each of them for null before storing it.
        /// </summary>
        public OfficeImportController(IConfigControllerDependencies configControllerDependencies) :
            base(configControllerDependencies.CommonDependencies)
        {
            ThrowIf.Argument.IsNull(configControllerDependencies, nameof(configControllerDependencies));
            ThrowIf.Argument.IsNull(configControllerDependencies.MigrationService, nameof(configControllerDependencies.MigrationService));
            ThrowIf.Argument.IsNull(configControllerDependencies.ServiceCaller, nameof(configControllerDependencies.ServiceCaller));
            this.migrationService = configControllerDependencies.MigrationService;
            this.serviceCaller = configControllerDependencies.ServiceCaller;
        }
        private static readonly Logger logger = LogManager.GetLogger(nameof(OfficeImportController));

        /// <summary>
        /// Shapes the saved settings for display. If the base returns no value, the result passes
        /// through unchanged.
        /// </summary>
        public override ActionResult<OfficeImportModel> Get()
        {
            var actionResult = base.Get();
            if (actionResult.Value != null)
            {
                if (!string.IsNullOrEmpty(actionResult.Value.AdvancedSettings.MicrosoftGraphPfxCertificatePath))
                {
                    // For example, a stored path of C:\certs\graph.pfx is sent to the client as
                    // graph.pfx. Post later rebuilds the full path from that name.
                    actionResult.Value.AdvancedSettings.MicrosoftGraphPfxCertificatePath = Path.GetFileName(actionResult.Value.AdvancedSettings.MicrosoftGraphPfxCertificatePath);
                }
                AddPlatformSpecificFieldHidingSettings(actionResult.Value);
            }

            // When documents are shared as attachments, the template field is added to the list of
            // fields the page hides.
            if (actionResult.Value != null && ConfigurationProvider.Configuration.SharePointDocumentSharingType == DocumentEmailSharingType.Attachment)
                actionResult.Value.AdvancedSettings.SettingsToHide.Add("SharePointDocumentSharingTemplate" /* the template field of the view (no settings class has the member) */);
            return actionResult;
        }

        /// <summary>
        /// Applies the plan URLs before saving, so the stored values are the fixed constants
        /// whatever the client sent. If the certificate path cannot be processed, the error is
        /// logged and audited and nothing is saved.
        /// </summary>
        public override NotificationActionResult Post(OfficeImportModel model)
        {
            AddPlatformSpecificFieldHidingSettings(model);
            try
            {
                // the model contains the filename, append the full path
                model.AdvancedSettings.MicrosoftGraphPfxCertificatePath = UpdateProjectFile(model.AdvancedSettings.MicrosoftGraphPfxCertificatePath, nameof(mireza.Migration.Core.Configuration.MicrosoftGraphPfxCertificatePath));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Processing_Microsoft_Graph_Certificate", ex);
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            return base.Post(model);
        }

        /// <summary>
        ///     Process the error response from azure to the authorization request
        /// </summary>
        [System.Web.Http.HttpGet]
        [AuthorizeAction(AccessLevel.Default)]
        [Marker]
        public HttpResponseMessage CallBack(string error, string error_description, string error_uri, string state)
        {
            // The anti-forgery check comes first. If it fails, its 401 response is returned at
            // once and no redirect happens.
            try
            {
                if (ValidateAntiForgeryToken(state, out var response))
                {
                    return response;
                }
                // On access_denied the current settings are saved again through Post, and the
                // result of that save is not used.
                if ("access_denied".Equals(error))
                {
                    var model = GetModel();
                    Post(model);
                }

                // Logs the configuration id together with the error text for every request that
                // passed the token check.
                logger.Info("Open ID Connect: {0}. Error: {1}. {2}", this._dependencies.ConfigurationProvider.CurrentConfigurationId, error, error_description);
            }
            catch (Exception ex)
            {
                this.Dependencies.AuditManager.AuditError("Audit_MicrosoftGraphGetToken", ex);
                logger.Error(ex);
            }
            string baseUrl = GetControllerBaseUrl();
            var res = Request.CreateResponse(HttpStatusCode.Found);
            // Redirects (302) to the site root, with the integer value of the Microsoft direct
            // migration navigation item as the URL fragment.
            res.Headers.Location = new System.Uri(baseUrl + "#" + (int)SettingNavigationItems.MicrosoftDirectMigration);
            return res;
        }

        /// <summary>
        /// The return value reads in reverse: true means validation failed and the out parameter
        /// holds a 401 response; false means the state matched the cookie and the caller may go on.
        /// If the cookie is missing, cookieToken stays null and Validate is called with null.
        /// </summary>
        private bool ValidateAntiForgeryToken(string state, out HttpResponseMessage httpResponseMessage)
        {
            string cookieToken = null;
            httpResponseMessage = null;
            // Attempt to read the anti-forgery token from the cookie. 
            // The cookie contains a serialized token.  
            var cookieValue = Request.Headers.GetCookies(AntiForgeryConfig.CookieName).FirstOrDefault();
            if (cookieValue != null)
            {
                cookieToken = cookieValue[AntiForgeryConfig.CookieName].Value;
            }
            try
            {
                // Validate the cookie value and the provided token. 
                AntiForgery.Validate(cookieToken, state);
            }
            catch (System.Web.Mvc.HttpAntiForgeryException ex)
            {
                logger.Error(ex);
                // Only HttpAntiForgeryException is turned into a 401 here. Any other exception
                // goes up to the caller.
                httpResponseMessage = Request.CreateErrorResponse(HttpStatusCode.Unauthorized, string.Format("Could not validate Anti-forgery token"));
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Process the authorization code response from azure to build the oauth provider key and save it.
        /// </summary>
        [System.Web.Http.HttpGet]
        [Marker]
        [AuthorizeAction(AccessLevel.Default)]
        public async Task<HttpResponseMessage> CallBack(string code, string state, string session_state)
        {
            // This check runs outside the try below, so an exception it lets through leaves this
            // method unhandled.
            if (ValidateAntiForgeryToken(state, out HttpResponseMessage errorResponseMessage))
            {
                return errorResponseMessage;
            }
            try
            {
                // The model is saved first, then the code is exchanged on a thread-pool thread.
                // SaveGraphAccessToken handles its own errors, so its failures never reach the
                // catch below.
                var model = GetModel();
                Post(model);
                await Task.Run(() => SaveGraphAccessToken(code, model));
            }
            catch (Exception ex)
            {
                this.Dependencies.AuditManager.AuditError("Audit_MicrosoftGraphGetToken", ex);
                logger.Error(ex);
            }

            string baseUrl = GetControllerBaseUrl();
            var res = Request.CreateResponse(HttpStatusCode.Found);
            res.Headers.Location = new System.Uri(baseUrl + "#" + (int)SettingNavigationItems.MicrosoftDirectMigration);
            return res;
        }

        /// <summary>
        ///     Builds the Azure authorization URI that starts the oauth2 code flow.
        /// </summary>
        /// <returns>ActionResult</returns>
        [HttpPost]
        [AuthorizeAction(AccessLevel.Default)]
        public ActionResult<string> OAuth2 ([FromBody] OfficeImportModel model)
        {
            // The token comes from the X-RequestVerificationToken header and is empty if that
            // header is absent. It becomes the state value that CallBack later checks against the
            // cookie.
            var baseUrl = GetControllerBaseUrl();
            try
            {
                var antiforgery = string.Empty;
                if (Request.Headers.TryGetValues("X-RequestVerificationToken", out var values))
                {
                    antiforgery = values.FirstOrDefault();
                }
                var returnUri = GetProjectOAuth2AuthorizeReturnUri(model.AdvancedSettings.MicrosoftGraphClientIdDelegated, baseUrl + "/Default.htm", antiforgery);
                // Saving here means the model that CallBack reads through GetModel contains this
                // client id and secret.
                Post(model);
                return new ActionResult<string>()
                {
                    Status = new Status(true),
                    Value = returnUri
                };
            }
            catch (Exception ex)
            {
                // On failure the exception message goes back to the client, with Success set to
                // false.
                logger.Error(ex);
                this.Dependencies.AuditManager.AuditError("Audit_Processing_Microsoft_Graph_Certificate", ex);
                return new ActionResult<string>()
                {
                    Status = new Status
                    {
                        Message = ex.Message,
                        Success = false
                    }
                };
            }
        }
        
        /// <summary>
        /// Builds a code-flow URI. prompt=consent always shows the consent screen,
        /// response_mode=form_post posts the result to the redirect URI, and offline_access asks
        /// for a refresh token together with read scopes for the user, groups and teams.
        /// </summary>
        private static string GetProjectOAuth2AuthorizeReturnUri(string clientId, string returnUrl, string antiForgeryToken)
        {
            return "https://login.microsoftonline.com/common/oauth2/v2.0/authorize?response_type=code&prompt=consent&response_mode=form_post&client_id=" + clientId + "&redirect_uri=" + returnUrl + "&scope=offline_access%20https://graph.microsoft.com/User.Read%20https://graph.microsoft.com/Group.Read.All%20https://graph.microsoft.com/Team.ReadBasic.All%20https://graph.microsoft.com/TeamSettings.Read.All%20https://graph.microsoft.com/TeamMember.Read.All&state=" + antiForgeryToken;
        }

        /// <summary>
        /// Posts the code with the client id and secret as a form, and stores the raw response body
        /// through the migration service. Every exception is logged and audited here rather than
        /// thrown, so callers never see a failure.
        /// </summary>
        private void SaveGraphAccessToken(string code, OfficeImportModel model)
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    // redirect_uri is rebuilt exactly as OAuth2 built it, from the request's
                    // scheme and authority plus /Default.htm, so both requests carry the same
                    // value.
                    var tenantLoginModel = webClient.UploadValues(new Uri("https://login.microsoftonline.com/common/oauth2/v2.0/authorize"), "POST",
                        new NameValueCollection
                        {
                            ["grant_type"] = "authorization_code",
                            ["client_id"] = model.AdvancedSettings.MicrosoftGraphClientIdDelegated,
                            ["client_secret"] = model.AdvancedSettings.MicrosoftGraphClientSecret,
                            ["scope"] = "https://graph.microsoft.com/.default",
                            ["code"] = code,
                            ["redirect_uri"] = GetControllerBaseUrl() + "/Default.htm"
                        });
                    var result = System.Text.Encoding.UTF8.GetString(tenantLoginModel);

                    var configuration = _dependencies.ConfigurationProvider.Configuration;
                    configuration.MultiServerMigration = true;

                    // The key parameters come from the stored configuration, not from the model,
                    // so they reflect what Post saved before the exchange.
                    var parameters = new ObtainGraphAccessTokenParametersDelegated
                    {

                        Scope = mireza.Migration.SharePoint.Common.Authentication.MicrosoftAuthenticationManager.MicrosoftGraphScope(configuration.AzureEnvironment),
                        ClientId = configuration.MicrosoftGraphClientIdDelegated,
                        ClientSecret = configuration.MicrosoftGraphClientSecret,
                        Tenant = configuration.ExchangeWsDomainName,
                        Environment = configuration.AzureEnvironment
                    };

                    // The token text is stored per customer and per configuration id, under the
                    // key that BuildKey derives from these parameters.
                    serviceCaller.SendCommand(() => migrationService.MicrosoftGraphTokenOAuth2Save(this._dependencies.UserContext.CustomerId.ToString(), this._dependencies.ConfigurationProvider.CurrentConfigurationId.ToString(), parameters.BuildKey(), result.ToString()));
                }
            }
            catch (Exception e)
            {
                string strErrorContent = null;
                WebException we = e as WebException;

                // If the server answered with an HTTP error, its response body is read so the
                // server's own message can be logged.
                if (we != null && we.Response != null)
                {
                    using (var responseStream = we.Response.GetResponseStream())
                    {
                        if (responseStream != null)
                        {
                            using (var sr = new StreamReader(responseStream))
                            {
                                strErrorContent = sr.ReadToEnd();
                            }
                        }
                    }
                }

                logger.Error(e, "Error obtaining access token. Error from Microsoft was {0}", string.IsNullOrEmpty(strErrorContent) ? "n/a" : strErrorContent);

                // When a server body was read, the audit records it as an
                // ObtainTokenAccessException; otherwise the original exception is recorded.
                _dependencies.AuditManager.AuditError("Audit_ProcessMicrosoftOAuth2Code_Exception", strErrorContent != null ? new ObtainTokenAccessException(strErrorContent) : e);
            }
        }

        private string GetControllerBaseUrl()
        {
            return Request.RequestUri.Scheme + "://" + Request.RequestUri.Authority;
        }

        /// <summary>
        /// Only acts when the import platform is Office 365. Plans are matched by their ToString
        /// text. O1GOV and O5GCC get different EWS URLs but share one autodiscovery URL.
        /// </summary>
        private void AddPlatformSpecificFieldHidingSettings(OfficeImportModel model)
        {
            if (ConfigurationProvider.Configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                if (model.Office365PlanOption.ToString() == "O1GOV") // O365Plan has no members O1GOV, O5GCC
                {
                    model.AdvancedSettings.DirectEwsUrl = WebConstants.Plan01GovDirectEwsUrl;
                    model.AdvancedSettings.AutoDiscoveryUrl = WebConstants.Plan01GovAutoDiscoveryUrl;
                }
                else if (model.Office365PlanOption.ToString() == "O5GCC")
                {
                    model.AdvancedSettings.DirectEwsUrl = WebConstants.O5GccDirectEwsUrl;
                    model.AdvancedSettings.AutoDiscoveryUrl = WebConstants.Plan01GovAutoDiscoveryUrl;
                }
            }
        }
        
    }

}
