/*
 * Serves admin-only HTTP POST actions that update, insert, lock and unlock users, each also gated
 * by an access level attribute. The update and insert actions differ from their shared-user twins
 * only by the boolean they pass to ProceedData or InsertData. Lock and unlock differ only in the
 * flag and localized message they give to ProceedUser. The private helpers resolve the caller's
 * customer, check and list roles by their numeric value, and tell whether a user entry is the
 * caller. Role numbers rank downward: a lower number is a more privileged role, and callers may
 * only assign their own number or a higher one.
 */
using System.Web;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Services;
using AutoMapper;
using Dto = PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Admin;
using PoweredBy.Web.Models.Common;
using System.Linq;
using System.Web.Http;
using PoweredBy.DataAccess.Models;
using PoweredBy.Common;
using NLog;
using PoweredBy.Common.Extensions;
using PoweredBy.DataAccess.Repositories.Interfaces;
using UserRole = PoweredBy.Common.User.UserRole;
using SelectListItem = System.Web.Mvc.SelectListItem;
using PoweredBy.Domain.Flamingo;
using System;
using System.Threading.Tasks;
using PoweredBy.Domain.Interfaces;
using System.Collections.Generic;
using System.Security.Principal;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public partial class AdminUsersController : ApiController
    {
        private static readonly Logger logger = LogManager.GetLogger("AdminUsersController");
        private readonly ICommonWebDependencies _dependencies;
        private readonly IDataAccessDependencies _dataAccessDependencies;
        private readonly IAuditManager _auditManager;
        /// <summary>
        /// Maps column names to getters on UserAdminModel; the OrdinalIgnoreCase comparer makes
        /// "FIRSTNAME" and "firstName" find the same entry, and an unknown name is simply absent
        /// from the map.
        /// </summary>
        private readonly Dictionary<string, Func<UserAdminModel, object>> _propertyAccessor;
        private readonly IAuthorizationRepository _authorizationRepository;
        private readonly IFlamingoCallbackManager _flamingoCallbackManager;
        private readonly IProjectRepository _projectRepository;

        public AdminUsersController(ICommonWebDependencies dependencies, IDataAccessDependencies dataAccessDependencies, IAuditManager auditManager,
            IAuthorizationRepository authorizationRepository, IFlamingoCallbackManager flamingoCallbackManager, IProjectRepository projectRepository)
        {
            // Each dependency is checked here, so a missing registration fails when the controller
            // is built rather than at first use inside an action.
            _dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            _dataAccessDependencies = dataAccessDependencies ?? throw new ArgumentNullException(nameof(_dataAccessDependencies));
            _auditManager = auditManager ?? throw new ArgumentNullException(nameof(auditManager));
            _authorizationRepository = authorizationRepository ?? throw new ArgumentNullException(nameof(authorizationRepository));
            _flamingoCallbackManager = flamingoCallbackManager ?? throw new ArgumentNullException(nameof(flamingoCallbackManager));
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));

            _propertyAccessor = new Dictionary<string, Func<UserAdminModel, object>>(StringComparer.OrdinalIgnoreCase)
                {
                    {"firstName", e => e.FirstName},
                    {"lastName", e => e.LastName},
                    {"login", e => e.Login},
                    {"phone", e => e.Phone},
                    {"isActive", e => e.IsActive},
                    {"address", e => e.Address},
                    {"role", e => e.Role}
                };
        }

        /// <summary>
        /// Aktualizuje dane użytkownika o pdanym identyfikatorze danymi podanymi w argumencie
        /// </summary>
        /// <param name="data">Dane użytkownika do aktualizacji</param>
        /// <returns></returns>
        [HttpPost]
        [RoleAuthorize(UserRole.Admin)]
        [AuthorizeAction(AccessLevel.UserManage)]
        public ActionResult<bool> UpdateUser([FromBody][ConfigBinding(ColumnRole.NotNull)]DetailsUserAdminModel data)
        {
            // The false flag selects the regular user path; UpdateFlamingoSharedUser calls the
            // same helper with true.
            return ProceedData(data, false);
        }

        /// <summary>
        /// Tworzy nowego użytkownika shared flamingo
        /// </summary>
        /// <param name="data">Dane użytkownika do dodania</param>
        /// <returns></returns>
        [HttpPost]
        [RoleAuthorize(UserRole.Admin)]
        [AuthorizeAction(AccessLevel.UserCreate)]
        public async Task<ActionResult<bool>> InsertFlamingoSharedUser([FromBody]DetailsUserAdminModel data)
        {
            // Nothing is awaited here, so InsertData runs synchronously and its result is returned
            // through an already completed task.
            return InsertData(data, true);
        }


        /// <summary>
        /// Aktualizuje dane użytkownika shared flamingo o pdanym identyfikatorze danymi podanymi w argumencie
        /// </summary>
        /// <param name="data">Dane użytkownika do aktualizacji</param>
        /// <returns></returns>
        [HttpPost]
        [RoleAuthorize(UserRole.Admin)]
        [AuthorizeAction(AccessLevel.UserManage)]
        public ActionResult<bool> UpdateFlamingoSharedUser([FromBody][ConfigBinding(ColumnRole.NotNull)]DetailsUserAdminModel data)
        {
            return ProceedData(data, true);
        }

        /// <summary>
        /// Tworzy nowego użytkownika o danych podanych w argumencie
        /// </summary>
        /// <param name="data">Dane użytkownika do dodania</param>
        /// <returns></returns>
        [HttpPost]
        [RoleAuthorize(UserRole.Admin)]
        [AuthorizeAction(AccessLevel.UserCreate)]
        public ActionResult<bool> InsertUser([FromBody]DetailsUserAdminModel data)
        {
            return InsertData(data, false);
        }

        /// <summary>
        /// Odblokowuje użytkownika o podanym id
        /// </summary>
        /// <param name="id">Identyfikator użytkownika do odblokowania</param>
        /// <returns></returns>
        [HttpPost]
        [RoleAuthorize(UserRole.Admin)]
        [AuthorizeAction(AccessLevel.UserManage)]
        public async Task<ActionResult<bool>> UnlockUser([FromBody][ConfigBinding(ColumnRole.Trim)]string id)
        {
            // Passes true as the state to apply together with the localized unblocked text;
            // LockUser makes the same call with false and the ban text.
            return await ProceedUser(id, true, _dependencies.LocalizationProvider.Get(Locale.AdminUserUnblocked), false);
        }

        /// <summary>
        /// Blokuje użytkownika o podanym id
        /// </summary>
        /// <param name="id">Identyfikator użytkownika do zablokowania</param>
        /// <returns></returns>
        [HttpPost]
        [RoleAuthorize(UserRole.Admin)]
        [AuthorizeAction(AccessLevel.UserManage)]
        public async Task<ActionResult<bool>> LockUser([FromBody][ConfigBinding(ColumnRole.Trim)]string id)
        {
            return await ProceedUser(id, false, _dependencies.LocalizationProvider.Get(Locale.AdminUserBan), false);
        }

        private Guid GetCustomerId(DetailsUserAdminModel e)
        {
            // The customer id is taken from the caller's user context, not from the model.
            return _dependencies.UserContext.CustomerId;
        }

        /// <summary>
        /// Turns the submitted role into a UserRole and throws InvalidOperationException when the
        /// value is not an integer or outranks the caller. The message is written to the out
        /// parameter before each throw. Because out is passed by reference, a caller that catches
        /// the exception can still read it; on success it stays null.
        /// </summary>
        private UserRole GetSelectedRole(DetailsUserAdminModel model, out string message)
        {
            message = null;
            if (!int.TryParse(model.SelectedRole.Value, out var roleValue))
            {
                message = string.Format("Invalid role value: {0}", model.SelectedRole.Value);
                throw new InvalidOperationException(message);
            }

            var selectedRole = (UserRole)roleValue;
            // Example: a caller with role 1 may assign "1" or "2", but "0" gives 1 > 0 and is
            // refused.
            if ((int)_dependencies.UserInfoProvider.CurrentUser.Role > (int)selectedRole)
            {
                message = string.Format("Insufficient permissions to assign role: {0}", model.SelectedRole.Value);
                throw new InvalidOperationException(message);
            }

            return selectedRole;
        }

        /// <summary>
        /// Builds the role choices for minimumRole: every enum member whose number is at least
        /// minimumRole's, with that number as the value and its description attribute as the label.
        /// </summary>
        private List<SelectListItem> GetRoleSelectList(UserRole minimumRole)
        {
            var items = new List<SelectListItem>();
            foreach (UserRole role in Enum.GetValues(typeof(UserRole)))
            {
                if ((int)minimumRole <= (int)role)
                {
                    items.Add(new SelectListItem
                    {
                        Value = ((int)role).ToString(),
                        Text = PoweredBy.Common.Helpers.DescriptionAttr<object>(role)
                    });
                }
            }

            // Sorting is on the string Value, so with members numbered 2 and 10, "10" would come
            // before "2".
            return items.OrderBy(item => item.Value).ToList();
        }

        private bool IsCurrentUser(Dto.UserEntry userEntry)
        {
            // Compares the entry's id with the current user from UserInfoProvider, so true means
            // the entry is the signed-in caller.
            return userEntry.Id == _dependencies.UserInfoProvider.CurrentUser.UserId;
        }
    }
}
