/*
 * HTTP pipeline handler for Microsoft Graph calls that passes each request on to the inner
 * handler. Only when the response status is unsuccessful and the configuration asks for full
 * tracing of Graph requests does it log the request, with the bearer token masked, together with
 * its body. Each call gets a fresh GUID so that the lines belonging to one request can be matched.
 * Exceptions from the inner handler are logged and rethrown.
 */
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using static mireza.Common.StringExtensions;

namespace mireza.Migration.SharePoint.O365Group.Service
{
    public class LoggingHandler : DelegatingHandler
    {
        #region Private & Public Members

        private static readonly Logger log = LogManager.GetLogger("LoggingHandler");

        private readonly Configuration _configuration;

        #endregion Private & Public Members

        #region Constructors

        public LoggingHandler(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            _configuration = configuration;
        }

        #endregion Constructors

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage httpRequest, CancellationToken cancellationToken)
        {
            HttpResponseMessage httpResponseMessage = null;
            // Generated before sending so that the same id appears in the trace line and in any
            // error line for this call.
            var id = Guid.NewGuid().ToString();

            try
            {
                var responseBody = string.Empty;

                httpResponseMessage = await base.SendAsync(httpRequest, cancellationToken);

                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    // Both the Full trace level and the Graph request flag are required; otherwise
                    // a failed response passes through without being logged.
                    if (_configuration.TraceLevel == DebugLevel.Full && _configuration.TraceMicrosoftGraphWebRequests)
                    {
                        if (httpRequest.Content != null)
                        {
                            // Only the request content is read here, decoded with the platform
                            // default encoding; a request without content logs an empty body.
                            var byteArray = await httpRequest.Content.ReadAsByteArrayAsync();
                            responseBody = System.Text.Encoding.Default.GetString(byteArray);
                        }

                        var requestBody = ReformatSensitiveInfo(httpRequest.ToString());

                        log.Trace("ID: {0} - Status Code: {1}\n\nRequest:\n{2}\n\nResponse:\n{3}", id, httpResponseMessage, requestBody, responseBody);
                    }
                }

                return httpResponseMessage;
            }
            catch (Exception ex)
            {
                log.Error(ex, "ID: {0} - {1}. Error: {2}", id, "Error while sending http request to Microsoft Graph", ex.Message);
                if (httpResponseMessage?.Content != null)
                {
                    // A response exists here only if the exception was raised after the inner
                    // handler had returned.
                    await httpResponseMessage.Content.ReadAsByteArrayAsync();
                }
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }

        private static string ReformatSensitiveInfo(string headers)
        {
            try
            {
                var headersByLine = headers.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                for (var count = 0; count < headersByLine.Length; count++)
                {
                    var header = headersByLine[count];

                    if (header.Contains("Authorization"))
                    {
                        // For example, "Authorization: Bearer abc" splits into "Authorization:",
                        // "Bearer" and "abc", and token [2], "abc", is replaced by 100 asterisks.
                        // A line with fewer than three tokens throws and is handled below.
                        var authToken = header.Trim(new char[] { ' ' }).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[2];
                        headersByLine[count] = headersByLine[count].Replace(authToken, new string('*', 100));
                    }
                }
                return String.Join("\n", headersByLine);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error: {0}. Message: {1}", "Error while reformatting header for logging", ex.Message);
                // On any failure the request text is dropped entirely rather than being logged
                // unmasked.
                return string.Empty;
            }
        }
    }
}
