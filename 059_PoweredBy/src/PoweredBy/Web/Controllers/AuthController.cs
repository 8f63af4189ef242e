/*
 * Serves a Web API endpoint that reports whether a caller whose thread principal is already
 * authenticated may proceed, returning a localized message and auth cookies. When the user
 * provider has no user for the call yet, it checks the customer named in the body, finds or
 * creates a user row for the principal's name, builds a UserInfo with a new session id and
 * attaches configuration and project ids before storing it in the provider. Cookie creation reads
 * the provider's current user, so that store must happen first. Exceptions are logged and do not
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using NLog;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.Localization;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Admin;
using PoweredBy.Web.Utils;
using WebApi.Hal;
using System.Threading;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;

namespace PoweredBy.Web.Controllers
{
    public class AuthController : ApiController
    {
        /// <summary>
        /// One static logger is shared by every controller instance.
        /// </summary>
        private static readonly Logger Logger1 = LogManager.GetLogger(nameof(AuthController));
        private readonly IUserInfoProvider _userInfoProvider;
        private IDataAccessDependencies _dataAccessDependencies;
        private readonly IAuditManager _auditManager;

        /// <summary>
        /// Null dependencies are rejected here, so later members use the fields without checks.
        /// </summary>
        public AuthController(
            IDataAccessDependencies dataAccessDependencies,
            IUserInfoProvider userInfoProvider,
            IAuditManager auditLogger)
        {
            _dataAccessDependencies = dataAccessDependencies
                                      ?? throw new ArgumentNullException(nameof(dataAccessDependencies));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _auditManager = auditLogger ?? throw new ArgumentNullException(nameof(auditLogger));
        }

        [HttpPost]
        [AuthorizeAction]
        public AuthResponse Authenticate([FromBody] UserAdminModel userDetails)
        {
            // Starts as a failure, so each early return only swaps in a more specific message.
            var response = new AuthResponse
            {
                IsAuthenticated = false,
                Message = Localizer.Get("Authentication_Failed_Message")
            };

            try
            {
                var currentUser = _userInfoProvider.CurrentUser;

                // An unauthenticated principal skips everything below, yielding the default
                // failure with no audit entry.
                if (Thread.CurrentPrincipal.Identity.IsAuthenticated)
                {
                    // An empty UserId means the provider holds no user for this session yet; only
                    // then is the request body required.
                    if (currentUser.UserId == Guid.Empty)
                    {
                        if (userDetails == null)
                        {
                            response.Message = Localizer.Get("UserAccount_Missing_Message");
                            return response;
                        }

                        // This lookup only confirms the customer exists; the body's CustomerId is
                        // what is passed on.
                        var customer = _dataAccessDependencies.CustomerRepository.GetById(userDetails.CustomerId);

                        if (customer == null)
                        {
                            response.Message = Localizer.Get("Customer_Missing_Message");
                            return response;
                        }

                        // The helper already stores the new user in the provider; the call below
                        // stores the same object again.
                        currentUser = HandleUserInfoOnCloudAuth(userDetails);

                        _userInfoProvider.SetCurrentUser(currentUser);
                    }

                    response.Login = currentUser.Login;
                    // In the old UI a non-admin also needs a ProjectId, which is set only when the
                    // customer has exactly one configuration or one project. For example, two
                    // configurations and two projects leave it empty and give
                    // Configuration_Missing_Message.
                    if (HtmlExtensions.OldUIEnabled(null))
                    {
                        response.IsAuthenticated = currentUser.Role == UserRole.Admin ||
                                                   currentUser.ConfigurationInfo.ProjectId != Guid.Empty;
                    }
                    else
                    {
                        response.IsAuthenticated = true;
                    }
                    response.Message = Localizer.Get(response.IsAuthenticated ? "Authentication_Successful_Message" : "Configuration_Missing_Message");
                }

                if (response.IsAuthenticated)
                {
                    _auditManager.AuditInfo(AuditMessage.Create("Audit_Successful_Authentication", currentUser.Login));

                    // Reads the provider rather than the local variable, relying on SetCurrentUser
                    // having run above.
                    var cookies = AuthenticationHelper.CreateAuthCookie(_userInfoProvider.CurrentUser);
                    response.Cookies = cookies;
                }
            }
            catch (Exception e)
            {
                // The caller receives whatever state the response had when the exception was
                // thrown.
                Logger1.Error(e, "Authentication failed.");
            }
            return response;
        }

        /// <summary>
        /// The body's customer, contact and name details are used only when no row exists for the
        /// login; an existing user keeps its stored CustomerId, which then feeds the context and
        /// configuration lookup.
        /// </summary>
        private UserInfo HandleUserInfoOnCloudAuth(UserAdminModel userDetails)
        {
            var customerId = userDetails.CustomerId;
            // The session belongs to the signed-in principal, whatever login the body names.
            var login = Thread.CurrentPrincipal.Identity.Name;
            var userEntry = _dataAccessDependencies.UserRepository.GetUserByUsername(login);
            if (userEntry == null)
            {
                // New rows are active, have the User role and have an empty password.
                userEntry = new UserEntry
                {
                    Login = login,
                    CustomerId = customerId,
                    RoleId = UserRole.User,
                    Address = userDetails.Address,
                    Phone = userDetails.Phone,
                    Password = string.Empty,
                    FirstName = userDetails.FirstName,
                    LastName = userDetails.LastName,
                    IsActive = true,
                    PasswordResetRequired = false
                   };
                _dataAccessDependencies.UserRepository.Insert(userEntry);
            }

            // User agent and IP come from the current request, and each call gets a new session
            // id.
            var requestContext = new AuditRequestContext(Request);
            var userContext = new UserContext
            {
                CustomerId = userEntry.CustomerId,
                UserId = userEntry.Id,
                UserAgent = requestContext.UserAgent,
                IpAddress = requestContext.IpAddress,
                SessionId = Guid.NewGuid()
            };
            // UserName joins first and last name with a space, e.g. "Ada" and "Lovelace" give "Ada
            // Lovelace".
            var userInfo = new UserInfo(userEntry.Login, userContext)
            {
                Role = userEntry.RoleId,
                PasswordResetRequired = userEntry.PasswordResetRequired,
                UserName = userEntry.FirstName + " " + userEntry.LastName
            };

            GetUserConfiguration(userInfo, userEntry.CustomerId);
            _userInfoProvider.SetCurrentUser(userInfo);

            return userInfo;
        }

        /// <summary>
        /// Fills userInfo.ConfigurationInfo in place and returns nothing.
        /// </summary>
        private void GetUserConfiguration(UserInfo userInfo, Guid customerId)
        {
            IEnumerable<ConfigurationEntry> configurations =
                _dataAccessDependencies.ConfigurationRepository.GetConfigurationsByCustomer(customerId);
            // With exactly one configuration, all three fields are set, the project id coming from
            // the project that configuration points to.
            if (configurations.Count() == 1)
            {
                var configuration = configurations.Single();
                var project = _dataAccessDependencies.ProjectRepository.GetById(configuration.ProjectId);

                userInfo.ConfigurationInfo.ConfigurationId = configuration.Id;
                userInfo.ConfigurationInfo.ProjectId = project.Id;
                userInfo.ConfigurationInfo.ConfigurationName = configuration.Name;
            }
            else
            {
                // Otherwise only ProjectId is set, and only when exactly one project exists; zero
                // or several leave ConfigurationInfo unchanged.
                var projects = _dataAccessDependencies.ProjectRepository.GetProjectsByCustomerId(customerId);
                if (projects.Count() == 1)
                {
                    userInfo.ConfigurationInfo.ProjectId = projects.Single().Id;
                }
            }
        }
    }
}
