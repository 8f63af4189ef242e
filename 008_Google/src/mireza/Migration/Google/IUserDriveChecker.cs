/*
 * Per-user Drive checks by email address: a full status object plus yes-or-no checks for Drive
 * being enabled and for external sharing.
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
