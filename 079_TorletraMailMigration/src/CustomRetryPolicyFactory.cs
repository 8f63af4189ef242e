/*
 * Builds the retry policy for HTTP calls: errors the Torletra strategy marks as transient are
 * retried up to four times with exponential backoff.
 */
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
using System;

namespace Torletra.MailMigration
{
  public static class CustomRetryPolicyFactory
  {
    public static RetryPolicy MakeHttpRetryPolicy()
    {
      return Exponential(new TorletraTransientErrorDetectionStrategy());
    }

    private static RetryPolicy Exponential(ITransientErrorDetectionStrategy strategy)
    {
      const int retryCount = 4;
      var min = TimeSpan.FromSeconds(1);
      var max = TimeSpan.FromSeconds(20);
      var step = TimeSpan.FromSeconds(1);
      // FastFirstRetry false makes even the first retry wait, with delays growing from 1 up to 20
      // seconds.
      var retryStrategy = new ExponentialBackoff(retryCount, min, max, step) { FastFirstRetry = false };
      return new RetryPolicy(strategy, retryStrategy);
    }
  }
}
