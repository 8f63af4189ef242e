/*
 * Computes capped exponential backoff times with jitter and can block the calling thread for that
 * long. It also holds a process-wide default retry executer, which callers get through GetDefault
 * and can replace with SetDefaultParams.
 */
using System;
using System.Threading;

namespace mireza.Common
{
    /// <summary>
    /// Old retry helper still in use
    /// </summary>
    public class RetryHelper
    {
        public const int THREAD_SLEEP = 200;
        public const int MAX_SLEEP_TIME = 10000;

        /// <summary>
        /// Uses 25 retries, a 250 ms base and a 10000 ms cap, and is shared by every caller of
        /// GetDefault.
        /// </summary>
        private static IRetryExecuter defaultInstance = new RetryExecuterBase(new RetryExecuterManualConfiguration(25, 250, MAX_SLEEP_TIME));

        /// <summary>
        /// Backoff for the next client request retry.
        /// </summary>
        /// <param name="retryCount"></param>
        /// <param name="baseTime"></param>
        /// <param name="maxTime">During the backoff cycle the wait time will be capped to stay below this time</param>
        public static void Backoff(int retryCount, int baseTime = THREAD_SLEEP, int maxTime = MAX_SLEEP_TIME)
        {
            // Joining the current thread with a timeout blocks it for that many milliseconds.
            Thread.CurrentThread.Join(GetBackoffTime(retryCount, baseTime, maxTime));
        }

        /// <summary>
        /// Return a new wait time
        /// </summary>
        /// <param name="retryCount"></param>
        /// <param name="baseTime"></param>
        /// <param name="maxTime"></param>
        /// <returns></returns>
        public static int GetBackoffTime(int retryCount, int baseTime = THREAD_SLEEP, int maxTime = MAX_SLEEP_TIME)
        {
            if (maxTime <= 0)
            {
                maxTime = MAX_SLEEP_TIME;
            }

            // Example with base 200: retry 10 gives 200 × 1.3^10 ≈ 2757, and retry 20 gives about
            // 38009, which the cap below cuts to the max time.
            int calculated = (int)(baseTime * Math.Pow(1.3, retryCount));

            // A negative result, from a negative base time or a product too large for int, falls
            // back to the max time.
            if (calculated < 0)
            {
                calculated = maxTime;
            }

            // The jitter is added after the cap, so the returned time can exceed maxTime by the
            // jitter amount.
            return Math.Min(maxTime, calculated) + SafeRandom.Next(0, 100);
        }

        /// <summary>
        /// Return default instance
        /// </summary>
        /// <returns></returns>
        public static IRetryExecuter GetDefault()
        {
            return defaultInstance;
        }

        /// <summary>
        /// Set default retryCountm SleepTime
        /// </summary>
        /// <param name="retryCount"></param>
        /// <param name="sleepTime"></param>
        public static void SetDefaultParams(int retryCount, int sleepTime)
        {
            // Executers already handed out by GetDefault keep their old settings; the cap here is
            // always MAX_SLEEP_TIME.
            defaultInstance = new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount, sleepTime, MAX_SLEEP_TIME));
        }
    }
}
