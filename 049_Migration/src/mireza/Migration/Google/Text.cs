namespace mireza.Migration.Google
{
    /// <summary>
    /// Parts of Google API error texts the error handler looks for, and separators of its log lines.
    /// </summary>
    public static class Text
    {
        public const string InvalidSharingRequest = "invalidSharingRequest";
        public const string ServiceNotAvailable = "Service not available";
        public const string RateLimitExceeded = "rateLimitExceeded";
        public const string UserRateLimitExceeded = "userRateLimitExceeded";
        public const string UserRateLimitExceeded1 = "User-rate limit exceeded";
        public const string QuotaExceeded = "quotaExceeded";
        public const string UploadSizeExceededManual = "uploadLimitExceeded";

        /// <summary>Marker before the time a rate limit ends ("Retry after 2024-01-01T00:00:00.000Z"); 11 characters.</summary>
        public const string StoppedUntil = "Retry after";

        /// <summary>Part of the message of a transient connection failure, which is always retried.</summary>
        public const string RetryableErrorMessage = "timed out";

        public const string ErrorSeparator = " - ";
        public const string ResponseString = " Response: ";
    }
}
