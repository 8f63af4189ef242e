using System;
using System.Net;
using System.Threading;

using mireza.Migration.Core;
using mireza.Migration.Zimbra;

/// <summary>
/// Downloads item content over REST, adding the delegate auth token to the URL and retrying on
/// failure.
/// </summary>
sealed class ZimbraRestClient
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ZimbraRestClient"/> class.
    /// </summary>
    /// <param name="token">Authentication token.</param>
    /// <param name="configuration">Configuration details to be used.</param>
    public ZimbraRestClient(ZimbraToken token, Configuration configuration) 
    {
        _token = token;
        _configuration = configuration;

        _webRequestHelper = new WebRequestHelper(_configuration);
    }

    private readonly ZimbraToken _token;

    private readonly Configuration _configuration;

    private readonly WebRequestHelper _webRequestHelper;
    
    #region Public Interface

    public static string BuildBaseUrl(Configuration configuration, string server)
    {
        return string.Format("{0}://{1}:{2}"
                                , configuration.ZimbraConnectionProtocol.Equals(ConnectionProtocol.HTTPS) ? "https" : "http"
                                , server, configuration.ZimbraRESTPort);
    }

    /// <summary>
    /// Download a file with a simple GET and send in the authentication token as part of the URL
    /// </summary>
    /// <param name="uri">The URI to the data to be downloaded</param>
    /// <returns>The downloaded file in a string</returns>
    public string GetText(string uri)
    {
        return DownloadString(uri, false, 0);
    }

    /// <summary>
    /// Download a file with a simple GET and send in the authentication token as part of the URL
    /// </summary>
    /// <param name="uri">The URI to the data to be downloaded</param>
    /// <returns>The downloaded file in a byte array</returns>
    public byte[] GetBytes(string uri)
    {
        return DownloadByte(uri, false, 0);
    }

    /// <summary>
    /// Used to give us a unique path name for retrieving users files.
    /// </summary>
    /// <param name="sslMode">Is SSL required?</param>
    /// <param name="sUri">Server address</param>
    /// <param name="folderId">REST port</param>
    /// <param name="idAndSubject">Mailbox name</param>
    /// <returns>The URI to be used for file retrieval</returns>
    public static string BuildRequestUrl(bool sslMode, string sUri, int folderId, string idAndSubject)
    {
        return string.Format("{0}://{1}:{2}/service/home/{3}"
                    , sslMode ? "https" : "http", sUri, folderId.ToString(), idAndSubject);
    }

    #endregion

    private byte[] DownloadByte(string uri, bool refreshAuthToken, int recursions)
    {
        string url = DownloadUrl(uri, refreshAuthToken);

        try
        {
            // Passing int.MaxValue allows bodies of any length to be downloaded.
            return _webRequestHelper.MakeGetRequestBytes(url, null, null, null, true, int.MaxValue);
        }
        catch (WebException we)
        {
            // Just give it a couple of tries
            if (recursions < 5)
            {
                if (we.Response != null)
                {
                    // This cast assumes an HTTP response; a response of another kind would throw
                    // InvalidCastException.
                    HttpStatusCode statusCode = ((HttpWebResponse)we.Response).StatusCode;
                    // A 401 refreshes the delegate token before retrying. A 503 waits the
                    // configured time first. Any other error retries at once.
                    if (statusCode.Equals(HttpStatusCode.Unauthorized))
                    {
                        return DownloadByte(uri, true, recursions + 1);
                    }
                    else if (statusCode.Equals(HttpStatusCode.ServiceUnavailable))
                    {
                        // Joining the current thread acts as a blocking sleep for the configured
                        // wait.
                        Thread.CurrentThread.Join(_configuration.ZimbraUnavailableWait);
                    }
                }

                return DownloadByte(uri, false, recursions + 1);
            }
            else
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Mirrors DownloadByte with the same retry rules but returns text.
    /// </summary>
    private string DownloadString(string uri, bool refreshAuthToken, int recursions)
    {
        string url = DownloadUrl(uri, refreshAuthToken);

        try
        {
            return _webRequestHelper.MakeGetRequest(url, null, null, null, true, int.MaxValue, null);
        }
        catch (WebException we)
        {
            // Just give it a couple of tries
            if (recursions < 5)
            {
                if (we.Response != null)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)we.Response).StatusCode;
                    if (statusCode.Equals(HttpStatusCode.Unauthorized))
                    {
                        return DownloadString(uri, true, recursions + 1);
                    } 
                    else if(statusCode.Equals(HttpStatusCode.ServiceUnavailable))
                    {
                        Thread.CurrentThread.Join(_configuration.ZimbraUnavailableWait);
                    }
                }

                return DownloadString(uri, false, recursions + 1);
            }
            else
            {
                throw;
            }
        }
    }

    private string DownloadUrl(string uri, bool refreshAuthToken)
    {
        Uri to_uri = new Uri(uri);
        string url = uri;
        // The token is appended with ? or &, depending on whether the URL already has a query.
        if (string.IsNullOrEmpty(to_uri.Query))
        {
            url += "?";
        }
        else
        {
            url += "&";
        }

        if (refreshAuthToken)
        {
            // The token is refreshed before the URL is built, so the retry carries the new token.
            _token.RefreshDelegateToken();
        }

        url = url + "auth=co&zauthtoken=" + _token.GetDelegateToken();

        return url;
    }
}
