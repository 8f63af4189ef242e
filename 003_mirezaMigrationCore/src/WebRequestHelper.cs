/*
 * Sends authenticated HTTP GET, PUT and POST requests through HttpWebRequest and turns the
 * responses into strings, byte arrays or hash-checked streams. It also provides static helpers
 * that set the process-wide proxy and certificate callback, and that classify or log failures.
 * Each request method builds a fresh CredentialCache, CookieContainer and request on every
 * attempt. On any exception it calls itself with retryCount plus one until the count passes its
 * limit, then rethrows. Cookies received by the GET methods and the UTF-8 POST are kept in one
 * static dictionary, keyed by host and credentials and guarded by one lock, and are replayed on
 * later requests with the same key, so sessions are shared by every instance. SetDefaultWebProxy
 * and SetSSLValidation change global settings that only requests created after them pick up.
 */
namespace mireza.Migration.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Security.Authentication;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    
    using mireza.Common;
    using NLog;
    using RestSharp;
    
    /// <summary>
    /// Http request library
    /// </summary>
    public class WebRequestHelper
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The web cookies.
        /// </summary>
        private static CookieCollection webCookies;

        /// <summary>
        /// The lock guarding the session cookies.
        /// </summary>
        private static readonly object CookieLock = new object();

        /// <summary>
        /// The session cookies, kept per host and credentials.
        /// </summary>
        private static readonly Dictionary<string, CookieCollection> SessionCookies = new Dictionary<string, CookieCollection>();

        /// <summary>
        /// The configuration.
        /// </summary>
        private Configuration configuration;

        /// <summary>
        /// The http status too many requests.
        /// </summary>
        public const int HttpStatusTooManyRequests = 429;

        /// <summary>
        /// The http status too many requests.
        /// </summary>
        /// <remarks>
        /// http://httpstatus.es/499 
        /// nginx / Varnish
        /// </remarks>
        public const int HttpStatusClientClosedRequest = 499;

        /// <summary>
        /// Default retry count
        /// </summary>
        public const int NO_RETRY = int.MaxValue;

        /// <summary>
        /// The user agent.
        /// </summary>
        private static string userAgent;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebRequestHelper"/> class.
        /// </summary>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        public WebRequestHelper(Configuration configuration)
        {
            // The configuration supplies the POST timeouts, the retry limit of
            // MakePostRequestXmlUTF8 and the hash types used by GetEncryptedHashStream. It is not
            // null-checked here, so a null value fails only when one of those members is read.
            this.configuration = configuration;
        }

        /// <summary>
        /// Initializes static members of the <see cref="WebRequestHelper"/> class. 
        /// Creates a new instance of the Web request class.
        /// </summary>
        static WebRequestHelper()
        {
            // Runs once per process before the class is first used. The resulting string is
            // exposed through UserAgent and is sent only by MakePutRequest; the other request
            // methods set a shorter agent string built from the same version.
            userAgent = string.Format("Google (GPN:mireza) GWMMT ({0}) AE", VersionHelper.GetAppVersionString());
            // Raises the process-wide limit of concurrent connections per host, so many parallel
            // requests to one server are not queued behind the small framework default.
            ServicePointManager.DefaultConnectionLimit = 1000;
        }

        /// <summary>
        /// Gets the user agent.
        /// </summary>
        public static string UserAgent
        {
            get
            {
                // Returns the shared value, which is the same for every instance.
                return userAgent;
            }
        }

        /// <summary>
        /// Set the UI-Agent for web requests
        /// </summary>
        /// <param name="userAgent">
        /// The user Agent.
        /// </param>
        private static void SetUserAgent(string userAgent)
        {
            // Replaces the shared value for every instance, so later PUT requests carry the new
            // agent.
            WebRequestHelper.userAgent = userAgent;
        }

        /// <summary>
        /// The set default web proxy.
        /// </summary>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <exception cref="Exception">
        /// </exception>
        public static void SetDefaultWebProxy(Configuration configuration)
        {
            // USE_SYSTEM_PROXY keeps whatever default proxy is already in place and only attaches
            // the logged-on user's credentials to it. Any other ProxyType value leaves the proxy
            // settings untouched.
            if (configuration.DefaultProxy == ProxyType.USE_SYSTEM_PROXY)
            {
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
            }
            else if (configuration.DefaultProxy == ProxyType.USE_CUSTOM_PROXY)
            {
                // default web proxy
                if (string.IsNullOrEmpty(configuration.ProxyAddress))
                {
                    // Thrown before anything is changed, so the previous default proxy stays in
                    // effect.
                    throw new Exception("Proxy selected but proxy address is empty. Please provide a valid proxy in the Config File.");
                }

                WebProxy customTransportProxy = new WebProxy(configuration.ProxyAddress);
                // Credentials are attached only when both name and password are non-empty. If
                // either is missing, the proxy is used without authentication.
                if (!string.IsNullOrEmpty(configuration.ProxyUserName) && !string.IsNullOrEmpty(configuration.ProxyPassword))
                {
                    customTransportProxy.Credentials = new NetworkCredential(configuration.ProxyUserName, configuration.ProxyPassword);
                }

                // Becomes the default for every HttpWebRequest created afterwards in the process;
                // requests created earlier keep the proxy they had.
                WebRequest.DefaultWebProxy = customTransportProxy;
            }
        }

        /// <summary>
        /// The set ssl validation.
        /// </summary>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        public static void SetSSLValidation(Configuration configuration)
        {
            // Delegates to the bool overload with the configured flag.
            SetSSLValidation(configuration.ValidateSSLCertificates);
        }

        /// <summary>
        /// The set ssl validation.
        /// </summary>
        /// <param name="validateSsl">
        /// The validate ssl.
        /// </param>
        public static void SetSSLValidation(bool validateSsl)
        {
            // Only the false case changes anything. Passing true does not remove a callback
            // installed earlier, so once set it stays for the life of the process.
            if (!validateSsl)
            {
                // The callback returns true for every certificate, so all later HTTPS connections
                // in the process accept any server certificate.
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
            }
        }

        /// <summary>
        /// This function creates http requestFactory for the given url using Username/Password and makes http GET request and return the response.
        /// </summary>
        /// <param name="url">
        /// The url.
        /// </param>
        /// <param name="prefix">
        /// The prefix.
        /// </param>
        /// <param name="userName">
        /// The user Name.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="keepAlive">
        /// The keep Alive.
        /// </param>
        /// <param name="retryCount">
        /// The retry Count.
        /// </param>
        /// <param name="domain">
        ///  The domain of the (exchange) user (can be null)
        /// </param>
        /// <returns>
        /// response string for a http request
        /// </returns>
        public string MakeGetRequest(string url, string prefix, string userName, string password, bool keepAlive, int retryCount, string domain = null)
        {
            // Every failure lands in the catch below, including the WebException that GetResponse
            // throws for 4xx and 5xx status codes. Each failure triggers an immediate retry with
            // no delay between attempts.
            try
            {
                // A new cache per attempt means credentials never leak between calls that use
                // different accounts.
                CredentialCache cache = new CredentialCache();
                Uri uri = new Uri(url);
                bool isAuthCredential = false;

                // A non-empty domain selects NTLM credentials registered for the full url.
                // Otherwise Basic credentials are used only when both user name and password are
                // non-empty; with neither, the request goes out anonymously.
                if (!string.IsNullOrEmpty(domain))
                {
                    cache.Add(new Uri(url), "NTLM", new NetworkCredential(userName, password, domain));
                }
                else if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    string authUri = uri.Scheme + "://" + uri.Host + ":" + uri.Port + prefix;
                    cache.Add(new Uri(authUri), "Basic", new NetworkCredential(userName, password));
                    // PreAuthenticate is enabled only in the Basic case. It lets later requests
                    // under the same path send the Authorization header without first receiving a
                    // challenge.
                    isAuthCredential = true;
                }

                // enableCookie code
                CookieContainer cookies = new CookieContainer();
                // Seeds this request's container with cookies stored by earlier responses for the
                // same host and credentials, so a server session carries over between calls and
                // between instances.
                AddSessionCookies(cookies, GetCookieKey(uri, userName, password, domain));

                // WebRequest.Create returns an HttpWebRequest for http and https urls; any other
                // scheme fails the cast and is retried until the limit.
                HttpWebRequest requestFactory = (HttpWebRequest)WebRequest.Create(url);

                // Add Migration User Agent
                requestFactory.UserAgent = "GWMMT:" + VersionHelper.GetAppVersionString();
                // The connection group is a hash of the credentials, so requests made with
                // different accounts never reuse each other's pooled, already-authenticated
                // connections.
                requestFactory.ConnectionGroupName = GetConnectionGroupName(userName, password);
                requestFactory.Credentials = cache;
                requestFactory.Method = "GET";
                if (isAuthCredential)
                {
                    requestFactory.PreAuthenticate = true;
                }

                requestFactory.CookieContainer = cookies;
                // With keepAlive false, the connection is closed after the response instead of
                // being returned to the pool.
                requestFactory.KeepAlive = keepAlive;
                string responseString = null;
                using (HttpWebResponse response = (HttpWebResponse)requestFactory.GetResponse())
                {
                    // Only non-empty cookie sets are merged, so a response without cookies leaves
                    // the stored session unchanged.
                    if (response.Cookies.Count > 0)
                    {
                        StoreSessionCookies(GetCookieKey(uri, userName, password, domain), response.Cookies);
                    }

                    // The StreamReader detects the encoding from a byte order mark and otherwise
                    // reads UTF-8; the charset in Content-Type is not consulted.
                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        responseString = streamReader.ReadToEnd();
                    }

                    response.Close();
                }

                // Reached only after the body was fully read inside the using blocks, so the
                // response and its connection are already released.
                return responseString;
            }
            catch (Exception)
            {
                // please DO USE the retryCount in this method, we can't have a logic for infinite number of times it'll take forever like 1.5 days to fail
                if (retryCount > 4)
                {
                    // Starting from retryCount 0, attempts run with counts 0 through 5, six in
                    // total, and the sixth failure is rethrown. Passing NO_RETRY makes the first
                    // failure rethrow at once, because int.MaxValue is already above 4.
                    throw;
                }

                // The retry rebuilds credentials, cookies and the request from scratch and
                // recurses, so the stack grows by one frame per attempt.
                return this.MakeGetRequest(url, prefix, userName, password, keepAlive, retryCount + 1, domain);
            }
        }

        /// <summary>
        /// This function creates http requestFactory for the given url using Username/Password and makes http GET request and return the response.
        /// </summary>
        /// <param name="url">
        /// The url.
        /// </param>
        /// <param name="prefix">
        /// The prefix.
        /// </param>
        /// <param name="userName">
        /// The user name.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="keepAlive">
        /// The keep alive.
        /// </param>
        /// <param name="retryCount">
        /// The retry Count.
        /// </param>
        /// <returns>
        /// response string for a http request
        /// </returns>
        public byte[] MakeGetRequestBytes(string url, string prefix, string userName, string password, bool keepAlive, int retryCount)
        {
            // Follows the same flow as MakeGetRequest, but without the NTLM domain option, and
            // returns the raw body bytes so binary content is never decoded as text.
            try
            {
                CredentialCache cache = new CredentialCache();
                Uri uri = new Uri(url);
                bool isAuthCredential = false;

                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    string authUri = uri.Scheme + "://" + uri.Host + ":" + uri.Port + prefix;
                    cache.Add(new Uri(authUri), "Basic", new NetworkCredential(userName, password));
                    isAuthCredential = true;
                }

                // enableCookie code
                CookieContainer cookies = new CookieContainer();
                // A null domain produces the same key as MakeGetRequest called without a domain,
                // so both methods share one session cookie store for the same host and account.
                AddSessionCookies(cookies, GetCookieKey(uri, userName, password, null));

                HttpWebRequest requestFactory = (HttpWebRequest)WebRequest.Create(url);

                // Add Migration User Agent
                requestFactory.UserAgent = "GWMMT:" + VersionHelper.GetAppVersionString();
                requestFactory.ConnectionGroupName = GetConnectionGroupName(userName, password);
                requestFactory.Credentials = cache;
                requestFactory.Method = "GET";
                if (isAuthCredential)
                {
                    requestFactory.PreAuthenticate = true;
                }

                requestFactory.CookieContainer = cookies;
                requestFactory.KeepAlive = keepAlive;
                using (HttpWebResponse response = (HttpWebResponse)requestFactory.GetResponse())
                {
                    if (response.Cookies.Count > 0)
                    {
                        StoreSessionCookies(GetCookieKey(uri, userName, password, null), response.Cookies);
                    }

                    // ContentLength is -1 when the server sends no length, for example in a
                    // chunked reply. That case starts the buffer at zero capacity and lets it
                    // grow, while a known length presizes it and avoids reallocations.
                    using (var stream = response.GetResponseStream())
                    using (MemoryStream mstream = new MemoryStream(response.ContentLength >= 0 ? (int)response.ContentLength : 0))
                    {
                        stream.CopyTo(mstream);
                        // ToArray copies only the bytes written, so the result length equals the
                        // body length whatever the initial capacity was.
                        return mstream.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                // please DO USE the retryCount in this method, we can't have a logic for infinite number of times it'll take forever like 1.5 days to fail
                if (retryCount > 4)
                {
                    // Same limit as the GET method: six attempts when starting from 0, and an
                    // immediate rethrow with NO_RETRY.
                    throw;
                }

                return this.MakeGetRequestBytes(url, prefix, userName, password, keepAlive, retryCount + 1);
            }
        }

        /// <summary>
        /// This function creates http requestFactory for the given url using Username/Password and makes http PUT request and return the response.
        /// </summary>
        /// <param name="url">
        /// The url.
        /// </param>
        /// <param name="headers">
        /// The headers.
        /// </param>
        /// <param name="prefix">
        /// The prefix.
        /// </param>
        /// <param name="userName">
        /// The user name.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="keepAlive">
        /// The keep alive.
        /// </param>
        /// <param name="retryCount">
        /// The retry Count.
        /// </param>
        /// <returns>
        /// response string for a HTTP PUT request
        /// </returns>
        public string MakePutRequest(string url, List<string> headers, string prefix, string userName, string password, bool keepAlive, int retryCount)
        {
            // Sends a PUT with an empty body and caller-supplied headers. Unlike the GET methods,
            // it sends stored session cookies but never records cookies from the response.
            try
            {
                CredentialCache cache = new CredentialCache();
                Uri uri = new Uri(url);
                bool isAuthCredential = false;

                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    string authUri = uri.Scheme + "://" + uri.Host + ":" + uri.Port + prefix;
                    cache.Add(new Uri(authUri), "Basic", new NetworkCredential(userName, password));
                    isAuthCredential = true;
                }

                // enableCookie code
                CookieContainer cookies = new CookieContainer();
                AddSessionCookies(cookies, GetCookieKey(uri, userName, password, null));

                HttpWebRequest requestFactory = (HttpWebRequest)WebRequest.Create(url);

                // Add Migration User Agent
                requestFactory.UserAgent = "GWMMT:" + VersionHelper.GetAppVersionString();
                // ContentLength 0 matches the empty body written below; the framework requires the
                // bytes written to equal a ContentLength that has been set.
                requestFactory.ContentType = "text/javascript";
                requestFactory.ContentLength = 0;
                requestFactory.Method = "PUT";
                requestFactory.KeepAlive = keepAlive;
                // Overwrites the version string assigned above, so the request carries the static
                // agent built in the static constructor.
                requestFactory.UserAgent = UserAgent;
                requestFactory.ConnectionGroupName = GetConnectionGroupName(userName, password);
                requestFactory.Credentials = cache;

                if (isAuthCredential)
                {
                    requestFactory.PreAuthenticate = true;
                }

                requestFactory.CookieContainer = cookies;

                // Add headers
                foreach (string header in headers)
                {
                    // Each entry must be in "Name:Value" form. A malformed entry, a restricted
                    // header such as Content-Length, or a null list throws; the throw is caught
                    // and retried like a network failure until the limit.
                    requestFactory.Headers.Add(header);
                }

                // Opening and closing the request stream commits the zero-length body before
                // GetResponse completes the PUT.
                using (StreamWriter streamWriter = new StreamWriter(requestFactory.GetRequestStream()))
                {
                    streamWriter.Write(string.Empty);
                }

                using (HttpWebResponse response = (HttpWebResponse)requestFactory.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                // please DO USE the retryCount in this method, we can't have a logic for infinite number of times it'll take forever like 1.5 days to fail
                if (retryCount > 4)
                {
                    // Six attempts from a start of 0, then the last failure is rethrown.
                    throw;
                }

                // Headers are passed unchanged to the retry, so a header that always fails keeps
                // failing until the limit.
                return this.MakePutRequest(url, headers, prefix, userName, password, keepAlive, retryCount + 1);
            }
        }

        /// <summary>
        /// This function creates http requestFactory for the given url using Username/Password and makes http POST request and return the response.
        /// </summary>
        /// <param name="url">
        /// The url.
        /// </param>
        /// <param name="contentType">
        /// The content Type.
        /// </param>
        /// <param name="request">
        /// The request.
        /// </param>
        /// <param name="userName">
        /// The user Name.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="authMethod">
        /// The authentication method.
        /// </param>
        /// <param name="autoRedirect">
        /// The auto Redirect.
        /// </param>
        /// <param name="finalRedirectUrl">
        /// The final Redirect Url.
        /// </param>
        /// <param name="keepAlive">
        /// The keep Alive.
        /// </param>
        /// <param name="retryCount">
        /// The retry Count.
        /// </param>
        /// <returns>
        /// Returns the response string of a http request in given contentType
        /// </returns>
        public string MakePostRequest(
            string url,
            string contentType,
            string request,
            string userName,
            string password,
            string authMethod,
            bool autoRedirect,
            ref string finalRedirectUrl,
            bool keepAlive,
            int retryCount)
        {
            // Posts a string body with a content type and authentication scheme chosen by the
            // caller. This method sends no cookies and stores none. With autoRedirect false, it
            // follows 302 responses itself so that finalRedirectUrl can report the url that
            // finally answered.
            try
            {
                HttpWebRequest httpRequestFactory = (HttpWebRequest)WebRequest.Create(url);

                // Add Migration User Agent
                httpRequestFactory.UserAgent = "GWMMT:" + VersionHelper.GetAppVersionString();
                httpRequestFactory.ContentType = contentType;
                // The length is the UTF-8 byte count, which matches what the StreamWriter below
                // writes because its default encoding is UTF-8 without a preamble. For example,
                // "é" counts as 2 bytes, not 1.
                httpRequestFactory.ContentLength = Encoding.UTF8.GetByteCount(request);
                httpRequestFactory.Method = "POST";
                httpRequestFactory.KeepAlive = keepAlive;
                httpRequestFactory.AllowAutoRedirect = autoRedirect;
                // Timeout bounds GetRequestStream and GetResponse, and ReadWriteTimeout bounds
                // stream reads and writes; both take milliseconds from the configured timeout.
                httpRequestFactory.Timeout = this.configuration.GMailTimeout;
                httpRequestFactory.ReadWriteTimeout = this.configuration.GMailTimeout;
                CredentialCache cache = new CredentialCache();
                bool isAuthCredential = false;

                Uri uri = new Uri(url);
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    // Credentials are registered for the exact url, with authMethod as the scheme
                    // name; unlike the GET methods, there is no prefix widening.
                    cache.Add(uri, authMethod, new NetworkCredential(userName, password));
                    isAuthCredential = true;
                }

                httpRequestFactory.Credentials = cache;
                if (isAuthCredential)
                {
                    httpRequestFactory.PreAuthenticate = true;
                }

                using (StreamWriter streamWriter = new StreamWriter(httpRequestFactory.GetRequestStream()))
                {
                    streamWriter.Write(request);
                }

                using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequestFactory.GetResponse())
                {
                    // With redirect following disabled, a 302 comes back as an ordinary response
                    // instead of being followed or thrown.
                    if (!autoRedirect)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Found)
                        {
                            // Only 302 Found is handled here. Other 3xx codes such as 301 or 307
                            // fall through, and their bodies are returned with finalRedirectUrl
                            // set to url.
                            finalRedirectUrl = httpResponse.Headers["Location"];
                            // The redirected post reuses the same body, credentials and content
                            // type, with retryCount reset to 0, so each hop gets its own retry
                            // budget. A chain of 302s recurses once per hop.
                            return this.MakePostRequest(
                                httpResponse.Headers["Location"],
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

                        // Reached when the last response was not a 302, so finalRedirectUrl names
                        // the url that produced the body. With autoRedirect true, the ref value
                        // stays as the caller passed it.
                        finalRedirectUrl = url;
                    }

                    using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                // please DO USE the retryCount in this method, we can't have a logic for infinite number of times it'll take forever like 1.5 days to fail
                if (retryCount > 4)
                {
                    // Six attempts from a start of 0; NO_RETRY rethrows the first failure.
                    throw;
                }

                // The current finalRedirectUrl is passed on, so a value recorded before the
                // failure survives into the retry.
                return this.MakePostRequest(url, contentType, request, userName, password, authMethod, autoRedirect, ref finalRedirectUrl, keepAlive, retryCount + 1);
            }
        }

        /// <summary>
        /// This function creates http requestFactory for the given url using Username/Password and makes http POST request with 
        ///  text/xml content type and return the response.
        /// </summary>
        /// <param name="url">
        /// The url.
        /// </param>
        /// <param name="request">
        /// The request.
        /// </param>
        /// <param name="keepAlive">
        /// The keep Alive.
        /// </param>
        /// <param name="retryCount">
        /// The retry Count.
        /// </param>
        /// <returns>
        /// Returns the response string of a http request in xml format
        /// </returns>
        public string MakePostRequestXml(string url, string request, bool keepAlive, int retryCount)
        {
            // Makes an anonymous text/xml post with redirects followed automatically. The redirect
            // url output is discarded, and "Basic" has no effect because no credentials are given.
            string finalRedirectUrl = null;
            return this.MakePostRequest(url, "text/xml", request, null, null, "Basic", true, ref finalRedirectUrl, keepAlive, retryCount);
        }

        /// <summary>
        /// Makes http POST request and handles UTF-8
        /// </summary>
        /// <param name="url">
        /// The url.
        /// </param>
        /// <param name="xmlPayload">
        /// The xml payload.
        /// </param>
        /// <param name="userName">
        /// The user name.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="domain">
        /// The domain.
        /// </param>
        /// <param name="retryCount">
        /// The retry count.
        /// </param>
        /// <returns>
        /// Returns the response string of a http request in utf-8 format
        /// </returns>
        public string MakePostRequestXmlUTF8(string url, string xmlPayload, string userName, string password, string domain, int retryCount)
        {
            // Sends NTLM-authenticated XML encoded as UTF-8 and shares session cookies with
            // MakeGetRequest calls that use the same host, domain and account. An HTTP 500 reply
            // is treated as a result rather than a failure.
            string response = string.Empty;

            try
            {
                if (Logger.IsTraceEnabled)
                {
                    // The url, retry count and full payload are written only when trace logging is
                    // enabled.
                    Logger.Debug(string.Format("Post request, Url: {0}, Retry count {1}, Payload:{2}", url, retryCount, xmlPayload));
                }

                HttpWebRequest requestFactory = (HttpWebRequest)WebRequest.Create(url);
                NetworkCredential networkCredential = new NetworkCredential(userName, password, domain);
                // The credential is registered for the exact url under NTLM, so it is offered only
                // to that url.
                CredentialCache credentialCache = new CredentialCache { { new Uri(url), "NTLM", networkCredential } };
                requestFactory.Credentials = credentialCache;
                requestFactory.Method = "POST";
                requestFactory.ContentType = "text/xml";
                requestFactory.ContentLength = xmlPayload.Length;
                // The timeout in milliseconds comes from the configured export timeout and covers
                // both obtaining the request stream and getting the response.
                requestFactory.Timeout = this.configuration.SharePointOnPremiseTimeoutExport;

                byte[] buffer = Encoding.UTF8.GetBytes(xmlPayload);
                // This later assignment is the one sent: the UTF-8 byte count. It differs from the
                // character count set above whenever the payload has non-ASCII characters; for
                // example, "ü" is one character but two bytes.
                requestFactory.ContentLength = buffer.Length;

                // enableCookie code
                CookieContainer cookies = new CookieContainer();
                AddSessionCookies(cookies, GetCookieKey(new Uri(url), userName, password, domain));

                requestFactory.CookieContainer = cookies;
                // The body is written as the exact encoded bytes, so the count matches
                // ContentLength.
                using (Stream payloadStream = requestFactory.GetRequestStream())
                {
                    payloadStream.Write(buffer, 0, buffer.Length);
                }

                using (HttpWebResponse webResponse = requestFactory.GetResponse() as HttpWebResponse)
                {
                    if (webResponse.Cookies.Count > 0)
                    {
                        // Cookies are stored under the same key used to seed the request, so the
                        // next call for this host and account reuses them.
                        StoreSessionCookies(GetCookieKey(new Uri(url), userName, password, domain), webResponse.Cookies);
                    }

                    StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                    response = reader.ReadToEnd();
                    reader.Close();
                }

                if (Logger.IsTraceEnabled)
                {
                    Logger.Debug("Response: " + response);
                }
            }
            catch (Exception ex)
            {
                // please DO USE the retryCount in this method, we can't have a logic for infinite number of times it'll take forever like 1.5 days to fail
                WebException wex = ex as WebException;
                // A 500 reply that carries a response is read and returned to the caller as the
                // result instead of being retried. Other status codes and failures without a
                // response go to the retry check below.
                if (wex != null && wex.Response != null && ((HttpWebResponse)wex.Response).StatusCode == HttpStatusCode.InternalServerError)
                {
                    using (StreamReader reader = new StreamReader(wex.Response.GetResponseStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }

                // The limit is configurable. With a limit of 3 and a first call at 0, attempts run
                // with counts 0 through 4, and the fifth failure is rethrown.
                if (retryCount > this.configuration.SharePointOnPremiseRetryCountExport)
                {
                    throw;
                }

                // The retry rebuilds the credential, cookies and request and sends the same
                // payload again.
                return this.MakePostRequestXmlUTF8(url, xmlPayload, userName, password, domain, retryCount + 1);
            }

            // Returns the body read on success; this is an empty string only when the server sent
            // an empty body.
            return response;
        }

        /// <summary>
        /// Returns a encrypted hash stream.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="responseStream">The response stream.</param>
        /// <param name="tempFile">The temp file.</param>
        /// <returns>
        /// The stream
        /// </returns>
        public Stream GetEncryptedHashStream(InternalDocument document, Stream responseStream, string tempFile)
        {
            // Buffers the response into a stream that computes two hashes while it is written: one
            // of the type for the configured source platform and one for the import platform. It
            // then checks the first hash against the document's recorded source hash and stores
            // the second on the document.
            IHashedStream hashedStream = null;
            try
            {
                // With a temp file path the content is buffered on disk; without one, the whole
                // body is held in memory.
                if (!string.IsNullOrEmpty(tempFile))
                {
                    hashedStream = new HashedResettableCryptoStream(tempFile, FileHashUtils.GetType(this.configuration.MigrationPlatform), FileHashUtils.GetType(this.configuration.MigrationPlatformImport));
                }
                else
                {
                    hashedStream = new HashedMemoryStream(FileHashUtils.GetType(this.configuration.MigrationPlatform), FileHashUtils.GetType(this.configuration.MigrationPlatformImport));
                }

                // The hashes come from the bytes copied here, so the entire response is read
                // before any check. responseStream itself is not disposed by this method.
                responseStream.CopyTo(hashedStream.Stream);
                // Rewinds the stream so the caller reads the content from its start.
                hashedStream.Stream.Seek(0, SeekOrigin.Begin);

                // A null or empty SourceContentHash skips the comparison. A mismatch throws
                // HashedStreamException, which IsHashedStreamException recognizes.
                if (!string.IsNullOrEmpty(document.SourceContentHash)
                    && document.SourceContentHash != hashedStream.SourceHash)
                {
                    throw new HashedStreamException("Source and destination hashes do not match." + document.SourceContentHash + " != " + hashedStream.SourceHash);
                }

                // DestinationContentHash is assigned only after the source check passes, so a
                // mismatch leaves the document unchanged.
                document.DestinationContentHash = hashedStream.DestinationHash;
                // The caller owns the returned stream and must dispose it.
                return hashedStream.Stream;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Exception while getting encrypted hash of stream: " + ex.Message);
                // On any failure the partly filled stream is disposed before rethrowing. Dispose
                // errors are logged and swallowed, so the original exception is the one that
                // propagates.
                if (hashedStream != null && hashedStream.Stream != null)
                {
                    try
                    {
                        hashedStream.Stream.Dispose();
                    }
                    catch (Exception exDispose)
                    {
                        Logger.Warn(exDispose, "Exception while disposing stream: " + exDispose.Message);
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Gets the response string.
        /// </summary>
        /// <param name="ws">Response to check</param>
        /// <returns>String content of a response</returns>
        public static string GetResponseString(HttpWebResponse ws)
        {
            System.IO.StreamReader sReader = null;
            try
            {
                // The header check ignores case. Any encoding other than gzip, such as deflate, is
                // read as-is without decompression.
                if (ws.GetResponseHeader("Content-Encoding").Equals("gzip", StringComparison.InvariantCultureIgnoreCase))
                {
                    sReader = new StreamReader(new System.IO.Compression.GZipStream(ws.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress));
                }
                else
                {
                    sReader = new StreamReader(ws.GetResponseStream());
                }
                // The reader detects a byte order mark and otherwise decodes the body as UTF-8.
                return sReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                Logger.Warn("Error extracting response: " + ex.Message);
                // The failure is logged and then rethrown, so callers still see the original
                // exception.
                throw;
            }
            finally
            {
                if (sReader != null)
                {
                    // Disposing the reader also disposes the gzip or response stream beneath it;
                    // the HttpWebResponse object itself remains the caller's to close.
                    sReader.Dispose();
                    sReader = null;
                }
            }
        }

        /// <summary>
        /// Check if the exception is a hashed stream exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns>
        /// True, if documents hashes do not match, false otherwise
        /// </returns>
        public static bool IsHashedStreamException(Exception ex)
        {
            // Only one level of InnerException is inspected, so a HashedStreamException wrapped
            // twice returns false.
            return ex is HashedStreamException || (ex.InnerException != null && ex.InnerException is HashedStreamException);
        }

        /// <summary>
        /// Checks if the response string is missing, throws exceptions accordingly
        /// </summary>
        /// <param name="request">
        /// The request.
        /// </param>
        /// <param name="requestId">
        /// The request Id.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        /// <returns>
        /// The response
        /// </returns>
        public static string ThrowIfEmptyResponse(HttpWebRequest request, Guid requestId, Logger logger)
        {
            // A null request skips the call and leaves the response empty, so it also ends in
            // NonRetryableException.
            string response = string.Empty;

            if (request != null)
            {
                // GetResponse failures propagate unchanged; only a successful but empty body is
                // turned into NonRetryableException.
                using (WebResponse res = request.GetResponse())
                {
                    StreamReader reader = new StreamReader(res.GetResponseStream());
                    response = reader.ReadToEnd();
                }

                if (logger != null)
                {
                    // The full response text is logged at trace level together with the request
                    // id.
                    logger.Trace(string.Format("Token Request Id: {0}, Response: {1}", requestId, response));
                }
            }

            if (string.IsNullOrEmpty(response))
            {
                // NonRetryableException signals that repeating the token request is pointless.
                throw new NonRetryableException(string.Format("Fetch error. No response from token request: {0}", requestId));
            }

            return response;
        }

        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="ex">
        /// The ex.
        /// </param>
        /// <param name="refreshToken">
        /// The refresh token.
        /// </param>
        /// <returns>
        /// The true if retryable
        /// </returns>
        public static bool HandleException(Exception ex, Action refreshToken = null)
        {
            // Returns true when the caller should retry. Exceptions other than WebException, and
            // WebExceptions without a response such as timeouts or name-resolution failures, fall
            // through to the final return true.
            WebException webException = ex as WebException;
            if (webException != null && webException.Response != null)
            {
                switch (((HttpWebResponse)webException.Response).StatusCode)
                {
                    // A 401 is retryable only when a refresh callback is supplied. The callback
                    // runs before true is returned, so the next attempt uses the new token; an
                    // exception thrown by the callback propagates to the caller.
                    case HttpStatusCode.Unauthorized:
                        if (refreshToken == null)
                        {
                            // do not continue retry refresh tokens
                            return false;
                        }
                        else
                        {
                            // continue retring with updated token
                            refreshToken();
                            return true;
                        }
                    // 429, 499 and the listed server-side codes count as transient. Any other
                    // status, for example 400, 403 or 404, returns false.
                    case (HttpStatusCode)HttpStatusTooManyRequests:
                    // hidden feature in Google oauth cluster it seems
                    case (HttpStatusCode)HttpStatusClientClosedRequest:                    
                    case HttpStatusCode.InternalServerError:
                    case HttpStatusCode.BadGateway:
                    case HttpStatusCode.ServiceUnavailable:
                    case HttpStatusCode.GatewayTimeout:
                    case HttpStatusCode.HttpVersionNotSupported:
                        return true;
                    default:
                        return false;
                }
            }

            // continue retrying
            return true;
        }

        /// <summary>
        /// Log the error
        /// </summary>
        /// <param name="type">The type of call</param>
        /// <param name="request">The operation request</param>
        /// <param name="response">The operation response</param>
        public static void LogRestError(string type, IRestRequest request, IRestResponse response)
        {
            StringBuilder sb = new StringBuilder();
            if (request != null && request.Parameters != null)
            {
                // Each parameter becomes one "name:value" line. Values of parameters judged
                // sensitive by IsSensitiveParameter are replaced with "***".
                sb.AppendLine(string.Join(Environment.NewLine, request.Parameters.Select(i => i.Name + ":" + (IsSensitiveParameter(i) ? "***" : i.Value) ?? string.Empty).ToArray()));
            }

            string exMessage = string.Empty;
            if (response != null)
            {
                // Uri, status and full content are included whenever a response exists, even when
                // it carries no ErrorException.
                sb.AppendLine(string.Format("{0} Uri: {1}, Status: {2} Content: {3}", type, response.ResponseUri, response.StatusCode, response.Content));
            }

            Exception ex;
            // The response's own exception is preferred so its stack trace appears in the log;
            // otherwise a new Exception is created to carry the message.
            if (response != null && response.ErrorException != null)
            {
                ex = response.ErrorException;
            }
            else
            {
                ex = new Exception(exMessage);
            }

            Logger.Error(ex, sb.ToString());
        }

        /// <summary>
        /// Checks whether a request parameter carries a credential that must not be logged.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>True if the value must be hidden</returns>
        private static bool IsSensitiveParameter(Parameter parameter)
        {
            if (parameter == null || string.IsNullOrEmpty(parameter.Name))
            {
                return false;
            }

            // The comparison ignores case. "authorization" must match the whole name, while the
            // other words match anywhere in it. For example, "Refresh_Token" and "client_secret"
            // are hidden, but "api_key" is not.
            string name = parameter.Name.ToLowerInvariant();
            return name == "authorization" || name.Contains("password") || name.Contains("token") || name.Contains("secret");
        }

        /// <summary>
        /// Builds the connection group name for the given credentials.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>
        /// <returns>The connection group name</returns>
        private static string GetConnectionGroupName(string userName, string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // Hashes the UTF-8 bytes of the concatenated strings. Null parts concatenate as
                // empty, so all anonymous requests share the group built from the hash of empty
                // input.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(userName + password));
                // BitConverter yields dash-separated uppercase hex pairs; removing the dashes
                // leaves a 64-character name.
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Builds the session cookie key for the given host and credentials.
        /// </summary>
        private static string GetCookieKey(Uri uri, string userName, string password, string domain)
        {
            // The key is the host plus a hash of domain, backslash, user name and password. Scheme
            // and port are not part of it, so http and https on the same host share cookies for
            // the same account. A null domain hashes as just the backslash followed by the user
            // name.
            return uri.Host + ":" + GetConnectionGroupName(domain + "\\" + userName, password);
        }

        /// <summary>
        /// Adds the stored session cookies for the key to the container.
        /// </summary>
        private static void AddSessionCookies(CookieContainer cookies, string key)
        {
            // The lock serializes access to the shared dictionary. The stored cookies are copied
            // into the container while the lock is held, so a concurrent store cannot change the
            // collection mid-copy.
            lock (CookieLock)
            {
                CookieCollection stored;
                if (SessionCookies.TryGetValue(key, out stored))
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
                CookieCollection stored;
                // The first response for a key creates its collection; later responses merge into
                // it. A cookie with the same name, domain and path replaces the stored one, and
                // entries are never removed.
                if (!SessionCookies.TryGetValue(key, out stored))
                {
                    stored = new CookieCollection();
                    SessionCookies[key] = stored;
                }

                stored.Add(received);
            }
        }
    }
}
