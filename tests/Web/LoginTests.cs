using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.Localization;
using PoweredBy.Web;
using PoweredBy.Web.Models;
using System.ComponentModel.DataAnnotations;

namespace Tests.Web
{
    /// <summary>
    /// X1 log in: the portal's AuthenticationProvider (AccountController's IAuthenticationProvider)
    /// lets the right password in, refuses a wrong one, and locks the account after the allowed
    /// number of failed attempts, after which even the right password is refused.
    /// </summary>
    public class LoginTests
    {
        [Fact]
        public void Wrong_password_is_refused_and_the_account_locks_after_the_allowed_attempts()
        {
            var texts = new AdminUsersTests.Texts();
            Localizer.Init(texts);
            var user = new UserEntry
            {
                Id = Guid.NewGuid(), CustomerId = Guid.NewGuid(), Login = "anna", UserName = "anna", IsActive = true,
                Password = PasswordHash.CreateHash("right-password"), FirstName = "Anna", LastName = "Berg", RoleId = UserRole.Admin,
            };
            var users = new AdminUsersTests.Users();
            users.All.Add(user);
            var auth = new AuthenticationProvider(users, texts);

            var ok = auth.Authenticate("anna", "right-password", maxLoginAttempts: 3);
            Assert.True(ok.Status.Success);
            Assert.Equal(("anna", "Anna Berg", user.Id), (ok.Value.Login, ok.Value.UserName, ok.Value.UserContext.UserId));

            for (int attempt = 1; attempt < 3; attempt++)
            {
                var refused = auth.Authenticate("anna", "wrong-password", maxLoginAttempts: 3);
                Assert.False(refused.Status.Success);
                Assert.Null(refused.Value);
                Assert.Equal("Page_Login_AccessDenied", refused.Status.Message);
            }
            Assert.False(user.LockedAccount);

            var third = auth.Authenticate("anna", "wrong-password", maxLoginAttempts: 3);
            Assert.False(third.Status.Success);
            Assert.True(user.LockedAccount);

            var whileLocked = auth.Authenticate("anna", "right-password", maxLoginAttempts: 3);
            Assert.False(whileLocked.Status.Success);
            Assert.Null(whileLocked.Value);
            Assert.False(auth.Authenticate("nobody", "right-password").Status.Success);
        }

        /// <summary>
        /// X1: a user signed in by the cloud who has no user record yet (AuthController.Authenticate)
        /// gets the record of his own principal, whatever login the request names; past the insert
        /// the sign-in ends at the request's context (see AdminUsersTests).
        /// </summary>
        [Fact]
        public void First_cloud_sign_in_records_the_signed_in_principal_not_the_login_in_the_request()
        {
            Localizer.Init(new AdminUsersTests.Texts());
            var customers = new PoweredBy.DataAccess.PostgreRepositories.CustomerRepositoryPostgre(Tests.Data.StatsProcessorTests.NewMainDatabase(), Portal.Retry());
            var customer = new CustomerEntry { Id = Guid.NewGuid(), Name = "Contoso", Email = "it@contoso-x1.test" };
            customers.Insert(customer);
            var users = new AdminUsersTests.Users();
            users.All.Add(new UserEntry { Id = Guid.NewGuid(), CustomerId = customer.Id, Login = "bob", RoleId = UserRole.CustomerAdmin, IsActive = true });
            var data = Fake<PoweredBy.Domain.Interfaces.IDataAccessDependencies>.Create(new Dictionary<string, object> { ["CustomerRepository"] = customers, ["UserRepository"] = users });
            var current = new PoweredBy.Common.UserInfoProvider();
            current.SetCurrentUser(new UserInfo());
            var controller = new PoweredBy.Web.Controllers.AuthController(data, current, Fake<PoweredBy.Domain.Interfaces.IAuditManager>.Create()) { Request = new System.Net.Http.HttpRequestMessage() };
            var before = System.Threading.Thread.CurrentPrincipal;
            System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity("ann"), null);
            try
            {
                controller.Authenticate(new PoweredBy.Web.Models.Admin.UserAdminModel { Login = "bob", CustomerId = customer.Id });
                Assert.Equal(new[] { ("bob", UserRole.CustomerAdmin), ("ann", UserRole.User) }, users.All.Select(u => (u.Login, u.RoleId)));
            }
            finally
            {
                System.Threading.Thread.CurrentPrincipal = before;
            }
        }

        [Fact]
        public void Empty_login_form_is_refused_with_the_required_message()
        {
            var model = new LoginModel();
            var results = new List<ValidationResult>();
            Assert.False(Validator.TryValidateObject(model, new ValidationContext(model), results, true));
            Assert.Equal(new[] { "ValueRequired", "ValueRequired" }, results.Select(r => r.ErrorMessage));
        }
    }
}
