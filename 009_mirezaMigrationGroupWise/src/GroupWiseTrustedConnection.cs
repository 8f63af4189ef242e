/*
 * Wraps one GroupWise Application3 COM object and logs users in through its MultiLogin call, which
 * returns an Account8. The two-argument constructor registers trusted-application credentials up
 * front, so the trusted login paths can pass a null password. Trusted logins retry on any
 * exception. TestConnection builds server address and port arguments, runs a trusted login and
 * always calls Quit on the application afterwards.
 */
using Interop.GroupwareTypeLibrary;
using NLog;
using System;

namespace mireza.Migration.GroupWise
{
    public partial class GroupWiseTrustedConnection
    {
        public Interop.GroupwareTypeLibrary.Application3 Application { get; private set; }
        public string TrustedAppName { get; }
        public string TrustedAppKey { get; }
        private static readonly Logger _logger = LogManager.GetLogger("GroupWiseTrustedConnection");

        public GroupWiseTrustedConnection()
        {
            Application = new Application3Class();
            Application.MultiLoginAddressBookSupport = true;
        }

        public GroupWiseTrustedConnection(string trustedAppName, string trustedAppKey)
        {
            TrustedAppName = trustedAppName;
            TrustedAppKey = trustedAppKey;
            Application = new Application3Class();
            Application.MultiLoginAddressBookSupport = true;
            Application.SetTrustedApplicationCredentials(TrustedAppName, TrustedAppKey);
        }

        public void Dispose()
        {
            // Only drops the reference; it does not call Quit on the COM application.
            this.Application = null;
        }

        public Account8 Login(string userName, string password, string commandLine)
        {
            return (Account8)Application.MultiLogin(userName, commandLine, password, default(LoginConstants), null);
        }

        public Account8 LoginTrusted(string userName, string commandLine)
        {
            return LoginTrusted(userName, commandLine, 0);
        }

        /// <summary>
        /// Recursion counts attempts from 0 and stops once retryCount passes 14. That makes 16
        /// attempts with 15 pauses of 1.5 s, about 22.5 s of waiting, before the last exception is
        /// rethrown.
        /// </summary>
        private Account8 LoginTrusted(string userName, string commandLine, int retryCount)
        {
            try
            {
                return (Account8)Application.MultiLogin(userName, commandLine, null, default(LoginConstants), null);
            }
            catch (Exception)
            {
                if (retryCount > 14)
                {
                    throw;
                }
                System.Threading.Thread.Sleep(1500);
                return LoginTrusted(userName, commandLine, ++retryCount);
            }
        }

        public void TestConnection(string serverAddress, int serverPort, string userName, bool gw8)
        {
            // For address "host" and port 1677 this gives "/ipa-host /ipp-1677".
            string args = "/ipa-" + serverAddress + " /ipp-" + serverPort;
            try
            {
                LoginTrusted(userName, args);
            }
            catch (Exception ex)
            {
                if (gw8)
                {
                    int code = this.GetLoginError();
                    // The error code is formatted as hex, so 255 appears as "Code: FF".
                    throw new Exception(string.Format("{0} Code: {1}", ex.Message, code.ToString("X")));
                }
                throw;
            }
            finally
            {
                // Runs on success and on failure, including after the rethrow.
                this.Application.Quit();
            }
        }
    }
}
