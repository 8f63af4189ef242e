/*
 * Prepares authenticated GData request factories for Google service-account access.
 * BuildAuthParameters chooses one of two ways to get tokens. In MAAS mode without certificate
 * auth, it installs a callback that fetches tokens from an external requester under a lock.
 * Otherwise it attaches a certificate or JSON private key for the export or import direction. In
 * both cases it fills the parameters with any token GoogleTokenHelper already has cached.
 * CreateRequestFactory wraps those parameters in a factory with connection settings and the user
 * agent, and GetMailScopes returns Gmail scope strings in the space-separated form these methods
 * take.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Common.Utils;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using mireza.Migration.Core;
using mireza.Migration.Core.Cache;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google.Auth;
using mireza.Migration.Google.Policies;
using Google.GData.Client;
using Google.GData.Extensions;
using Google.GData.Extensions.Apps;
using NLog;
using Polly;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Threading;

namespace mireza.Migration.Google
{
  /// <summary>
  ///   Base class providing ways to use Google Service Accounts with Google Services
  /// </summary>
  public partial class ServiceBase
  {
    private static readonly ILogger Logger = LogManager.GetLogger(nameof(ServiceBase));

    /// <summary>
    /// Sixty seconds, expressed in milliseconds.
    /// </summary>
    public const int MaxSleepTime = 60 * 1000;
    public static string AppName => VersionHelper.GetUserAgent();

    public static string ShortAppName => "UGWM";
    /// <summary>
    /// CreateRequestFactory reads accounts, key paths and connection settings from here.
    /// </summary>
    protected Configuration _configuration;

    /// <summary>
    ///   Constructor
    /// </summary>
    /// <param name="configuration"></param>
    public ServiceBase(Configuration configuration)
    {
      _configuration = configuration;
    }

    internal GOAuth2ServiceAccountRequestFactory CreateRequestFactory(string tokenKeyPart, bool isExport, string applicationScopesString,
      string serviceName)
    {
      var oAuthParameters = BuildAuthParameters(_configuration, tokenKeyPart, isExport, applicationScopesString);
      var googleTokenHelper = new GoogleTokenHelper(_configuration, isExport ? Direction.Export : Direction.Import);

      // BuildAuthParameters creates its own GoogleTokenHelper. This second instance, built for the
      // same direction, only supplies the OAuth2TokenIssued callback.
      var factory = new GOAuth2ServiceAccountRequestFactory(serviceName, AppName, oAuthParameters,
        googleTokenHelper.OAuth2TokenIssued);


      //Specify connection
      factory.Timeout = _configuration.GMailTimeout;
      factory.UseGZip = _configuration.GMailUseGzip;
      factory.UseSSL = true;
      factory.KeepAlive = false;

      // Set unique application user-agent
      factory.CustomHeaders.Add($"User-Agent: {AppName}");

      return factory;
    }

    internal static OAuth2Parameters BuildAuthParameters(Configuration configuration, string tokenKeyPart, bool isExport, string applicationScopesString)
    {
      var oAuthParameters = new OAuth2Parameters
      {
        ClientId = isExport ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail, // < --- Google account service account email add
        ResponseType = "assertion",
        User = tokenKeyPart,
        Scope = applicationScopesString
      };


      var direction = isExport ? Direction.Export : Direction.Import;

      if (MigrationModeResolver.IsMaasMigrationMode 
        && configuration.MaasSettings?.AuthBasedOnCertificate != true)
      {
        var googleTokenHelper = new GoogleTokenHelper(configuration, direction);
        // The delegate is only stored here and does not run during BuildAuthParameters. It
        // captures tokenKeyPart, the scope string and the configuration for later token requests.
        oAuthParameters.GetAccessTokenByExternalServiceAction = parameters =>
        {
          // User a semaphore with limit access by 1 to avoid concurrency over JWT assertion token retriving progx
          var tokenId = googleTokenHelper.BuildHashedTokenId(tokenKeyPart, applicationScopesString);

          var googleAccessTokenRequester = DIProvider.Resolve<IGoogleAccessTokenRequester>();
          var refreshToken = default(CancellationToken);

          var arguments = new ServiceAccountCredentialArguments()
          {
              AuthenticationPlatformType = isExport ? AuthenticationPlatformType.GoogleAppsExport : AuthenticationPlatformType.GoogleAppsImport,
              UserId = tokenKeyPart,
              Scopes = applicationScopesString.Split(' '),
              MaasSettings = configuration.MaasSettings,
              IsExport = isExport,
          };
          
          MutexLocker.LockAndExecute(() =>
          {
            // The cache is read inside the lock, so a token that another caller fetched for the
            // same tokenId can be reused instead of being requested again.
            var cachedAccessToken = googleTokenHelper.GetToken(tokenKeyPart, applicationScopesString);

            if (cachedAccessToken != null)
            {
              parameters.AccessToken = cachedAccessToken.Token;
              parameters.TokenExpiry = cachedAccessToken.Expiry;
            }

            // Token still valid (1 min expiration buffer)
            if (!string.IsNullOrEmpty(parameters.AccessToken) && DateTime.UtcNow.AddSeconds(60) < parameters.TokenExpiry)
            {
              Logger.Trace("Reuse AccessToken-{0} from {1}.", tokenId, cachedAccessToken?.Expiry);
              return;
            }

            // The async request is blocked on through Result. refreshToken is a default
            // CancellationToken, so this call cannot be cancelled.
            var tokenResponse = googleAccessTokenRequester.GetAccessToken(arguments, refreshToken)
                                                          .Result;
            if (!string.IsNullOrEmpty(tokenResponse?.AccessToken))
            {
              parameters.AccessToken = tokenResponse.AccessToken;
              // The stored expiry is cut by 60 seconds, so a 3600-second token expires at now+3540
              // s; with the 60-second reuse check above, it is replaced after about 3480 s. If the
              // response carries no token, the previous values stay.
              parameters.TokenExpiry = DateTime.UtcNow.AddSeconds((double)(tokenResponse.ExpiresInSeconds - 60));
            }
          }, tokenId);
        };
      }
      else
      {
        // This branch also runs in MAAS mode when certificate auth is set. The signing credential
        // comes from the certificate or the JSON key configured for the chosen direction.
        if (isExport)
        {
          if (configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.Certificate)
          {
            // The certificate is loaded with an empty password, and its private key is marked
            // exportable.
            oAuthParameters.Certificate =
              CertificateHelper.X509Certificate2(configuration, configuration.ExportGoogleCertificatePath, "",
                X509KeyStorageFlags.Exportable);
          }
          else
          {
            oAuthParameters.PrivateKey =
              GoogleJsonKeyHelper.GetGoogleAuthPrivateKeyFromString(
                GoogleJsonKeyHelper.GetJsonPrivateKey(configuration, configuration.ExportGoogleJsonPath));
          }
        }
        else
        {
          if (configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.Certificate)
          {
            oAuthParameters.Certificate =
              CertificateHelper.X509Certificate2(configuration, configuration.ImportGoogleCertificatePath, "",
                X509KeyStorageFlags.Exportable);
          }
          else
          {
            oAuthParameters.PrivateKey =
              GoogleJsonKeyHelper.GetGoogleAuthPrivateKeyFromString(
                GoogleJsonKeyHelper.GetJsonPrivateKey(configuration, configuration.ImportGoogleJsonPath));
          }
        }
      }  
      // This runs in every mode, so a token already cached for this user, scope string and
      // direction is reused. With no cached token, DateTime.MinValue marks the token as already
      // expired.
      var cachedToken = GoogleTokenHelper.GetToken(configuration, tokenKeyPart, applicationScopesString, direction);
      oAuthParameters.AccessToken = cachedToken?.Token;
      oAuthParameters.TokenExpiry = cachedToken?.Expiry ?? DateTime.MinValue;

      return oAuthParameters;
    }

    /// <summary>
    /// Both results are space-separated scope lists, the format BuildAuthParameters splits for the
    /// MAAS token request.
    /// </summary>
    public static string GetMailScopes(Configuration configuration, bool isExport)
    {

      if (isExport)
      {
        // When limited scopes are set, this returns read-only Gmail plus email and profile, otherwise
        // the full mail scope; the import branch follows the same rule.
        return configuration.GoogleExportMailLimitedScopes ? "email profile https://www.googleapis.com/auth/gmail.readonly" :
          "https://mail.google.com/";
      }
      else
      {
        return configuration.GoogleImportMailLimitedScopes ? "email profile https://www.googleapis.com/auth/gmail.readonly" :
          "https://mail.google.com/";
      }
        
    }
  }
}
