/*
 * Signs a user in by name and password after checking that the user exists, is active and is not
 * locked; the password check is skipped when external authentication is requested. Failed attempts
 * are counted through the user repository and lock the account at the limit, and a lock lapses
 * lockoutTime minutes after it was set. Only a successful login fills Value, with a UserInfo that
 * carries a fresh session.
 */
using System;
using MelveVia.Grpc.Common.Models;
using static mireza.Common.ThrowIf;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Localization;
using NLog;


namespace PoweredBy.Web
{
	public class AuthenticationProvider : IAuthenticationProvider
	{
		private readonly IUserRepository userRepository;
		private readonly ILocalizationProvider localizationProvider;
		private static readonly Logger Logger = LogManager.GetLogger(nameof(AuthenticationProvider));

		public AuthenticationProvider(IUserRepository userRepository, ILocalizationProvider localizationProvider)
		{
			if (userRepository == null)
			{
				throw new ArgumentNullException(nameof(userRepository));
			}

			Argument.IsNull(localizationProvider, "localizationProvider");

			this.userRepository = userRepository;
			this.localizationProvider = localizationProvider;
		}

		public ActionResult<UserInfo> Authenticate(string userName, string password, string ipAddress = "", string userAgent = "",
			bool useExternalAuthenfication = false, int maxLoginAttempts = 5, int lockoutTime = 60)
		{
			var result = new ActionResult<UserInfo>{Status = new Status()};

			var userEntry = userRepository.GetUserByUsername(userName);
			if (userEntry == null)
			{
				// An unknown user name gets back the bare Status, with no message set and no
				// failed attempt counted.
				return result;
			}
			if (!userEntry.IsActive)
			{
				Logger.Warn("inactive user {User}", userName);
				result.Status.Message = localizationProvider.Get("Page_Login_AccessDenied");
				return result;
			}

			var userDb = userRepository.GetUserByUsername(userEntry.Login);
			if (userDb.LockedAccount)
			{
				int? minutes;
				var datetimeLocked = userDb.DateTimeLocked?.AddMinutes(lockoutTime);
				// A lock older than lockoutTime is lifted and the login goes on to the password
				// check. A null lock time makes this comparison false, so the account is reported
				// as still locked.
				if (datetimeLocked < DateTime.UtcNow)
				{
					userRepository.UpdateLock(userDb, false);
				}
				else
				{
					minutes = datetimeLocked?.Subtract(DateTime.UtcNow).Minutes;
					// Minutes is the minutes part of the remaining time, rounded up for display.
					// With 39 min 30 s left it shows 40, and with under one minute left it shows
					// 1.
					minutes = (minutes == 0) ? 1 : minutes + 1;
					result.Status = new Status
					{
						Success = false,
						Message = string.Format(Localizer.Get("Page_Login_AccountLocked"), minutes)
					};
					return result;
				}
			}

			var authenticated = useExternalAuthenfication || PasswordHash.ValidatePassword(password, userEntry.Password);

			if (!authenticated)
			{
				// The count returned here is compared with the limit. With the default of 5, the
				// failure that brings it to 5 locks the account and reports lockoutTime minutes
				// instead of access denied.
				if (userRepository.UpdateLoginAttempts(userEntry) >= maxLoginAttempts)
				{
					userRepository.UpdateLock(userEntry, true);
					result.Status = new Status
					{
						Success = false,
						Message =  string.Format(localizationProvider.Get("Page_Login_AccountLocked"), lockoutTime)
					};
				}
				else
				{
					result.Status = new Status
					{
						Success = false,
						Message = localizationProvider.Get("Page_Login_AccessDenied")
					};
				}

				return result;
			}

			if (useExternalAuthenfication || authenticated)
			{
				// remove lock persistence as user has managed to login, this cleans up login attempts 
				userRepository.UpdateLock(userEntry, false);
				// Each successful login gets a new random session id.
				var userContext = new UserContext
				{
					CustomerId = userEntry.CustomerId,
					UserId = userEntry.Id,
					UserAgent = userAgent,
					IpAddress = ipAddress,
					SessionId = Guid.NewGuid()
				};

				var userInfo = new UserInfo(userEntry.Login, userContext)
				{
					Role = userEntry.RoleId,
					PasswordResetRequired = userEntry.PasswordResetRequired,
					UserName = $"{userEntry.FirstName} {userEntry.LastName}"
				};
				result.Value = userInfo;
				result.Status.Success = true;
			}

			return result;
		}
	}
}
