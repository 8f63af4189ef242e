/*
 * Sends each request through the inner handler under a retry policy, running every registered
 * interceptor before each attempt and throwing a TorletraHttpRequestException for error statuses
 * so that the policy sees them as failures. The attempt counter and the latest response live in
 * locals captured by the retried lambda, so the value returned is the response from the last
 * completed attempt.
 */
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Torletra.MailMigration.Exceptions;
using log4net;

namespace Torletra.MailMigration
{

    /// <summary>
    /// Delegating handler that runs each request under RetryPolicy, calling every registered
    /// interceptor before each attempt and turning any status of 400 or above into a
    /// TorletraHttpRequestException.
    /// </summary>
    public class RetryDelegatingHandler : DelegatingHandler
    {
        public RetryPolicy RetryPolicy { get; set; }
        /// <summary>
        /// Interceptors run in list order before every attempt, retries included, against the same
        /// request object.
        /// </summary>
        public readonly List<IHttpExecuteInterceptor> ExecuteInterceptors = new List<IHttpExecuteInterceptor>();

        readonly ILog _log;

        public RetryDelegatingHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
            _log = log4net.LogManager.GetLogger(typeof(RetryDelegatingHandler));
            RetryPolicy = CustomRetryPolicyFactory.MakeHttpRetryPolicy();
        }
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage responseMessage = null;
            int currentRetryCount = 0;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            await RetryPolicy.ExecuteAsync(async () =>
            { 
                // Incremented once per attempt, so the first attempt logs #1; the same count goes
                // into the exception's CurrentRetryCount.
                _log.DebugFormat("HttpRequestStart #{0} to {1}", ++currentRetryCount, request.RequestUri);
                foreach (var interceptor in ExecuteInterceptors)
                {
                    await interceptor.Intercept(request);
                }
                responseMessage = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                // A null response passes through unchanged; any status of 400 or above, such as
                // 404 or 503, throws.
                if (responseMessage != null && responseMessage.StatusCode >= HttpStatusCode.BadRequest)
                {
                    string contentString = String.Empty;
                    if (responseMessage.Content != null)
                    {
                        try
                        {
                            // A type like "application/json" or "text/plain" has its body read,
                            // while "image/png" leaves it empty; a missing content type or a
                            // failed read is swallowed by the empty catch, also leaving it empty.
                            if (responseMessage.Content.Headers.ContentType.MediaType.IndexOf("text", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                responseMessage.Content.Headers.ContentType.MediaType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                contentString = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                            }
                        } catch { }
                    }
                    throw new TorletraHttpRequestException(string.Format("HttpResponse is not successful. Status code {0}", (int)responseMessage.StatusCode))
                    {
                        StatusCode = responseMessage.StatusCode,
                        CurrentRetryCount = currentRetryCount,
                        ResponseContentString = contentString,
                        ReasonPhrase = responseMessage.ReasonPhrase
                    };
                }
                return responseMessage;
            }, cancellationToken).ConfigureAwait(false);
            // Only reached when an attempt succeeds; if the policy gives up, the last exception
            // propagates instead.
            return responseMessage;
        }
    }
}
