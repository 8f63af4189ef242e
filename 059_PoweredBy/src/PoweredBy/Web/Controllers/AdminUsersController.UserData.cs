using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using NLog;
using PoweredBy.Common.User;
using PoweredBy.Domain.Flamingo;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Models.Admin;
using Dto = PoweredBy.DataAccess.Models;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// The keys of the admin user actions' texts (shown as given where the localization tables
    /// lack them).
    /// </summary>
    internal static class Locale
    {
        public const string AdminUserUnblocked = "Admin.User_Unblocked";
        public const string AdminUserBan = "Admin.User_Blocked";
        public const string AdminUserAdded = "Admin.User_Added";
        public const string AdminUserUpdated = "Admin.User_Updated";
        public const string AdminUserNotFound = "Admin.User_Not_Found";
        public const string AdminUserLoginTaken = "Admin.User_Login_Taken";
        public const string AdminUserPasswordMismatch = "Admin.User_Password_Mismatch";
        public const string AdminUserOwnAccount = "Admin.User_Own_Account";
        public const string AdminUserError = "Admin.User_Error";
    }

    /// <summary>
    /// The data half of the admin user actions: adding and updating a user of the current customer
    /// (the password is stored as a PasswordHash), and locking or unlocking one. A Flamingo shared
    /// user is also invited to (or blocked in) Flamingo under the domain of the customer's first
    /// configuration.
    /// </summary>
    public partial class AdminUsersController
    {
        private ActionResult<bool> InsertData(DetailsUserAdminModel data, bool flamingoShared)
        {
            try
            {
                var role = GetSelectedRole(data, out _);
                var users = _dataAccessDependencies.UserRepository;
                if (string.IsNullOrWhiteSpace(data.Login) || users.GetUserByLogin(data.Login.Trim()) != null)
                    return Failed(Locale.AdminUserLoginTaken);
                if (string.IsNullOrEmpty(data.Password) || data.Password != data.ConfirmPassword)
                    return Failed(Locale.AdminUserPasswordMismatch);

                var user = new Dto.UserEntry
                {
                    Id = Guid.NewGuid(),
                    CustomerId = GetCustomerId(data),
                    Login = data.Login.Trim(),
                    UserName = data.Login.Trim(),
                    Email = data.Login.Trim(),
                    FirstName = data.FirstName,
                    LastName = data.LastName,
                    Phone = data.Phone,
                    Address = data.Address,
                    IsActive = data.IsActive,
                    RoleId = role,
                    Password = PasswordHash.CreateHash(data.Password)
                };
                users.Insert(user);
                _auditManager.AuditInfo(AuditMessage.Create(Locale.AdminUserAdded, user.Login));

                if (flamingoShared)
                {
                    var invite = new InviteSharedUserModel
                    {
                        InviterEmail = _dependencies.UserInfoProvider.CurrentUser.Login,
                        Email = user.Login,
                        Name = string.Join(" ", new[] { user.FirstName, user.LastName }.Where(x => !string.IsNullOrEmpty(x)))
                    };
                    Task.Run(() => _flamingoCallbackManager.InviteSharedUser(GetFlamingoDomain(user.CustomerId), invite)).GetAwaiter().GetResult();
                }

                return Succeeded(Locale.AdminUserAdded);
            }
            catch (InvalidOperationException ex)
            {
                return new ActionResult<bool> { Status = new Status(false, ex.Message) };
            }
            catch (Exception ex)
            {
                logger.Error(ex, "InsertData");
                _auditManager.AuditError(AuditMessage.Create(Locale.AdminUserError), ex);
                return Failed(Locale.AdminUserError);
            }
        }

        private ActionResult<bool> ProceedData(DetailsUserAdminModel data, bool flamingoShared)
        {
            try
            {
                var user = FindCustomerUser(data?.Id);
                if (user == null)
                    return Failed(Locale.AdminUserNotFound);
                if (!string.IsNullOrEmpty(data.Password) && data.Password != data.ConfirmPassword)
                    return Failed(Locale.AdminUserPasswordMismatch);

                var wasActive = user.IsActive;
                // An administrator keeps his own role and stays active: no one locks himself out.
                if (!IsCurrentUser(user))
                {
                    user.RoleId = GetSelectedRole(data, out _);
                    user.IsActive = data.IsActive;
                }
                user.FirstName = data.FirstName;
                user.LastName = data.LastName;
                user.Phone = data.Phone;
                user.Address = data.Address;
                if (!string.IsNullOrEmpty(data.Password))
                    user.Password = PasswordHash.CreateHash(data.Password);
                _dataAccessDependencies.UserRepository.Update(user);
                _auditManager.AuditInfo(AuditMessage.Create(Locale.AdminUserUpdated, user.Login));

                if (flamingoShared && wasActive && !user.IsActive)
                {
                    Task.Run(() => _flamingoCallbackManager.BlockSharedUser(GetFlamingoDomain(user.CustomerId), BlockModel(user, Locale.AdminUserBan)))
                        .GetAwaiter().GetResult();
                }

                return Succeeded(Locale.AdminUserUpdated);
            }
            catch (InvalidOperationException ex)
            {
                return new ActionResult<bool> { Status = new Status(false, ex.Message) };
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ProceedData");
                _auditManager.AuditError(AuditMessage.Create(Locale.AdminUserError), ex);
                return Failed(Locale.AdminUserError);
            }
        }

        /// <summary>
        /// Unlocks (unlock true) or locks the user with this id; message is the action's text,
        /// returned to the caller and written to the audit.
        /// </summary>
        private async Task<ActionResult<bool>> ProceedUser(string id, bool unlock, string message, bool flamingoShared)
        {
            try
            {
                var user = FindCustomerUser(id);
                if (user == null)
                    return Failed(Locale.AdminUserNotFound);
                if (!unlock && IsCurrentUser(user))
                    return Failed(Locale.AdminUserOwnAccount);

                if (!_dataAccessDependencies.UserRepository.UpdateLock(user, !unlock))
                    return Failed(Locale.AdminUserNotFound);
                _auditManager.AuditInfo(AuditMessage.Create(unlock ? Locale.AdminUserUnblocked : Locale.AdminUserBan, user.Login));

                if (flamingoShared && !unlock)
                    await _flamingoCallbackManager.BlockSharedUser(GetFlamingoDomain(user.CustomerId), BlockModel(user, message));

                return new ActionResult<bool> { Status = new Status(true, message), Value = true };
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ProceedUser");
                _auditManager.AuditError(AuditMessage.Create(Locale.AdminUserError), ex);
                return Failed(Locale.AdminUserError);
            }
        }

        /// <summary>The user with this id when he belongs to the current customer, else null.</summary>
        private Dto.UserEntry FindCustomerUser(string id)
        {
            if (!Guid.TryParse(id?.Trim(), out var userId))
                return null;
            var user = _dataAccessDependencies.UserRepository.GetUser(userId);
            return user != null && user.CustomerId == _dependencies.UserContext.CustomerId ? user : null;
        }

        private string GetFlamingoDomain(Guid customerId)
        {
            return _flamingoCallbackManager.GetFirstConfigurationByCustomerId(customerId)?.ImportDomain;
        }

        private BlockSharedUserModel BlockModel(Dto.UserEntry user, string reason)
        {
            return new BlockSharedUserModel
            {
                BlockerEmail = _dependencies.UserInfoProvider.CurrentUser.Login,
                Email = user.Login,
                Reason = reason
            };
        }

        private ActionResult<bool> Succeeded(string key)
        {
            return new ActionResult<bool> { Status = new Status(true, _dependencies.LocalizationProvider.Get(key)), Value = true };
        }

        private ActionResult<bool> Failed(string key)
        {
            return new ActionResult<bool> { Status = new Status(false, _dependencies.LocalizationProvider.Get(key)), Value = false };
        }
    }
}
