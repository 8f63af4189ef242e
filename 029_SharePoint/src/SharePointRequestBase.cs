/*
 * Wraps SharePoint web requests with authentication, error translation and retry decisions. The
 * constructor takes configuration, credentials and an authentication manager from the resolver,
 * and GetAuthenticatedContext picks the context type from the same resolver. HandleWebException
 * classifies a failed request: returning means the caller may try again, usually after a delay,
 * while throwing ends the attempt. CreateMigrationException turns an exception and any reply body
 * into a SharePointMigrationException. FetchRequestHeader shows the intended loop: try once, pass
 * a failure to HandleWebException, then recurse with a higher retry count until the configured
 * limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Authentication;
using mireza.Migration.SharePoint.Common.Interfaces;
using Localization = mireza.Migration.SharePoint.Properties.Resources;
using Newtonsoft.Json;

class SharePointRequestBase
{
	protected System.Net.ICredentials credentials;
	protected readonly IMicrosoftAuthenticationManager authenticationManager;
	protected readonly mireza.Migration.Core.WebRequestHelper webRequestHelper;
	protected mireza.Migration.Core.OneDriveSharePoint.Interfaces.IConfigurationResolver configurationResolver;
	/// <summary>
	/// A 403 on a URL ending in one of these names, compared case-insensitively, is treated as
	/// final instead of being retried.
	/// </summary>
	protected readonly System.Collections.Generic.List<string> forbiddenUrlSuffixes = new System.Collections.Generic.List<string>() { "web.config", "default.aspx", "signout.aspx", "viewlsts.aspx", "listedit.aspx", "people.aspx", "newsbweb.aspx", "userdisp.aspx", "userdispwithreporting.aspx" };
	public SharePointRequestBase(mireza.Migration.Core.OneDriveSharePoint.Interfaces.IConfigurationResolver resolver)
	{
		ThrowIf.Argument.IsNull(resolver, nameof(resolver));
		configurationResolver = resolver;
		webRequestHelper = new mireza.Migration.Core.WebRequestHelper(configurationResolver.Configuration);
		this.credentials = resolver.Credentials;
		authenticationManager = new MicrosoftAuthenticationManager(resolver);
	}
	protected static readonly NLog.Logger logger = NLog.LogManager.GetLogger("mireza_Migration_SharePoint_ListItem_CloudManagerHelper");
	/// <summary>
	/// On-premises sites use network credentials. Online sites support only client-certificate
	/// OAuth, and any other method throws.
	/// </summary>
	protected Microsoft.SharePoint.Client.ClientContext GetAuthenticatedContext(string siteUrl)
	{
		if (configurationResolver.IsSharePointOnPremise)
		{
			return authenticationManager.GetNetworkCredentialAuthenticatedContext(siteUrl);
		}
		if (configurationResolver.AuthenticationMethod == mireza.Migration.Core.ExchangeWSAuthenticationMethod.ClientCertificateOAuth)
		{
			return authenticationManager.GetAzureADAppOnlyAuthenticatedCertificateContext(siteUrl, authenticationManager.AzureEnvironment);
		}
		throw new System.Exception(Localization.FmcListItemExporter_Process_FmcListItemExporter_could_not_find_the_correct_authentication_method);
	}
	/// <summary>
	/// A non-WebException keeps only its message. A WebException with a reply has its body read. If
	/// the body starts with the JSON error prefix, the envelope's message text is used, or
	/// NoErrorMessageFound if it has none. Otherwise the exception carries the WebException message
	/// plus the raw body. A WebException without a reply gets a message built from its status.
	/// </summary>
	protected mireza.Migration.SharePoint.Common.SharePointMigrationException CreateMigrationException(System.Exception exception)
	{
		var webException = exception as System.Net.WebException;
		if (webException == null)
		{
			logger.Warn(exception, Localization.UnsureHowToHandleExcept + Environment.NewLine + "{0}", exception.Message);
			return new mireza.Migration.SharePoint.Common.SharePointMigrationException(exception.Message);
		}

		if (webException.Response != null)
		{
			using (System.IO.Stream responseStream = webException.Response.GetResponseStream())
			{
				if (responseStream == null)
				{
					return new mireza.Migration.SharePoint.Common.SharePointMigrationException(webException.Message);
				}

				string refResult;
				using (var reader = new System.IO.StreamReader(responseStream))
				{
					refResult = reader.ReadToEnd();

					// A null body is treated as empty so StartsWith is never called on null.
					if ((refResult ?? string.Empty).StartsWith(Localization.JsonErrorFormat))
					{

						ApiErrorResponses.ErrorEnvelope errorEnvelope = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiErrorResponses.ErrorEnvelope>(refResult);
						if (errorEnvelope != null)
						{
							logger.Warn(webException, Localization.SharepointOnlineJsonError, errorEnvelope.Error.Code, errorEnvelope.Error.Message == null ? Localization.NoErrorMessageFound : errorEnvelope.Error.Message.Text);
							return new mireza.Migration.SharePoint.Common.SharePointMigrationException(errorEnvelope.Error.Message == null ? Localization.NoErrorMessageFound : errorEnvelope.Error.Message.Text);
						}
					}
				}

				// Reached when the body doesn't match the JSON error form or deserializes to null;
				// the raw body is kept for diagnosis.
				return new mireza.Migration.SharePoint.Common.SharePointMigrationException(webException.Message, refResult);
			}
		}

		logger.Warn(exception, Localization.DisableServerSideDebugError, webException.Status, exception.Message);
		return new mireza.Migration.SharePoint.Common.SharePointMigrationException(string.Format(Localization.DisableServerSideDebugError, webException.Status, webException.Message));
	}
	/// <summary>
	/// Order matters: a null exception returns; a restricted status throws before any retry logic;
	/// a name-resolution failure throws; no reply returns with no delay; a status in the caller's
	/// retry list waits and returns; only then does the built-in switch run.
	/// </summary>
	public void HandleWebException(string url, int retryCount, System.Net.WebException webException, System.Collections.Generic.List<System.Net.HttpStatusCode> retryStatusCodes = null, System.Collections.Generic.List<System.Net.HttpStatusCode> restrictedStatusCodes = null, mireza.Migration.Core.IUserStatistics userStatistics = null)
	{
		//Check parameters
		if (webException == null)
		{
			return;
		}
		// A response status found in the restricted list makes the failure final, ahead of all other checks.
		if (restrictedStatusCodes != null && restrictedStatusCodes.Count() > 0 && webException.Response is HttpWebResponse && restrictedStatusCodes.Contains(((HttpWebResponse)webException.Response).StatusCode))
		{
			logger.Debug(Localization.RetryThrottled, url, string.Join(", ", restrictedStatusCodes.Select((statusCode) => statusCode)));
			throw CreateMigrationException(webException);
		}
		if (webException.Status.Equals(System.Net.WebExceptionStatus.NameResolutionFailure))
		{
			throw new mireza.Migration.SharePoint.SharePointSiteNameResolutionException(Localization.SharePointSiteNameResolution + url);
		}

		if (webException.Response == null)
		{
			return;
		}
		var responseCode = ((HttpWebResponse)webException.Response).StatusCode;

		//Execute handling
		if (retryStatusCodes != null && retryStatusCodes.Count() > 0 && retryStatusCodes.Contains(responseCode))
		{
			logger.Debug(Localization.RetryTransient, url, string.Join(", ", retryStatusCodes.Select((statusCode) => statusCode)));
			ExponentialDelayHelper.ExponentialDelay(retryCount, url, webException);
			return;
		}
		switch (responseCode)
		{
			// 429 is cast from its number because the HttpStatusCode enum in use may lack a named
			// member for it.
			case (HttpStatusCode)429: // Too many Requests
			case HttpStatusCode.ServiceUnavailable: // Throttling on OneDrive
				HandleThrottling(userStatistics, retryCount, url, webException);
				break;
			case HttpStatusCode.BadGateway:
			case HttpStatusCode.GatewayTimeout:
			case HttpStatusCode.HttpVersionNotSupported:
				ExponentialDelayHelper.ExponentialDelay(retryCount, url, webException);
				break;
			// Forbidden pages are final. When the authentication manager reports IsSiteSelected, a
			// role-assignment exception is thrown. Any other 403 is waited on and retried like a
			// transient error.
			case HttpStatusCode.Forbidden:
				ThrowIfForbiddenPage(url, webException);
				if (authenticationManager.IsSiteSelected == true)
				{
					throw new mireza.Migration.SharePoint.Common.SharePointSiteSelectedRoleException(Localization.SitesSelectedRoleAssignmentErrorException);
				}
				else
				{
					ExponentialDelayHelper.ExponentialDelay(retryCount, url, webException);
				}
				break;
			// Any status not listed and not in the caller's retry list, such as 404 or 500, ends
			// the request.
			default:
				throw CreateMigrationException(webException);
		}
	}
	/// <summary>
	/// Example: a URL ending in "/_layouts/15/viewlsts.aspx" matches "viewlsts.aspx" and throws.
	/// </summary>
	private void ThrowIfForbiddenPage(string url, System.Net.WebException webException)
	{
		foreach (var sitepage in forbiddenUrlSuffixes)
		{
			if (url.EndsWith(sitepage, System.StringComparison.OrdinalIgnoreCase))
				throw CreateMigrationException(webException);
		}
	}
	/// <summary>
	/// Reports the throttling in user statistics, reads Retry-After and logs the diagnostic
	/// headers, then delays through ExponentialDelayHelper with the parsed wait time.
	/// </summary>
	private void HandleThrottling(mireza.Migration.Core.IUserStatistics userStatistics, int retryCount, string url, WebException webException)
	{
		const string xhrThrottling = "ThrottleConcurrency";
		string statusMessage = string.Format(Localization.OneDriveThrottled, retryCount);
		logger.Warn(statusMessage);
		if (userStatistics != null)
		{
			// A failing status update is only logged, so throttling handling still reaches the
			// delay.
			try
			{
				userStatistics.UpdateStatus(statusMessage, mireza.Migration.Core.MigrationState.InProgress);
			}
			catch (System.Exception ex)
			{
				logger.Error(ex, "Unable to write failed item");
			}
		}
		int waitTime = 0;
		HttpWebResponse response = webException.Response as HttpWebResponse;
		if (response != null)
		{
			// The header value must be a plain integer. Any other form, such as an HTTP date,
			// falls back to 0.
			var retryAfter = response.GetResponseHeader("Retry-After");
			var actualContextinfo = response.GetResponseHeader("SPRequestDuration");
			var throttledReason = response.GetResponseHeader("SPRequestGuid");
			if (!string.IsNullOrEmpty(actualContextinfo))
				logger.Trace(Localization.SharePointOnlineProvideLatency, actualContextinfo);
			if (!string.IsNullOrEmpty(retryAfter))
			{
				logger.Trace(Localization.RetryAfterRequested, retryAfter, retryCount);
				if (!int.TryParse(retryAfter, out waitTime))
				{
					logger.Warn(Localization.CannotParseTooManyRequestsRetryAfter);
					waitTime = 0;
				}
			}
			// An extra warning is logged only when SPRequestGuid equals "ThrottleConcurrency",
			// ignoring case.
			if (!string.IsNullOrEmpty(throttledReason) && xhrThrottling.Equals(throttledReason, System.StringComparison.OrdinalIgnoreCase))
			{
				logger.Warn(Localization.ThrottleRequestReason, waitTime);
			}

		}
		ExponentialDelayHelper.ExponentialDelay(retryCount, url, webException, 180000, waitTime);
	}

	/// <summary>
	/// Sends a request that does not follow redirects and returns the Location header of the reply:
	/// empty when the reply has no headers, and null when headers exist but Location is absent. On
	/// failure it recurses with retryCount + 1 while retryCount is below RetryCount. Example:
	/// RetryCount 3 and a first call with 0 gives attempts at 0, 1, 2 and 3, then the fourth
	/// failure is thrown. HandleWebException can also throw earlier.
	/// </summary>
	public string FetchRequestHeader(string url, int retryCount)
	{
		string location = string.Empty;
		if (logger.IsTraceEnabled)
		{
			logger.Debug(Localization.WebRequestHelper_OnePath_Headers_for_file__0_after__1__retries, url, retryCount);
		}

		try
		{
			var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
			request.UserAgent = mireza.Common.VersionHelper.GetUserAgent();
			request.Credentials = this.credentials;
			request.Timeout = configurationResolver.Timeout;
			request.KeepAlive = false;
			// Without redirects being followed, a 3xx reply is returned as is, so its Location
			// header can be read.
			request.AllowAutoRedirect = false;
			using (var response = request.GetResponse())
			{
				if (response.Headers != null && response.Headers.Count > 0)
				{
					location = response.Headers["Location"];
				}
			}

		}
		catch (System.Exception e9)
		{
			if (retryCount < this.configurationResolver.RetryCount)
			{
				retryCount++;
				var webException = e9 as System.Net.WebException;
				// Exceptions other than WebException skip status handling and are retried at once,
				// without delay.
				if (webException != null)
				{
					HandleWebException(url, retryCount, webException, null, null, null);
				}
				return FetchRequestHeader(url, retryCount);
			}
			else
			{
				throw CreateMigrationException(e9);
			}
		}

		return location;
	}
}
