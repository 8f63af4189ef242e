/*
 * Declares log-in with credentials and a remember-me flag, log-off, and the current user.
 */
using PoweredBy.Common.User;

namespace PoweredBy.Domain.Interfaces
{
    public interface IAccountProvider
    {
        bool Login(string userName, string password, bool rememberMe);

        void Logoff();
        UserInfo CurrentUser { get; }
    }
}
