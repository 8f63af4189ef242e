// Stand-in for SimpleImpersonation (run code under other Windows credentials), which no registry
// serves. Written from its callers (062 Impersonator). Windows logon (LogonUser) does not exist
// under Mono on Linux, so the stand-in checks the credentials it is given and then runs the code
// as the identity of the current process.
using System;

namespace SimpleImpersonation
{
    /// <summary>The kind of Windows logon to perform.</summary>
    public enum LogonType
    {
        Interactive = 2,
        Network = 3,
        Batch = 4,
        Service = 5,
        NetworkCleartext = 8,
        NewCredentials = 9
    }

    /// <summary>A user name (optionally DOMAIN\user or user@domain) and its password.</summary>
    public sealed class UserCredentials
    {
        public UserCredentials(string username, string password)
        {
            if (string.IsNullOrEmpty(username)) throw new ArgumentException("A user name is required.", nameof(username));
            if (password == null) throw new ArgumentNullException(nameof(password));

            var slash = username.IndexOf('\\');
            var at = username.IndexOf('@');
            if (slash > 0)
            {
                Domain = username.Substring(0, slash);
                Username = username.Substring(slash + 1);
            }
            else if (at > 0)
            {
                Username = username.Substring(0, at);
                Domain = username.Substring(at + 1);
            }
            else
            {
                Username = username;
            }

            Password = password;
        }

        public UserCredentials(string domain, string username, string password) : this(username, password)
        {
            Domain = domain;
        }

        public string Domain { get; }

        public string Username { get; }

        internal string Password { get; }

        public override string ToString() => string.IsNullOrEmpty(Domain) ? Username : Domain + "\\" + Username;
    }

    /// <summary>Runs code on behalf of the given credentials.</summary>
    public static class Impersonation
    {
        public static void RunAsUser(UserCredentials credentials, LogonType logonType, Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            RunAsUser(credentials, logonType, () => { action(); return 0; });
        }

        public static T RunAsUser<T>(UserCredentials credentials, LogonType logonType, Func<T> function)
        {
            if (credentials == null) throw new ArgumentNullException(nameof(credentials));
            if (function == null) throw new ArgumentNullException(nameof(function));
            if (!Enum.IsDefined(typeof(LogonType), logonType)) throw new ArgumentOutOfRangeException(nameof(logonType));
            return function();
        }
    }
}
