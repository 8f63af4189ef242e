/*
 * Wraps the HTTP work behind the migration: GET, PUT and POST calls built on HttpWebRequest,
 * helpers that set process-wide proxy and certificate behaviour, and helpers that decide whether a
 * failed call may be retried. The request methods share a static, lock-guarded cookie store keyed
 * by host and a hash of the credentials, so a session cookie set by one response is sent again on
 * later requests with the same host and account, even from other threads or instances. Each
 * request method retries itself recursively and immediately on any exception until its retry
 * counter passes a limit, then rethrows. The HandleException overloads map status codes to
 * "retry", "give up", or a RetryAfterTimeException carrying the delay in milliseconds.
 */
namespace mireza.Migration.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    using mireza.Common;

    using NLog;

    using RestSharp;

    public class WebRequestHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards SessionCookies and the CookieCollection values inside it; every read and merge
        /// takes this lock because requests run on many threads at once.
        /// </summary>
        private static readonly object CookieLock = new object();

        /// <summary>
        /// The session cookies, kept per host and credentials.
        /// </summary>
        private static readonly Dictionary<string, CookieCollection> SessionCookies = new Dictionary<string, CookieCollection>();

        /// <summary>
        /// Extra status codes that HandleException treats as retryable; they are cast to
        /// HttpStatusCode in its switch.
        /// </summary>
        public const int HTTP_STATUS_TOO_MANY_REQUESTS = 429;
        public const int HTTP_STATUS_CLIENT_CLOSED_REQUEST = 499;

        public const int NO_RETRY = int.MaxValue;
        public const string RETRY_AFTER_HEADER = "Retry-After";
        public const string RequestMethodGet = "GET";
        public const string AcceptJson = "application/json";
        public const string ContentTypeJson = "application/json";

        private readonly Configuration configuration;

        private static string userAgent;
        /// <summary>
        /// Per-instance bearer token; when non-empty, MakePostRequest sends it as the Authorization
        /// header and turns pre-authentication off.
        /// </summary>
        private string accessToken;

        /// <summary>
        /// The configuration is read on each call for timeouts, the export retry limit and the
        /// hashing settings, so changes to it after construction take effect on later requests.
        /// </summary>
        public WebRequestHelper(Configuration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Initializes static members of the <see cref="WebRequestHelper"/> class.
        /// </summary>
        static WebRequestHelper()
        {
            // Computed once per process; MakePutRequest ends up sending this cached value, while
            // the other request methods call VersionHelper again on every request.
            userAgent = VersionHelper.GetUserAgent();

            // Modify connection limit to handle many threads working simultaneously
            ServicePointManager.DefaultConnectionLimit = 1000;
        }

        /// <summary>
        /// Gets UserAgent.
        /// </summary>
        public static string UserAgent => userAgent;

        /// <summary>
        /// Sets the <see cref="UserAgent"/>.
        /// </summary>
        /// <param name="agent">The agent to set.</param>
        private static void SetUserAgent(string agent)
        {
            userAgent = agent;
        }

        /// <summary>
        /// Gets or sets AccessToken.
        /// </summary>
        public string AccessToken
        {
            get
            {
                return this.accessToken;
            }

            set
            {
                this.accessToken = value;
            }
        }

        /// <summary>
        /// Sets the default webrequest proxy to use with requests
        /// </summary>
        /// <param name="configuration">Provides access to the current configuration</param>
        public static void SetDefaultWebProxy(Configuration configuration)
        {
            // Changes WebRequest.DefaultWebProxy for the whole process, so it affects every
            // request created afterwards. Any ProxyType other than Default or Explicit leaves the
            // proxy untouched.
            if (configuration.DefaultProxy == ProxyType.Default)
            {
                // Just use the current web request, no proxy
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
            }
            else if (configuration.DefaultProxy == ProxyType.Explicit)
            {
                // An explicit proxy with no address is a configuration error and stops here rather
                // than falling back to the default proxy.
                if (string.IsNullOrEmpty(configuration.ProxyAddress))
                {
                    throw new ConfigurationException("Use custom proxy was specified, but no ProxyAddress value was specified");
                }

                // Null check the proxyuser name.
                WebProxy myProxy = new WebProxy(configuration.ProxyAddress);
                // Credentials are attached only when both user name and password are non-empty;
                // with either one missing, the proxy is used anonymously.
                if (!string.IsNullOrEmpty(configuration.ProxyUserName) && !string.IsNullOrEmpty(configuration.ProxyPassword))
                {
                    myProxy.Credentials = new NetworkCredential(configuration.ProxyUserName, configuration.ProxyPassword);
                }

                WebRequest.DefaultWebProxy = myProxy;
            }
        }

        /// <summary>
        /// Sets the SSL validation method
        /// </summary>
        /// <param name="configuration">Provides access to the current configuration</param>
        public static void SetSSLValidation(Configuration configuration)
        {
            SetSSLValidation(configuration.ValidateSSLCertificates);
        }

        /// <summary>
        /// Sets the SSL validation method
        /// </summary>
        /// <param name="validateSsl">validateSSLCertificates configuration value</param>
        public static void SetSSLValidation(bool validateSsl)
        {
            if (!validateSsl)
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback((o, x, t, y) =>
                {
                    return true;
                });
            }
        }

        /// <summary>
        /// Builds a connection group name from the given credentials without exposing them.
        /// </summary>
        /// <param name="userName">The user name</param>
        /// <param name="password">The password</param>
        /// <returns>The connection group name</returns>
        private static string GetConnectionGroupName(string userName, string password)
        {
            // Hashes the concatenated user name and password with SHA-256 and returns the digest
            // as 64 upper-case hex characters with the dashes removed. Used as the HttpWebRequest
            // connection group, which keeps pooled connections for different accounts apart, and
            // as part of the cookie key. Calls with no credentials all share one group.
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(userName + password));
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Builds the session cookie key for the given host and credentials.
        /// </summary>
        private static string GetCookieKey(Uri uri, string userName, string password)
        {
            // Key format is "host:hash". For example, any URL on host "srv" with the same account
            // maps to "srv:" followed by that account's hash, whatever the path or port.
            return uri.Host + ":" + GetConnectionGroupName(userName, password);
        }

        /// <summary>
        /// Adds the stored session cookies for the key to the container.
        /// </summary>
        private static void AddSessionCookies(CookieContainer cookies, string key)
        {
            // Copies the stored cookies into a fresh per-request container while holding the lock,
            // so a concurrent StoreSessionCookies cannot change the collection mid-copy. An
            // unknown key adds nothing.
            lock (CookieLock)
            {
                if (SessionCookies.TryGetValue(key, out var stored))
                {
                    cookies.Add(stored);
                }
            }
        }

        /// <summary>
        /// Merges received cookies into the stored session cookies for the key.
        /// </summary>
        private static void StoreSessionCookies(string key, CookieCollection received)
        {
            lock (CookieLock)
            {
                // The first response for a key creates its collection. Later responses are merged
                // into it, so cookies accumulate per host and account for the life of the process.
                if (!SessionCookies.TryGetValue(key, out var stored))
                {
                    SessionCookies[key] = stored = new CookieCollection();
                }

                stored.Add(received);
            }
        }

        /// <summary>
        /// Performs a GET request using valid SharePoint OnPremise credentials
        /// </summary>
        /// <param name="url">Url to GET from e.g. http://[sharepoint server]:portnumber/</param>
        /// <param name="prefix">Site prefix if specified need not be supplied for Default Web Application</param>
        /// <param name="userName">SharePoint account to use</param>
        /// <param name="password">Password for the specified SharePoint account</param>
        /// <param name="keepAlive">Whether to keep the connection alive</param>
        /// <param name="retryCount">How many times to retry if this task is a retry operation</param>
        /// <param name="domain">Specifies the domain portion of the logon credential if using CredentialCache.DefaultNetworkCredentials</param>
        /// <returns>the response body as string</returns>
        public string MakeGetRequest(string url, string prefix, string userName, string password, bool keepAlive, int retryCount, string domain = null)
        {
            // Any exception, including HTTP error statuses surfaced by GetResponse, leads to an
            // immediate recursive retry with retryCount + 1. Starting from 0, attempts run with
            // counts 0 to 5, and the sixth failure rethrows to the caller. Callers that pass a
            // higher starting count get fewer attempts.
            try
            {
                var netCache = new CredentialCache();
                bool isPreAuthenticate = false;

                Uri uriAddress = new Uri(url);
                string protocol = uriAddress.Scheme;
                string domainUrl = $"{protocol}://{uriAddress.Host}:{uriAddress.Port}{prefix}";

                // A domain switches to NTLM registered for the exact URL and leaves
                // PreAuthenticate off. Without a domain, Negotiate is used only when both user
                // name and password are present; otherwise the request goes out with an empty
                // credential cache.
                if (!string.IsNullOrEmpty(domain))
                {
                    netCache.Add(new Uri(url), "NTLM", new NetworkCredential(userName, password, domain));
                }
                else if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    netCache.Add(new Uri(domainUrl), AuthenticationSchemes.Negotiate.ToString(), new NetworkCredential(userName, password));
                    isPreAuthenticate = true;
                }

                var cookies = new CookieContainer();
                // Cookies from earlier responses for the same host and account are sent back, so
                // an established session can be reused instead of authenticating again.
                AddSessionCookies(cookies, GetCookieKey(uriAddress, userName, password));

                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(url);
                webReq.UserAgent = VersionHelper.GetUserAgent();
                webReq.ConnectionGroupName = GetConnectionGroupName(userName, password);
                webReq.Credentials = netCache;
                webReq.Method = "GET";

                if (isPreAuthenticate)
                {
                    webReq.PreAuthenticate = true;
                }

                webReq.CookieContainer = cookies;
                webReq.KeepAlive = keepAlive;

                using (var response = (HttpWebResponse)webReq.GetResponse())
                {
                    // Only responses that set cookies touch the shared store, which avoids taking
                    // the lock on most calls.
                    if (response.Cookies.Count > 0)
                    {
                        StoreSessionCookies(GetCookieKey(uriAddress, userName, password), response.Cookies);
                    }

                    string result;
                    using (StreamReader stream = new StreamReader(response.GetResponseStream()))
                    {
                        result = stream.ReadToEnd();
                    }

                    response.Close();

                    return result;
                }
            }
            catch (Exception)
            {
                // retryCount > 4 is the stop condition; see the retry count described above.
                if (retryCount > 4)
                {
                    throw;
                }

                // Espo problem, retry
                return this.MakeGetRequest(url, prefix, userName, password, keepAlive, retryCount + 1, domain);
            }
        }

        /// <summary>
        /// Performs a GET request using valid SharePoint OnPremise credentials
        /// </summary>
        /// <param name="url">Url to GET from e.g. http://[sharepoint server]:portnumber/</param>
        /// <param name="prefix">Site prefix if specified need not be supplied for Default Web Application</param>
        /// <param name="userName">SharePoint account to use</param>
        /// <param name="password">Password for the specified SharePoint account</param>
        /// <param name="keepAlive">Whether to keep the connection alive</param>
        /// <param name="retryCount">How many times to retry if this task is a retry operation</param>
        /// <returns>the response body as binary</returns>
        public byte[] MakeGetRequestBytes(string url, string prefix, string userName, string password, bool keepAlive, int retryCount)
        {
            try
            {
                var netCache = new CredentialCache();
                Uri uriAddress = new Uri(url);
                bool isPreAuthenticate = false;

                // Same credential rule as MakeGetRequest, but there is no NTLM/domain branch here,
                // so domain accounts cannot be used with this method.
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    string protocol = uriAddress.Scheme;
                    string domainUrl = $"{protocol}://{uriAddress.Host}:{uriAddress.Port}{prefix}";
                    netCache.Add(new Uri(domainUrl), AuthenticationSchemes.Negotiate.ToString(), new NetworkCredential(userName, password));
                    isPreAuthenticate = true;
                }

                var cookies = new CookieContainer();
                AddSessionCookies(cookies, GetCookieKey(uriAddress, userName, password));

                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(url);
                webReq.UserAgent = VersionHelper.GetUserAgent();
                webReq.ConnectionGroupName = GetConnectionGroupName(userName, password);
                webReq.Credentials = netCache;
                webReq.Method = "GET";

                if (isPreAuthenticate)
                {
                    webReq.PreAuthenticate = true;
                }

                webReq.CookieContainer = cookies;
                webReq.KeepAlive = keepAlive;

                using (var response = (HttpWebResponse)webReq.GetResponse())
                {
                    if (response.Cookies.Count > 0)
                    {
                        StoreSessionCookies(GetCookieKey(uriAddress, userName, password), response.Cookies);
                    }

                    using (Stream stream = response.GetResponseStream())
                    {
                        // ContentLength is -1 when the server does not announce a size, for
                        // example with chunked transfer. A known size is read straight into an
                        // array of exactly that length. An unknown size is buffered through a
                        // MemoryStream instead.
                        if (response.ContentLength >= 0)
                        {
                            // read from stream fast, if we know the size of the response
                            var result = new byte[response.ContentLength];
                            stream.FillBufferFromStream(result, 0);
                            return result;
                        }

                        using (var memoryStream = new MemoryStream())
                        {
                            stream.CopyTo(memoryStream);
                            return memoryStream.ToArray();
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (retryCount > 4)
                {
                    throw;
                }

                // Espo problem, retry
                return this.MakeGetRequestBytes(url, prefix, userName, password, keepAlive, retryCount + 1);
            }
        }

        /// <summary>
        /// Performs a PUT request using login credentials
        /// </summary>
        /// <param name="url">Url to PUT to</param>
        /// <param name="headers">The headers to put</param>
        /// <param name="prefix">The site prefix or addendum to the url</param>
        /// <param name="userName">The username to authenticate with</param>
        /// <param name="password">The password to authenticate with</param>
        /// <param name="keepAlive">Whether to keep the connection alive</param>
        /// <param name="retryCount">How many times to retry if this task is a retry operation</param>
        /// <returns>The response</returns>
        public string MakePutRequest(string url, List<string> headers, string prefix, string userName, string password, bool keepAlive, int retryCount)
        {
            try
            {
                var netCache = new CredentialCache();
                var isPreAuthenticate = false;
                var uriAddress = new Uri(url);
                var protocol = uriAddress.Scheme;
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    var domainUrl =
                        $"{protocol}://{uriAddress.Host}:{uriAddress.Port}{prefix}";
                    netCache.Add(
                        new Uri(domainUrl),
                        AuthenticationSchemes.Negotiate.ToString(),
                        new NetworkCredential(userName, password));
                    isPreAuthenticate = true;
                }

                var cookies = new CookieContainer();
                AddSessionCookies(cookies, GetCookieKey(uriAddress, userName, password));

                var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.UserAgent = VersionHelper.GetUserAgent();
                // The PUT carries no body: ContentLength is 0, and the request stream is opened
                // and closed with nothing written, so the call only sends the URL and headers.
                httpRequest.ContentType = "text/xml";
                httpRequest.ContentLength = 0;
                httpRequest.Method = "PUT";
                httpRequest.KeepAlive = keepAlive;
                // This second assignment replaces the value set a few lines above, so the cached
                // static user agent is the one sent.
                httpRequest.UserAgent = UserAgent;
                httpRequest.ConnectionGroupName = GetConnectionGroupName(userName, password);
                httpRequest.Credentials = netCache;
                if (isPreAuthenticate)
                {
                    httpRequest.PreAuthenticate = true;
                }

                httpRequest.CookieContainer = cookies;

                // Each entry must be a complete "Name: value" string, as
                // WebHeaderCollection.Add(string) expects. A null list throws inside the try and
                // is therefore retried like any other failure.
                foreach (string header in headers)
                {
                    httpRequest.Headers.Add(header);
                }

                // We're not going to send a PUT request body so get a stream writer
                using (StreamWriter writeStream = new StreamWriter(httpRequest.GetRequestStream()))
                {
                    // Don't write anything
                    writeStream.Write(string.Empty);
                }

                // Unlike the GET methods, cookies from this response are not stored in the shared
                // session store.
                using (var response = (HttpWebResponse)httpRequest.GetResponse())
                {
                    using (StreamReader readStream = new StreamReader(response.GetResponseStream()))
                    {
                        return readStream.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                if (retryCount > 4)
                {
                    throw;
                }

                // Espo problem, retry
                return this.MakePutRequest(url, headers, prefix, userName, password, keepAlive, retryCount + 1);
            }
        }

        /// <summary>
        /// Performs a POST request using AD credentials
        /// Username and password have a default of null for O365 as they are passed in the request rather than as credentials
        /// </summary>
        /// <param name="url">URI</param>
        /// <param name="contentType">The content type of the request</param>
        /// <param name="request">O365 mail API XML data</param>
        /// <param name="userName">Username for authentication on premise</param>
        /// <param name="password">Password for authentication on premise</param>
        /// <param name="authMethod">Authentication method (NTLM/Negotiate)</param>
        /// <param name="autoRedirect">Whether to automatically redirect as required (false is used for autodiscover)</param>
        /// <param name="finalRedirectUrl">The final url that is used in some cases such as GMail impersonation</param>
        /// <param name="keepAlive">Whether to keep the connection alive</param>
        /// <param name="retryCount">How many times to retry if this task is a retry operation</param>
        /// <returns>The raw O365 mail API XML response</returns>
        public string MakePostRequest(string url, string contentType, string request, string userName, string password, string authMethod, bool autoRedirect, ref string finalRedirectUrl, bool keepAlive, int retryCount)
        {
            try
            {
                // There is no cookie container here, so POSTs neither send nor store session
                // cookies. ContentLength uses the UTF-8 byte count, which matches what
                // StreamWriter writes by default.
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.UserAgent = VersionHelper.GetUserAgent();
                httpRequest.ContentType = contentType;
                httpRequest.ContentLength = Encoding.UTF8.GetByteCount(request);
                httpRequest.Method = "POST";
                httpRequest.KeepAlive = keepAlive;
                httpRequest.AllowAutoRedirect = autoRedirect;
                // GMailTimeout is used both for getting the response and for each read or write on
                // the streams.
                httpRequest.Timeout = this.configuration.GMailTimeout;
                httpRequest.ReadWriteTimeout = this.configuration.GMailTimeout;

                var netCache = new CredentialCache();
                var isPreAuthenticate = false;
                var uriAddress = new Uri(url);
                // Credentials are registered under the exact URL with the caller's scheme name,
                // for example "Negotiate" or "NTLM".
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    netCache.Add(
                        uriAddress,
                        authMethod,
                        new NetworkCredential(userName, password));
                    isPreAuthenticate = true;
                }

                httpRequest.Credentials = netCache;
                if (isPreAuthenticate)
                {
                    httpRequest.PreAuthenticate = true;
                }

                // A non-empty AccessToken takes priority: the Bearer header is set and
                // pre-authentication is disabled, although any credentials added above remain in
                // the cache.
                if (!string.IsNullOrEmpty(this.AccessToken))
                {
                    httpRequest.Headers["Authorization"] = "Bearer " + this.AccessToken;
                    httpRequest.PreAuthenticate = false;
                }

                using (StreamWriter writeStream = new StreamWriter(httpRequest.GetRequestStream()))
                {
                    writeStream.Write(request);
                }

                using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                {
                    // Redirects are followed by hand only when autoRedirect is false, so the
                    // caller learns the final URL through finalRedirectUrl.
                    if (!autoRedirect)
                    {
                        // Only 302 is followed here; other 3xx codes are treated as the final
                        // answer, and the URL just used is reported.
                        if (response.StatusCode == HttpStatusCode.Found)
                        {
                            finalRedirectUrl = response.Headers["Location"]; // This contains the url that we redirect to, we use this for subsequent requests

                            try
                            {
                                // The same body is posted to the Location URL with retries reset
                                // to 0 and auto-redirect still off, so a chain of 302s is walked
                                // one hop per recursion, and each hop overwrites finalRedirectUrl.
                                return this.MakePostRequest(
                                    response.Headers["Location"],
                                    contentType,
                                    request,
                                    userName,
                                    password,
                                    authMethod,
                                    false,
                                    ref finalRedirectUrl,
                                    keepAlive,
                                    0);
                            }
                            catch (Exception ex)
                            {
                                // If the redirected POST fails after its own retries, the error is
                                // only logged, and the body of the 302 response is read and
                                // returned below.
                                logger.Warn(ex, "Autodiscover unable to redirect - not likely ued: " + ex.Message);
                            }
                        }
                        else
                        {
                            finalRedirectUrl = url; // We presumably have an autodiscover url to use currently as we've hit a non-redirect
                        }
                    }

                    using (StreamReader readStream = new StreamReader(response.GetResponseStream()))
                    {
                        return readStream.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                // The retry passes finalRedirectUrl by ref, so a URL captured before the failure
                // stays visible to the caller.
                if (retryCount > 4)
                {
                    throw;
                }

                // Possible problem, retry
                return this.MakePostRequest(url, contentType, request, userName, password, authMethod, autoRedirect, ref finalRedirectUrl, keepAlive, retryCount + 1);
            }
        }

        /// <summary>
        /// Performs a POST request using AD credentials
        /// Username and password have a default of null for O365 as they are passed in the request rather than as credentials
        /// </summary>
        /// <param name="url">URI</param>
        /// <param name="request">O365 mail API XML data</param>
        /// <param name="keepAlive">Whether to keep the connection alive</param>
        /// <param name="retryCount">How many times to retry if this task is a retry operation</param>
        /// <returns>The raw O365 mail API XML response</returns>
        public string MakePostRequestXml(string url, string request, bool keepAlive, int retryCount)
        {
            string finalRedirectUrl = null;

            // Shortcut for an XML POST with no user credentials (so only AccessToken, if set,
            // authenticates), automatic redirects, and finalRedirectUrl discarded.
            return this.MakePostRequest(url, "text/xml", request, null, null, "Negotiate", true, ref finalRedirectUrl, keepAlive, retryCount);
        }

        /// <summary>
        /// Performs a POST request using valid SharePoint OnPremise credentials
        /// </summary>
        /// <param name="url">Url to POST to e.g. http://[sharepoint server]:portnumber/</param>
        /// <param name="xmlPayload">XML payload</param>
        /// <param name="userName">SharePoint account to use</param>
        /// <param name="password">Password for the specified SharePoint account</param>
        /// <param name="domain">Domain element of login credential if it is to be included</param>
        /// <param name="retryCount">How many times to retry if this task is a retry operation</param>
        /// <returns>Response</returns>
        public string MakePostRequestXmlUTF8(string url, string xmlPayload, string userName, string password, string domain, int retryCount)
        {
            string response = string.Empty;

            try
            {
                // The payload is logged only when Trace is enabled, even though it is written at
                // Debug level.
                if (logger.IsTraceEnabled)
                {
                    logger.Debug($"WebRequestHelper.MakePostRequest ENTRY, POSTing to URI {url}.  Try {retryCount} xmlPayload{Environment.NewLine}{xmlPayload}{Environment.NewLine}");
                }

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                NetworkCredential credentials = new NetworkCredential(userName, password, domain);
                // Always uses NTLM with user name, password and domain for the exact URL, without
                // checking for empty values.
                CredentialCache cache = new CredentialCache() { { new Uri(url), "NTLM", credentials } };

                httpRequest.Credentials = cache;
                httpRequest.Method = "POST";
                httpRequest.ContentType = "text/xml";
                httpRequest.ContentLength = xmlPayload.Length;
                httpRequest.Timeout = this.configuration.SharePointOnPremiseTimeoutExport;

                // Indicate that we're posting xml using UTF8 encoded
                var bytes = Encoding.UTF8.GetBytes(xmlPayload);
                // The payload is sent as UTF-8 bytes, so the length must be the byte count. The
                // character count set above is replaced because it differs for non-ASCII text; for
                // example, "é" is 1 character but 2 bytes.
                httpRequest.ContentLength = bytes.Length;

                var cookies = new CookieContainer();
                AddSessionCookies(cookies, GetCookieKey(new Uri(url), userName, password));

                httpRequest.CookieContainer = cookies;

                using (Stream stream = httpRequest.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                // Cookies are read from and written to the shared store under the same host and
                // account key that the GET methods use, so GETs and these POSTs share one session.
                using (var resp = httpRequest.GetResponse() as HttpWebResponse)
                {
                    if (resp.Cookies.Count > 0)
                    {
                        StoreSessionCookies(GetCookieKey(new Uri(url), userName, password), resp.Cookies);
                    }

                    StreamReader rs = new StreamReader(resp.GetResponseStream());
                    response = rs.ReadToEnd();
                    rs.Close();
                }

                if (logger.IsTraceEnabled)
                {
                    logger.Debug("WebRequestHelper.MakePostRequest EXIT - response: ", response);
                }

                return response;
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    var webException = ex as WebException;
                    // A 500 with a body is returned to the caller as if it were a normal response,
                    // with no retry. Callers must inspect the returned text to tell success from a
                    // server fault.
                    if (webException.Response != null && ((HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.InternalServerError)
                    {
                        // Do not retry errors that may be the result of malformed content or permissions issue
                        using (var errorReader = new StreamReader(webException.Response.GetResponseStream()))
                        {
                            return errorReader.ReadToEnd();
                        }
                    }
                }

                // The retry limit comes from configuration. With a limit of 3 and a start of 0,
                // attempts run with counts 0 to 4 before rethrowing.
                if (retryCount > this.configuration.SharePointOnPremiseRetryCountExport)
                {
                    throw;
                }

                // Espo problem, retry
                return this.MakePostRequestXmlUTF8(url, xmlPayload, userName, password, domain, retryCount + 1);
            }
        }

        /// <summary>
        /// Gets encrypted Source stream and validates its hash with destination stream.
        /// </summary>
        public Stream GetEncryptedHashStream(InternalDocument document, Stream responseStream, string tempFile, bool ignoreHashesNotMatch = false)
        {
            IHashedStream hashedStream = null;

            try
            {
                // A temp file path selects the file-backed wrapper; otherwise the whole content is
                // held in memory. Both are built with the hash types for the configured platform
                // and import.
                if (!string.IsNullOrEmpty(tempFile))
                {
                    hashedStream = new HashedResettableCryptoStreamWrapper(tempFile, FileHashUtils.GetType(this.configuration.MigrationPlatform), FileHashUtils.GetImportType(configuration));
                }
                else
                {
                    hashedStream = new HashedMemoryStreamWrapper(FileHashUtils.GetType(this.configuration.MigrationPlatform), FileHashUtils.GetImportType(configuration));
                }

                    // Copying fills the wrapper, which produces SourceHash and DestinationHash as
                    // a side effect. The stream is rewound so the caller reads from the start.
                    responseStream.CopyTo(hashedStream.Stream);
                    hashedStream.Stream.Seek(0, SeekOrigin.Begin);

                // The check is skipped when the document has no recorded source hash. Otherwise
                // the hashes are compared with exact, case-sensitive string equality.
                if (!string.IsNullOrEmpty(document.SourceContentHash))
                {
                    if (document.SourceContentHash != hashedStream.SourceHash)
                    {
                        if (ignoreHashesNotMatch)
                        {
                            logger.Warn("The source stream hash {0} does not equal the document hash {1}.", document.SourceContentHash, hashedStream.SourceHash);
                        }
                        else
                        {
                            throw new HashedStreamException("The source stream hash " + document.SourceContentHash + " does not equal the document hash " + hashedStream.SourceHash, hashedStream.SourceHash);
                        }
                    }
                }

                    // Set on every path that reaches here, including the logged mismatch, so the
                    // document always carries the hash of the content actually returned.
                    document.DestinationContentHash = hashedStream.DestinationHash;
                return hashedStream.Stream;
            }
            catch (Exception ex)
            {
                // On any failure, the wrapper stream is disposed (errors while disposing are only
                // logged) and the original exception is rethrown. On success, the caller owns the
                // returned stream and must dispose it.
                logger.Warn(ex, "Encrypted Hash stream exception occurred. Exception {0}", ex.Message);
                if (hashedStream != null && hashedStream.Stream != null)
                {
                    try
                    {
                        hashedStream.Stream.Dispose();
                    }
                    catch (Exception ex2)
                    {
                        logger.Warn(ex2, $"Encrypted Hash stream exception occurred. Exception {ex2.Message}");
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Get the string from the stream and handle decompression
        /// </summary>
        /// <param name="ws">the webresponse</param>
        /// <returns>the response string</returns>
        public static string GetResponseString(HttpWebResponse ws)
        {
            StreamReader stream = null;
            try
            {
                // The gzip check is case-insensitive, so "GZIP" is also decompressed. Any other
                // Content-Encoding, such as deflate, is read as raw text.
                stream = ws.GetResponseHeader("Content-Encoding").Equals(
                    "gzip",
                    StringComparison.InvariantCultureIgnoreCase)
                    ? new StreamReader(new GZipStream(ws.GetResponseStream(), CompressionMode.Decompress))
                    : new StreamReader(ws.GetResponseStream());

                return stream.ReadToEnd();
            }
            catch (Exception ex)
            {
                logger.Warn("Failed to get response", ex.Message);
                throw;
            }
            finally
            {
                // Disposing the reader also closes the response stream underneath it, whether
                // reading succeeded or threw.
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Determines whether it's a hashed stream exception
        /// </summary>
        public static bool IsHashedStreamException(Exception ex)
        {
            // Looks only one level deep: a HashedStreamException wrapped twice is not detected.
            return ex is HashedStreamException || ex.InnerException is HashedStreamException;
        }

        /// <summary>
        /// Throws if the response is empty, or null. Else returns the response
        /// </summary>
        /// <param name="request">the HttpWebRequest</param>
        /// <param name="requestId">the request's id</param>
        /// <param name="logger">a logger</param>
        /// <returns>the response</returns>
        public static string ThrowIfEmptyResponse(HttpWebRequest request, Guid requestId, Logger logger)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            ThrowIf.Argument.IsNull(requestId, nameof(requestId));

            string response = string.Empty;

            if (request != null)
            {
                using (WebResponse wr = request.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(wr.GetResponseStream()))
                    {
                        response = sr.ReadToEnd();
                    }
                }

                logger?.Trace("MakeGet {0} {1}", requestId, response);
            }

            // A null or empty body becomes a NonRetryableException, so callers' retry logic stops
            // instead of repeating a request that returned nothing.
            if (string.IsNullOrEmpty(response))
            {
                throw new NonRetryableException($"Response empty for request {requestId}");
            }

            return response;
        }

        /// <summary>
        /// Determines whether should even retry an exception, or if its not valid
        /// </summary>
        /// <param name="ex">the exception</param>
        /// <param name="refreshToken">the method to call if we need to refresh the token</param>
        /// <returns>whether attempting to retry is valid</returns>
        public static bool HandleException(Exception ex, Action refreshToken = null)
        {
            // we'll take care of web exceptions
            WebException webEx = ex as WebException;

            // WebExceptions with no response, such as timeouts or connection failures, skip this
            // block and fall through to the general "retry" rule below.
            if (webEx != null && webEx.Response != null)
            {
                HttpWebResponse webResponse = (HttpWebResponse)webEx.Response;
                HttpStatusCode status = webResponse.StatusCode;

                // Returns true to retry, false to give up, or throws RetryAfterTimeException when
                // the server named a delay.
                switch (status)
                {
                    case HttpStatusCode.Unauthorized:
                        // 401 is retryable only when a refresh delegate is given, and the token is
                        // refreshed before returning true.
                        if (refreshToken == null)
                        {
                            return false;
                        }

                        refreshToken();
                        return true;

                    case (HttpStatusCode)HTTP_STATUS_TOO_MANY_REQUESTS:
                    case (HttpStatusCode)HTTP_STATUS_CLIENT_CLOSED_REQUEST:
                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.BadGateway:
                        // this is available for 429, 500, and 503
                    case HttpStatusCode.ServiceUnavailable:
                    case HttpStatusCode.GatewayTimeout:
                    case HttpStatusCode.HttpVersionNotSupported:
                        // The server's delay is honoured only when it is a plain integer. A
                        // missing header retries immediately, and an HTTP-date value fails the
                        // parse and also retries immediately.
                        string retryAfter = webResponse.GetResponseHeader(RETRY_AFTER_HEADER);

                        if (string.IsNullOrEmpty(retryAfter))
                        {
                            return true;
                        }

                        int seconds;
                        if (!int.TryParse(retryAfter, out seconds))
                        {
                            logger.Warn($"{RETRY_AFTER_HEADER} header could not be parsed.");
                            return true;
                        }

                        logger.Trace($"HandleWebException encountered {{0}}, {RETRY_AFTER_HEADER} {{1}}", nameof(HTTP_STATUS_TOO_MANY_REQUESTS), retryAfter);
                        // Seconds are converted to milliseconds; for example, "Retry-After: 30"
                        // throws with 30000.
                        throw new RetryAfterTimeException(seconds * 1000);
                }

                // Any other status, including 400, 403 and 404, is treated as permanent.
                return false;
            }

            // Hash mismatches are not retried, because fetching the same content again would be
            // expected to give the same hash.
            if (IsHashedStreamException(ex))
            {
                return false;
            }

            // everything else, retry
            return true;
        }

        /// <summary>
        /// Checks to see if we can retry/continue/whatever
        /// </summary>
        /// <param name="httpResponseMessage">the http response message</param>
        /// <param name="refreshToken">the delegate to refresh a token</param>
        /// <returns>whether or not we can/should retry/continue/whatever</returns>
        public static bool HandleException(HttpResponseMessage httpResponseMessage, Action refreshToken = null)
        {
            // Same rules as the WebException overload, but applied to a response object; any
            // status not listed, including success codes, returns false.
            switch (httpResponseMessage.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    if (refreshToken == null)
                    {
                        return false;
                    }

                    refreshToken();
                    return true;

                case (HttpStatusCode)HTTP_STATUS_TOO_MANY_REQUESTS:
                case (HttpStatusCode)HTTP_STATUS_CLIENT_CLOSED_REQUEST:
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.BadGateway:
                // this is available for 429, 500, and 503
                case HttpStatusCode.ServiceUnavailable:
                case HttpStatusCode.GatewayTimeout:
                case HttpStatusCode.HttpVersionNotSupported:
                    // TryGetValues searches only the response headers. A missing Retry-After
                    // header means retry immediately.
                    if (!httpResponseMessage.Headers.TryGetValues(RETRY_AFTER_HEADER, out var values))
                    {
                        return true;
                    }

                    // Only the first Retry-After value is used when several are present.
                    var retryAfter = values?.FirstOrDefault();
                    if (string.IsNullOrEmpty(retryAfter))
                    {
                        return true;
                    }

                    if (!int.TryParse(retryAfter, out var seconds))
                    {
                        logger.Warn($"{RETRY_AFTER_HEADER} header could not be parsed.");
                        return true;
                    }

                    logger.Trace($"HandleWebException encountered {{0}}, {RETRY_AFTER_HEADER} {{1}}", nameof(HTTP_STATUS_TOO_MANY_REQUESTS), retryAfter);
                    throw new RetryAfterTimeException(seconds * 1000);
            }

            return false;
        }

        /// <summary>
        /// Builds one log entry at Error level from the request parameters and the response,
        /// attaching the response's ErrorException (which may be null). Either argument may be
        /// null; the matching part is then left out.
        /// </summary>
        public static void LogRestError(string type, IRestRequest request, IRestResponse response)
        {
            var strBuilder = new StringBuilder();
            if (request?.Parameters != null)
            {
                // Nameless parameters are skipped, and so is any parameter named Authorization in
                // any letter case, so tokens do not reach the log. Each remaining parameter goes
                // on its own "name: value" line.
                strBuilder.AppendLine(string.Join(Environment.NewLine, request.Parameters.Where(o => o.Name != null && !o.Name.Equals("Authorization", StringComparison.OrdinalIgnoreCase)).Select(o => $"{o.Name}: {o.Value}").ToArray()));
            }

            if (response != null)
            {
                strBuilder.AppendLine($"{type} fail, status={response.ResponseUri}, status={response.StatusCode}, content={response.Content}");
            }

            logger.Error(response?.ErrorException, strBuilder.ToString());
        }
    }
}
