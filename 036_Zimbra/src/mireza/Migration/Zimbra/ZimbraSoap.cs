/*
 * Builds Zimbra admin SOAP requests from resource templates, posts them over HTTP and returns the
 * raw response text. Every Send method puts its body into the same envelope template, with the
 * user agent at {0} and the body at {1}. It then hands the result to MakeSoapRequest with a
 * TokenKind, which picks the token from the shared ZimbraToken that replaces the #authToken#
 * marker. On failure MakeSoapRequest retries, waiting after a 503 and refreshing the matching
 * token on service.AUTH_EXPIRED. ZimbraToken calls AuthenticateAdmin and AuthenticateDelegate to
 * get the tokens this class injects later.
 */
namespace mireza.Migration.Zimbra
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;
    using mireza.Common;
    using mireza.Migration.Core;
    using NLog;

    public class ZimbraSoap
    {
        /// <summary>
        /// Counts retries after the first attempt: retryCount runs from 0 to 5, so a request that
        /// keeps failing is sent six times before the SoapException is thrown.
        /// </summary>
        public const int MAX_RETRY = 5;
        /// <summary>
        /// Shared by all instances; traces each request with the password content stripped, each
        /// response and each error body, prefixed by the delegate user.
        /// </summary>
        private static Logger traceLogger = LogManager.GetLogger("ZimbraSoapTrace");

        private readonly Configuration configuration;
        /// <summary>
        /// Supplies the session key for each call and is refreshed from here on AUTH_EXPIRED;
        /// ZimbraToken creates this class with itself as the token, so the two objects reference
        /// each other.
        /// </summary>
        private readonly ZimbraToken token;


        public ZimbraSoap(ZimbraToken token, Configuration configuration)
        {
            this.token = token;
            this.configuration = configuration;
        }


        /// <summary>
        /// Any protocol other than Https yields http; server is inserted as given between the
        /// scheme and ZimbraSOAPPort, and the path is fixed at /service/admin/soap/.
        /// </summary>
        public static string GetSoapUrl(Configuration configuration, string server)
        {
            return string.Format("{0}://{1}:{2}/service/admin/soap/",
                configuration.ZimbraSoapConnectionProtocol.Equals(ConnectionProtocol.Https) ? "https" : "http",
                server,
                configuration.ZimbraSOAPPort);
        }


        #region Authentication

        /// <summary>
        /// Logs in with name and password and returns the value of the first authToken element in
        /// the reply, or null when there is none.
        /// </summary>
        internal string AuthenticateAdmin(string soapUrl, string user, string password)
        {
            var response = SendRequestNoToken(soapUrl, user, password);

            return ParseSessionKey(response, "authToken");
        }


        /// <summary>
        /// Gets a token acting as userName; the login request goes out under the admin token, so
        /// the admin token has to be current first, and the reply is parsed as in
        /// AuthenticateAdmin.
        /// </summary>
        internal string AuthenticateDelegate(string soapUrl, string userName)
        {
            var response = SendAdminDelegateRequest(soapUrl, userName);

            return ParseSessionKey(response, "authToken");
        }


        /// <summary>
        /// The password, not the login name, is run through StringUtil.ReplaceXmlEntities before it
        /// goes into the body; TokenKind.Account makes MakeSoapRequest substitute an empty token,
        /// since no session exists yet.
        /// </summary>
        internal string SendRequestNoToken(string soapUrl, string loginName, string loginPasword)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585226464), loginName, StringUtil.ReplaceXmlEntities(loginPasword)));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.Account);
        }

        #endregion


        /// <summary>
        /// SendAdminRequest and SendAdminCommand differ only in the body template; both put value
        /// at {0} and run under the admin token.
        /// </summary>
        internal string SendAdminRequest(string soapUrl, string value)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585226354), value));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.AuthRequest);
        }


        internal string SendAdminCommand(string soapUrl, string value)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585226264), value));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.AuthRequest);
        }


        /// <summary>
        /// Picks one of four body templates by which arguments are non-empty; for example query "x"
        /// with types null takes the query-only template, and with both empty the default template
        /// is used verbatim, without formatting.
        /// </summary>
        internal string SendAdminSearch(string soapUrl, string query, string types)
        {
            var searchItem = ResourceStrings.GetString(-1585226634);

            if (!string.IsNullOrEmpty(query) && !string.IsNullOrEmpty(types))
            {
                searchItem = string.Format(ResourceStrings.GetString(-1585226591), query, types);
            }
            else if (!string.IsNullOrEmpty(query))
            {
                searchItem = string.Format(ResourceStrings.GetString(-1585224905), query);
            }
            else if (!string.IsNullOrEmpty(types))
            {
                searchItem = string.Format(ResourceStrings.GetString(-1585224805), types);
            }

            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                searchItem);

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.AuthRequest);
        }


        /// <summary>
        /// Same four-way choice as SendAdminSearch with its own set of templates, still sent under
        /// the admin token rather than the delegate token.
        /// </summary>
        internal string SendAccountSearch(string soapUrl, string query, string types)
        {
            var searchItem = ResourceStrings.GetString(-1585225201);

            if (!string.IsNullOrEmpty(query) && !string.IsNullOrEmpty(types))
            {
                searchItem = string.Format(ResourceStrings.GetString(-1585225137), query, types);
            }
            else if (!string.IsNullOrEmpty(query))
            {
                searchItem = string.Format(ResourceStrings.GetString(-1585224989), query);
            }
            else if (!string.IsNullOrEmpty(types))
            {
                searchItem = string.Format(ResourceStrings.GetString(-1585225371), types);
            }

            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                searchItem);

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.AuthRequest);
        }


        internal string SendAdminListAll(string soapUrl)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                ResourceStrings.GetString(-1585225241));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.AuthRequest);
        }


        /// <summary>
        /// Every SendDelegate method runs as TokenKind.Admin, which MakeSoapRequest maps to the
        /// delegate token; that token stays null when ZimbraToken was built without a delegate
        /// user.
        /// </summary>
        internal string SendDelegateListAll(string soapUrl)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                ResourceStrings.GetString(-1585225698));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.Admin);
        }


        internal string SendDelegateGetById(string soapUrl, string id)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585225649), id));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.Admin);
        }


        internal string SendDelegateRequestWithParams(string soapUrl, int id, string value, string query)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585225576), id, value, query));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.Admin);
        }


        /// <summary>
        /// The template is filled in argument order: includeMask {0}, excludeMask {1}, limit {2},
        /// exportType {3}, value {4}.
        /// </summary>
        internal string SendDelegateBulkRequest(string soapUrl, long includeMask, long excludeMask, int limit, string exportType, string value)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585223875), includeMask, excludeMask, limit, exportType, value));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.Admin);
        }


        internal string SendDelegateByName(string soapUrl, string name)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585224178), name));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.Admin);
        }


        internal string SendDelegateByEmail(string soapUrl, string email)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585224103), email));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.Admin);
        }


        internal string SendDelegateByTarget(string soapUrl, string target)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585224014), target));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.Admin);
        }


        internal string SendDelegateByOwner(string soapUrl, string owner)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585224421), owner));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.Admin);
        }


        internal string SendDelegateByTag(string soapUrl, string tag)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585224332), tag));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.Admin);
        }


        /// <summary>
        /// Builds the delegate-login body for user and sends it under the admin token;
        /// AuthenticateDelegate reads the new token out of the reply.
        /// </summary>
        internal string SendAdminDelegateRequest(string soapUrl, string user)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585224696), user));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.AuthRequest);
        }


        /// <summary>
        /// The template receives value as {0} and id as {1}, the reverse of the parameter order.
        /// </summary>
        internal string SendDelegateModify(string soapUrl, string id, string value)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                string.Format(ResourceStrings.GetString(-1585224578), value, id));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.Admin);
        }


        internal string SendDelegateDelete(string soapUrl)
        {
            var requestDocument = string.Format(
                ResourceStrings.GetString(-1585226193),
                WebRequestHelper.UserAgent,
                ResourceStrings.GetString(-1585224528));

            return MakeSoapRequest(configuration, soapUrl, requestDocument, TokenKind.Admin);
        }


        #region Private Methods

        /// <summary>
        /// Searches the whole response for elements named xmlElementName in the urn:zimbraAccount
        /// namespace and returns the value child of the first one; no match or a missing value
        /// child gives null, and a response that is not well-formed XML makes XDocument.Parse
        /// throw.
        /// </summary>
        private string ParseSessionKey(string response, string xmlElementName)
        {
            const string NamespaceString = "{urn:zimbraAccount}";

            var results = from searchResults in XDocument.Parse(response).Descendants(NamespaceString + xmlElementName)
                          select (string)searchResults.Element(NamespaceString + "value");

            // The loop returns on its first pass, so only the first match is used.
            foreach (var sessionKey in results)
            {
                return sessionKey;
            }

            return null;
        }

        #endregion


        #region Base request wrapper methods

        private string MakeSoapRequest(
            Configuration configuration,
            string soapUrl,
            string requestDocument,
            TokenKind type)
        {
            return MakeSoapRequest(configuration, soapUrl, requestDocument, type, 0);
        }

        /// <summary>
        /// Each failed web call calls this again with retryCount + 1 and the unmodified
        /// requestDocument, so the token is read and substituted afresh on every attempt and a
        /// refreshed token takes effect.
        /// </summary>
        private string MakeSoapRequest(
            Configuration configuration,
            string soapUrl,
            string requestDocument,
            TokenKind type,
            int retryCount)
        {
            var responseDocument = String.Empty;

            string sessionKey = null;
            // Account uses an empty token for the login call, which has none yet; any other kind
            // leaves sessionKey null.
            switch (type)
            {
                case TokenKind.AuthRequest:
                    sessionKey = token.GetAdminToken();
                    break;
                case TokenKind.Admin:
                    sessionKey = token.GetDelegateToken();
                    break;
                case TokenKind.Account:
                    sessionKey = token.GetEmptyToken();
                    break;
            }

            // The result is kept apart from requestDocument so a retry starts again from the
            // template with the marker; a null sessionKey makes Replace remove the marker.
            var request = requestDocument.Replace("#authToken#", sessionKey);

            // The masked text is taken from requestDocument, before substitution, so the trace
            // shows the #authToken# marker rather than the session key.
            if (traceLogger.IsTraceEnabled)
            {
                // Remove <password>,</password> content
                var maskRequest = StringUtil.StripXmlElement(requestDocument, "<password>,</password>");
                traceLogger.Trace("{0} {1} Request:{2}{3}", token.GetDelegateUser(), soapUrl, Environment.NewLine, maskRequest);
            }

            try
            {
                var httpRequestHelper = new WebRequestHelper(configuration);

                // A WebException thrown here goes to the retry logic below; any other exception
                // leaves the method without a retry.
                responseDocument = httpRequestHelper.MakePostRequestXml(soapUrl, request, true, int.MaxValue);

                // Characters that are not valid in XML are removed from the document.
                responseDocument = StringUtil.RemoveInvalidXmlChars(responseDocument);

                traceLogger.Trace("{0} Response:{1}{2}", token.GetDelegateUser(), Environment.NewLine, responseDocument);

            }
            catch (WebException wx)
            {
                // While retries remain, every WebException leads to another attempt whatever its
                // cause; with no Response at all, as on a connection failure, the retry follows at
                // once.
                if (retryCount < MAX_RETRY)
                {
                    if (wx.Response != null)
                    {
                        // On 503 Service Unavailable the current thread blocks for
                        // ZimbraUnavailableWait before the body is read and the call repeated.
                        if (((HttpWebResponse)wx.Response).StatusCode.Equals(HttpStatusCode.ServiceUnavailable))
                        {
                            Thread.CurrentThread.Join(configuration.ZimbraUnavailableWait);
                        }
                        // Reading the error body disposes wx.Response; an ErrorCode of
                        // service.AUTH_EXPIRED triggers a token refresh before the retry, while
                        // any other code, or null, falls through to a plain retry.
                        var soapEx = GetSoapException(wx);
                        if (soapEx.ErrorCode != null && soapEx.ErrorCode.Equals("service.AUTH_EXPIRED"))
                        {
                            // Only AuthRequest and Admin tokens are refreshed; an Account call has
                            // no token to renew and is simply retried.
                            switch (type)
                            {
                                case TokenKind.AuthRequest:
                                    token.RefreshAdminToken();
                                    break;
                                case TokenKind.Admin:
                                    token.RefreshDelegateToken();
                                    break;
                            }

                            return MakeSoapRequest(configuration, soapUrl, requestDocument, type, retryCount + 1);
                        }
                    }
                    return MakeSoapRequest(configuration, soapUrl, requestDocument, type, retryCount + 1);
                }

                // Once the retries are used up, the error body, or an empty one if it cannot be
                // read, is wrapped in a SoapException and thrown.
                throw GetSoapException(wx);
            }

            return responseDocument;
        }

        /// <summary>
        /// Reads the whole error body as UTF-8 and traces it; any failure, including a null
        /// Response, yields a SoapException with wx.Message and an empty body instead of an
        /// exception thrown from here.
        /// </summary>
        private SoapException GetSoapException(WebException wx)
        {
            try
            {
                using (var response = wx.Response)
                using (var responseStream = response.GetResponseStream())
                using (var streamReader = new StreamReader(responseStream, Encoding.UTF8))
                {
                    string errorResponse = streamReader.ReadToEnd();

                    traceLogger.Trace("{0} Error:{1}{2}", token.GetDelegateUser(), Environment.NewLine, errorResponse);

                    return new SoapException(wx.Message, errorResponse);
                }
            }
            catch (Exception)
            {
                return new SoapException(wx.Message, string.Empty);
            }
        }

        #endregion
    }
}
