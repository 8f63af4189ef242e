/*
 * Retry settings: retry count, sleep time and maximum sleep.
 */
#region


#endregion

namespace mireza.Common {
  public interface IRetryExecuterConfiguration {
    int RetryCount { get; }
    int SleepTime { get; }
    int MaxSleep { get; }
  }
}
