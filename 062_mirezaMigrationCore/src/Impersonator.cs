/*
 * Runs a delegate under other Windows credentials through the SimpleImpersonation library, in a
 * void form and a value-returning form. Both build the credentials, translate this project's
 * LogonType into the library's, and pass the delegate to Impersonation.RunAsUser. Only Interactive
 * and Network are translated; any other value throws ArgumentOutOfRangeException before the
 * delegate runs.
 */
using System;
using SimpleImpersonation;

namespace mireza.Migration.Core
{
    public static class Impersonator
    {
        public static void RunAsUser(string userName, string password, LogonType logonType, Action action)
        {
            var userCredentials = new UserCredentials(userName, password);

            var type = GetSimpleImpersonionLogonType(logonType);

            Impersonation.RunAsUser(userCredentials, type, action);
        }

        public static T RunAsUser<T>(string userName, string password, LogonType logonType, Func<T> function)
        {
            var userCredentials = new UserCredentials(userName, password);

            var type = GetSimpleImpersonionLogonType(logonType);

            return Impersonation.RunAsUser(userCredentials, type, function);
        }

        private static SimpleImpersonation.LogonType GetSimpleImpersonionLogonType(LogonType logonType)
        {
            switch (logonType)
            {
                case LogonType.Interactive:
                    return SimpleImpersonation.LogonType.Interactive;
                case LogonType.Network:
                    return SimpleImpersonation.LogonType.Network;
                default:
                    throw new ArgumentOutOfRangeException(nameof(logonType), logonType, null);
            }
        }
    }
}
