using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

internal sealed class SingleInstanceLock : mireza.Migration.Core.DriveLock
{
    public SingleInstanceLock(string driveIdentifier, string sessionPrincipal, System.Threading.Mutex sourceMutex) : base(sessionPrincipal, sourceMutex) { }
}

#region SharePoint Rest API response result Models
/// <summary>
/// Models for reading field responses of the SharePoint Rest API
/// </summary>
internal sealed class FieldResponses
{
    /// <summary>
    /// Metadata of an entry returned by SharePoint
    /// </summary>
    public sealed class EntryMetadata
    {
        private string _Uri;

        private string _Etag;

        private string _Type;

        public string GetUri()
        {
            return this._Uri;
        }

        public void SetUri(string req)
        {
            this._Uri = req;
        }

        public string GetEtag()
        {
            return this._Etag;
        }

        public void SetEtag(string req)
        {
            this._Etag = req;
        }

        [JsonProperty("type")]
        public string MetadataType
        {
            get
            {
                return this._Type;
            }
            set
            {
                this._Type = value;
            }
        }
    }

    /// <summary>
    /// Class for json serializer to deserialize the result from sharePoint
    /// </summary>
    public sealed class ResultData
    {

        [JsonProperty("d")]
        ///<summary>
        ///Public property for d equivalent
        ///</summary>
        public FieldDefinition FieldDefinition { get; set; }
    }

    /// <summary>
    /// Customer field implementation to read schema and create columns
    /// </summary>
    public sealed class FieldDefinition
    {

        /// <summary>
        /// Required to create field on target
        /// </summary>
        [JsonProperty("__metadata")]
        public EntryMetadata Metadata { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("FieldTypeKind")]
        public int FieldTypeKind { get; set; }

        private bool _Hidden;

        public bool IsHidden()
        {
            return this._Hidden;
        }

        public void SetHidden(bool req)
        {
            this._Hidden = req;
        }

        private bool _Required;

        public bool IsRequired()
        {
            return this._Required;
        }

        public void SetRequired(bool req)
        {
            this._Required = req;
        }

        [JsonProperty("DefaultValue")]
        public object DefaultValue { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Direction")]
        public string Direction { get; set; }

        private bool _Filterable;

        public bool IsFilterable()
        {
            return this._Filterable;
        }

        public void SetFilterable(bool req)
        {
            this._Filterable = req;
        }

        private string _Group;

        public string GetGroup()
        {
            return this._Group;
        }

        public void SetGroup(string req)
        {
            this._Group = req;
        }

        private bool _Sortable;

        public bool IsSortable()
        {
            return this._Sortable;
        }

        public void SetSortable(bool req)
        {
            this._Sortable = req;
        }

        private bool _ReadOnly;

        public bool IsReadOnly()
        {
            return this._ReadOnly;
        }

        public void SetReadOnly(bool req)
        {
            this._ReadOnly = req;
        }

        [JsonProperty("Group")]
        public string FieldGroup { get; set; }

        [JsonProperty("Id")]
        public string Id { get; set; }

        private bool _Indexed;

        public bool IsIndexed()
        {
            return this._Indexed;
        }

        public void SetIndexed(bool req)
        {
            this._Indexed = req;
        }

        private string _JSLink;

        public string GetJsLinkValue()
        {
            return this._JSLink;
        }

        public void SetJsLinkValue(string req)
        {
            this._JSLink = req;
        }

        [JsonProperty("JSLink")]
        public string JsLink { get; set; }

        private bool _HiddenInForms;

        public bool IsHiddenInForms()
        {
            return this._HiddenInForms;
        }

        public void SetHiddenInForms(bool req)
        {
            this._HiddenInForms = req;
        }

        private bool _Deletable;

        public bool IsDeletable()
        {
            return this._Deletable;
        }

        public void SetDeletable(bool req)
        {
            this._Deletable = req;
        }

        [JsonProperty("SchemaXml")]
        public string SchemaXml { get; set; }

        [JsonProperty("Scope")]
        public string Scope { get; set; }

        private bool _CanBeDeleted;

        public bool CanBeDeleted()
        {
            return this._CanBeDeleted;
        }

        public void SetCanBeDeleted(bool req)
        {
            this._CanBeDeleted = req;
        }

        private bool _FromTemplate;

        public bool IsFromTemplate()
        {
            return this._FromTemplate;
        }

        public void SetIsFromTemplate(bool req)
        {
            this._FromTemplate = req;
        }

        [JsonProperty("StaticName")]
        public string StaticName { get; set; }

        [JsonProperty("TypeAsString")]
        public string TypeAsString { get; set; }

        private string _ValidationRule;

        public string GetValidationRule()
        {
            return this._ValidationRule;
        }

        public void SetValidationRule(string req)
        {
            this._ValidationRule = req;
        }

        private string _ValidationText;

        public string GetValidationText()
        {
            return this._ValidationText;
        }

        public void SetValidationText(string req)
        {
            this._ValidationText = req;
        }

        [JsonProperty("ValidationFormula")]
        public object ValidationFormula { get; set; }

        [JsonProperty("ValidationMessage")]
        public object ValidationMessage { get; set; }

        private int _DisplayOrder;
        public int GetDisplayOrder()
        {
            return this._DisplayOrder;
        }

        public void SetDisplayOrder(int req)
        {
            this._DisplayOrder = req;
        }
    }
}

#endregion
/// <summary>
/// Base class for migration tasks to Office365 that provides basic SharePoint helper methods.
/// </summary>
internal class SharePointSession
{
    #region Constructors

    /// <summary>
    /// Constructs a SharePointSession for calling the SharePoint API
    /// </summary>
    /// <param name="config">MigrationJobConfiguration instance</param>
    /// <param name="userName">User name for SharePoint</param>
    /// <param name="password">Password for userName</param>
    /// <param name="useOnlineTenant">True to use the export timeout and retry settings</param>
    /// <param name="forceOnPremise">True to use the on-premises implementation with network credentials.</param>
    /// <param name="domain">Domain of the user for on-premises</param>
    public SharePointSession(mireza.Migration.Core.Configuration config, string userName, string password, bool useOnlineTenant, bool forceOnPremise, string domain)
    {
        this.config = config;
        this.useOnlineTenant = useOnlineTenant;
        // On-premises always uses the on-premises export settings and ignores useOnlineTenant.
        if (forceOnPremise)
        {
            this.timeoutMs = this.config.SharePointOnPremiseTimeoutExport;
            this.retryCount = this.config.SharePointOnPremiseRetryCountExport;
        }
        else
        {
            this.timeoutMs = this.useOnlineTenant ? this.config.SharePointTimeoutExport : this.config.SharePointTimeout;
            this.retryCount = this.useOnlineTenant ? this.config.SharePointRetryCountExport : this.config.SharePointRetryCount;
        }
        this.userName = userName;
        this.password = password;
        this.isOnPremise = forceOnPremise;
        // Online sessions get SharePointOnlineCredentials; on-premises uses NetworkCredential with
        // the domain.
        if (!this.isOnPremise)
        {
            this.credentials = CreateOnlineCredentials(userName, password);
            return;
        }
        this.credentials = new NetworkCredential(userName, password, domain);
    }

    /// <summary>
    /// Variable for making sure that only one thread can lock the same resource.
    /// </summary>
    protected static readonly object SyncLock = new object();

    /// <summary>
    /// Logger of the session
    /// </summary>
    protected static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(StringTable.xp(1968658572));

    /// <summary>
    /// True if the cached sessions have to be renewed
    /// </summary>
    protected static bool cacheInvalid = true;
    #endregion

    #region Protected Members

    /// <summary>
    /// Configuration for migration job
    /// </summary>
    protected mireza.Migration.Core.Configuration config;

    /// <summary>
    /// Cookie container to use for calling SharePoint Rest API
    /// </summary>
    protected CookieContainer cookies;

    /// <summary>
    /// Credentials for SharePoint
    /// </summary>
    protected ICredentials credentials;

    /// <summary>
    /// Last request digest.
    /// </summary>
    protected string formDigest;

    /// <summary>
    /// True to use the export timeout and retry settings
    /// </summary>
    protected bool useOnlineTenant;

    /// <summary>
    /// Retry count for a failed request.
    /// </summary>
    protected int retryCount;

    /// <summary>
    /// Timeout for SharePoint calls.
    /// </summary>
    protected int timeoutMs;

    /// <summary>
    /// True if using on-premises code
    /// </summary>
    protected bool isOnPremise;

    /// <summary>
    /// Password for userName
    /// </summary>
    protected readonly string password = string.Empty;

    /// <summary>
    /// User name for SharePoint
    /// </summary>
    protected readonly string userName = string.Empty;

    /// <summary>
    /// URL of the site whose session is renewed after a forbidden response
    /// </summary>
    protected string siteUrl = string.Empty;

    /// <summary>
    /// File endings that SharePoint Online refuses to store.
    /// </summary>
    protected readonly List<String> ThrottleMessages = new List<string> {
        ".mdb",
        ".exe",
        ".lnk",
        ".avi",
        ".mp4",
        ".flv",
        ".wth",
        ".mp3",
        ".zip"
    };
    #endregion

    /// <summary>
    /// Static and keyed by site URL, so sessions are shared by every instance. Access goes through
    /// SyncLock.
    /// </summary>
    static Dictionary<string, CachedSession> _Containers = new Dictionary<string, CachedSession>();

    /// <summary>
    /// Reuses the cached login of a site or logs in and caches cookies, digest and credentials.
    /// </summary>
    /// <param name="user">User name for SharePoint</param>
    /// <param name="pwd">Password for user</param>
    /// <param name="url">Site URL</param>
    /// <param name="attempt">Current attempt</param>
    protected void CacheSession(string user, string pwd, string url, int attempt)
    {
        // The lock covers both the lookup and Init, so two threads never log in to the same site
        // at once. Each login blocks every other site's lookup until it finishes.
        lock (SyncLock)
        {
            // A site URL seen for the first time always logs in. Later calls reuse the stored
            // cookies, digest and credentials unless cacheInvalid is set.
            if (!_Containers.ContainsKey(url))
            {
                Logger.Debug(StringTable.xp(1968658683) + url);
                Init(user, pwd, url, attempt, false);
                CachedSession s = new CachedSession();
                s.SetCookies(cookies);
                s.SetFormDigest(formDigest);
                s.SetCredentials(credentials);
                _Containers.Add(url, s);
                // Clearing the static flag after one site logs in makes other sites reuse their
                // stored sessions too, even if the flag was set for them.
                cacheInvalid = false;
                return;
            }

            if (!cacheInvalid)
            {
                Logger.Debug(StringTable.xp(1968658626) + url);
                CachedSession cached = _Containers[url];
                cookies = cached.GetCookies();
                formDigest = cached.GetFormDigest();
                credentials = cached.GetCredentials();
                return;
            }

            Logger.Debug(StringTable.xp(1968658452) + url);
            Init(user, pwd, url, attempt, false);
            CachedSession renewed = new CachedSession();
            renewed.SetCookies(cookies);
            renewed.SetFormDigest(formDigest);
            renewed.SetCredentials(credentials);
            // The indexer replaces the old entry, where Add would throw for a key that already
            // exists.
            _Containers[url] = renewed;
            cacheInvalid = false;
        }
    }

    /// <summary>
    /// Converts an exception into a migration failure and logs the reason.
    /// </summary>
    /// <param name="exception">Exception of the request</param>
    /// <returns>Failure to throw</returns>
    protected ImportAbortedException ConvertToFailure(Exception exception)
    {
        WebException webException = exception as WebException;
        if (webException != null)
        {
            if (webException.Response != null)
            {
                // The body can be read only once, so it is used both for the envelope and for the
                // raw failure text.
                using (Stream responseStream = webException.Response.GetResponseStream())
                using (StreamReader responseReader = new StreamReader(responseStream))
                {
                    string content = responseReader.ReadToEnd();
                    // Only a body that starts with the expected prefix is parsed as a JSON error
                    // envelope. Other bodies are attached raw to the failure.
                    if (content.StartsWith(StringTable.xp(1968658557)))
                    {
                        GraphErrorModels.ErrorEnvelope envelope = JsonConvert.DeserializeObject<GraphErrorModels.ErrorEnvelope>(content);
                        if (envelope != null)
                        {
                            // When there is no inner error, a fixed text is used instead of its
                            // message. envelope.Error is read without a null check.
                            Logger.Warn(exception, StringTable.xp(1968658516), new object[] { envelope.Error.Code, envelope.Error.InnerError != null ? envelope.Error.InnerError.Message : StringTable.xp(1968659383) });
                            return new ImportAbortedException(envelope.Error.InnerError != null ? envelope.Error.InnerError.Message : StringTable.xp(1968659383));
                        }
                    }
                    return new ImportAbortedException(exception.Message, content);
                }
            }
            Logger.Warn(exception, string.Format(StringTable.xp(1968659369), webException.Status, exception.Message));
            return new ImportAbortedException(string.Format(StringTable.xp(1968659429), webException.Status, webException.Message));
        }
        Logger.Warn(exception, StringTable.xp(1968659397) + exception.Message);
        return new ImportAbortedException(exception.Message);
    }

    /// <summary>
    /// Handles a failed request: waits before a retry on throttling, network errors and forbidden responses, otherwise throws.
    /// </summary>
    /// <param name="url">URL of HTTP request.</param>
    /// <param name="attempt">Current attempt</param>
    /// <param name="exception">Request thrown exception.</param>
    /// <param name="forbiddenHttpStatusCodes">List of HTTP status codes. If it holds InternalServerError, every response is retried.</param>
    /// <param name="_UserStatistics">User's migration statistics.</param>
    public void HandleWebException(string url, int attempt, System.Net.WebException exception, List<HttpStatusCode> forbiddenHttpStatusCodes, UserStatistics _UserStatistics)
    {
        if (exception == null)
            return;

        // A name that does not resolve will not resolve on a retry, so it throws straight away
        // instead of waiting.
        if (exception.Status.Equals(WebExceptionStatus.NameResolutionFailure))
            throw new SharePointSiteNameResolutionException("Could not resolve the SharePoint site name in the URL '" + url);

        // Without a response there is no status to inspect, so timeouts and connection failures
        // return without waiting and the caller retries at once.
        if (exception.Response == null)
            return;

        HttpStatusCode statusCode = ((HttpWebResponse)exception.Response).StatusCode;

        // forbidden on InternalServerError -> retry
        if (forbiddenHttpStatusCodes != null && forbiddenHttpStatusCodes.Contains(HttpStatusCode.InternalServerError)) {
            WaitBeforeRetry(attempt, url, exception, 0);
            return;
        }

        switch (statusCode)
        {
            case (HttpStatusCode)429: // too many requests -> retry policy
            case HttpStatusCode.ServiceUnavailable:
                // throttle
                Backoff(_UserStatistics, attempt, url, exception);
                return;
            case HttpStatusCode.BadGateway:
            case HttpStatusCode.GatewayTimeout:           // The operation has timed out.
            case HttpStatusCode.HttpVersionNotSupported:
                // network issue retry
                WaitBeforeRetry(attempt, url, exception, 0);
                return;
            case HttpStatusCode.Forbidden:
                // validate url first, then renew the session
                TestNameCollisionExport(url, exception);

                WaitBeforeRetry(attempt, url, exception, 0);
                // Setting the flag makes CacheSession log in again instead of reusing the stored
                // cookies. The flag is static, so every site's next CacheSession call also renews.
                cacheInvalid = true;
                // The renewal uses siteUrl, not the request URL. siteUrl starts as an empty
                // string.
                CacheSession(this.userName, this.password, this.siteUrl, attempt);
                return;
        }
        throw ConvertToFailure(exception);

    }

    /// <summary>
    /// SharePoint Online treats files with the following endings as executables.
    /// Those wont upload and console reports it as forbidden.
    /// </summary>
    private void TestNameCollisionExport(string url, WebException exception)
    {
        // Despite its name, the list holds file endings and is checked against the request URL.
        foreach (string s in ThrottleMessages)
        {
            // The match ignores case, so ".ZIP" matches too.
            if (url.EndsWith(s, StringComparison.OrdinalIgnoreCase))
                throw ConvertToFailure(exception);
        }
    }

    /// <summary>
    /// Creates SharePoint Online credentials for a user.
    /// </summary>
    /// <param name="userName">User name for login service</param>
    /// <param name="password">Password for the service</param>
    /// <returns>SharePoint Online credentials</returns>
    protected static SharePointOnlineCredentials CreateOnlineCredentials(string userName, string password)
    {
        System.Security.SecureString securePassword = new System.Security.SecureString();
        // Every character is copied into the SecureString. A null password throws here.
        foreach (char c in password.ToCharArray())
            securePassword.AppendChar(c);

        SharePointOnlineCredentials credentials = new SharePointOnlineCredentials(userName, securePassword);

        return credentials;
    }

    /// <summary>
    /// Reports the throttling and waits as long as the server asks for before a retry.
    /// </summary>
    /// <param name="userStatistics">User's migration statistics.</param>
    /// <param name="attempt">Current attempt</param>
    /// <param name="url">URL of HTTP request.</param>
    /// <param name="exception">Request thrown exception.</param>
    private void Backoff(UserStatistics userStatistics, int attempt, string url, WebException exception)
    {
        string status = string.Format(StringTable.xp(1968659201), attempt);
        Logger.Warn(status);
        if (userStatistics != null)
        {
            // A failing status update is only logged so that it does not stop the retry wait.
            try
            {
                userStatistics.UpdateStatus(status, MigrationState.InProgress);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, StringTable.xp(1968659272));
            }
        }

        int retryAfterSeconds = 0;
        HttpWebResponse response = exception.Response as HttpWebResponse;
        if (response != null)
        {
            // Only a whole number of seconds is honoured. An HTTP date or other text fails
            // TryParse and falls back to exponential back-off.
            string retryAfter = response.GetResponseHeader(StringTable.xp(1968691520));
            if (!string.IsNullOrEmpty(retryAfter))
            {
                Logger.Trace(StringTable.xp(1968659196) + retryAfter + StringTable.xp(1968659183));
                if (!int.TryParse(retryAfter, out retryAfterSeconds))
                {
                    Logger.Warn(StringTable.xp(1968659139));
                    retryAfterSeconds = 0;
                }
            }
        }
        WaitBeforeRetry(attempt, url, exception, retryAfterSeconds);
    }

    /// <summary>
    /// Waits before the next attempt, either the given seconds or an exponential back-off of at most three minutes.
    /// </summary>
    /// <param name="attempt">Current attempt</param>
    /// <param name="url">URL of HTTP request.</param>
    /// <param name="exception">Exception of the failed attempt</param>
    /// <param name="retryAfterSeconds">Seconds to wait, 0 for exponential back-off</param>
    protected void WaitBeforeRetry(int attempt, string url, Exception exception, int retryAfterSeconds)
    {
        int waitTime = 400;
        if (retryAfterSeconds > 0)
            waitTime = retryAfterSeconds * 1000;
        else
            waitTime = (int)Math.Min(waitTime * Math.Pow(2d, (double)attempt), int.MaxValue);

        Logger.Warn(exception, string.Format(StringTable.xp(1968658966), new object[] { waitTime, attempt, url, exception.Message }));
        // The sleep is capped at 180000 ms (three minutes), so a large Retry-After or a high
        // attempt count never blocks longer than that. The logged wait can therefore exceed the
        // real one.
        Thread.Sleep(Math.Min(180000, waitTime));
    }

    /// <summary>
    /// Only online logins fetch cookies and a digest. On-premises leaves cookies and formDigest
    /// unchanged and relies on the credentials set in the constructor. forceRefresh is not read.
    /// </summary>
    private void Init(string user, string pwd, string url, int attempt, bool forceRefresh)
    {
        try
        {
            if (!isOnPremise)
            {
                Logger.Debug("_SharePointCookies resolve " + url + " InternalInit");

                Logger.Debug("_credentials resolve " + url + " InternalInit");
                Logger.Debug("_credentials resolve " + url + " InternalInit");

                SharePointOnlineCredentials onlineCredentials = CreateOnlineCredentials(user, pwd);
                // The cookies must be set before the digest request, which sends them.
                cookies = GetAuthenticationCookies(onlineCredentials, url);

                Logger.Debug("_LastRequestDigest resolve " + url + " InternalInit");
                formDigest = GetRequestDigest(url, cookies, attempt);
            }
            else
            {
                if (Logger.IsDebugEnabled)
                    Logger.Debug("credentials resolve " + url + " InternalInit");
            }

        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Initializing Cloud Claims Authentication for '" + url + "' failed due to an error: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Authenticates using SharePoint Online service.
    /// </summary>
    /// <param name="url">Tenant login URL</param>
    /// <param name="userName">Login id</param>
    /// <param name="token">Password</param>
    /// <returns>Login cookies</returns>
    public CookieContainer GetLoginCookie(string url, string userName, string token)
    {

        CookieContainer cookies = new CookieContainer();
        HttpWebRequest webrequest = (HttpWebRequest.Create(new Uri(url + StringTable.xp(1968658369))) as HttpWebRequest);
        webrequest.CookieContainer = cookies;
        webrequest.Headers["X-FORMS_BASED_AUTH_ACCEPTED"] = "f";
        webrequest.ContentType = "application/x-www-form-urlencoded";
        webrequest.Method = "Post";

        //The post data is a simple string: "userid={0}&userpassword={1}"
        String pd = @"userid={0}&userpassword={1}";
        String p1 = WebUtility.UrlEncode(userName);
        String p2 = WebUtility.UrlEncode(token);
        // Both values are URL-encoded so that '&' or '=' in them cannot break the form fields.
        pd = String.Format(pd, p1, p2);

        //write the form values into the request message
        StreamWriter requestWriter = new StreamWriter(webrequest.GetRequestStream());
        requestWriter.Write(pd);
        requestWriter.Close();

        HttpWebResponse webresponse = webrequest.GetResponse() as HttpWebResponse;
        // The first cookie of the response is taken as the auth cookie. If the response has no
        // cookies, this throws.
        Cookie authCookie = webresponse.Cookies[0];
        webresponse.Close();
        cookies.Add(authCookie);

        return cookies;
    }

    /// <summary>
    /// Gets an authentication cookie from Office 365.
    /// </summary>
    /// <param name="credentials">SharePointOnlineCredentials instance</param>
    /// <param name="siteUrl">URL to site</param>
    /// <returns>Cookie container</returns>
    private CookieContainer GetAuthenticationCookies(SharePointOnlineCredentials credentials, string siteUrl)
    {
        try
        {
            var uri = new Uri(siteUrl);
            var authCookie = credentials.GetAuthenticationCookie(uri);
            if (authCookie == null)
            {
                Logger.Warn("We could not receive SharePoints claims cookies. Lets try sending username / password.");
                // Any failure, including this one, is rethrown below as ImportAbortedException.
                throw new NullReferenceException(string.Format("Could not get authentication cookie for SharePoint source '{0}'.", siteUrl));
            }

            // convert into proper formatted cookies
            CookieContainer container = new CookieContainer();
            // TrimStart removes any leading characters found in the set "SPOIDCRL=", not the exact
            // prefix. A value starting with one of those letters loses them too.
            string cookieValue = authCookie.TrimStart("SPOIDCRL=".ToCharArray());
            container.Add(new Cookie(StringTable.xp(1968657660), cookieValue, string.Empty, uri.Authority));

            return container;
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Initializing Cloud Claims Authentication for '" + siteUrl + "' failed due to an error: " + ex.Message);
            throw new ImportAbortedException(string.Format("Cloud claims authentication failed for '{0}' due to an error: '{1}'.", siteUrl, ex.Message));
        }
    }

    /// <summary>
    /// GET the FormDigestValue for SharePoint Claims based authentication
    /// </summary>
    /// <param name="url"> this is the sharePoint web context</param>
    /// <param name="cookies"> this is the cookies from the reqeust</param>
    /// <returns> returns the Request Digest</returns>
    private string GetRequestDigest(string url, CookieContainer cookies, int _LoopCount)
    {
        var contextInfoUrl = url + StringTable.xp(1968659008);
        if (Logger.IsTraceEnabled)
            Logger.Debug(String.Format("Calling context endpoint for receiving SharePoints ContextWebInformation ({0}). (Attempt {1})", contextInfoUrl, _LoopCount));
        try
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(contextInfoUrl);

            webRequest.UserAgent = StringTable.xp(1968687672) + mireza.Common.VersionHelper.GetAppVersionString();

            webRequest.Credentials = credentials;
            webRequest.CookieContainer = cookies;
            webRequest.Method = "Post";
            webRequest.Accept = StringTable.xp(1968657908);
            webRequest.ContentLength = 0;
            webRequest.ContentType = StringTable.xp(1968641913);
            webRequest.Timeout = this.timeoutMs;
            webRequest.KeepAlive = false;

            using (WebResponse webResponse = webRequest.GetResponse())
            {
                string contextResponse;
                using (StreamReader webResponseReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    contextResponse = webResponseReader.ReadToEnd();
                    if (Logger.IsTraceEnabled)
                        Logger.Debug("Received response from GetContextWebInformation: " + contextResponse);
                }

                var sharePointResult = JsonConvert.DeserializeObject<SharePointJsonModels.ContextWrapper>(contextResponse);
                var formDigestValue = sharePointResult.Context.GetContextWebInformation.FormDigestValue;

                return formDigestValue;
            }
        }
        catch (Exception exception)
        {
            // The attempt is compared before it is increased, so with retryCount 3 there are up to
            // four requests (attempts 0 to 3) before the failure is thrown.
            if (_LoopCount >= this.retryCount) throw ConvertToFailure(exception);

            _LoopCount += 1;

            WebException webException = exception as WebException;
            if (webException != null)
            {
                // HandleWebException waits for throttling, network and forbidden errors and throws
                // for other statuses. Exceptions that are not WebException are retried at once
                // with no wait.
                HandleWebException(contextInfoUrl, _LoopCount, webException, null, null);
            }
            // Retries recurse with the same cookie container. Recursion depth is bounded by
            // retryCount.
            return GetRequestDigest(url, cookies, _LoopCount);
        };
    }

    /// <summary>
    /// Reads a response header of the given URL.
    /// </summary>
    /// <returns>Value of the header.</returns>
    public string GetHeaderValue(string url, int index)
    {
        string headerValue = string.Empty;
        if (Logger.IsTraceEnabled)
            Logger.Debug(string.Format("ReadAllSubSites {0} (Attempt: {1})", url, index));
        try
        {
            var subweb = (HttpWebRequest)WebRequest.Create(url);
            subweb.UserAgent = StringTable.xp(1968687672) + mireza.Common.VersionHelper.GetAppVersionString();
            subweb.Credentials = credentials;
            subweb.Timeout = this.timeoutMs;
            subweb.KeepAlive = false;
            // Redirects are not followed, so a header sent on a redirect response can be read.
            subweb.AllowAutoRedirect = false;

            using (WebResponse webResponse = subweb.GetResponse())
            {
                if (webResponse.Headers != null && webResponse.Headers.Count > 0)
                {
                    // The indexer returns null when the header is missing, so ToString throws.
                    // That exception is caught below and counts as a failed attempt.
                    headerValue = webResponse.Headers[StringTable.xp(1968656893)].ToString();
                }
            }
        }
        catch (Exception exceptionOnWebRequest)
        {
            // Same limit as GetRequestDigest: attempts 0 to retryCount, then the exception is
            // converted and thrown.
            if (index >= this.retryCount)
                throw ConvertToFailure(exceptionOnWebRequest);

            index += 1;
            WebException webException = exceptionOnWebRequest as WebException;
            if (webException != null)
            {
                HandleWebException(url, index, webException, null, null);
            }
            return this.GetHeaderValue(url, index);
        }

        return headerValue;
    }
    /// <summary>
    /// Applys common configuration to SharePoint Client connection, such as timeout and user agent.
    /// </summary>
    /// <param name="ctx">Client context to configure</param>
    protected void ConfigureClientContext(ClientContext ctx)
    {
        ctx.ClientTag = StringTable.xp(1968687672) + mireza.Common.VersionHelper.GetAppVersionString();
        ctx.RequestTimeout = this.timeoutMs;
        ctx.Credentials = credentials;
        // The handler runs on every request of this context. On-premises requests get an extra
        // header; online requests get the throttle user agent.
        ctx.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>((object sender, WebRequestEventArgs args) =>
        {
            if (this.isOnPremise)
            {
                args.WebRequestExecutor.RequestHeaders.Add(StringTable.xp(1968656859), StringTable.xp(1968660011));
            }
            else
            {
                args.WebRequestExecutor.WebRequest.UserAgent = OneDriveHelper.SharePointThrottleUserAgent(false);
            }
        });
    }

    /// <summary>
    /// shared sharepoint session
    /// </summary>
    private sealed class CachedSession
    {
        /// <summary>
        /// share credentials
        /// </summary>
        private ICredentials _Credential;

        /// <summary>
        /// shared cookie
        /// </summary>
        private CookieContainer _Cookie;

        /// <summary>
        /// share digest
        /// </summary>
        private string _LastRequestDigest;

        public ICredentials GetCredentials()
        {
            return this._Credential;
        }

        public void SetCredentials(ICredentials req)
        {
            this._Credential = req;
        }

        public CookieContainer GetCookies()
        {
            return this._Cookie;
        }

        public void SetCookies(CookieContainer req)
        {
            this._Cookie = req;
        }

        public string GetFormDigest()
        {
            return this._LastRequestDigest;
        }

        public void SetFormDigest(string req)
        {
            this._LastRequestDigest = req;
        }
    }

}
