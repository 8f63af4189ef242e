using Google;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Migration.Core;
using mireza.Migration.Google;
using Resources = mireza.Migration.Google.Resources;

#pragma warning disable CA1031 // Do not catch general exception types

/// <summary>
/// Helper class to check exceptions, errors and status codes retured from Google APIs.
/// </summary>
internal sealed class GoogleErrorHandler
{
    /// <summary>
    /// The logger.
    /// </summary>
    private static readonly Logger _log = LogManager.GetLogger("Google.HandleException");

    /// <summary>
    /// This function checks weather the exception is a GoogleApiError.
    /// </summary>
    /// <param name="configuration">The applicaton configuration object.</param>
    /// <param name="exception">The parameter represents the exception which is being checked.</param>
    /// <param name="nonRetryingErrors">Possible error which are specified strictly as NOT CAUSING THE RETRY.</param>
    /// <param name="behaviour">Return throws or null on nonRetryingErrors.</param>
    /// <param name="retryingErrors">Possible error codes which are specified strictly as DEFINITELY CAUSING THE RETRY.</param>
    /// <returns>
    /// Boolean representing whether to retry or not..
    /// </returns>
    public static bool ShouldRetry(
        Configuration configuration,
        Exception exception,
        List<HttpStatusCode> nonRetryingErrors,
        ReturnBehaviour behaviour,
        List<HttpStatusCode> retryingErrors)
    {
        // Check for a known retryable error message.
        if (HasRetryableMessage(exception))
        {
            // A known retryable message wins before any type or status check, so even non-Google
            // exceptions carrying it are retried.
            return true;
        }

        string errorString;

        // Check for exception type.
        if (!(exception is GoogleApiException googleApiException))
        {
            // Any other exception type without that message is never retried.
            throw new NonRetryableException(exception);
        }

        errorString = GoogleApiExceptionExtensions.GetFullErrorMessage(googleApiException);

        // LOG.
        if (_log.IsTraceEnabled && configuration.TraceGoogleWebRequests)
        {
            // ReSharper disable once ExplicitCallerInfoArgument
            _log.Trace("GoogleApiException {0} {1}", errorString, googleApiException);
        }

        // Check if exception is retrying exception.
        if (retryingErrors != null && retryingErrors.Contains(googleApiException.HttpStatusCode))
        {
            _log.Warn(Resources.RetryingExceptionFromGoogle, errorString);

            return true;
        }

        // Check if exception is non-retrying exception.
        if (nonRetryingErrors != null && nonRetryingErrors.Contains(googleApiException.HttpStatusCode))
        {
            _log.Debug(Resources.NonRetryingExceptionHandle, errorString);
            // With any other behaviour value the code falls through to the status-code rules
            // below.
            switch (behaviour)
            {
                case ReturnBehaviour.Throw:
                    throw new NonRetryableException(googleApiException);
                case ReturnBehaviour.Null:
                    return false;
            }
        }

        _log.Warn(Resources.HandleException, errorString);

        switch (googleApiException.HttpStatusCode)
        {
            case HttpStatusCode.BadRequest:
                // Bad requests are final except for the service-not-available text; an invalid
                // sharing request gets its own inner exception type so callers can tell it apart.
                if (errorString != null && errorString.Contains(Text.InvalidSharingRequest))
                {
                    throw new NonRetryableException(errorString, new GoogleInvalidSharingRequestException(errorString));
                }

                if (errorString != null && errorString.Contains(Text.ServiceNotAvailable))
                {
                    return true;
                }

                throw new NonRetryableException(errorString, googleApiException);
            case HttpStatusCode.Forbidden:
                // Forbidden is retried only for rate or quota limits, which clear over time; other
                // permission errors are final.
                if (CheckForForbiddenException(errorString))
                {
                    return true;
                }

                throw new NonRetryableException(errorString, googleApiException);
            case HttpStatusCode.InternalServerError:
                // Every 500, a backend error included, is transient and retried.
                return true;
            case HttpStatusCode.ServiceUnavailable:
                // Possibly the most common error. Just retry. No need to check.
                return true;

            case (HttpStatusCode)429:
                // Unlike the other cases this assumes errorString is not null.
                if (errorString.Contains(Text.UploadSizeExceededManual))
                {
                    throw new NonRetryableException(errorString, googleApiException);
                }

                var retryFound = false;

                var retryAfter = DateTime.UtcNow;

                if (errorString.Contains(Text.StoppedUntil))
                {
                    // Skips the marker plus 11 and 1 more characters to reach the timestamp, then
                    // reads exactly 24 characters; the length check prevents Substring from
                    // throwing on a truncated message.
                    var startIndex = errorString.IndexOf(Text.StoppedUntil, StringComparison.Ordinal) + 11 + 1;
                    if (startIndex + 24 <= errorString.Length)
                    {
                        var until = errorString.Substring(startIndex, 24);

                        // parse google's datetime string format
                        retryFound = DateTime.TryParse(until, out retryAfter);
                    }
                }

                if (retryFound)
                {
                    // A 429 never returns; callers get a delay, either the parsed time in UTC or
                    // 120 * 1000, which is 120000 milliseconds, two minutes.
                    throw new RetryAfterTimeException(retryAfter.ToUniversalTime());
                }

                throw new RetryAfterTimeException(120 * 1000);

            default:
                throw new NonRetryableException(errorString, googleApiException);
        }
    }

    /// <summary>
    /// Checks if it's a dedicated exception.
    /// </summary>
    /// <param name="exception">The exception.</param>
    /// <returns>Whether this exception is an initializer exception.</returns>
    public static bool IsConnectionReset(Exception exception)
    {
        var retry = false;
        // Only an HttpRequestException wrapping a WebException with that exact HRESULT counts;
        // every other failure returns false.
        if ((exception is HttpRequestException) && (exception.InnerException is System.Net.WebException))
        {
            var inner = exception.InnerException as System.Net.WebException;
            _log.Trace("InitializerException {0}", inner.HResult);

            // InitializerException cause by a HRESULT = -2146233079 (The underlying connection was closed: An unexpected error occurred on a receive)
            retry = inner.HResult == -2146233079;
        }

        return retry;
    }

    /// <summary>
    /// Checks whether the exception message contains a known retryable error.
    /// </summary>
    /// <param name="exception">The exception.</param>
    /// <returns>Whether the message is a retryable one.</returns>
    private static bool HasRetryableMessage(Exception exception)
    {
        return exception.Message != null && exception.Message.Contains(Text.RetryableErrorMessage);
    }

    /// <summary>
    /// Checks for forbidden exception.
    /// </summary>
    /// <param name="exceptionText">The exception text.</param>
    /// <remarks>
    /// Sets retry to true if of the special errors that can been retried occurs, in that case, a next try might succeed.
    /// </remarks>
    private static bool CheckForForbiddenException(string exceptionText)
    {
        // Null text is never treated as retryable.
        return exceptionText != null && (exceptionText.Contains(Text.RateLimitExceeded) ||
                                         exceptionText.Contains(Text.UserRateLimitExceeded) ||
                                         exceptionText.Contains(Text.UserRateLimitExceeded1) ||
                                         exceptionText.Contains(Text.QuotaExceeded));
    }
}
