/*
 * Retry settings: count, base sleep in milliseconds and sleep ceiling. They are fixed by the
 * constructor, since the setters are private, and maxSleep defaults to RetryHelper.MAX_SLEEP_TIME.
 */
namespace mireza.Common
{
	public class RetryExecuterManualConfiguration : IRetryExecuterConfiguration
	{
		public RetryExecuterManualConfiguration(int retryCount, int sleepTime, int maxSleep = RetryHelper.MAX_SLEEP_TIME)
		{
			SetRetryCount(retryCount);
			SetSleepTime(sleepTime);
			SetMaxSleep(maxSleep);
		}

		private int _retryCount;

		private int _sleepTime;

		private int _maxSleep;


		public int RetryCount {
			get { return _retryCount; }
		}

		private void SetRetryCount(int retryCount)
		{
			_retryCount = retryCount;
		}

		public int SleepTime {
			get { return _sleepTime; }
		}

		private void SetSleepTime(int sleepTime)
		{
			_sleepTime = sleepTime;
		}

		public int MaxSleep {
			get { return _maxSleep; }
		}

		private void SetMaxSleep(int maxSleep)
		{
			_maxSleep = maxSleep;
		}
	}
}
