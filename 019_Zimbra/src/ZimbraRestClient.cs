using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;
using System;
using System.Net;
using System.Threading;

/// <summary>
/// Zimbra REST service
/// </summary>
internal sealed class ZimbraRestClient
{
    private readonly ZimbraToken _authenticationToken;
    private readonly Configuration _configuration;
    private readonly WebRequestHelper _webRequest;

    public ZimbraRestClient(ZimbraToken authenticationToken, Configuration configuration)
    {
        _authenticationToken = authenticationToken;
        _configuration = configuration;
        _webRequest = new WebRequestHelper(_configuration);
    }

    /// <summary>
    /// Build the base REST url of the mail server
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="mailServer"></param>
    /// <returns></returns>
    public static string BuildBaseUrl(Configuration configuration, string mailServer)
    {
        // The scheme follows the configured protocol, and the port always comes from
        // ZimbraRESTPort.
        return String.Format("{0}://{1}:{2}", (configuration.ZimbraConnectionProtocol.Equals(ConnectionProtocol.HTTPS) ? "https" : "http"), mailServer, configuration.ZimbraRESTPort);
    }

    /// <summary>
    /// Get the contents of the url
    /// </summary>
    /// <param name="baseUrl"></param>
    /// <returns></returns>
    public string GetString(string baseUrl)
    {
        return GetContent(baseUrl, false, 0);
    }

    /// <summary>
    /// Get the content of the url as Bytes
    /// </summary>
    /// <param name="baseUrl"></param>
    /// <returns></returns>
    public byte[] GetBytes(string baseUrl)
    {
        return GetContentAsBytes(baseUrl, false, 0);
    }

    public static string BuildRequestUrl(bool isHttps, string mailServer, int restPort, string itemId)
    {
        return String.Format("{0}://{1}:{2}/home/{3}", (isHttps ? "https" : "http"), mailServer, restPort.ToString(), itemId);
    }

    /// <summary>
    /// Get the content as Bytes
    /// </summary>
    /// <param name="baseUrl"></param>
    /// <param name="retryAuthenticationFailure"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    private byte[] GetContentAsBytes(string baseUrl, bool retryAuthenticationFailure, int count)
    {
        var url = AppendAuthenticationToken(baseUrl, retryAuthenticationFailure);

        try
        {
            var rawResponse = _webRequest.MakeGetRequestBytes(url, null, null, null, true, int.MaxValue);
            return rawResponse;
        }
        catch (System.Net.WebException webEx)
        {
            // Up to five retries, so six attempts in all; after that the WebException is rethrown
            // to the caller.
            if (count < 5)
            {
                if (webEx.Response != null)
                {
                    HttpStatusCode statusCode = ((System.Net.HttpWebResponse)webEx.Response).StatusCode;
                    // On 401 Unauthorized the token is refreshed before the retry; other failures
                    // retry with the current token.
                    if (statusCode.Equals(System.Net.HttpStatusCode.Unauthorized))
                        return GetContentAsBytes(baseUrl, true, (count + 1));
                    // On 503 Service Unavailable the thread waits ZimbraUnavailableWait before the
                    // retry falls through.
                    if (statusCode.Equals(System.Net.HttpStatusCode.ServiceUnavailable))
                        Thread.CurrentThread.Join(_configuration.ZimbraUnavailableWait);
                }
                return GetContentAsBytes(baseUrl, false, (count + 1));
            }
            throw;
        }
    }

    /// <summary>
    /// Get the raw content from the server
    /// </summary>
    /// <param name="baseUrl"></param>
    /// <param name="retryAuthenticationFailure"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    private string GetContent(string baseUrl, bool retryAuthenticationFailure, int count)
    {
        var url = AppendAuthenticationToken(baseUrl, retryAuthenticationFailure);

        try
        {
            var rawResponse = _webRequest.MakeGetRequest(url, null, null, null, true, int.MaxValue, null);
            return rawResponse;
        }
        catch (System.Net.WebException webEx)
        {
            // Same retry rules as GetContentAsBytes: five retries, a token refresh on 401, a wait
            // on 503.
            if (count < 5)
            {
                if (webEx.Response != null)
                {
                    HttpStatusCode statusCode = ((System.Net.HttpWebResponse)webEx.Response).StatusCode;
                    if (statusCode.Equals(System.Net.HttpStatusCode.Unauthorized))
                        return GetContent(baseUrl, true, (count + 1));
                    if (statusCode.Equals(System.Net.HttpStatusCode.ServiceUnavailable))
                        Thread.CurrentThread.Join(_configuration.ZimbraUnavailableWait);
                }
                return GetContent(baseUrl, false, (count + 1));
            }
            throw;
        }
    }

    /// <summary>
    /// Append the Authentication Token.
    /// </summary>
    /// <param name="url"></param>
    /// <param name="refreshAuthentication">Set to true to force the refresh of the authentication token. This is used when we attempt to use an empired auth token.</param>
    /// <returns></returns>
    private string AppendAuthenticationToken(string url, bool refreshAuthentication)
    {
        Uri webAddress = new Uri(url);

        //If there was an issue re-generating the authentication token that will cause 401 Unauthorized Errors.
        //Re-issuing the request will re-generate the one once the old one has expired.
        string url2 = url;
        // The token is appended with '?' or '&' depending on whether the URL already has a query
        // string.
        if (String.IsNullOrEmpty(webAddress.Query))
        {
            url2 = url2 + "?";
        }
        else
        {
            url2 = url2 + "&";
        }
        if (refreshAuthentication)
        {
            // The token is refreshed only after a 401, so normal requests reuse the current
            // delegate token.
            _authenticationToken.RefreshDelegateToken();
        }
        url2 = url2 + "authtoken=" + _authenticationToken.GetDelegateToken();

        return url2;
    }
}
