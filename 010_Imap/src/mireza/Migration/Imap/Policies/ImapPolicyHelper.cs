using Polly;
using System;
using System.Collections.Generic;
using NLog;

namespace mireza.Migration.Imap.Policies
{
    /// <summary>
    /// Helper for registering policies for IMAP connections.
    /// Attempts will be made to reconnect when failures occur.
    /// </summary>
    public class ImapPolicyHelper
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ImapPolicyHelper));

        /// <summary>
        /// Returns a policy instace for waiting and retrying for 
        /// IMAP transient failures.
        /// </summary>
        /// <typeparam name="T">The result type of the policy</typeparam>
        /// <param name="maxRetries">Number of max re-tries</param>
        public static ISyncPolicy<T> Retry<T>(int maxRetries = 3) where T : new()
        {
            var retryPolicy = Policy.HandleResult<T>(result => result == null)
                .WaitAndRetry(maxRetries,
                retryAttempt => TimeSpan.FromMilliseconds(retryAttempt * 100),
                (result, timeSpan, retryCount, context) => LogRetry(result, timeSpan, retryCount, context)
            );

            var fallBackPolicy = Policy.Handle<Exception>()
                .Fallback(default(T));

            // Add a policy key for tracking.
            return retryPolicy.Wrap(fallBackPolicy).WithPolicyKey($"ImapRetryNR={maxRetries}");
        }

        private static void LogRetry<T>(DelegateResult<T> result, TimeSpan timeSpan, int retryCount, Context context)
        {
            var userEmail = context.ContainsKey(CorrelationIdKey) ? context[CorrelationIdKey]?.ToString() : "N/A";
            var resultMessage = result.Exception != null ? result.Exception.Message : result.Result?.ToString() ?? "N/A";
            _logger.Debug(string.Format(Resources.LogRetryAttempt, userEmail, retryCount, context.PolicyKey, context.OperationKey, resultMessage));
        }

        /// <summary>
        /// Creates a policy context for logging.
        /// </summary>
        /// <param name="exportName">Username being migrated</param>
        /// <param name="operation">Short name for the operating (supports custom tracking)</param>
        /// <returns>Context</returns>
        internal static Context CreateContext(string exportName, string operation)
        {
            var pollyContextData = new Dictionary<string, object> { { CorrelationIdKey, exportName } };
            return new Context(operation, pollyContextData);
        }

        private const string CorrelationIdKey = "UserEmail";
    }
}
