using System;
using System.Collections.Generic;
using NLog;
using Polly;
using Polly.Timeout;

namespace mireza.Migration.Imap.Policies
{
    public class ImapPolicyHelper
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ImapPolicyHelper));

        public static ISyncPolicy<T> Retry<T>(int maxRetries = 3)
            where T : new()
        {
            var retryNetwork = Policy<T>
                //Certain T values will have to be treated as null by the policy, even though they may be non-null
                //Specifically, this applies to boxed primitive types, e.g. we need null to be treated as null, when T is bool?
                .HandleResult(x => x == null)
                .WaitAndRetry(
                maxRetries,
                (retryCount) => TimeSpan.FromMilliseconds(retryCount * 100),
                (response, timespan, retryCount, context) =>
                {
                    var userId = (context.ContainsKey("userId")) ? context["userId"] : "none";
                    var outcome =
                        (response.Exception != null) ? response.Exception.Message :
                        response.Result?.ToString() ?? "No Message";

                    _logger.Debug(@"Retry ({RetryCount}) delay {SleepDurationInMilliseconds} - Context: User={User} Policy={PolicyName} OperationKey={OperationKey} Outcome={Message}", userId, retryCount, context.PolicyKey, context.OperationKey, outcome);
                });

            var fallbackEmpty = Policy<T>.Handle<Exception>().Fallback(default(T));

            return retryNetwork.Wrap(fallbackEmpty).WithPolicyKey($"Retry({maxRetries})");
        }

        internal static Context CreateContext(string userId, string operationKey)
        {
            var tokens = new Dictionary<string, object>() { { "userId", userId } };
            return new Context(operationKey, tokens);
        }
    }
}
