/*
 * Three integer settings: retry count, sleep time and maximum sleep.
 */
using System.Runtime.CompilerServices;

namespace mireza.Common
{
    public interface IRetryExecuterConfiguration
    {
        int RetryCount { get; }
        int SleepTime { get; }
        int MaxSleep { get; }
    }
}
