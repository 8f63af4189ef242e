/*
 * Sends HTTP requests to the server with Basic authentication and returns the response body as
 * text, running each call through a retry executer. Execute builds a factory that creates a fresh
 * HttpWebRequest with headers, query string and optional body, and ExecuteRequest invokes it
 * inside the retry executer, reads the body for accepted status codes and turns every other status
 * into an exception. GetWebExceptionResult always throws: listed status codes raise
 * OracleCommunicationExporterException directly and all others wrap it in NonRetryableException.
 * The configuration, header and retry executer are fixed at construction and shared by all calls.
 */
namespace mireza.Migration.Oracle.Communications
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    using mireza.Common;
    using mireza.Migration.Core;

    using NLog;

    public class OracleCommunicationsWebRequestHelper : IOracleCommunicationsWebRequestHelper
    {
        private static Logger _logger = LogManager.GetLogger("MireZa.OracleCommunicationsWebRequestHelper");

        private readonly Configuration _configuration;

        private readonly string _authenticationHeader;

        private readonly IRetryExecuter _retryExecuter;

        public OracleCommunicationsWebRequestHelper(Configuration configuration, string username, string password)
        {
            this._configuration = configuration;
            // The header is computed once from username:password as ASCII bytes in Base64; for
            // user a and password b it is Basic YTpi. Characters outside ASCII become question
            // marks.
            this._authenticationHeader = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));
            this._retryExecuter = new RetryExecuterBase();
        }

        public string Execute(string actionInfo, string url, string method, string contentType = null, string payLoad = null)
        {
            return this.Execute(actionInfo, url, null, method, contentType, payLoad);
        }

        public string Execute(string actionInfo, string url, Dictionary<string, string> queryStringParams, string method, string contentType = null, string payLoad = null)
        {
            // A request can be sent only once, so each attempt of the retry executer builds its own.
            return this.ExecuteRequest(() =>
            {
                var webRequest = WebRequest.Create(url + GetGetRequestString(queryStringParams)) as HttpWebRequest;

                // WebRequest.Create returns a non-HTTP request for other URI schemes, the as cast
                // then yields null, and the whole call returns null.
                if (webRequest == null)
                {
                    return null;
                }

                if (!this._configuration.ValidateSSLCertificates)
                {
                    // With validation turned off in the configuration, every server certificate is
                    // accepted for this request.
                    webRequest.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
                }

                webRequest.Headers.Add("Authorization", this._authenticationHeader);
                webRequest.UserAgent = VersionHelper.GetUserAgent();
                webRequest.PreAuthenticate = true;
                webRequest.Method = method;
                webRequest.KeepAlive = true;

                if (!string.IsNullOrEmpty(contentType))
                {
                    webRequest.ContentType = contentType;
                }

                // Any non-null payload, even an empty one, goes through AddPayLoad, which sets
                // ContentLength.
                if (payLoad != null)
                {
                    this.AddPayLoad(payLoad, webRequest);
                }

                if (_logger.IsTraceEnabled)
                {
                    // The payload is traced but the Authorization header is not.
                    _logger.Trace($"{webRequest.Method} {webRequest.RequestUri} : {payLoad}");
                }

                return webRequest;
            }, actionInfo);
        }

        private void AddPayLoad(string payLoad, WebRequest webRequest)
        {
            if (payLoad != null)
            {
                byte[] postDataBytes = Encoding.UTF8.GetBytes(payLoad);

                // ContentLength is the UTF-8 byte count, not the character count: é is one
                // character but two bytes.
                webRequest.ContentLength = postDataBytes.Length;

                // An empty payload leaves ContentLength at 0 and opens no request stream.
                if (payLoad.Length <= 0)
                {
                    return;
                }

                using (var requestStream = new BinaryWriter(webRequest.GetRequestStream()))
                {
                    requestStream.Write(postDataBytes);
                    requestStream.Flush();
                }
            }
        }

        private string GetGetRequestString(Dictionary<string, string> queryStringParams)
        {
            // Keys and values are URL-encoded and joined in dictionary order; for a = "x y" and b
            // = "1" the result is ?a=x+y&b=1, and null or empty parameters give an empty string.
            return queryStringParams == null || queryStringParams.Count == 0
                ? string.Empty
                : "?" + string.Join("&", queryStringParams.Select(q => WebUtility.UrlEncode(q.Key) + "=" + WebUtility.UrlEncode(q.Value)));
        }

        private string ExecuteRequest(Func<WebRequest> createRequest, string actionInfo)
        {
            return this._retryExecuter.Execute(
                () =>
                    {
                        WebRequest myWebRequest = createRequest();

                        // A null request from the factory ends the attempt with a null result.
                        if (myWebRequest == null)
                        {
                            return null;
                        }

                        try
                        {
                            string result;
                            using (var response = myWebRequest.GetResponse() as HttpWebResponse)
                            {
                                // 200, 201, 202 and 207 Multi-Status count as success; any other
                                // status reaching here is turned into an exception.
                                if (!new[] { HttpStatusCode.OK, HttpStatusCode.Created, HttpStatusCode.Accepted, (HttpStatusCode)207 }.Contains(
                                        response.StatusCode))
                                {
                                    return this.GetWebExceptionResult(myWebRequest, response.StatusCode, null);
                                }

                                // A missing response stream raises InvalidOperationException
                                // instead of yielding empty text.
                                using (var streamReader = new StreamReader(response.GetResponseStream() ?? throw new InvalidOperationException()))
                                {
                                    result = streamReader.ReadToEnd();
                                }
                            }

                            if (_logger.IsTraceEnabled)
                            {
                                _logger.Trace($"{myWebRequest.Method} {myWebRequest.RequestUri} : {result}");
                            }

                            return result;
                        }
                        catch (WebException webException)
                        {
                            // GetResponse throws WebException for error statuses; when the
                            // exception carries an HTTP response, its status is mapped like any
                            // other failure.
                            var response = webException.Response as HttpWebResponse;

                            if (response == null)
                            {
                                // Without a response, as with a connection failure, the original
                                // WebException goes to the retry executer unchanged.
                                throw;
                            }

                            return this.GetWebExceptionResult(myWebRequest, response.StatusCode, webException);
                        }
                    },
                actionInfo);
        }

        private string GetWebExceptionResult(WebRequest webRequest, HttpStatusCode httpStatusCode, WebException webException)
        {
            _logger.Trace($"Web request failed: {webRequest.RequestUri.AbsoluteUri}, HTTP Status Code: {httpStatusCode}, {webException?.Message}");

            // 401, 403, 500 and 408 are thrown as the plain exporter exception; every other status
            // is wrapped in NonRetryableException. The method never returns, and its string type
            // only lets callers use it in a return statement.
            var retryableErrorCodes = new[] { HttpStatusCode.Unauthorized, HttpStatusCode.Forbidden, HttpStatusCode.InternalServerError, HttpStatusCode.RequestTimeout };

            var exception = new OracleCommunicationExporterException($"Failed to execute web request. Status code: {httpStatusCode}", webException);

            if (retryableErrorCodes.Contains(httpStatusCode))
            {
                throw exception;
            }

            throw new NonRetryableException(exception);
        }
    }
}
