/*
 * Declares one call that checks a user name and password and returns the result as an ActionResult
 * of UserInfo.
 */
using MelveVia.Grpc.Common.Models;

namespace PoweredBy.Common.User
{
    public interface IAuthenticationProvider
    {
        ActionResult<UserInfo> Authenticate(string userName, string password, string ipAddress = "",
            string userAgent = "", bool useExternalAuthenfication = false, int maxLoginAttempts = 5,
            int lockoutTime = 60);
    }
}
