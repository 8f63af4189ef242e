/*
 * Checks a user's Drive status by email, including whether Drive is enabled and external sharing
 * is allowed.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Google
{
  public interface IUserDriveChecker
  {
    InternalDriveUserStatus GetUserDriveStatus(string userEmail);

    bool ValidateUserHasDriveEnabled(string userEmail);

    bool ValidateUserIsAllowedToShareExternally(string userEmail);
  }
}
