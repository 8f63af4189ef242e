using System.Linq.Expressions;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Localization;
using PoweredBy.Web;

namespace Tests.Web
{
    /// <summary>
    /// X1 log in: the portal's AuthenticationProvider (AccountController's IAuthenticationProvider)
    /// lets the right password in, refuses a wrong one, and locks the account after the allowed
    /// number of failed attempts, after which even the right password is refused.
    /// </summary>
    public class LoginTests
    {
        /// <summary>The users table: one user, kept in memory.</summary>
        private sealed class Users : IUserRepository
        {
            private readonly UserEntry _user;
            public Users(UserEntry user) { _user = user; }
            public UserEntry GetUser(Guid userId) => _user.Id == userId ? _user : null;
            public List<UserEntry> GetAll() => new List<UserEntry> { _user };
            public List<UserEntry> GetAll(Guid customerId, UserRole userRole) => GetAll();
            public UserEntry GetUserByUsername(string username) => _user.UserName == username || _user.Login == username ? _user : null;
            public UserEntry GetUserByLogin(string login) => _user.Login == login ? _user : null;
            public void Insert(UserEntry user) { }
            public void Update(UserEntry user) { }
            public bool UpdateLock(UserEntry user, bool lockAccount)
            {
                user.LockedAccount = lockAccount;
                if (lockAccount) user.DateTimeLocked = DateTime.UtcNow; else user.LoginAttempts = 0;
                return true;
            }
            public int UpdateLoginAttempts(UserEntry user) => ++user.LoginAttempts;
        }

        /// <summary>Texts: the key itself.</summary>
        private sealed class Texts : ILocalizationProvider
        {
            public string Get(string key) => key;
            public string GetFormat(string key, params object[] args) => key;
            public FieldInfo Get<TModel, TValue>(Expression<Func<TModel, TValue>> expression) => null;
            public Dictionary<string, string> GetAllResourceEntries(string resourceName) => new Dictionary<string, string>();
            public string GetLocalizedEnumField(Enum enumValue) => enumValue.ToString();
        }

        [Fact]
        public void Wrong_password_is_refused_and_the_account_locks_after_the_allowed_attempts()
        {
            var texts = new Texts();
            Localizer.Init(texts);
            var user = new UserEntry
            {
                Id = Guid.NewGuid(), CustomerId = Guid.NewGuid(), Login = "anna", UserName = "anna", IsActive = true,
                Password = PasswordHash.CreateHash("right-password"), FirstName = "Anna", LastName = "Berg", RoleId = UserRole.Admin,
            };
            var auth = new AuthenticationProvider(new Users(user), texts);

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
    }
}
