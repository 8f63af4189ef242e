/*
 * Wraps Google API requests in a retry executor, adds trace logging and per-endpoint call
 * counters, and turns Google token and HTTP failures into a rethrow, a NonRetryableException or a
 * default result. A public ExecuteWithRetry first maps each legacy parameter alias onto its
 * canonical argument, builds a RetryExecuterBase and hands each attempt to the private
 * executeWithRetry. That private method logs the call, bumps the shared ApiStats counter, runs the
 * request and sorts any exception. The PermissionList overload loops the generic method over pages
 * until no page token remains.
 */
using mireza.Common.Exceptions;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Google.Policies;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Requests;
using Google.GData.Client;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using mireza.Migration.Core.Exceptions;
using mireza.Common;

using LogManager = NLog.LogManager;

namespace mireza.Migration.Google
{
  public static class GoogleExtensions
  {
    /// <summary>
    /// Shared by every request that goes through these extensions, so the log lines of all services
    /// share one logger name.
    /// </summary>
    static private readonly Logger logger = LogManager.GetLogger("GoogleExtensions");

    /// <summary>
    /// Process-wide call counters keyed by the "Export-Get:"/"Import-Create:" label built in
    /// ExecuteWithRetry. The dictionary is concurrent because requests may run in parallel.
    /// </summary>
    static private ConcurrentDictionary<string, long> _apiStats = new ConcurrentDictionary<string, long>();

    public static ConcurrentDictionary<string, long> ApiStats
    {
      get => _apiStats;
      // The setter swaps the whole dictionary, so counts already collected in the old one stay
      // with it.
      set => _apiStats = value;
    }

    /// <typeparam name="T">The request type</typeparam>
    /// <param name="req">The request</param>
    /// <param name="callerMemberName">Calling Method</param>
    /// <returns>The result</returns>
    public static T ExecuteWithRetry<T>(this ClientServiceRequest<T> req,
      Core.Configuration config,
      List<HttpStatusCode> statusCodes = null,
      ReturnBehaviour behaviour = ReturnBehaviour.Default,
      string fileId = null,
      int maxRetry = -1,
      bool? isExport = null,
      ScopeMessageType scope = ScopeMessageType.Unknown,
      List<HttpStatusCode> retryableStatusCodes = null,
      string message = null, string logger = null, string logKey = null, string traceCategory = null,
      string callerMethod = null, string caller = null, string processName = null, string progressMsg = null,
      string retryReason = null, int? maxRetries = null, ScopeMessageType? scopeMessageType = null,
      List<HttpStatusCode> preventRetryDueToExceptionList = null,
      string actionDescription = null, ReturnBehaviour? defaultBehaviourInCaseOfExpectedException = null,
      List<HttpStatusCode> expectedExceptions = null, List<HttpStatusCode> scopeErrors = null,
      List<HttpStatusCode> transientErrors = null, List<HttpStatusCode> retryBehaviours = null,
      [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "")
    {
      // The call forms of the callers: labels for the log line, and older names of the parameters.
      var configuration = config;
      // The first non-null list in each chain wins. If only preventRetryDueToExceptionList is
      // given, it becomes statusCodes and the later aliases are ignored.
      statusCodes = statusCodes ?? preventRetryDueToExceptionList ?? expectedExceptions ?? scopeErrors;
      retryableStatusCodes = retryableStatusCodes ?? transientErrors ?? retryBehaviours;
      behaviour = defaultBehaviourInCaseOfExpectedException ?? behaviour;
      fileId = fileId ?? logKey ?? retryReason;
      maxRetry = maxRetries ?? maxRetry;
      scope = scopeMessageType ?? scope;
      // An explicit label beats the compiler-supplied name. The PermissionList overload relies on
      // this: its positional callerMemberName lands in message, so its own caller's name is used
      // rather than "ExecuteWithRetry".
      callerMemberName = callerMethod ?? caller ?? processName ?? traceCategory ?? logger ?? message ?? progressMsg ?? actionDescription ?? callerMemberName;

      if (maxRetry == -1)
      {
        // -1 is the "not set" marker, so the configured GMailRetryCount applies unless a caller
        // passes a count.
        maxRetry = configuration.GMailRetryCount;
      }


      var retryManager = new Common.RetryExecuterBase(new RetryExecuterManualConfiguration(maxRetry, 500, configuration.GoogleMaxRetryAfterSleepTime));

      // A null isExport counts as an import, so for example a Drive export that omits it is
      // tallied under "Import-Create:".
      var restMethodName = (isExport == true ? "Export-Get:" : "Import-Create:") + req.RestPath;

      string methodName = $"{callerMemberName}--{req.Service?.Name}-{req.MethodName}";

      if (GoogleExtensions.logger.IsTraceEnabled)
      {
        // These handlers are attached to the request itself before the retry loop starts, so they
        // see the raw HTTP exceptions and unsuccessful responses of every attempt.
        req.AddExceptionHandler(new GoogleHttpExceptionLoggingHandler(GoogleExtensions.logger));
        req.AddUnsuccessfulResponseHandler(new GoogleUnsuccessfulResponseLoggingHandler(GoogleExtensions.logger));
      }

      var result = retryManager.Execute(() => executeWithRetry(req, configuration, callerMemberName, restMethodName, statusCodes, behaviour, fileId, isExport, scope, retryableStatusCodes), methodName);

      return result;
    }

    /// <param name="req">The request</param>
    /// <param name="callerMemberName">Calling Method</param>
    /// <returns>The result</returns>
    public static PermissionList ExecuteWithRetry(this PermissionsResource.ListRequest req,
      Core.Configuration configuration,
      List<HttpStatusCode> statusCodes = null,
      ReturnBehaviour behaviour = ReturnBehaviour.Default,
      string fileId = null,
      int maxRetry = -1,
      bool? isExport = null,
      ScopeMessageType scope = ScopeMessageType.Unknown,
      List<HttpStatusCode> retryableStatusCodes = null,
      [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "")
    {
      var total = new PermissionList { Items = new List<Permission>() };

      do
      {
        // PageToken is set on the same request object before each pass, so each call fetches the
        // next page.
        var current = req.ExecuteWithRetry<PermissionList>(configuration, statusCodes, behaviour, fileId, maxRetry, isExport, scope, retryableStatusCodes, callerMemberName);

        if (current != null)
        {
          req.PageToken = current.NextPageToken;
          if (current.Items != null && current.Items.Any())
          {
            // ETag, Kind and SelfLink are taken from the last page that had items. If every page
            // is empty, the result has an empty Items list and no metadata.
            total.Items.AddAll(current.Items);

            total.ETag = current.ETag;
            total.Kind = current.Kind;
            total.SelfLink = current.SelfLink;
          }
        }
        else
        {
          // A null page, which the error handling returns for non-retryable errors, ends the
          // paging and keeps whatever pages were already gathered.
          req.PageToken = null;
        }

      } while (!string.IsNullOrEmpty(req.PageToken));

      return total;
    }

    /// <summary>
    /// Executes a request
    /// </summary>
    /// <typeparam name="T">The base request type</typeparam>
    /// <param name="req">The request to execute</param>
    /// <returns>The result</returns>
    private static T executeWithRetry<T>(ClientServiceRequest<T> req,
      Core.Configuration configuration,
      string callerMemberName,
      string label,
      List<HttpStatusCode> statusCodes,
      ReturnBehaviour behaviour,
      string fileId,
      bool? isExport,
      ScopeMessageType scope,
      List<HttpStatusCode> retryableStatusCodes)
    {
      try
      {
        var restPath = req.RestPath;

        if (logger.IsTraceEnabled)
        {
          if (fileId != null)
          {
            // The substitution only changes the logged path, not the request that is sent.
            restPath = restPath.Replace("{userId}", fileId);
          }

          var authenticator = req.Service.HttpClientInitializer as IDriveAuthInterceptor;
          if (authenticator != null)
          {
            logger.Trace("{0} | User: {1} | Service: {2} | Method: {3} {4} | ETag: {5}",
              callerMemberName,
              authenticator.GetAccountName(),
              req.Service.Name,
              restPath,
              req.MethodName,
              req.ETagAction);
          }
          else
          {
            logger.Trace("{0} | Service: {1} | Method: {2} {3} | ETag: {4}",
              callerMemberName,
              req.Service.Name,
              restPath,
              req.MethodName,
              req.ETagAction);
          }
        }

        if (!string.IsNullOrEmpty(label))
        {
          // The counter goes up once per attempt, before Execute, so retried and failed calls are
          // counted too.
          ApiStats.IncrementApiLogCount(label);
        }

        var result = req.Execute();

        if (logger.IsTraceEnabled && configuration.TraceGoogleWebRequests)
        {
          var jsonResult = result == null ? "No Response" : JsonConvert.SerializeObject(result, Formatting.None);

          logger.Trace("Request Result | {0}", jsonResult);
        }

        return result;
      }
      catch (Exception ex)
      {
        if (ex is TokenResponseException googleEx)
        {
          if (GoogleApiPolicyHelper.IsTransientTokenError(googleEx))
          {
            // Token errors that the policy helper classifies are turned into
            // NonRetryableException, so the retry executor stops at once instead of spending its
            // attempts.
            throw new NonRetryableException("Service Account Delegation Denied");
          }
          if (googleEx.Error != null && "invalid_grant".Equals(googleEx.Error.Error))
          {
            // An invalid_grant whose description starts with "Not a valid email" or mentions
            // invalid_scope is reported with a scope-specific message built for the export or
            // import side.
            if (googleEx.Error.ErrorDescription != null && (googleEx.Error.ErrorDescription.StartsWith("Not a valid email") || googleEx.Error.ErrorDescription.Contains("invalid_scope")))
            {
              throw new NonRetryableException(GoogleScopeHelper.GetScopeErrorMessage(configuration, isExport, scope));
            }
          }
          if (GoogleApiPolicyHelper.IsPermanentTokenError(googleEx))
          {
            throw new NonRetryableException("Service Account Delegation Denied");
          }
        }

        if (GoogleErrorHandler.IsConnectionReset(ex))
        {
          // A connection reset is always rethrown, whatever statusCodes or behaviour say.
          throw;
        }
        else if (!GoogleErrorHandler.ShouldRetry(configuration, ex, statusCodes, behaviour, retryableStatusCodes))
        {
          // For errors that ShouldRetry rejects, the caller gets default(T), null for the
          // reference result types used here, instead of an exception.
          return default;
        }

        throw;
      }
    }
  }
}
