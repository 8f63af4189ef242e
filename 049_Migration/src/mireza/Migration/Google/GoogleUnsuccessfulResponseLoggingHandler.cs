/*
 * Writes a trace entry for each failed Google API request, giving the response status, the request
 * URI and the request body. Nothing is read or logged unless trace logging is enabled. Any error
 * raised while logging is caught and traced, so the handler never changes how the request ends.
 */
using Google.Apis.Http;
using NLog;
using System;
using System.Net;
using System.Threading.Tasks;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Logs the http request and response status of unsuccessful requests being made
    /// </summary>
    /// <seealso cref="IHttpUnsuccessfulResponseHandler" />
    public class GoogleUnsuccessfulResponseLoggingHandler : IHttpUnsuccessfulResponseHandler
    {
        private readonly ILogger logger;

        public GoogleUnsuccessfulResponseLoggingHandler(ILogger logger)
        {
            this.logger = logger;
        }

        public async Task<bool> HandleResponseAsync(HandleUnsuccessfulResponseArgs args)
        {
            if (logger.IsTraceEnabled)
            {
                try
                {
                    // BadRequest is used when args or its response is null and no real status code
                    // can be read.
                    var statusCode = HttpStatusCode.BadRequest;

                    if (args != null && args.Response != null)
                        statusCode = args.Response.StatusCode;

                    if (args != null && args.Request != null)
                    {
                        string requestBody = null;
                        if (args.Request.Content != null)
                            requestBody = await args.Request.Content.ReadAsStringAsync();

                        logger.Trace("Http-Request returned with status code {0} to {1} - Request-->Body:\r\n{2}", statusCode, args.Request.RequestUri, requestBody ?? "EMPTY");
                    }
                }
                catch (Exception ex)
                {
                    logger.Trace(ex, "Couldn't log Http-request-response-result.");
                }
            }
            // Returning false tells the client library that this handler did not deal with the
            // response, so logging never causes a retry.
            return false;
        }
    }
}
