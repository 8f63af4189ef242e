/*
 * Builds the retry policy for HTTP calls: the detection strategy decides which failures are
 * retried, and an exponential backoff sets how long to wait between attempts.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;

namespace Torletra.MailMigration
{
    /// <summary>
    /// Builds the retry policy used for web calls, with TorletraTransientErrorDetectionStrategy
    /// deciding which failures count as transient.
    /// </summary>
    public static class CustomRetryPolicyFactory
    {
        public static RetryPolicy MakeHttpRetryPolicy()
        {
            return Exponential(new TorletraTransientErrorDetectionStrategy());            
        }

        private static RetryPolicy Exponential(ITransientErrorDetectionStrategy strategy)
        {
            const int retryCount = 4;
            var minBackoff = TimeSpan.FromSeconds(1);
            var maxBackoff = TimeSpan.FromSeconds(20);
            var deltaBackoff = TimeSpan.FromSeconds(1);
            // Allows up to four retries, each waiting longer than the one before, within 1 to 20
            // seconds; FastFirstRetry false makes even the first retry wait.
            var retryStrategy = new ExponentialBackoff(retryCount, minBackoff, maxBackoff, deltaBackoff) {FastFirstRetry = false};
            return new RetryPolicy(strategy, retryStrategy);
        }
    }
}
