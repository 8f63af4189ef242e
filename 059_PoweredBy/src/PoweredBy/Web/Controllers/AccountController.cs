/*
 * Handles sign-in and sign-out for the web app. Local username and password login is posted and
 * answered as JSON, while Google and Microsoft sign-in redirect to the provider and come back to a
 * callback action. Every successful path goes through AuthenticateAndRedirect, which calls the
 * authentication provider with the configured failure limits, writes an encrypted
 * forms-authentication cookie carrying the serialized user info, audits the login and may migrate
 * the customer's configurations. The two OAuth flows share a state value made by SetCsrfForOAuth
 * from the current UTC ticks, encrypted with the anti-forgery cookie value, so the callback has to
 * see the same cookie to accept it.
 */
using System;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using MelveVia.Grpc.Common.Models;
using NLog;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Common;
using PoweredBy.Common.User;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Localization;
using PoweredBy.Web.ZenroVoApi;
using PoweredBy.Web.ExternalLoginProviders;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models;
using System.Configuration;
using PoweredBy.Domain.Localization;
using System.Web.Security;
using Microsoft.IdentityModel.Tokens;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PoweredBy.DataAccess;
using ActionResult = System.Web.Mvc.ActionResult;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    ///     Defines the <see cref="AccountController" />
    /// </summary>
    public class AccountController : Controller
    {
        /// <summary>
        /// The Logger.
        /// </summary>
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Fields

        private readonly IAuditManager auditLogger;
        private readonly IMicrosoftLoginProvider microsoftLoginProvider;
        private readonly IGoogleLoginProvider googleLoginProvider;
        private readonly IUserInfoProvider userInfoProvider;
        private readonly IUserRepository userRepository;
        private readonly IAuthenticationProvider authenticationProvider;
        private readonly IFlamingoWebActivityTracker flamingoTracker;
        private readonly IAntiForgeryProvider antiForgeryProvider;
        private readonly ILocalizationProvider localizationProvider;
        private readonly IConfigurationToConnectionHelper configurationToConnectionHelper;
        /// <summary>
        /// Number of failed logins handed to the authentication provider together with
        /// WindowMinutes; read from the "CountOfFailsForLogin" app setting, falling back to 5.
        /// </summary>
        private readonly int MaxFailedAttempts;
        /// <summary>
        /// Length in minutes of the window handed to the provider alongside MaxFailedAttempts; read
        /// from "CountOfMinutesForLoginAnalyze", falling back to 60.
        /// </summary>
        private readonly int WindowMinutes;
        #region Constructors.

        /// <summary>
        ///     Initializes a new instance of the <see cref="AccountController" /> class.
        /// </summary>
        /// <param name="userInfoProvider">App user information</param>
        /// <param name="authenticationProvider">Provider to authenticate users in the application</param>
        /// <param name="auditLogger">Service to track user activity</param>
        /// <param name="microsoftLoginProvider">Microsoft login provider</param>
        /// <param name="googleLoginProvider">Google login provider</param>
        /// <param name="flamingoTracker">Service to track web activity into Flamingo</param>
        /// <param name="antiForgeryProvider">Class validate anti CSRF tokens within POST requests</param>
        /// <param name="localizationProvider">Class to provide localization within the application</param>
        /// <param name="userRepository">Interact with users into database</param>
        public AccountController(
            IUserInfoProvider userInfoProvider,
            IAuthenticationProvider authenticationProvider,
            IAuditManager auditLogger,
            IMicrosoftLoginProvider microsoftLoginProvider,
            IGoogleLoginProvider googleLoginProvider,
            IFlamingoWebActivityTracker flamingoTracker,
            IAntiForgeryProvider antiForgeryProvider,
            ILocalizationProvider localizationProvider,
            IUserRepository userRepository,
            IApiDependencies apiDependencies,
            IPlatformConnectionRepository connectionRepository,
            IPlatformConnectionFileRepository connectionFileRepository,
            IProjectConnectionRepository projectConnectionRepository,
            IDataAccessDependencies dataAccessDependencies,
            ICommonWebDependencies commonWebDependencies,
            IConnectionFactory connectionFactory,
            IConfigurationToConnectionHelper configurationToConnectionHelper)
        {
            // Each service checked with ?? throws ArgumentNullException when null, so a missing
            // registration fails when the controller is constructed, not later inside an action.
            this.antiForgeryProvider = antiForgeryProvider ?? throw new ArgumentNullException(nameof(antiForgeryProvider));
            this.auditLogger = auditLogger ?? throw new ArgumentNullException(nameof(auditLogger));
            this.authenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
            this.flamingoTracker = flamingoTracker ?? throw new ArgumentNullException(nameof(flamingoTracker));
            this.localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
            this.microsoftLoginProvider = microsoftLoginProvider ?? throw new ArgumentNullException(nameof(microsoftLoginProvider));
            this.userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            this.googleLoginProvider = googleLoginProvider;
            this.userRepository = userRepository;
            this.configurationToConnectionHelper = configurationToConnectionHelper ?? throw new ArgumentNullException(nameof(configurationToConnectionHelper));

            // The AppSettings indexer returns null for a missing key, and int.Parse(null) then
            // throws, so a missing setting ends in the catch and gets the default just like a
            // malformed one.
            string maxFailes = ConfigurationManager.AppSettings["CountOfFailsForLogin"];
            string windowMins = ConfigurationManager.AppSettings["CountOfMinutesForLoginAnalyze"];

            try
            {
                // A non-numeric value such as "five" throws FormatException, and a value beyond
                // int range throws OverflowException; both are caught below.
                this.MaxFailedAttempts = int.Parse(maxFailes);
            }
            catch (Exception ex)
            {
                // The default is logged as an error so a bad setting shows up in the log while
                // logins keep working.
                this.MaxFailedAttempts = 5;
                AccountController.Logger.Error(ex, "Error occurred while parse MaxFailedAttempts, set value {0} as default", this.MaxFailedAttempts);
            }

            try
            {
                this.WindowMinutes = int.Parse(windowMins);
            }
            catch (Exception ex)
            {
                // Same fallback pattern as MaxFailedAttempts, with 60 minutes as the default.
                this.WindowMinutes = 60;
                AccountController.Logger.Error(ex, "Error occurred while parse WindowMinutes, set value {0} as default", this.WindowMinutes);
            }
        }
        #endregion

        #endregion

        #region Methods

        #region Action, Public

        /// <summary>
        ///     Login user.
        /// </summary>
        /// <returns>Login page.</returns>
        [AllowAnonymous]
        public ActionResult Login()
        {
            // Renders the login page with no error text; the model only carries whether each
            // external provider is enabled.
            return View(this.GetExtendedLoginModel());
        }

        /// <summary>
        /// External logic failed page.
        /// </summary>
        /// <param name="message">message on page.</param>
        /// <returns>the view url.</returns>
        [AllowAnonymous]
        public ActionResult ExternalLoginFailed(string message)
        {
            // A null or empty message becomes a generic text, so the page always shows some
            // reason.
            if (string.IsNullOrEmpty(message))
            {
                message = "User not found.";
            }

            // The whole formatted sentence is used as the localization key, so each distinct
            // message passed in needs its own entry under that exact text to be translated.
            return View("Login", this.GetExtendedLoginModel(this.localizationProvider.Get(string.Format("External login error - {0}.", message))));
        }

        /// <summary>
        /// Check authentication state.
        /// </summary>
        /// <returns>action result.</returns>
        [HttpPost, Authorize]
        public ActionResult IsAuthenticated()
        {
            // Because of [Authorize], this only runs for authenticated requests, so Value reflects
            // the identity of a request that has already passed authorization.
            var result = new ActionResult<bool>
            {
                Status = new Status { Success = true },
                Value = User.Identity.IsAuthenticated,
            };
            // Serialized with camel-case property names and indentation, the same settings used by
            // every JSON reply in this controller.
            return Content(JsonConvert.SerializeObject(result, Formatting.Indented, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }), "application/json");
        }

        /// <summary>
        ///     User logining.
        /// </summary>
        /// <param name="model">Model.</param>
        /// <returns>Json result.</returns>
        [HttpPost, AllowAnonymous, ValidateInput(enableValidation: false)]
        public ActionResult Login(LoginModel model)
        {
            ActionResult<bool> result = new ActionResult<bool>();
            // Stays false unless a successful authentication sets it through the ref parameter; it
            // becomes the reply's Value.
            bool needChangePassword = false;

            // An invalid model gets the same UserNotFound message as an unknown user name.
            if (this.ModelState.IsValid)
            {
                try
                {
                    // The first catch below maps HttpAntiForgeryException to the
                    // AntiForgeryException message; any other exception gets the generic Error
                    // message.
                    this.antiForgeryProvider.Validate();

                    // Unknown user names return early, so the authentication provider is not
                    // called for them and Value is left unset in that reply.
                    if (this.userRepository.GetUserByUsername(model.UserName) == null)
                    {
                        result.Status = new Status { Success = false, Message = this.localizationProvider.Get("UserNotFound") };
                        return Content(JsonConvert.SerializeObject(result, Formatting.Indented, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }), "application/json");
                    }

                    // rememberMe is false, so the auth cookie lasts only for the browser session,
                    // and the password is checked because bypassCredentialCheck is false. Only the
                    // Status is kept; the user info goes into the cookie.
                    result.Status = this.AuthenticateAndRedirect(model.UserName, model.Password, false, ref needChangePassword, false).Status;
                }
                catch (HttpAntiForgeryException ex)
                {
                    AccountController.Logger.Error(ex, "Validation of anti CSRF token failed.");

                    result.Status = new Status { Success = false, Message = this.localizationProvider.Get("AntiForgeryException") };
                }
                catch (Exception ex)
                {
                    AccountController.Logger.Error(ex, "Error occurred while user login.");

                    result.Status = new Status { Success = false, Message = this.localizationProvider.Get("Error") };
                }
            }
            else
            {
                result.Status = new Status { Success = false, Message = this.localizationProvider.Get("UserNotFound") };
            }

            // Tells the caller whether the user must change the password, taken from
            // PasswordResetRequired on success.
            result.Value = needChangePassword;
            return Content(JsonConvert.SerializeObject(result, Formatting.Indented, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }), "application/json");
        }

        /// <summary>
        /// Google OAuth login initialization.
        /// Redirect user to Google login page.
        /// </summary>
        /// <returns>redirection page.</returns>
        [HttpPost, AllowAnonymous]
        public ActionResult GoogleSignIn()
        {
            try
            {
                // The state argument carries the encrypted timestamp checked in
                // GoogleSignInCallback, and the redirect URI built here must match the one sent
                // again when the code is exchanged.
                string authUrl = this.googleLoginProvider.GetSignInUrl(this.GetSignInRedirectUri(LoginProviderType.Google), this.SetCsrfForOAuth());
                return this.Redirect(authUrl);
            }
            catch (Exception ex)
            {
                AccountController.Logger.Error(ex, "Error occured while Google SignIn redirect");
                // Unlike MicrosoftSignIn, a failure here renders the Login view directly with the
                // localized Error text instead of redirecting.
                return this.View("Login", this.GetExtendedLoginModel(this.localizationProvider.Get("Error")));
            }
        }

        /// <summary>
        /// Onetime callback entry point for google authentication provider, further calls will be stopped cuz the authentication code has been removed
        /// https://developers.google.com/identity/protocols/OpenIDConnect#validatingtoken.
        /// </summary>
        /// <param name="code">Access code.</param>
        /// <param name="state">OAuth partner state.</param>
        /// <returns>redirection page.</returns>
        [HttpGet, AllowAnonymous]
        public async System.Threading.Tasks.Task<ActionResult> GoogleSignInCallback(string code, string state)
        {
            try
            {
                // A missing anti-forgery cookie is replaced by an empty string, which is then used
                // as the decryption key for the state.
                string cookieCsrfToken = this.Request.Cookies[AntiForgeryConfig.CookieName] != null ? this.Request.Cookies[AntiForgeryConfig.CookieName].Value : string.Empty;
                // The state is rejected unless it decrypts with this cookie value to a tick count
                // less than 15 minutes old.
                if (!this.VerifyCsrfForOAuth(state, cookieCsrfToken))
                {
                    AccountController.Logger.Warn("Csrf mismatch.");
                    return this.RedirectToAction("ExternalLoginFailed");
                }

                bool isAuthenticateRedirect = false;
                // Exchanges the one-time code; the redirect URI is rebuilt from the current
                // request and has to equal the one used in GoogleSignIn.
                GoogleAccessTokenVerify googleUserInfo = await this.googleLoginProvider.AuthenticateAsync(code, this.GetSignInRedirectUri(LoginProviderType.Google));
                // Only a verified Google email is accepted; a null result or an unverified email
                // falls through to the failure redirect.
                if (googleUserInfo != null && googleUserInfo.EmailVerified)
                {
                    // Logs in by email with no password check, relying on the provider having
                    // verified the account.
                    isAuthenticateRedirect = this.AuthenticationRedirect(googleUserInfo.Email);
                }

                if (!isAuthenticateRedirect)
                {
                    // The message travels as a query value and is localized inside
                    // ExternalLoginFailed.
                    return this.RedirectToAction("ExternalLoginFailed", new { message = "User with such email does not exist or is not active." });
                }

                return this.RedirectToAction("AirHome", "Migrator");
            }
            catch (Exception ex)
            {
                AccountController.Logger.Error(ex, "Error occured while Google SignInCallback");
                return this.RedirectToAction("ExternalLoginFailed");
            }
        }

        /// <summary>
        /// OAuth login initialization.
        /// Redirect user to microsoft login page.
        /// </summary>
        /// <returns>redirect Url.</returns>
        [HttpPost, AllowAnonymous]
        public ActionResult MicrosoftSignIn()
        {
            try
            {
                // Same pattern as GoogleSignIn, except that a failure redirects to
                // ExternalLoginFailed instead of rendering the view.
                string authUrl = this.microsoftLoginProvider.GetSignInUrl(this.GetSignInRedirectUri(LoginProviderType.Microsoft), this.SetCsrfForOAuth());
                return this.Redirect(authUrl);
            }
            catch (Exception ex)
            {
                AccountController.Logger.Error(ex, "Error occured while microsoft login.");
                return this.RedirectToAction("ExternalLoginFailed");
            }
        }

        /// <summary>
        /// Runs after each successful login; it does nothing while the old UI is enabled, otherwise
        /// it converts the customer's configurations to connections.
        /// </summary>
        private void MigrateConfigurationsIfNeeded(Guid customerId)
        {
            if (HtmlExtensions.OldUIEnabled(null))
            {
                return;
            }

            this.configurationToConnectionHelper.MigrateConfigurationsToConnections(customerId);
        }

        private string SetCsrfForOAuth()
        {
            string cookieCsrfToken = this.Request.Cookies[AntiForgeryConfig.CookieName] != null ? this.Request.Cookies[AntiForgeryConfig.CookieName].Value : string.Empty;
            // Encrypts the current UTC tick count as text, keyed by the anti-forgery cookie value,
            // then Base64Url-encodes it so the result can go in the state query parameter and come
            // back unchanged.
            return Base64UrlEncoder.Encode(Encryptor.Encrypt(DateTime.UtcNow.Ticks.ToString(), cookieCsrfToken));
        }

        private string GetSignInRedirectUri(LoginProviderType providerType)
        {
            // Any provider other than Google maps to the Microsoft callback.
            string path = providerType == LoginProviderType.Google ? "GoogleSignInCallback" : "MicrosoftSignInCallback";
            var url = System.Web.HttpContext.Current.Request.Url;

            return $"{url.Scheme}://{url.Host}:{url.Port}/Account/{path}";
        }

        private bool VerifyCsrfForOAuth(string state, string cookieCsrfToken)
        {
            bool result = false;
            // Undoes the Base64Url encoding applied in SetCsrfForOAuth before decrypting with the
            // cookie value as key.
            state = Base64UrlEncoder.Decode(state);
            string cookieTime = Encryptor.Decrypt(state, cookieCsrfToken);
            // The decrypted text must parse as a long tick count; anything else leaves the result
            // false.
            if (!string.IsNullOrEmpty(cookieTime) && long.TryParse(cookieTime, out long ticks))
            {
                // 15 minutes is 9,000,000,000 ticks, so a state issued at T passes at T plus
                // 6,000,000,000 (10 minutes) and fails at T plus 10,000,000,000.
                if (DateTime.UtcNow.Ticks - ticks < TimeSpan.FromMinutes(15).Ticks)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Onetime callback entry point for microsoft authentication provider, 
        /// further calls will be stopped cuz the authentication code has been removed.
        /// </summary>
        /// <param name="code">Access code.</param>
        /// <param name="state">OAuth partner state.</param>
        /// <returns>redirect Url.</returns>
        [HttpGet, AllowAnonymous]
        public async System.Threading.Tasks.Task<ActionResult> MicrosoftSignInCallback(string code, string state)
        {
            try
            {
                string cookieCsrfToken = this.Request.Cookies[AntiForgeryConfig.CookieName] != null ? this.Request.Cookies[AntiForgeryConfig.CookieName].Value : string.Empty;
                // Same state check as the Google callback, using the anti-forgery cookie that was
                // present when the state was created.
                if (!this.VerifyCsrfForOAuth(state, cookieCsrfToken))
                {
                    AccountController.Logger.Warn("Csrf mismatch.");
                    return this.RedirectToAction("ExternalLoginFailed");
                }

                bool isAuthenticateRedirect = false;
                MicrosoftUserInfo userInfo = await this.microsoftLoginProvider.AuthenticateAsync(code, this.GetSignInRedirectUri(LoginProviderType.Microsoft));
                if (userInfo != null)
                {
                    // The Mail property is preferred, and the user principal name is used when
                    // Mail is null or empty, so accounts without a mailbox address can still match
                    // a user.
                    var email = string.IsNullOrEmpty(userInfo.Mail) ? userInfo.UserPrincipalName : userInfo.Mail;
                    isAuthenticateRedirect = this.AuthenticationRedirect(email);
                }

                if (!isAuthenticateRedirect)
                {
                    return this.RedirectToAction("ExternalLoginFailed", new { message = "User with such email does not exist or is inactive." });
                }
                // Both external callbacks send a signed-in user to the AirHome action of the
                // Migrator controller.
                return this.RedirectToAction("AirHome", "Migrator");
            }
            catch (Exception ex)
            {
                AccountController.Logger.Error(ex, "Error occured while microsoft login.");
                return this.RedirectToAction("ExternalLoginFailed");
            }
        }

        private ExtendedLoginModel GetExtendedLoginModel(string error = null)
        {
            // The enabled flags let the login view decide which external sign-in options to offer.
            return new ExtendedLoginModel
            {
                ExternalLoginErrorMessage = error,
                IsMicrosoftLoginEnabled = this.microsoftLoginProvider.IsLoginEnable,
                IsGoogleLoginEnabled = this.googleLoginProvider.IsLoginEnable,
            };
        }

        /// <summary>
        /// The AuthenticationRedirect.
        /// </summary>
        /// <param name="email">Authenticated username.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool AuthenticationRedirect(string email)
        {
            bool needChangePass = false;
            // External logins pass an empty password with the credential check bypassed and
            // rememberMe false; the password-change flag is discarded, so these users are not
            // prompted to change it.
            return this.AuthenticateAndRedirect(email, password: string.Empty, false, ref needChangePass, bypassCredentialCheck: true).Status.Success;
        }

        /// <summary>
        /// Authenticate and redirect.
        /// </summary>
        /// <param name="user">user login name.</param>
        /// <param name="password">user password.</param>
        /// <param name="rememberMe">remember me or not.</param>
        /// <param name="needChangePassword">If the password needs to be changed, then the response will be <text>true</text>.</param>
        /// <param name="bypassCredentialCheck">If true, will log the user in without checking user credentials.</param>
        /// <returns>action result.</returns>
        private ActionResult<UserInfo> AuthenticateAndRedirect(string user, string password, bool rememberMe, ref bool needChangePassword, bool bypassCredentialCheck)
        {
            // The null-conditional operators give null user agent and address when there is no
            // Request, and both are still passed to the provider.
            string header = this.Request?.UserAgent; // browser, device info
            string ipAddress = this.Request?.UserHostAddress; // ip
            // The provider receives the configured failure limit and window, so lockout decisions
            // are made there and not in this controller.
            var result = this.authenticationProvider.Authenticate(user, password, ipAddress, header, bypassCredentialCheck, this.MaxFailedAttempts, this.WindowMinutes);
            if (result.Status.Success)
            {
                // Runs on the user info before it is serialized into the ticket, so whatever it
                // changes is what the cookie carries.
                CookiesHelper.TruncateCookiesUserInfo(result.Value);

                // The ticket expires FormsAuthentication.Timeout after now, for example 30 minutes
                // after login for a 30-minute timeout, and its user data is the JSON of the
                // authenticated user info.
                var authTicket = new FormsAuthenticationTicket(1, user, DateTime.Now, DateTime.Now.AddMinutes(FormsAuthentication.Timeout.TotalMinutes), rememberMe, JsonConvert.SerializeObject(result.Value), FormsAuthentication.FormsCookiePath);
                // FormsAuthentication.Encrypt protects the ticket with the application's machine
                // key before it becomes the cookie value.
                var authCookie = new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(authTicket));
                if (rememberMe)
                {
                    // Without an Expires value the cookie ends with the browser session; with
                    // rememberMe it persists a year, while the ticket inside still carries its own
                    // timeout-based expiry.
                    authCookie.Expires = DateTime.Now.AddYears(1);
                }

                this.Response.Cookies.Add(authCookie);

                // Audited only on success, with the user's context attached.
                this.auditLogger.AuditInfo(AuditMessage.Create("User \"{0}\" is successfully login", user), result.Value.UserContext);

                needChangePassword = result.Value.PasswordResetRequired;

                // Migration runs after the cookie has been added, so an exception here reaches the
                // caller's catch after the cookie is already on the response.
                this.MigrateConfigurationsIfNeeded(result.Value.CustomerId);
            }

            // On failure the provider's result comes back unchanged and no cookie is written.
            return result;
        }

        /// <summary>
        /// User logout.
        /// </summary>
        /// <returns>json result.</returns>
        [HttpPost, AllowAnonymous]
        public ActionResult LogOff()
        {
            var result = new ActionResult<bool>();
            try
            {
                // The logout is audited before SignOut, while the current user is still resolved
                // from the request.
                this.auditLogger.AuditInfo(AuditMessage.Create("User \"{0}\" is logging out", this.userInfoProvider.CurrentUser.Login));

                // Removes the forms-authentication cookie from the browser; the reply only reports
                // whether these steps threw.
                FormsAuthentication.SignOut();
                result.Status = new Status(success: true);
            }
            catch (Exception ex)
            {
                AccountController.Logger.Error(ex, "Error occured while user logout.");
                result.Status = new Status(success: false);
            }

            return Content(JsonConvert.SerializeObject(result, Formatting.Indented, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }), "application/json");
        }

        #endregion

        #endregion
    }
}
