/*
 * Provides Google API client setup for derived services: GetInitializer wraps a credential-based
 * HTTP initializer in a BaseClientService.Initializer. The credential is built from a service
 * account certificate, the requested scopes and an optional user to act as. It is tagged with an
 * authentication platform type chosen from the configured migration platform and the direction.
 * When GoogleTokenHelper already holds a token for the same user, scopes and direction, that token
 * is preloaded into the credential.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Cache;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.MaaS;
using mireza.Migration.Google.Auth;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.GData.Client;

namespace mireza.Migration.Google
{
	public class GoogleBaseService : ServiceBase
	{
		public GoogleBaseService(Configuration configuration) : base(configuration)
		{
		}

		protected static BaseClientService.Initializer GetInitializer(
			Configuration configuration,
			string serviceEmail,
			string userEmail,
			string certificatePath,
			string scopes,
			bool isExport,
			bool accessAsUser = true,
			AdminPermissionType adminPermission = AdminPermissionType.Context)
		{
			// Back-off retries apply to exceptions only, and gzip is turned off for every client
			// built here.
			return new BaseClientService.Initializer
			{
				HttpClientInitializer =
					(IConfigurableHttpClientInitializer)GetHttpClientInitializer(
						configuration, serviceEmail, userEmail, certificatePath, scopes, isExport, accessAsUser,
						adminPermission),
				ApplicationName = VersionHelper.GetUserAgent(),
				DefaultExponentialBackOffPolicy = ExponentialBackOffPolicy.Exception,
				GZipEnabled = false
			};
		}

		private static IDriveAuthInterceptor GetHttpClientInitializer(
			Configuration configuration,
			string serviceEmail,
			string userEmail,
			string certificatePath,
			string scopes,
			bool isExport,
			bool accessAsUser,
			AdminPermissionType adminPermission)
		{
			var direction = isExport
				? Direction.Export
				: Direction.Import;

			// The lookup uses userEmail even when accessAsUser is false.
			CachedGoogleAccessTokenValue cachedToken
				= GoogleTokenHelper.GetToken(configuration, userEmail,
					scopes, direction);

			var helper = new GoogleTokenHelper(
				configuration, direction);

			var arguments = new ServiceAccountCredentialArguments(
				configuration, certificatePath, isExport)
			{
				ServiceAccountEmail = serviceEmail,
				Notifier = helper.OAuth2TokenIssued,
				Scopes = scopes.Split(' '),
				MaasSettings = configuration.MaasSettings,
				GoogleTokenHelper = helper,
				AdminPermissionType = adminPermission,
			};

			// When accessAsUser is false, no UserId is set, so the credential carries no user to
			// act as.
			if (accessAsUser)
			{
				arguments.UserId = userEmail;
			}

			// The platform type is set before the initializer is constructed from these arguments.
			SetAuthenticationPlatformType(configuration, isExport, arguments);


			var initializer = new CredentialHttpInitializer(arguments);

			if (
				cachedToken != null)
			{
				// An existing token object is updated in place; otherwise a new one is created.
				// Either way, the cached access token and expiry end up on the credential.
				if (initializer.AuthorizationServerCredential.Token ==
				    null)
				{
					initializer.AuthorizationServerCredential.Token =
						new GDataTokenResponse
						{
							Expiry = cachedToken
								.Expiry,
							AccessToken = cachedToken.Token
						};
				}
				else
				{
					initializer.AuthorizationServerCredential.Token.Expiry = cachedToken.Expiry;
					initializer.AuthorizationServerCredential.Token.AccessToken = cachedToken.Token;
				}
			}

			return initializer;
		}

		private static void SetAuthenticationPlatformType(Configuration configuration, bool isExport, ServiceAccountCredentialArguments arguments)
		{
			// The checks run in order and the first match wins, with Vault export tested first.
			if (isExport && PlatformHelper.IsGoogleVaultExport(configuration.MigrationPlatform))
			{
				arguments.AuthenticationPlatformType = AuthenticationPlatformType.GoogleVaultExport;
				return;
			}

			if (isExport
				&& (configuration.MigrationPlatform ==
					MigrationPlatformExport.MailBoxToGoogleCloudStorageExport))
			{
				arguments.AuthenticationPlatformType =
					AuthenticationPlatformType.GoogleCloudStorageExport;
				return;
			}

			// For example, an export with GoogleContactsToGoogleCloudStorageExport fails the first
			// two checks, matches this one and gets GoogleCloudStorageExport.
			if (isExport
				&& (configuration.MigrationPlatform ==
					MigrationPlatformExport
						.GoogleContactsToGoogleCloudStorageExport))
			{
				arguments.AuthenticationPlatformType =
					AuthenticationPlatformType.GoogleCloudStorageExport;
				return;
			}

			if (isExport
				&& (configuration.MigrationPlatform ==
					MigrationPlatformExport
						.GoogleCalenderyToGoogleCloudStorage))
			{
				arguments.AuthenticationPlatformType =
					AuthenticationPlatformType.GoogleCloudStorageExport;
				return;
			}

			if (!isExport
				&& (configuration.MigrationPlatformImport ==
					MigrationPlatformImport.GoogleCloudStorageToGMailImport))
			{
				arguments.AuthenticationPlatformType =
					AuthenticationPlatformType.GoogleCloudStorageImport;
				return;
			}

			// Any other platform falls back to the plain Google Apps type for its direction.
			arguments.AuthenticationPlatformType =
				isExport
					? AuthenticationPlatformType.GoogleAppsExport
					: AuthenticationPlatformType.GoogleAppsImport;
		}
	}
}
