/*
 * Builds request text for the Zimbra admin SOAP service, posts it and returns the response XML as
 * a string. Each Send method fills an inner format string, wraps it together with the user agent
 * in one shared outer format, and calls MakeRequest with the token kind it needs. Admin login uses
 * no token, account lookups and delegate login use the admin token, and mailbox work uses the
 * delegate token. MakeRequest inserts the current token from the shared ZimbraToken, retries
 * failed posts, and on an expired-auth error asks ZimbraToken to refresh before trying again.
 * ZimbraToken in turn calls the Authenticate methods here, so each class depends on the other.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using mireza.Migration.Core;
using mireza.Common;
using NLog;

namespace mireza.Migration.Zimbra
{
    public class ZimbraSoap
    {
        private readonly Configuration _configuration;
        private readonly ZimbraToken _token;

        /// <summary>
        /// Counts retries after the first attempt. With 5, a request is sent up to 6 times (retry
        /// counts 0 through 5) before the error is thrown.
        /// </summary>
        public const int MAX_RETRY = 5;
        private static Logger logger = LogManager.GetLogger("zimbra");

        public ZimbraSoap(ZimbraToken token, Configuration configuration)
        {
            _token = token;
            _configuration = configuration;
        }

        public static string GetSoapUrl(Configuration configuration, string server)
        {
            return $"{(configuration.ZimbraSoapConnectionProtocol.Equals(ConnectionProtocol.HTTP) ? "http" : "https")}://{server}:{configuration.ZimbraSOAPPort}/service/admin/soap";
        }

        /// <summary>
        /// Logs in with no token in the request and extracts the token text from the response
        /// through ProcessRequest. Returns null if the expected element is absent.
        /// </summary>
        internal string AuthenticateAdmin(string soap, string user, string passwd)
        {
            var response = SendAdminAuthRequest(soap, user, passwd);
            return ProcessRequest(response, StringLookup.yu(671879489));
        }

        /// <summary>
        /// Obtains a token for one account using the admin token. ZimbraToken stores the result as
        /// the delegate token.
        /// </summary>
        internal string AuthenticateDelegate(string soap, string account)
        {
            var response = SendDelegateAuthRequest(soap, account);
            return ProcessRequest(response, StringLookup.yu(671879506));
        }

        /// <summary>
        /// The password is passed through StringUtil.ReplaceXmlEntities before it is inserted,
        /// while the user name is inserted as given. Type NONE sends an empty key and keeps this
        /// request's text out of the trace log.
        /// </summary>
        internal string SendAdminAuthRequest(string soap, string user, string passwd)
        {
            string request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent,
                string.Format(StringLookup.yu(671879226), user, StringUtil.ReplaceXmlEntities(passwd)));

            var result = MakeRequest(_configuration, soap, request, SoapMakeRequestType.NONE);
            return result;
        }

        internal string SendGetAccount(string soapUrl, string account)
        {
            var request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, string.Format(StringLookup.yu(671880148), account));

            var result = MakeRequest(_configuration, soapUrl, request, SoapMakeRequestType.WITH_ADMIN_TOKEN);
            return result;
        }

        internal string SendGetResource(string soapUrl, string account)
        {
            var request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, string.Format(StringLookup.yu(671880050), account));

            var result = MakeRequest(_configuration, soapUrl, request, SoapMakeRequestType.WITH_ADMIN_TOKEN);
            return result;
        }

        /// <summary>
        /// Chooses one of four body strings: server and domain, server only, domain only, or
        /// neither. Null and empty count the same, so server "" with domain "d" uses the
        /// domain-only form.
        /// </summary>
        internal string SendGetAllAccounts(string soapUrl, string server, string domain)
        {
            var servername = StringLookup.yu(671879884);

            if (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(domain))
            {
                servername = string.Format(StringLookup.yu(671879861), server, domain);
            }
            else if (!string.IsNullOrEmpty(server))
            {
                servername = string.Format(StringLookup.yu(671879695), server);
            }
            else if (!string.IsNullOrEmpty(domain))
            {
                servername = string.Format(StringLookup.yu(671880611), domain);
            }

            var request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, servername);

            var result = MakeRequest(_configuration, soapUrl, request, SoapMakeRequestType.WITH_ADMIN_TOKEN);
            return result;
        }

        /// <summary>
        /// Makes the same four-way choice as SendGetAllAccounts, with its own body strings for
        /// resources.
        /// </summary>
        internal string SendGetAllResources(string soapUrl, string server, string domain)
        {

            var servername = StringLookup.yu(671880535);

            if (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(domain))
            {
                servername = string.Format(StringLookup.yu(671880471), server, domain);
            }
            else if (!string.IsNullOrEmpty(server))
            {
                servername = string.Format(StringLookup.yu(671880315), server);
            }
            else if (!string.IsNullOrEmpty(domain))
            {
                servername = string.Format(StringLookup.yu(671881209), domain);
            }

            var request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, servername);

            var result = MakeRequest(_configuration, soapUrl, request, SoapMakeRequestType.WITH_ADMIN_TOKEN);
            return result;
        }

        internal string SendGetAllDomains(string soap)
        {
            var request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, StringLookup.yu(671881087));

            return MakeRequest(_configuration, soap, request, SoapMakeRequestType.WITH_ADMIN_TOKEN);
        }

        /// <summary>
        /// This and the later mailbox requests carry the delegate token. If ZimbraToken was built
        /// without a delegate user, that token is null, and the placeholder is then simply removed
        /// from the request.
        /// </summary>
        internal string SendGetServerInfo(string soap)
        {
            var request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, StringLookup.yu(671880996));

            return MakeRequest(_configuration, soap, request, SoapMakeRequestType.WITH_DELEGATE_TOKEN);
        }

        internal string SendGetAccountInfo(string soap, string account)
        {
            var request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, string.Format(StringLookup.yu(671880983), account));

            return MakeRequest(_configuration, soap, request, SoapMakeRequestType.WITH_DELEGATE_TOKEN);
        }

        /// <summary>
        /// Folder id, token and view fill the inner format in that order. The token here is a
        /// request argument, separate from the key that MakeRequest inserts.
        /// </summary>
        internal string SendCreateAccount(string soap, int folderId, string token, string view)
        {
            string request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, string.Format(StringLookup.yu(671880866), folderId, token, view));

            return MakeRequest(_configuration, soap, request, SoapMakeRequestType.WITH_DELEGATE_TOKEN);
        }

        /// <summary>
        /// string.Format writes start and end as decimal numbers, alongside folder id, token and
        /// view.
        /// </summary>
        internal string SendSearchItems(string soap, long start, long end, int folderId, string token, string view)
        {
            string request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, string.Format(StringLookup.yu(671880705), start, end, folderId, token, view));

            return MakeRequest(_configuration, soap, request, SoapMakeRequestType.WITH_DELEGATE_TOKEN);
        }

        internal string SendGetMailbox(string soap, string account)
        {
            string request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, string.Format(StringLookup.yu(671885652), account));

            return MakeRequest(_configuration, soap, request, SoapMakeRequestType.WITH_DELEGATE_TOKEN);
        }

        internal string SendGetMailboxSize(string soap, string account)
        {
            string request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, string.Format(StringLookup.yu(671885565), account));

            return MakeRequest(_configuration, soap, request, SoapMakeRequestType.WITH_DELEGATE_TOKEN);
        }

        internal string SendGetFolders(string soap, string token)
        {
            string request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, string.Format(StringLookup.yu(671885460), token));

            return MakeRequest(_configuration, soap, request, SoapMakeRequestType.WITH_DELEGATE_TOKEN);
        }

        internal string SendGetTags(string soap, string account)
        {
            string request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, string.Format(StringLookup.yu(671885347), account));

            return MakeRequest(_configuration, soap, request, SoapMakeRequestType.WITH_DELEGATE_TOKEN);
        }

        /// <summary>
        /// Uses the admin token because this call is what produces the delegate token, so it cannot
        /// depend on one.
        /// </summary>
        internal string SendDelegateAuthRequest(string soap, string account)
        {
            string request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, string.Format(StringLookup.yu(671886215), account));

            var result = MakeRequest(_configuration, soap, request, SoapMakeRequestType.WITH_ADMIN_TOKEN);
            return result;
        }

        /// <summary>
        /// Attributes come before the account id in the inner format, and the attribute text is
        /// inserted as given.
        /// </summary>
        internal string SendModifyAccount(string soap, string accountId, string attributes)
        {
            string request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, string.Format(StringLookup.yu(671886137), attributes, accountId));

            return MakeRequest(_configuration, soap, request, SoapMakeRequestType.WITH_DELEGATE_TOKEN);
        }

        internal string SendGetAdminInfo(string soap)
        {
            string request = string.Format(StringLookup.yu(671879479),
                WebRequestHelper.UserAgent, StringLookup.yu(671886079));

            return MakeRequest(_configuration, soap, request, SoapMakeRequestType.WITH_DELEGATE_TOKEN);
        }

        /// <summary>
        /// Returns the text of the named child under the first matching response element, or null
        /// when none exists. Text that is not valid XML makes XDocument.Parse throw.
        /// </summary>
        private string ProcessRequest(string soap, string responseElement)
        {
            var xel = XDocument.Parse(soap);
            XNamespace ns = StringLookup.yu(671879587);
            string result = xel.Descendants(ns + responseElement)
                .Select(e => (string)e.Element(ns + StringLookup.yu(671879561)))
                .FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Entry point for every send. It starts the retry count at zero.
        /// </summary>
        private string MakeRequest(Configuration configuration, string soap, string request, SoapMakeRequestType type)
        {

            return MakeRequest(configuration, soap, request, type, 0);
        }

        private string MakeRequest(Configuration configuration, string soap, string request, SoapMakeRequestType type, int retryCount)
        {
            string response = null;

            string key = null;

            // Reads the key again on every attempt, so a retry made after a refresh uses the new
            // token.
            switch (type)
            {
                case SoapMakeRequestType.WITH_ADMIN_TOKEN:
                    key = this._token.GetAdminToken();
                    break;
                case SoapMakeRequestType.WITH_DELEGATE_TOKEN:
                    key = this._token.GetDelegateToken();
                    break;
                case SoapMakeRequestType.NONE:
                    key = this._token.GetEmptyToken();
                    break;
            }


            // Replaces every <custom_key/> in the text, and an empty or null key removes it. The
            // original request is kept unchanged so that retries can substitute again.
            var soapRequest = request.Replace("<custom_key/>", key);

            // For NONE, the admin login, the trace logs leave out the request and response text,
            // so the password is not written to the log.
            logger.Trace(StringLookup.yu(671886008), _token.GetDelegateUser(), soap, Environment.NewLine, type == SoapMakeRequestType.NONE ? string.Empty : request);
            try
            {
                response = new WebRequestHelper(configuration).MakePostRequestXml(soap, soapRequest, true, int.MaxValue);

                response = StringUtil.RemoveInvalidXmlChars(response);
                logger.Trace("Response (ZimbraToken:{0}):{1}{2}", _token.GetDelegateUser(), Environment.NewLine, type == SoapMakeRequestType.NONE ? string.Empty : response);

            }
            catch (WebException we)
            {
                // Only a WebException is caught; any other exception propagates at once. While
                // retries remain, every failure is retried, whether or not the server sent a
                // response.
                if (retryCount < MAX_RETRY)
                {

                    if (we.Response != null)
                    {
                        // A 503 response makes the thread wait for ZimbraUnavailableWait before
                        // retrying. Joining the current thread with a timeout blocks for that
                        // long, like a sleep.
                        if (((HttpWebResponse)we.Response).StatusCode.Equals(HttpStatusCode.ServiceUnavailable))
                        {
                            Thread.CurrentThread.Join(configuration.ZimbraUnavailableWait);
                        }
                                    
                        // Reads the error body so its error code can be checked.
                        SoapException sx = _processWebExceptions(we);

                        // On service.AUTH_EXPIRED, the token matching the request type is
                        // refreshed before the retry; for NONE nothing is refreshed. The retry
                        // still counts toward MAX_RETRY.
                        if (sx.ErrorCode != null && sx.ErrorCode.Equals("service.AUTH_EXPIRED"))

                        {
                            switch (type)
                            {
                                case SoapMakeRequestType.WITH_ADMIN_TOKEN:
                                    _token.RefreshAdminToken();
                                    break;
                                case SoapMakeRequestType.WITH_DELEGATE_TOKEN:
                                    _token.RefreshDelegateToken();
                                    break;
                            }
                            return MakeRequest(configuration, soap, request, type, retryCount + 1);
                        }
                    }

                    // Other errors, and failures without a response, are retried unchanged.
                    return MakeRequest(configuration, soap, request, type, retryCount + 1);
                }
                else
                {
                    // With no retries left, the WebException is turned into a SoapException that
                    // carries the response body, if there is one.
                    throw _processWebExceptions(we);
                }
            }
            return response;
        }

        /// <summary>
        /// Reads the error response body as UTF-8 and pairs it with the exception message. If
        /// reading fails, for example when Response is null, the body is left empty.
        /// </summary>
        private SoapException _processWebExceptions(WebException e)
        {
            try
            {
                var errorText = new StreamReader(e.Response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
                logger.Trace("Webexception (ZimbraToken:{0}):{1}{2}", _token.GetDelegateUser(), Environment.NewLine, errorText);

                return new SoapException(e.Message, errorText);
            }
            catch (Exception)
            {
                return new SoapException(e.Message, string.Empty);
            }
        }
    }
}
