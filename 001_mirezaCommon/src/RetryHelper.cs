/*
 * Holds the shared backoff sleep and a process-wide default executer (25 retries, 250 ms base),
 * which SetDefaultParams replaces.
 */
using System.Threading;
using System;

namespace mireza.Common
{
	public class RetryHelper
	{
		public const int THREAD_SLEEP = 200;

		public const int MAX_SLEEP_TIME = 10000;
		private static readonly Random _random = new Random();

		private static IRetryExecuter _executer = new RetryExecuterBase(new RetryExecuterManualConfiguration(25, 250, MAX_SLEEP_TIME));

		public static void Backoff(int retryCount, int baseTime = THREAD_SLEEP, int maxTime = MAX_SLEEP_TIME)
		{
			if (maxTime <= 0) {
				maxTime = MAX_SLEEP_TIME;
			}

			// Grows by 1.3 per retry: base 250 with retryCount 5 gives 928 ms, before the cap and
			// 0 to 99 ms of jitter.
			int sleepTime = (int)(baseTime * Math.Pow(1.3, retryCount));

			/* check int overflow */
			if (sleepTime < 0) { 
				sleepTime = maxTime;
			}

			// Joining the current thread never completes, so this just waits out the timeout.
			Thread.CurrentThread.Join(Math.Min(maxTime, sleepTime) + _random.Next(0, 100));
		}

		public static IRetryExecuter GetDefault()
		{
			return _executer;
		}

		public static void SetDefaultParams(int retryCount, int sleepTime)
		{
			_executer = new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount, sleepTime, MAX_SLEEP_TIME));
		}
	}
}
