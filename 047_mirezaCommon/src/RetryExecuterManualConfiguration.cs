/*
 * Holds a fixed retry count, a base sleep and a sleep cap in milliseconds, which RetryExecuterBase
 * and RetryHelper read. The setters are private, so the values never change after construction,
 * and they are stored without any range check.
 */
namespace mireza.Common {
	/// <summary>
	/// <see cref="IRetryExecuterConfiguration"/> with specific configuration data
	/// </summary>
	public class RetryExecuterManualConfiguration : IRetryExecuterConfiguration {
		private int _retryCount;
		private int _sleepTime;
		private int _maxSleep;

		/// <summary>
		/// Initialize configuration data
		/// </summary>
		/// <param name="retryCount"></param>
		/// <param name="sleepTime"></param>
		/// <param name="maxSleep"></param>
		public RetryExecuterManualConfiguration(int retryCount, int sleepTime, int maxSleep = 10000) {
			// Zero or negative values are kept as given; RetryHelper.GetBackoffTime later replaces
			// a cap of 0 or less with 10000.
			SetRetryCount(retryCount);
			SetSleepTime(sleepTime);
			SetMaxSleep(maxSleep);
		}

		/// <summary>
		/// Create a default RetryExecuterManualConfiguration
		/// </summary>
		/// <returns>RetryExecuterManualConfiguration</returns>
		public static RetryExecuterManualConfiguration Default() {
			// Defaults: 20 retries, a 250 ms base sleep and a 10000 ms cap.
			return new RetryExecuterManualConfiguration(20, 250, 10000);
		}

		/// <summary>
		/// Retry Count option. How often to attempt a retry
		/// </summary>
		public int RetryCount => _retryCount;

		/// <summary>
		/// Set Retry Count
		/// </summary>
		/// <param name="retryCount">New retry count</param>
		private void SetRetryCount(int retryCount) {
			_retryCount = retryCount;
		}

		/// <summary>
		/// Sleep Time option. How long to sleep between the retries.
		/// </summary>
		public int SleepTime => _sleepTime;

		/// <summary>
		/// Set new sleep time
		/// </summary>
		/// <param name="sleepTime">New sleep time</param>
		private void SetSleepTime(int sleepTime) {
			_sleepTime = sleepTime;
		}

		/// <summary>
		/// Max Sleep option. The longest time to sleep between the retries.
		/// </summary>
		public int MaxSleep => _maxSleep;

		/// <summary>
		/// Set new max sleep time
		/// </summary>
		/// <param name="maxSleepTime">New max sleep time</param>
		private void SetMaxSleep(int maxSleepTime) {
			_maxSleep = maxSleepTime;
		}
	}
}
