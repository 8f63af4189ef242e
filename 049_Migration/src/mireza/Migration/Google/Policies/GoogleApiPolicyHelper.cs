/*
 * Builds Polly retry policies for synchronous Google API calls. Token exceptions and API
 * exceptions go through the retryable-condition predicates at the bottom of the class. Retries
 * wait with an exponentially growing, jittered delay, and each retry is logged at Debug level with
 * the policy and operation keys. The generic variants adapt the same policy to a typed result. One
 * of them wraps the retry around a fallback that turns chosen HTTP status codes into a default
 * result instead of a retry.
 */
using Google;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Requests;
using NLog;
using Polly;
using Polly.Wrap;
using System;
using System.Collections.Generic;
using System.Net;

namespace mireza.Migration.Google.Policies
{
  public class GoogleApiPolicyHelper
  {
    private static readonly ILogger Logger = LogManager.GetLogger(nameof(GoogleApiPolicyHelper));

    /// <summary>
    ///   Common Google API error handling based on http://www.google.com/googleapps/error-codes.html
    /// </summary>
    /// <param name="maxRetries">Max retries times for failure</param>
    /// <returns></returns>
    public static ISyncPolicy RetryWithExponentialBackOff(int maxRetries = 10)
    {
      // Only exceptions accepted by the predicates are retried; any other exception, or one still
      // failing after maxRetries retries, propagates to the caller.
      return Policy.Handle<TokenResponseException>(IsRetryable)
       .Or<GoogleApiException>(IsRetryableApiException)
       .WaitAndRetry(maxRetries, ExponentialBackOffWithRandomDelay, LogRetryException)
       .WithPolicyKey($"Google - RetryWithExponentialBackOff({maxRetries})");
    }

    public static ISyncPolicy<T> RetryWithExponentialBackOff<T>(int maxRetries = 10)
    {
      return RetryWithExponentialBackOff(maxRetries).AsPolicy<T>().WithPolicyKey($"Google - RetryWithExponentialBackOff({maxRetries})");
    }

    public static Policy<T> StatusCodeCheckBeforeRetryWithExponentialBackOff<T>(IList<HttpStatusCode> statusCodes,
      ReturnBehaviour behaviour = ReturnBehaviour.Default, int maxRetries = 10) where T : new()
    {
      // The fallback is the inner policy, so a matching GoogleApiException becomes default(T)
      // before the retry layer sees it, which is null for reference types. It applies only when
      // behaviour is ReturnBehaviour.Null and statusCodes is non-null; all other exceptions reach
      // the retry policy.
      return RetryWithExponentialBackOff<T>(maxRetries).Wrap(
        Policy<T>.Handle<GoogleApiException>(ex => statusCodes != null && behaviour == ReturnBehaviour.Null && statusCodes.Contains(ex.HttpStatusCode))
          .Fallback(() => default))
        .WithPolicyKey($"Google - StatusCodeCheckBeforeRetryWithExponentialBackOff({statusCodes})");
    }


    private static TimeSpan ExponentialBackOffWithRandomDelay(int retryAttempt)
    {
      int randomMs = mireza.Common.SafeRandom.Next(0, 500);
      // The base delay doubles with each attempt, plus 0–499 ms of jitter, and is capped at two
      // minutes. Attempt 1 waits 1000–1499 ms and attempt 3 waits 4000–4499 ms. From attempt 8,
      // where the base is 128000 ms, the 120000 ms cap applies.
      int ms = Math.Min((int) (Math.Pow(2, retryAttempt) * 500) + randomMs, 120000);
      TimeSpan result = TimeSpan.FromMilliseconds(ms);
      return result;
    }

    private static void LogRetryException(Exception exception, TimeSpan timespan, int retryCount, Context context)
    {
      Logger.Debug("Retry {0} for {1} - {2}, Exception: {3}  ",
        retryCount, context.PolicyKey, context.OperationKey, exception.Message);
    }

    private static void LogRetryException<T>(DelegateResult<T> exception, TimeSpan timespan, int retryCount, Context context)
    {
      // Uses the exception message first, then the result's text, then a fixed placeholder when
      // the result is null.
      var message = exception.Exception != null ? exception.Exception.Message : exception.Result?.ToString() ?? "Result is null";
      Logger.Debug("Retry {0} for {1} - {2}, Exception: {3}  ",
        retryCount, context.PolicyKey, context.OperationKey, message);
    }


    #region Retryable conditions

    /// <summary>
    ///   Retry on failures access to Google token
    /// </summary>
    /// <param name="ex"></param>
    /// <returns></returns>
    public static bool IsRetryable(TokenResponseException ex)
    {
      // Every token failure is retried except the two recognised kinds: an invalid_grant error
      // whose description starts with "Incorrect", and the listed unauthorized_client errors. Both
      // of those propagate at once.
      return !IsPermanentTokenError(ex) && !IsTransientTokenError(ex);
    }

    internal static bool IsPermanentTokenError(TokenResponseException ex)
    {
      return string.Equals(ex.Error.Error, "invalid_grant", StringComparison.InvariantCultureIgnoreCase) &&
             !string.IsNullOrEmpty(ex.Error.ErrorDescription) && ex.Error.ErrorDescription.StartsWith("Incorrect");
    }

    internal static bool IsTransientTokenError(TokenResponseException ex)
    {
      return ex.Error != null && string.Equals(ex.Error.Error, "unauthorized_client", StringComparison.InvariantCultureIgnoreCase) &&
             !string.IsNullOrEmpty(ex.Error.ErrorDescription) &&
             (ex.Error.ErrorDescription.StartsWith("Client is unauthorized to retrieve access tokens using this method") ||
              ex.Error.ErrorDescription.StartsWith("Unauthorized client"));
    }


    /// <summary>
    ///   Retry for 403 (rate limit / backend error), 500 and 503
    ///   https://developers.google.com/admin-sdk/directory/v1/guides/troubleshoot-error-codes
    /// </summary>
    /// <param name="ex"></param>
    /// <returns></returns>
    internal static bool IsRetryableApiException(GoogleApiException ex)
    {
      return IsRetryable(ex.HttpStatusCode, ex.Message);
    }

    /// <summary>
    ///   Retry for 403 (rate limit / backend error), 500 and 503
    /// </summary>
    /// <param name="ex"></param>
    /// <returns></returns>
    internal static bool IsRetryableRequestError(RequestError ex)
    {
      // The numeric code goes through its string form so that Enum.TryParse maps, for example, 403
      // to Forbidden. Codes without a matching case fall to the default branch and are not
      // retried.
      return Enum.TryParse(ex.Code.ToString(), out HttpStatusCode httpStatusCode) &&
             IsRetryable(httpStatusCode, ex.Message);
    }

    public static bool IsRetryable(HttpStatusCode statusCode, string message)
    {
      switch (statusCode)
      {
        case HttpStatusCode.Forbidden:
          // A 403 is retried only when its message contains one of these quota or server-side
          // phrases; any other 403 message returns false.
          return !string.IsNullOrEmpty(message) && (message.Contains("Rate Limit Exceeded") || message.Contains("Internal error") ||
                                                    message.Contains("Backend Error") || message.Contains("Service unavailable")
                                                    || message.Contains("Bandwidth Limit Exceeded"));
        case HttpStatusCode.InternalServerError:
          // An empty message still counts as retryable, so the only 500 treated as final is one
          // whose message contains "User not found".
          return string.IsNullOrEmpty(message) || !message.Contains("User not found");
        case HttpStatusCode.ServiceUnavailable:
          return true;
        default:
          return false;
      }
    }

    #endregion
  }
}
