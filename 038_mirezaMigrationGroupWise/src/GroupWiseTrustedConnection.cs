using System;
using Interop.GroupwareTypeLibrary;
using NLog;

namespace mireza.Migration.GroupWise
{
	/// <summary>
	/// Represents a connection
	/// </summary>
	public partial class GroupWiseTrustedConnection
	{
		static NLog.Logger _logger = LogManager.GetLogger("GroupWiseTrustedConnection");

		/// <summary>
		/// Gets or sets the connection
		/// </summary>
		public Application3 Application { get; private set; }

		/// <summary>
		/// The error code of the last failed login of this connection (0 when none failed).
		/// </summary>
		public int GetLoginError()
		{
			return Application?.LastLoginError ?? 0;
		}

		/// <summary>
		/// The Name of the trusted application configured in GroupWise
		/// </summary>
		public string TrustedAppName { get; }

		/// <summary>
		/// Key of the trusted application configured in GroupWise
		/// </summary>
		public string TrustedAppKey { get; }

		/// <summary>
		/// Creates a new connection, that doesn't use a trusted app
		/// </summary>
		public GroupWiseTrustedConnection()
		{
			Application = new Application3();
			// Multi-login lets one application instance hold several mailbox sessions at once.
			Application.MultiLoginAddressBookSupport = true;
		}

		/// <summary>
		/// Creates a new connection, that uses the passed in credentials of a configured GroupWise trusted app
		/// </summary>
		/// <param name="trustedAppName">The Name of the trusted application configured in GroupWise</param>
		/// <param name="trustedAppKey">Key of the trusted application configured in GroupWise</param>
		public GroupWiseTrustedConnection(string trustedAppName, string trustedAppKey)
		{
			TrustedAppName = trustedAppName;
			TrustedAppKey = trustedAppKey;
			Application = new Application3();
			Application.MultiLoginAddressBookSupport = true;
			// Credentials are set once on the application, so every later login through this
			// instance acts as the trusted application without a user password.
			Application.SetTrustedApplicationCredentials(TrustedAppName, TrustedAppKey);
		}

		/// <summary>
		/// Dispose resources
		/// </summary>
		public void Dispose()
		{
			// Only the reference is dropped; Quit is not called here.
			Application = null;
		}

		/// <summary>
		/// Logs on a user in GroupWise
		/// </summary>
		/// <param name="userName">Username of the user to logon</param>
		/// <param name="password">User's password</param>
		/// <param name="commandLine">autv etc</param>
		/// <returns>Account object</returns>
		public Account8 Login(string userName, string password, string commandLine)
		{
			return (Account8)Application.MultiLogin(userName, commandLine, password, default(int), null);
		}

		/// <summary>
		/// Logon to a user's mailbox via trusted connection
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="commandLine"></param>
		/// <returns>The users account</returns>
		public Account8 LoginTrusted(string userName, string commandLine)
		{
			return LoginTrusted(userName, commandLine, 0);
		}

		private Account8 LoginTrusted(string userName, string commandLine, int retryCount)
		{
			try
			{
				// A null password makes the login rely on the trusted application credentials.
				return (Account8)Application.MultiLogin(userName, commandLine, null, default(int), null);
			}
			catch (Exception)
			{
				//keep retrying for about 20 secs
				if (retryCount > 14)
				{
					throw;
				}

				System.Threading.Thread.Sleep(1500);
				return LoginTrusted(userName, commandLine, ++retryCount);
			}
		}

		/// <summary>
		/// Test connection to GroupWise
		/// </summary>
		/// <param name="serverAddress">Server address of GroupWise server, can be IP or DNS</param>
		/// <param name="serverPort">Server port of GroupWise server</param>
		/// <param name="userName">Username of user to logon to server with</param>
		/// <param name="gw8">Is logon to GroupWise 8 server</param>
		public void TestConnection(string serverAddress, int serverPort, string userName, bool gw8)
		{
			var commandLine = "/ipa-" + serverAddress + " /ipp-" + serverPort.ToString();

			try
			{
				LoginTrusted(userName, commandLine);
			}
			catch (Exception ex)
			{
				// Only for GroupWise 8 is the login error code appended in hexadecimal; other
				// versions rethrow unchanged.
				if (gw8)
				{
					var code = GetLoginError();
					throw new Exception($"{ex.Message} Code: {code.ToString("X")}");
				}
				else
				{
					throw;
				}
			}
			finally
			{
				// The application quits whatever the outcome, so this object cannot log in again
				// after a test.
				Application.Quit();
			}
		}
	}
}
