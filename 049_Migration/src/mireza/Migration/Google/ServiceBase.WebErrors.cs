using Google.GData.Client;
using mireza.Migration.Core;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace mireza.Migration.Google
{
  /// <summary>
  /// Handling of a failed raw HTTP call to a Google service (uploads, downloads, batch posts).
  /// </summary>
  public partial class ServiceBase
  {
    /// <summary>
    /// Turns the failed call into a result and prepares the caller's next try: the status code,
    /// the exception text as reason and the reply body as extra detail. An expired sign-in (401)
    /// gets a new token on <paramref name="parameters"/>; throttling (403 rate/quota, 429) and
    /// server or connection errors wait with a back-off growing with <paramref name="tryCount"/>;
    /// other client errors (400, 403, 404 ...) are marked Fatal, as sending the same request again
    /// will not change them. The caller decides whether to try again.
    /// </summary>
    protected BatchResult HandleWebException(string id, int tryCount, WebException exception, OAuth2Parameters parameters, string user)
    {
      var response = exception.Response as HttpWebResponse;
      int code = response != null ? (int)response.StatusCode : 500;
      string body = ReadResponseBody(exception.Response);
      var result = new BatchResult(id, code, exception.Message, body);

      Logger.Debug("Web error for {0} ({1}) on try {2}: {3} {4}", id, user, tryCount, code, body);

      bool throttled = code == 429
                       || (code == 403 && body != null && (body.IndexOf("rateLimitExceeded", StringComparison.OrdinalIgnoreCase) >= 0
                                                           || body.IndexOf("quotaExceeded", StringComparison.OrdinalIgnoreCase) >= 0));
      if (code == 401)
      {
        if (parameters != null)
        {
          OAuthUtil.RefreshAccessToken(parameters);
        }
      }
      else if (throttled || code >= 500 || response == null)
      {
        Thread.Sleep(GetBackOffMilliseconds(tryCount));
      }
      else if (code >= 400)
      {
        result.Fatal = true;
      }

      return result;
    }

    /// <summary>
    /// As above; in the hybrid (MaaS admin) mode a throttled or failed call of the admin account
    /// is handled the same way, so the flag only goes to the log.
    /// </summary>
    protected BatchResult HandleWebException(string id, int tryCount, WebException exception, OAuth2Parameters parameters, string user, bool isHybridMaasAdmin)
    {
      Logger.Trace("Handling web error for {0} (hybrid admin: {1})", id, isHybridMaasAdmin);
      return HandleWebException(id, tryCount, exception, parameters, user);
    }

    /// <summary>1 s doubled per try, at most MaxSleepTime.</summary>
    private static int GetBackOffMilliseconds(int tryCount)
    {
      double wait = 1000 * Math.Pow(2, Math.Max(0, Math.Min(tryCount, 16)));
      return (int)Math.Min(wait, MaxSleepTime);
    }

    private static string ReadResponseBody(WebResponse response)
    {
      if (response == null)
      {
        return null;
      }

      try
      {
        using (var stream = response.GetResponseStream())
        {
          if (stream == null)
          {
            return null;
          }

          using (var reader = new StreamReader(stream))
          {
            return reader.ReadToEnd();
          }
        }
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
