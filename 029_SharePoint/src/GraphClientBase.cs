/*
 * Builds two Graph SDK clients over an HttpClient assembled from the SDK's default middleware
 * handlers, one authenticated by an application token provider and one by a delegated token
 * provider, and exposes them to derived classes. The constructor assigns the configuration field
 * before building the clients, because handler setup reads its configuration and proxy settings.
 * CreateRetryOption produces a per-call retry option whose callback consults ShouldRetryStatus and
 * computes a delay with GetTimeout. When modern authentication is off, construction returns early
 * and leaves both clients and the configuration field null.
 */
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using Microsoft.Graph;
using Microsoft.Kiota.Http.HttpClientLibrary;
using Microsoft.Kiota.Http.HttpClientLibrary.Middleware.Options;
using mireza.Common;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.O365Group.Service;
using Microsoft.Kiota.Abstractions;
using System.Diagnostics.CodeAnalysis;

internal abstract class GraphClientBase
{
    protected IConfigurationResolver configurationResolver;

    protected GraphClientBase(IConfigurationResolver configurationResolver)
    {
        ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));

        if (!configurationResolver.IsModernAuthentication)
        {
            return;
        }

        this.configurationResolver = configurationResolver;
        _applicationGraphClient = CreateGraphClient(new ApplicationTokenProvider(configurationResolver), StringTable.GetString(-1728278522), StringTable.GetString(-1728278477));
        _delegatedGraphClient = CreateGraphClient(new DelegatedTokenProvider(configurationResolver), StringTable.GetString(-1728278522), StringTable.GetString(-1728278477));
    }

    private static readonly Logger s_logger = LogManager.GetLogger("mireza.Migration.SharePoint.MigrationApi.Service.Service");

    private readonly GraphServiceClient _applicationGraphClient;
    private readonly GraphServiceClient _delegatedGraphClient;
    /// <summary>
    /// Shared by derived classes for System.Text.Json work: camelCase property names, null
    /// properties omitted on write, and enums written as camelCase strings.
    /// </summary>
    protected JsonSerializerOptions jsonOptions = new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
    };

    protected GraphServiceClient GetApplicationClient()
    {
        return _applicationGraphClient;
    }

    /// <summary>The application (app-only) client.</summary>
    protected GraphServiceClient Client => GetApplicationClient();

    protected GraphServiceClient GetDelegatedClient()
    {
        return _delegatedGraphClient;
    }

    /// <summary>
    /// Decides per status code in three tiers: retryOn is checked first, then doNotRetryOn, then a
    /// built-in set, and a null list is skipped. For example, 429 listed in both lists is retried,
    /// 429 only in doNotRetryOn is not, and 404 with no lists is not.
    /// </summary>
    public static bool ShouldRetryStatus(System.Net.HttpStatusCode statusCode,
        List<System.Net.HttpStatusCode> doNotRetryOn, List<System.Net.HttpStatusCode> retryOn)
    {
        if (retryOn != null)
        {
            if (retryOn.Contains(statusCode))
            {
                return true;
            }
        }

        if (doNotRetryOn != null)
        {
            if (doNotRetryOn.Contains(statusCode))
            {
                return false;
            }
        }

        switch (statusCode)
        {
            case HttpStatusCode.Forbidden:
            case (HttpStatusCode)429:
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

    public GraphServiceClient CreateGraphClient(IAccessTokenProvider accessTokenProvider, string baseUrl, string graphEndpoint)
    {
        return new GraphServiceClient(GetHttpClient(baseUrl, graphEndpoint), new BaseBearerTokenAuthenticationProvider(accessTokenProvider));
    }

    /// <summary>
    /// Order matters: the logging handler is appended only when trace logging is on, then the
    /// default UserAgentHandler is replaced in place so its position in the pipeline is kept.
    /// </summary>
    private HttpClient GetHttpClient(string baseUrl, string graphEndpoint)
    {
        var handlers = GraphClientFactory.CreateDefaultHandlers();

        if (s_logger.IsTraceEnabled)
        {
            handlers.Add(new mireza.Migration.SharePoint.O365Group.Service.LoggingHandler(configurationResolver.Configuration));
        }

        var h = handlers.FirstOrDefault(handler => handler is Microsoft.Kiota.Http.HttpClientLibrary.Middleware.UserAgentHandler);
        var i = handlers.IndexOf(h);

        // IndexOf returns -1 when FirstOrDefault found no UserAgentHandler, so nothing is replaced
        // in that case.
        if (i != -1)
        {
            handlers[i] = new Microsoft.Kiota.Http.HttpClientLibrary.Middleware.UserAgentHandler(new Microsoft.Kiota.Http.HttpClientLibrary.Middleware.Options.UserAgentHandlerOption
            {
                Enabled = false,
                ProductName = VersionHelper.GetZenroVoVersionName(),
                ProductVersion = VersionHelper.GetAppVersionString()
            });
        }

        // The proxy is set first because Create is handed WebRequest.DefaultWebProxy.
        WebRequestHelper.SetDefaultWebProxy(configurationResolver.Configuration);

        var httpClient = GraphClientFactory.Create(handlers, baseUrl, graphEndpoint, WebRequest.DefaultWebProxy);            
        // 30 * 60 * 1000 = 1,800,000 ms, thirty minutes, well above the 100-second HttpClient
        // default, so long-running Graph calls are not cut off early.
        httpClient.Timeout = TimeSpan.FromMilliseconds(30 * 60 * 1000); //https://developer.microsoft.com/en-us/graph/known-issues?search=120110#service-outages-and-performance-issues
        httpClient.DefaultRequestHeaders.Add("User-Agent", VersionHelper.GetUserAgent());
        return httpClient;
    }

    /// <summary>
    /// The retry limit comes from the configured RetryCount. The callback returns false when the
    /// status is not retryable or initialTimeoutSeconds is zero or negative, and otherwise returns
    /// true. The delay it computes is used only in log messages; the callback returns a bool and
    /// does not set the wait itself.
    /// </summary>
    protected RetryHandlerOption CreateRetryOption(string logSummary, int initialTimeoutSeconds, List<System.Net.HttpStatusCode> doNotRetry, List<System.Net.HttpStatusCode> retryOnStatus)
    {
        ThrowIf.Argument.IsEmpty(logSummary, StringTable.GetString(-1728278078));

        return new RetryHandlerOption
        {
            MaxRetry = this.configurationResolver.RetryCount,
            ShouldRetry = (int delay, int execution, HttpResponseMessage hrm) =>
            {
                if (!ShouldRetryStatus(hrm.StatusCode, doNotRetry, retryOnStatus))
                    return false;

                s_logger.Trace("{logsummary} executed {code} and will be retried for {delaysecs} seconds.", logSummary, hrm.StatusCode, initialTimeoutSeconds);

                if (initialTimeoutSeconds <= 0)
                    return false;

                var delaySeconds = GetTimeout(hrm, execution, delay);

                if (execution == 0)
                {
                    s_logger.Trace("{logsummary} execution on first attempt and will be retried in {delaysecs} seconds.", logSummary, delaySeconds);
                }
                else if (execution == initialTimeoutSeconds)
                {
                    // Retrying stops when the execution count equals initialTimeoutSeconds.
                    s_logger.Trace("{logsummary} execution on last retry {maxretries} and will be not be retried.", logSummary, execution);
                    return false;
                }
                else
                {
                    s_logger.Trace("{logsummary} execution on retry number {retryCount} and will be retried in {delaysecs} seconds.",
                            logSummary, execution, delaySeconds);
                }
                return true;
            }
        };
    }

    /// <summary>
    /// Uses the Retry-After header in seconds when it parses as an integer, and otherwise falls
    /// back to the third argument. Without the header, it backs off exponentially: execution 2 with
    /// argument 3 gives 2^2 * 3 = 12, while execution 7 gives 384, which is capped to 180. A
    /// non-integer Retry-After, such as an HTTP date, also falls back to the argument.
    /// </summary>
    private static double GetTimeout(HttpResponseMessage hrm, int execution, int initialTimeoutSeconds)
    {
        double timeToDelay;
        HttpResponseHeaders headers = hrm.Headers;

        if (headers.TryGetValues("Retry-After", out IEnumerable<string> delayValues))
        {
            if (int.TryParse(delayValues.First(), out int delay))
            {
                timeToDelay = delay;
            }
            else
            {
                timeToDelay = initialTimeoutSeconds;
            }
        }
        else
        {
            timeToDelay = Math.Pow(2, execution) * initialTimeoutSeconds;
        }

        timeToDelay = Math.Min(timeToDelay, 180); //cap out at 3 minutes
        return timeToDelay;
    }
}
