/*
 * Contract for running an action or function, synchronous or asynchronous, with retries, each call
 * labelled by an actionInfo string; the forms that return a result accept an optional
 * RetryErrorsData.
 */
using System;
using System.Threading.Tasks;

namespace mireza.Common
{
    public interface IRetryExecuter
    {
        TResult Execute<TResult>(Func<TResult> action, string actionInfo, RetryErrorsData retryResult = null, bool logErrorOnly = false, bool useParallelism = false);

        /// <summary>
        /// The void form takes a collectRetryErrors flag where the others take RetryErrorsData,
        /// plus more flags, all defaulted, that callers set by name.
        /// </summary>
        void Execute(Action action, string actionInfo, bool collectRetryErrors = false, bool logErrorOnly = false, bool useParallelism = false,
            bool throwOnError = true, bool retryOnZeroRowsAffected = false, bool throwOnFail = true, bool displayInfoOnError = false);

        Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> action, string actionInfo, RetryErrorsData retryResult = null, bool logErrorOnly = false);

        Task ExecuteAsync(Func<Task> action, string actionInfo, RetryErrorsData retryResult = null, bool logErrorOnly = false);
    }
}
