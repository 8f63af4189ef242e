using NLog;
using System.Collections.Concurrent;
using System.Net.Sockets;
using mireza.Common;

namespace mireza.Migration.Core.Utils
{
    /// <summary>
    /// centralized handling for known retry cases
    /// </summary>
    public static class RetryErrorsHelper
    {
        /// <summary>
        /// True when the retry executer collected its errors on this exception (Data["RetryErrorsData"])
        /// and every one of them was a hash mismatch that calculated the same, non-empty hash: the
        /// source then delivers the same content each time and only its announced hash differs.
        /// </summary>
        public static bool DoAllRetryErrorsHaveSameCalculatedHash(Exception exception)
        {
            RetryErrorsData retryData = exception?.Data["RetryErrorsData"] as RetryErrorsData;
            if (retryData?.Errors == null || retryData.Errors.Count == 0)
            {
                return false;
            }

            string firstHash = retryData.Errors[0].Value as string;
            return !string.IsNullOrEmpty(firstHash)
                && retryData.Errors.All(e => e.ExceptionName == nameof(HashedStreamException) && (e.Value as string) == firstHash);
        }
    }
}
