/*
 * Lets a signed-in user change their own password. The current password must match the stored hash
 * before the new one is hashed, saved and audited; any other outcome returns a localized failure
 * message.
 */
using System;
using System.Web.Http;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.Domain.Interfaces;
using NLog;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class UserProfileController : ApiController
    {
        private readonly IDataAccessDependencies _dataAccessDependencies;
        private readonly ICommonWebDependencies _commonDependencies;

        public UserProfileController(ICommonWebDependencies commonDependencies, IDataAccessDependencies dataAccessDependencies)
        {
            if (commonDependencies == null)
            {
                throw new ArgumentNullException(nameof(commonDependencies));
            }

            if (dataAccessDependencies == null)
            {
                throw new ArgumentNullException(nameof(dataAccessDependencies));
            }

            this._commonDependencies = commonDependencies;
            this._dataAccessDependencies = dataAccessDependencies;
        }

        private static readonly Logger Logger = LogManager.GetLogger(nameof(UserProfileController));

        [HttpPost, AuthorizeAction(AccessLevel.CustomerUser)]
        public MelveVia.Grpc.Common.Models.ActionResult ChangePassword([FromBody] ChangeUserPasswordModel model)
        {
            // An invalid model is answered with the user-not-found message, and the repository is
            // never touched.
            if (!ModelState.IsValid)
            {
                return ApiResultExtensions.
                    Failure(this, _commonDependencies.LocalizationProvider.Get(AuditMessage.PROFILE_ERROR_USER_NOT_FOUND.Code));
            }

            try
            {
                // The user is always loaded by the id in the current user context, so the model
                // cannot name another account.
                var loggedInUser = _dataAccessDependencies.UserRepository.GetUser(_commonDependencies.UserContext.UserId);
                // An empty current password fails without a hash check. Otherwise ValidatePassword
                // compares the plain text against the stored hash.
                if (!string.IsNullOrEmpty(model.CurrentPassword)
                    && PasswordHash.ValidatePassword(model.CurrentPassword, loggedInUser.Password))
                {
                    // Only the hash of the new password is stored. The reset-required flag is
                    // cleared in the same update.
                    loggedInUser.Password = PasswordHash.CreateHash(model.NewPassword);
                    loggedInUser.PasswordResetRequired = false;
                    // The save runs before the success audit, so a failing update skips that entry
                    // and ends in the catch below.
                    _dataAccessDependencies.UserRepository.Update(loggedInUser);
                    _commonDependencies.AuditManager.AuditInfo(AuditMessage.PROFILE_PASSWORD_UPDATED);

                    return ApiResultExtensions.
                        Success(this, _commonDependencies.LocalizationProvider.Get(AuditMessage.PROFILE_PASSWORD_UPDATED.Code));
                }

                return ApiResultExtensions.
                    Failure(this, _commonDependencies.LocalizationProvider.Get(AuditMessage.PROFILE_INVALID_PASSWORD_ERROR.Code));
            }
            catch (Exception exception)
            {
                // Any exception, including one from loading or saving the user, is logged and
                // audited, and the client receives the generic server error text.
                Logger.Error(exception);
                _commonDependencies.AuditManager.AuditError(AuditMessage.PROFILE_PASSWORD_CHANGE_ERROR.Code, exception);
                return ApiResultExtensions.
                    Failure(this, _commonDependencies.LocalizationProvider.Get(AuditMessage.SERVER_ERROR_MESSAGE.Code));
            }
        }
    }
}
