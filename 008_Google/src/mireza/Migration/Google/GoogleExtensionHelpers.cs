/*
 * Decides whether a failed Google API call should be retried. HandleGoogleApiException returns
 * true to ask for a retry and returns false when the caller asked for a quiet result on a listed
 * status code. In every other case it throws NonRetryableException. A 403 counts as retryable only
 * when its message contains one of the rate-limit or quota strings declared here.
 */
using Google;

using NLog;

using System;
using System.Collections.Generic;
using System.Net;

using mireza.Common;

namespace mireza.Migration.Google
{
    class GoogleExtensionHelpers
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GoogleExtensionHelpers));
        public const int DEFAULT_SLEEP_TIME = 500;

        public const string GOOGLE_ERROR_RATE_LIMIT_EXCEEDED = "rateLimitExceeded";

        public const string GOOGLE_ERROR_USER_RATE_LIMIT_EXCEEDED = "userRateLimitExceeded";
        public const string GOOGLE_ERROR_USER_RATE_LIMIT_EXCEEDED_CALLBACK = "User Rate Limit Exceeded";

        public const string GOOGLE_ERROR_QUOTA_EXCEEDED = "quotaExceeded";

        public const string GOOGLE_BATCH_REQUEST_FAILED = "batchRequestFailed";

        public const string GOOGLE_ERROR_NO_SUCH_USER_FOR_PERMISSION = "Since there is no Google account associated with this email address";


        private static readonly Random _random = new Random();

        /// <summary>
        /// Uses a case-sensitive substring match on the message text, and a null message is never
        /// retryable. For example, "rateLimitExceeded" does not match inside
        /// "userRateLimitExceeded" because of the capital R, so both strings are listed.
        /// </summary>
        public static bool IsRetryableForbiddenException(GoogleApiException exception)
        {
            return exception.Message != null && (exception.Message.Contains(GOOGLE_ERROR_RATE_LIMIT_EXCEEDED)
                || exception.Message.Contains(GOOGLE_ERROR_USER_RATE_LIMIT_EXCEEDED)
                || exception.Message.Contains(GOOGLE_ERROR_QUOTA_EXCEEDED)
                || exception.Message.Contains(GOOGLE_ERROR_USER_RATE_LIMIT_EXCEEDED_CALLBACK));
        }

        /// <summary>
        /// The caller can pass status codes it handles itself. For a listed code, Throw fails at
        /// once and Null returns false. Default falls through to the status switch, as an unlisted
        /// code would. Example: with NotFound listed and behaviour Null, a 404 returns false
        /// instead of throwing.
        /// </summary>
        public static bool HandleGoogleApiException(Exception exception, List<HttpStatusCode> handledStatusCodes = null, ReturnBehaviour behaviour = ReturnBehaviour.Default)
        {
            var apiException = exception as GoogleApiException;
            if (apiException == null)
            {
                // Errors that are not Google API exceptions are never retried.
                throw new NonRetryableException(exception);
            }
            if (handledStatusCodes != null)
            {
                if (handledStatusCodes.Contains(apiException.HttpStatusCode))
                {
                    switch (behaviour)
                    {
                        case ReturnBehaviour.Throw:
                            throw new NonRetryableException(apiException);

                        case ReturnBehaviour.Null:
                            return false;
                    }
                }
            }
            // For a 403 this builds "GoogleApi:Forbidden[403]", which tags the thrown
            // NonRetryableException.
            var errorId = $"GoogleApi:{apiException.HttpStatusCode}[{(int)apiException.HttpStatusCode}]";
            switch (apiException.HttpStatusCode)
            {
                case HttpStatusCode.Forbidden:
                    // Retryable 403s:
                    // User Rate Limit Exceeded
                    if (IsRetryableForbiddenException(apiException))
                    {
                        return true;
                    }

                    throw new NonRetryableException(errorId, apiException);

                case HttpStatusCode.InternalServerError:
                    // Retry in case of 500 error.
                    return true;

                case HttpStatusCode.ServiceUnavailable:
                    return true;

                default:
                    // Every status other than 403, 500 and 503 is treated as final.
                    throw new NonRetryableException(errorId, apiException);
            }
        }
    }
}
