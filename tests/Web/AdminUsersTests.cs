using System.Linq.Expressions;
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Localization;
using PoweredBy.Web;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Admin;

namespace Tests.Web
{
    /// <summary>
    /// X2 users and admin: an administrator adds a user of his customer (AdminUsersController
    /// InsertUser), who can then log in (AuthenticationProvider); locking the user refuses his
    /// login, unlocking lets him in again; no administrator gives a role above his own.
    /// </summary>
    public class AdminUsersTests
    {
        /// <summary>The users table, kept in memory.</summary>
        internal sealed class Users : IUserRepository
        {
            public readonly List<UserEntry> All = new List<UserEntry>();
            public UserEntry GetUser(Guid userId) => All.FirstOrDefault(u => u.Id == userId);
            public List<UserEntry> GetAll() => All.ToList();
            public List<UserEntry> GetAll(Guid customerId, UserRole userRole) => All.Where(u => u.CustomerId == customerId && u.RoleId == userRole).ToList();
            public UserEntry GetUserByUsername(string username) => All.FirstOrDefault(u => u.UserName == username || u.Login == username);
            public UserEntry GetUserByLogin(string login) => All.FirstOrDefault(u => u.Login == login);
            public void Insert(UserEntry user) => All.Add(user);
            public void Update(UserEntry user) { }
            public bool UpdateLock(UserEntry user, bool lockAccount)
            {
                user.LockedAccount = lockAccount;
                if (lockAccount) user.DateTimeLocked = DateTime.UtcNow; else user.LoginAttempts = 0;
                return true;
            }
            public int UpdateLoginAttempts(UserEntry user) => ++user.LoginAttempts;
        }

        internal sealed class Texts : ILocalizationProvider
        {
            public string Get(string key) => key;
            public string GetFormat(string key, params object[] args) => key;
            public FieldInfo Get<TModel, TValue>(Expression<Func<TModel, TValue>> expression) => null;
            public Dictionary<string, string> GetAllResourceEntries(string resourceName) => new Dictionary<string, string>();
            public string GetLocalizedEnumField(Enum enumValue) => enumValue.ToString();
        }

        private static DetailsUserAdminModel NewUser(string login, UserRole role)
        {
            var model = new DetailsUserAdminModel { Login = login, FirstName = "Ben", LastName = "Holm", IsActive = true, Password = "Secret-pass-12", ConfirmPassword = "Secret-pass-12" };
            // SelectedRole is MVC's SelectListItem: its Value carries the role number.
            var selected = typeof(DetailsUserAdminModel).GetProperty("SelectedRole");
            var item = Activator.CreateInstance(selected.PropertyType);
            selected.PropertyType.GetProperty("Value").SetValue(item, ((int)role).ToString());
            selected.SetValue(model, item);
            return model;
        }

        [Fact]
        public void Admin_adds_a_user_who_logs_in_until_he_is_locked()
        {
            var texts = new Texts();
            Localizer.Init(texts);
            Guid customer = Guid.NewGuid(), admin = Guid.NewGuid();
            var context = new UserContext { CustomerId = customer, UserId = admin };
            var users = new Users();
            var web = Fake<ICommonWebDependencies>.Create(new Dictionary<string, object>
            {
                ["UserContext"] = context,
                ["LocalizationProvider"] = texts,
                ["UserInfoProvider"] = Fake<IUserInfoProvider>.Create(new Dictionary<string, object>
                {
                    ["CurrentUser"] = new UserInfo { Login = "admin", Role = UserRole.Admin, UserContext = context }
                }),
            });
            var data = Fake<IDataAccessDependencies>.Create(new Dictionary<string, object> { ["UserRepository"] = users });
            var controller = new AdminUsersController(web, data, Fake<IAuditManager>.Create(), Fake<IAuthorizationRepository>.Create(),
                Fake<PoweredBy.Domain.Flamingo.IFlamingoCallbackManager>.Create(), Fake<IProjectRepository>.Create());
            var login = new AuthenticationProvider(users, texts);

            Assert.False(controller.InsertUser(NewUser("boss", UserRole.CustomerAdmin)).Status.Success);
            Assert.True(controller.InsertUser(NewUser("ben", UserRole.User)).Status.Success);
            Assert.False(controller.InsertUser(NewUser("ben", UserRole.User)).Status.Success);
            var ben = Assert.Single(users.All);
            Assert.Equal((customer, UserRole.User), (ben.CustomerId, ben.RoleId));
            Assert.True(login.Authenticate("ben", "Secret-pass-12").Status.Success);

            Assert.True(controller.LockUser(ben.Id.ToString()).GetAwaiter().GetResult().Status.Success);
            Assert.False(login.Authenticate("ben", "Secret-pass-12").Status.Success);
            Assert.True(controller.UnlockUser(ben.Id.ToString()).GetAwaiter().GetResult().Status.Success);
            Assert.True(login.Authenticate("ben", "Secret-pass-12").Status.Success);
        }

        /// <summary>
        /// X2: a user signed in by the cloud (AuthController.Authenticate) is let in only for a
        /// customer the platform database (PostgreSQL) holds; past that check the sign-in reads
        /// the request's context through a hidden string (AuditRequestContext.cs:17), so a known
        /// customer ends there, with the general failure.
        /// </summary>
        [Fact]
        public void Cloud_sign_in_is_refused_for_a_customer_the_platform_does_not_hold()
        {
            var texts = new Texts();
            Localizer.Init(texts);
            var database = Tests.Data.StatsProcessorTests.NewMainDatabase();
            var customers = new PoweredBy.DataAccess.PostgreRepositories.CustomerRepositoryPostgre(database, Portal.Retry());
            var customer = new CustomerEntry { Id = Guid.NewGuid(), Name = "Contoso", Email = "it@contoso-x2.test" };
            customers.Insert(customer);
            var data = Fake<IDataAccessDependencies>.Create(new Dictionary<string, object> { ["CustomerRepository"] = customers, ["UserRepository"] = new Users() });
            // The request's user before the sign-in: no user id yet.
            var user = new PoweredBy.Common.UserInfoProvider();
            user.SetCurrentUser(new UserInfo());
            var controller = new AuthController(data, user, Fake<IAuditManager>.Create()) { Request = new System.Net.Http.HttpRequestMessage() };
            var before = System.Threading.Thread.CurrentPrincipal;
            System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity("cloud-user"), null);
            try
            {
                var unknown = controller.Authenticate(new UserAdminModel { Login = "ann", CustomerId = Guid.NewGuid() });
                Assert.Equal((false, "Customer_Missing_Message"), (unknown.IsAuthenticated, unknown.Message));

                var known = controller.Authenticate(new UserAdminModel { Login = "ann", CustomerId = customer.Id });
                Assert.Equal((false, "Authentication_Failed_Message"), (known.IsAuthenticated, known.Message));
                Assert.Equal(("Contoso", "it@contoso-x2.test"), (customers.GetById(customer.Id).Name, customers.GetById(customer.Id).Email));
            }
            finally
            {
                System.Threading.Thread.CurrentPrincipal = before;
            }
        }
    }
}
