/*
 * Blocks the calling thread before a retry, for a time chosen either from a server retry-after
 * value or from an exponential backoff. It logs the chosen delay with the retry count and resource
 * URL, and adds the exception when one is given.
 */
using NLog;
using System;
using System.Threading;

namespace mireza.Migration.SharePoint
{
    public static class ExponentialDelayHelper
    {
        private static readonly Logger Log = LogManager.GetLogger("ExponentialDelayHelper");

        public static void ExponentialDelay(int retryCount, string resourceUrl, Exception ex, int maxSleepTime = 180000, int retryAfterSeconds = 0)
        {
            // This is the base for backoff: retryCount 0 waits 400 ms, and retryCount 3 waits 400
            // × 2³ = 3200 ms.
            var delayTime = 400;
            var delayType = string.Empty;
            // A positive retry-after value takes priority over the backoff and is converted from
            // seconds to milliseconds.
            if (retryAfterSeconds > 0)
            {
                delayTime = retryAfterSeconds * 1000;
                delayType = " - delay time from api header";
            }
            else
            {
                // With a large retryCount the double is clamped to int range before the cast, so
                // maxSleepTime is what keeps the sleep bounded.
                delayTime = (int)Math.Min(delayTime * Math.Pow(2, retryCount), int.MaxValue);
            }

            if (ex != null)
            {
                Log.Warn(ex, "Delaying retry of method in {delayTime} ms. {delayType} Total retry count: {retryCount}. Resource url: {resourceUrl}, Message: {exMessage}",
               delayTime,
               delayType,
               retryCount,
               resourceUrl,
               ex.Message);
            }
            else
            {
                Log.Warn("Delaying retry of method in {delayTime} ms. {delayType} Total retry count: {retryCount}. Resource url: {resourceUrl}",
               delayTime,
               delayType,
               retryCount,
               resourceUrl);
            }

            // Only the backoff path is capped by maxSleepTime. For example, retryCount 9 gives
            // 204800 ms but sleeps 180000 ms, while a retry-after of 300 s sleeps the full 300000
            // ms.
            Thread.Sleep(retryAfterSeconds > 0 ? delayTime : Math.Min(maxSleepTime, delayTime));
        }
    }
}
