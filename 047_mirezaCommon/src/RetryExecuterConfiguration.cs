using System.Configuration;
using System.Globalization;

namespace mireza.Common
{
    /// <summary>
    /// Retry settings of a program: the appSettings RetryCount, RetrySleepTime and RetryMaxSleep
    /// (milliseconds) where the program's config gives them, else the same values as
    /// RetryExecuterManualConfiguration.Default(): 20 tries, 250 ms, at most 10000 ms.
    /// </summary>
    public class RetryExecuterConfiguration : IRetryExecuterConfiguration
    {
        public RetryExecuterConfiguration()
        {
            var defaults = RetryExecuterManualConfiguration.Default();
            RetryCount = Read("RetryCount", defaults.RetryCount);
            SleepTime = Read("RetrySleepTime", defaults.SleepTime);
            MaxSleep = Read("RetryMaxSleep", defaults.MaxSleep);
        }

        public int RetryCount { get; }

        public int SleepTime { get; }

        public int MaxSleep { get; }

        /// <summary>
        /// A missing, unreadable or negative value gives the default.
        /// </summary>
        private static int Read(string key, int defaultValue)
        {
            string value;
            try
            {
                value = ConfigurationManager.AppSettings[key];
            }
            catch (ConfigurationErrorsException)
            {
                return defaultValue;
            }

            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) && result >= 0
                ? result
                : defaultValue;
        }
    }
}
