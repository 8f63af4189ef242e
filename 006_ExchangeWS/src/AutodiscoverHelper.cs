/*
 * Finds Exchange Web Services endpoints for a mailbox through Autodiscover, and both lookups build
 * their credentials with BuildCredential. GetEwsUrlFromAutodiscover asks the given Autodiscover
 * URL for Outlook provider settings and returns that web service URL. ResolveUserServiceUrl works
 * in two stages. It first posts a request through WebRequestHelper to get a service URL. It then
 * asks that URL for user settings, writes the discovered values into its ref arguments and returns
 * the external web client URL, following one address redirect by calling itself. Failures are
 * logged as warnings and mostly surface as AutodiscoverException.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;

/// <summary>
/// Autodiscover Helper Class
/// </summary>
internal sealed class AutodiscoverHelper
{
	/// <summary>
	/// The logger
	/// </summary>
	private static NLog.Logger _logger = NLog.LogManager.GetLogger("mireza.Migration.ExchangeWS.ExchangeUtility()");

	/// <summary>
	/// Get the exchange web service url by autodiscover
	/// </summary>
	/// <param name="emailAddress">The email address</param>
	/// <param name="username">the username</param>
	/// <param name="password">the password</param>
	/// <param name="autodiscoverUrl">the auto discovery url</param>
	/// <returns>The chosen service url</returns>
	public static string GetEwsUrlFromAutodiscover(string emailAddress, string username, string password, string autodiscoverUrl)
	{
		_logger.Debug("GetServiceUrl AutoDiscover");
		var cred = BuildCredential(username, password);
		var service = new Independentsoft.Exchange.Autodiscover.AutodiscoverService(autodiscoverUrl, cred);
		// This lookup requests the Exchange 2007 schema, while the user settings call in
		// ResolveUserServiceUrl requests Exchange 2010.
		service.RequestServerVersion = Independentsoft.Exchange.RequestServerVersion.Exchange2007;

		try
		{
			_logger.Debug("GetServiceUrl AutoDiscover Request");
			var response = service.AutodiscoverOutlookProvider(emailAddress);

			if (response.Account != null)
			{
				var protocol = response.Account.ExchangeProtocol;

				if (protocol != null)
				{
					return protocol.ExchangeWebServiceUrl;
				}
				else
				{
					throw new AutodiscoverException("Exchange Service not available, check settings!");
				}
			}
			else
			{
				throw new AutodiscoverException("Exchange Service not available, check settings!");
			}
		}
		catch (Exception nue)
		{
			_logger.Warn(nue, "GetServiceUrl AutoDiscover Exception: " + nue.Message);

			throw new AutodiscoverException("Exchange Service not available, check settings! " + nue.Message);
		}
	}

	/// <summary>
	/// Get the service url and user settings by autodiscover
	/// </summary>
	/// <param name="config">Configuration</param>
	/// <param name="emailAddress">The email address</param>
	/// <param name="username">the username</param>
	/// <param name="password">the password</param>
	/// <param name="exchangeUri">the configured exchange uri</param>
	/// <param name="autodiscoverUrl">the autodiscover url of the request</param>
	/// <param name="followredirect">Whether a redirect was already followed</param>
	/// <param name="exchangeWebServerUri">The discovered webserver</param>
	/// <param name="exchangeMappingUri">The discovered exchange mapping URI</param>
	/// <param name="microsoftOnlineMailboxId">The discovered mailbox id</param>
	/// <param name="legacyDN">The discovered LegacyDN</param>
	/// <returns>The chosen service url</returns>
	public static string ResolveUserServiceUrl(Configuration config, string emailAddress, string username, string password, string exchangeUri, string autodiscoverUrl, bool followredirect, ref string exchangeWebServerUri, ref string exchangeMappingUri, ref string microsoftOnlineMailboxId, ref string legacyDN)
	{
		_logger.Debug("GetServiceUrl Descoverendpoint: " + emailAddress);

		string serviceRawUrl;
		var webHelper = new WebRequestHelper(config);
		// serviceRawUrl is filled only through the ref argument of MakePostRequest. If it is still
		// null after the call, the final else branch throws.
		serviceRawUrl = null;

		try
		{
			_logger.Debug("GetServiceUrl using Config value: " + config.ExchangeWsAutoDiscoveryUrl);
			// The request body is a table format string filled with the Autodiscover URL and the
			// email address. Only the ref result is read afterwards, and any exception is wrapped
			// into an AutodiscoverException.
			webHelper.MakePostRequest(
								autodiscoverUrl,
								"text/xml",
								string.Format(StringTable.xp(1968682876), autodiscoverUrl, emailAddress),
								username,
								password,
								exchangeUri,
								false,
								ref serviceRawUrl,
								false,
								0);

			_logger.Debug("GetServiceUrl OK: " + serviceRawUrl);
		}
		catch (Exception nue)
		{
			_logger.Warn(nue, "GetServiceUrl AutoDiscover Exception: " + nue.Message);

			throw new AutodiscoverException("GetServiceUrl AutoDiscover Exception: " + nue.Message);
		}

		if (serviceRawUrl != null)
		{
			_logger.Debug("GetServiceUrl AutoDiscover");

			var cred = BuildCredential(username, password);
			// This stage calls the URL returned by the post, not the one passed in, and allows
			// HTTP redirects. It lies outside the try, so its exceptions reach the caller
			// unwrapped.
			var service = new Independentsoft.Exchange.Autodiscover.AutodiscoverService(serviceRawUrl, cred);
			service.RequestServerVersion = Independentsoft.Exchange.RequestServerVersion.Exchange2010;
			service.AllowAutoRedirect = true;

			_logger.Debug("GetServiceUrl AutoDiscover Request");
			var us = service.GetUserSettings(
									emailAddress,
									new List<Independentsoft.Exchange.Autodiscover.UserSettingName>
									{
										Independentsoft.Exchange.Autodiscover.UserSettingName.ExternalWebClientUrls,
										Independentsoft.Exchange.Autodiscover.UserSettingName.UserSipUri,
										Independentsoft.Exchange.Autodiscover.UserSettingName.InternalEWSUrl,
										Independentsoft.Exchange.Autodiscover.UserSettingName.UserDN,
										Independentsoft.Exchange.Autodiscover.UserSettingName.UserDeploymentId,
										Independentsoft.Exchange.Autodiscover.UserSettingName.UserDisplayName
									});

			// Only a single user response is handled. Any other count returns null and leaves the
			// ref arguments untouched.
			if (us.UserResponses.Count == 1)
			{
				_logger.Debug("GetServiceUrl UserResponse");

				var userResponse = us.UserResponses[0];

				_logger.Debug($"GetServiceUrl ErrorCode: {userResponse.ErrorCode}");
				_logger.Debug("GetServiceUrl ErrorMessage: " + userResponse.ErrorMessage);
				_logger.Debug("GetServiceUrl RedirectTarget: " + userResponse.RedirectTarget);

				if (userResponse.UserSettings != null)
				{
					_logger.Debug("GetServiceUrl UserSettings Request");
					foreach (var userResponseSetting in userResponse.UserSettings)
					{
						if (userResponseSetting != null)
						{
							_logger.Debug("GetServiceUrl UserResponseSetting: " + userResponseSetting.Name + " - " + userResponseSetting.Value);
						}
					}
				}

				// A redirect is followed once. The recursive call passes the target as the email,
				// the discovered URL as the Autodiscover URL and true for followredirect, so a
				// second redirect reaches the error check below and throws.
				if (userResponse.ErrorCode == Independentsoft.Exchange.Autodiscover.ErrorCode.RedirectAddress && !followredirect)
				{
					_logger.Debug("GetServiceUrl Rediect: " + userResponse.RedirectTarget);

					return ResolveUserServiceUrl(config, userResponse.RedirectTarget, username, password, exchangeUri, serviceRawUrl, true, ref exchangeWebServerUri, ref exchangeMappingUri, ref microsoftOnlineMailboxId, ref legacyDN);
				}

				// Any other error code throws a plain Exception named after the code, not an
				// AutodiscoverException.
				if (userResponse.ErrorCode != Independentsoft.Exchange.Autodiscover.ErrorCode.NoError)
				{
					throw new Exception(userResponse.ErrorCode.ToString());
				}

				// Each ref argument is overwritten only when its setting came back; otherwise the
				// caller's value is kept.
				var userSetting = userResponse.UserSettings[Independentsoft.Exchange.Autodiscover.UserSettingName.InternalEWSUrl];

				if (userSetting != null)
				{
					exchangeWebServerUri = userSetting.Value;
				}

				userSetting = userResponse.UserSettings[Independentsoft.Exchange.Autodiscover.UserSettingName.UserDN];

				if (userSetting != null)
				{
					exchangeMappingUri = userSetting.Value;
				}

				userSetting = userResponse.UserSettings[Independentsoft.Exchange.Autodiscover.UserSettingName.UserDeploymentId];
				if (userSetting != null)
				{
					microsoftOnlineMailboxId = userSetting.Value;
				}

				userSetting = userResponse.UserSettings[Independentsoft.Exchange.Autodiscover.UserSettingName.UserDN];
				if (userSetting != null)
				{
					legacyDN = userSetting.Value;
				}

				// ExternalWebClientUrls is required. Its value is returned, and if it is missing
				// the method throws even though some ref arguments may already have been written.
				userSetting = userResponse.UserSettings[Independentsoft.Exchange.Autodiscover.UserSettingName.ExternalWebClientUrls];

				if (userSetting == null)
				{
					throw new AutodiscoverException("Exchange Setting ExternalWebClientUrls not returned, invalid AutoDiscovery?");
				}

				var routingUrl = userResponse.UserSettings[Independentsoft.Exchange.Autodiscover.UserSettingName.ExternalWebClientUrls].Value;
				_logger.Debug("GetServiceUrl ExternalWebClientUrls||InternalEWSUrl: " + routingUrl);

				return routingUrl;
			}

			return null;
		}
		else
		{
			_logger.Warn("Exchange Autodiscover failed");

			throw new AutodiscoverException("Exchange Autodiscover failed");
		}
	}

	/// <summary>
	/// Build the credential, splitting a domain from the username
	/// </summary>
	/// <param name="username">the username</param>
	/// <param name="password">the password</param>
	/// <returns>The credential</returns>
	public static System.Net.NetworkCredential BuildCredential(string username, string password)
	{
		System.Net.NetworkCredential credential;

		// A username containing the table string is split on backslash. With exactly two parts,
		// such as "A" and "b", the credential gets domain "A" and user "b". Any other count of
		// parts keeps the whole username with no domain, and a null username throws here.
		if (username.Contains(StringTable.xp(1968681750)))
		{
			string[] parts = username.Split(new char[] { '\\' });

			if (parts.Length == 2)
			{
				credential = new System.Net.NetworkCredential(parts[1], password, parts[0]);
			}
			else
			{
				credential = new System.Net.NetworkCredential(username, password);
			}
		}
		else
		{
			credential = new System.Net.NetworkCredential(username, password);
		}

		return credential;
	}
}
