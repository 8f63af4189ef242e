/*
 * Runs caller actions under Polly wait-and-retry policies, in blocking and async forms, and turns
 * the final failure into a logged, rethrown exception. The constructor builds one sync policy and
 * one async policy from the configuration. Each Execute call passes its action info,
 * configuration, optional RetryErrorsData and logging flag through a Polly context, because the
 * static callbacks have no other way to reach them. Between attempts the policy calls
 * RetryWaitTime for the delay, and SyncShouldRetry or AsyncShouldRetry to record the error and log
 * the retry. A NonRetryableException is never retried, and it is unwrapped before being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using mireza.Common.Exceptions;
using NLog;
using Polly;

namespace mireza.Common {
	/// <summary>
	/// Default <see cref="IRetryExecuter"/> implementation based around the Polly lib
	///
	/// </summary>
	/// <example>
	/// <code>
	///   var executer = new RetryExecuterBase();
	///
	///   var response = await executer.ExecuteAsync(() => { ... Task &lt;ReturnValue&gt;} ...);
	/// </code>
	/// </example>
	/// <seealso href="https://github.com/App-vNext/Polly"/>
	public class RetryExecuterBase : IRetryExecuter {

		/// <summary>
		/// Only copied into each call's context; the policies read RetryCount from it once, in the
		/// constructor.
		/// </summary>
		private readonly IRetryExecuterConfiguration config;
		private static readonly Logger log = LogManager.GetLogger("RetryExecuterBase");

		/// <summary>
		/// Built once and shared by every call made on this instance.
		/// </summary>
		private readonly ISyncPolicy syncPolicy;
		private readonly IAsyncPolicy asyncPolicy;

		/// <summary>
		/// Implementing <see cref="RetryExecuterBase"/>
		/// </summary>
		public RetryExecuterBase() : this(RetryExecuterManualConfiguration.Default()) { }

		/// <summary>
		/// Initialize <see cref="RetryExecuterBase"/>
		/// </summary>
		/// <param name="config">Partial configuration to use</param>
		public RetryExecuterBase(IRetryExecuterConfiguration config) {
			this.config = config;
			// A null configuration falls back to the default: 20 retries, 250 ms base sleep and a
			// 10000 ms cap.
			if (this.config == null)
				this.config = RetryExecuterManualConfiguration.Default();

			// RetryCount counts retries after the first try, so the default allows 21 attempts in
			// total. Every exception except NonRetryableException and its subclasses is retried.
			syncPolicy = Policy
			             .Handle<Exception>(e => ShouldRetryError(e))
			             .WaitAndRetry(this.config.RetryCount, RetryWaitTime, SyncShouldRetry);

			asyncPolicy = Policy
			              .Handle<Exception>(e => ShouldRetryError(e))
			              .WaitAndRetryAsync(this.config.RetryCount, RetryWaitTime, AsyncShouldRetry);
		}

		/// <summary>
		/// Default behavior to determine if i exception should be retried, by default it is all exceptions, exceptions to ignore are
		/// if it is derived from <see cref="NonRetryableException"/>
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		private static bool ShouldRetryError(Exception e) {
			return !(e is NonRetryableException);
		}

		/// <summary>
		/// Execute a action as synchroniously with retry
		/// </summary>
		/// <param name="action"></param>
		/// <param name="actionInfo">Information about the action, is logged if any retries needed</param>
		/// <param name="retryResult">Collected data about the retries needed</param>
		/// <param name="logErrorOnly">Set to true to skip the logging of each retry and log only if the method failed</param>
		/// <typeparam name="TResult"></typeparam>
		/// <returns></returns>
		/// <exception cref="NonRetryableException"></exception>
		public TResult Execute<TResult>(Func<TResult> action, string actionInfo, RetryErrorsData retryResult = null, bool logErrorOnly = false, bool useParallelism = false) {
			try {
				// The dictionary becomes the Polly context handed to RetryWaitTime,
				// SyncShouldRetry and CollectRetryErrors, so these key names must match the ones
				// they read.
				return syncPolicy.Execute(
					context => {
						return action();
					}, 
					new Dictionary<string, object>() {
						{ "actionInfo", actionInfo },
						{ "config", config },
						{ "retryData", retryResult },
						{ "logErrorOnly", logErrorOnly }
					}
				);
			}
			catch (NonRetryableException e) {
				// Reached on the first NonRetryableException, because the policy does not handle
				// it. If it wraps another exception, the wrapped one is what the caller receives.
				log.Warn(e, "Non-retryable error executing action: {ActionInfo}", actionInfo);

				if (e.InnerException != null) {
					e.InnerException.Rethrow();
				}

				e.Rethrow();
			}
			catch (Exception e) {
				// Any other exception reaching here is the last attempt's failure once all retries
				// are used. The collected RetryErrorsData is attached to its Data so callers can
				// inspect the earlier failures.
				log.Warn(e, "Exceeded retry count for action '{ActionInfo}'", actionInfo);

				if (retryResult != null) {
					e.Data.Add("RetryErrorsData", retryResult);
				}
				e.Rethrow();
			}

			// Reached only if Rethrow returns; it supplies the return value the language requires
			// on this path.
			return default;
		}

		/// <summary>
		/// Execute a method synchroniously  with default retry pattern
		/// </summary>
		/// <param name="action"></param>
		/// <param name="actionInfo"></param>
		/// <param name="collectRetryErrors"></param>
		/// <param name="logErrorOnly"></param>
		/// <remarks>
		/// throwOnError or throwOnFail false: once the retries are used up the failure is logged (as
		/// information with displayInfoOnError, else as an error) instead of thrown. The action runs on
		/// the calling thread whatever useParallelism says, and as it returns no row count,
		/// retryOnZeroRowsAffected has nothing to retry on.
		/// </remarks>
		public void Execute(Action action, string actionInfo, bool collectRetryErrors = false, bool logErrorOnly = false, bool useParallelism = false,
			bool throwOnError = true, bool retryOnZeroRowsAffected = false, bool throwOnFail = true, bool displayInfoOnError = false) {
			try {
				// Wraps the action in a function returning true so it can reuse the generic
				// overload. A fresh RetryErrorsData is created only when collectRetryErrors is
				// set, and the caller sees it only through the thrown exception's Data.
				Execute(() => {
					action();
					return true;
				}, actionInfo, collectRetryErrors ? new RetryErrorsData() : null, logErrorOnly);
			}
			catch (Exception e) when (!throwOnError || !throwOnFail) {
				// The filter lets the exception escape unless throwOnError or throwOnFail is
				// false; either flag being false on its own is enough to swallow it.
				if (displayInfoOnError)
					log.Info(e, "{0} failed: {1}", actionInfo, e.Message);
				else
					log.Error(e, "{0} failed: {1}", actionInfo, e.Message);
			}
		}

		/// <summary>
		/// Execute a async method action with default retry pattern
		/// </summary>
		/// <param name="action"></param>
		/// <param name="actionInfo"></param>
		/// <param name="retryResult"></param>
		/// <param name="logErrorOnly"></param>
		/// <returns></returns>
		public async Task ExecuteAsync(Func<Task> action, string actionInfo, RetryErrorsData retryResult = null, bool logErrorOnly = false) {
			try {
				// Follows the same flow as the synchronous generic Execute, but the wait between
				// attempts is asynchronous and the cancellation token Polly passes in is not used.
				await asyncPolicy.ExecuteAsync(
					async (token) => {
						await action();
					}, 
					new Dictionary<string, object>() {
						{ "actionInfo", actionInfo },
						{ "config", config },
						{ "retryData", retryResult },
						{ "logErrorOnly", logErrorOnly }
					});
			}
			catch (NonRetryableException e) {
				log.Warn(e, "Non-retryable error executing action: {ActionInfo}", actionInfo);

				if (e.InnerException != null) 
					e.InnerException.Rethrow();

				e.Rethrow();
			}
			catch (Exception e) {
				log.Warn(e, "Exceeded retry count for action '{ActionInfo}'", actionInfo);

				if (retryResult != null) {
					e.Data.Add("RetryErrorsData", retryResult);
				}
				e.Rethrow();
			}
		}

		/// <summary>
		/// Execute a async method action with default retry pattern and with return value
		/// </summary>
		/// <param name="action"></param>
		/// <param name="actionInfo"></param>
		/// <param name="retryResult"></param>
		/// <param name="logErrorOnly"></param>
		/// <typeparam name="TResult"></typeparam>
		/// <returns></returns>
		public async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> action, string actionInfo, RetryErrorsData retryResult = null, bool logErrorOnly = false) {
			try {
				// Returns the first successful result; failures are handled as in the ExecuteAsync
				// overload above.
				return await asyncPolicy.ExecuteAsync(
					async (t) => {
						return await action();
					}, 
					new Dictionary<string, object>() {
						{ "actionInfo", actionInfo },
						{ "config", config },
						{ "retryData", retryResult },
						{ "logErrorOnly", logErrorOnly }
					});
			}
			catch (NonRetryableException e) {
				log.Warn(e, "Non-retryable error executing action: {ActionInfo}", actionInfo);

				if (e.InnerException != null) 
					e.InnerException.Rethrow();

				e.Rethrow();
			}
			catch (Exception e) {
				log.Warn(e, "Exceeded retry count for action '{ActionInfo}'", actionInfo);

				if (retryResult != null) {
					e.Data.Add("RetryErrorsData", retryResult);
				}
				e.Rethrow();
			}

			return default;
		}

		/// <summary>
		/// Collect and log a retry attempt of a synchronous action
		/// </summary>
		/// <param name="exception"></param>
		/// <param name="waitTime"></param>
		/// <param name="attempt"></param>
		/// <param name="context"></param>
		private static void SyncShouldRetry(Exception exception, TimeSpan waitTime, int attempt, Context context) {
			// Polly calls this before each wait, with attempt starting at 1. It is not called for
			// the final failure, so RetryErrorsData never holds the exception that is finally
			// thrown.
			CollectRetryErrors(exception, context);

			// Each retry is logged only when logErrorOnly is present and false; the wait is
			// reported in milliseconds.
			if (context.ContainsKey("logErrorOnly") && context["logErrorOnly"] is bool logErrorOnly && !logErrorOnly) {
				log.Warn("Retrying action {ActionInfo}, waiting for {Wait}, with attempt number: {Attempt}. The exception message was: {Message}", context["actionInfo"], waitTime.TotalMilliseconds, attempt, exception.Message);
			}
		}

		/// <summary>
		/// Collect and log a retry attempt of an asynchronous action
		/// </summary>
		/// <param name="exception"></param>
		/// <param name="waitTime"></param>
		/// <param name="attempt"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		private static async Task AsyncShouldRetry(Exception exception, TimeSpan waitTime, int attempt, Context context) {
			CollectRetryErrors(exception, context);
			if (context.ContainsKey("logErrorOnly") && context["logErrorOnly"] is bool logErrorOnly && !logErrorOnly) {
				// The log call runs on the thread pool and is awaited, so the wait for the next
				// attempt starts only after it completes.
				await Task.Run(() => log.Warn("Retrying action {ActionInfo}, waiting for {Wait}, with attempt number: {Attempt}. The exception message was: {Message}", context["actionInfo"], waitTime.TotalMilliseconds, attempt, exception.Message));
			}
		}

		/// <summary>
		/// Return a time to wait for the next attempt based on current attemtps, and configruation data
		/// </summary>
		/// <param name="attempt"></param>
		/// <param name="exception"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		private static TimeSpan RetryWaitTime(int attempt, Exception exception, Context context) {
			// A zero delay makes the next attempt run right away.
			if (exception is ImmediateRetryIgnoreErrorException) {
				return TimeSpan.Zero;
			}

			// Every Execute method puts config into the context, so this key is always present
			// here.
			var config = (IRetryExecuterConfiguration) context["config"];

			if (exception is RetryAfterTimeException sleepE) {
				// An absolute retry time takes precedence over SleepTimeMs, and the result is
				// clamped to 0..MaxSleep. Example: a time 3 s ahead with MaxSleep 10000 gives 3000
				// ms, a time already past gives 0, and SleepTimeMs 15000 gives 10000.
				return TimeSpan.FromMilliseconds(Math.Max(0, Math.Min(sleepE.RetryAfterTimeUtc.HasValue ? (sleepE.RetryAfterTimeUtc.Value - DateTime.UtcNow).TotalMilliseconds : sleepE.SleepTimeMs, config.MaxSleep)));
			}

			// Exponential backoff: for example, attempt 1 with SleepTime 250 gives 325 ms plus
			// jitter.
			return TimeSpan.FromMilliseconds(RetryHelper.GetBackoffTime(attempt, config.SleepTime, config.MaxSleep));
		}

		/// <summary>
		/// Collect errors
		/// </summary>
		/// <param name="exception"></param>
		/// <param name="context"></param>
		private static void CollectRetryErrors(Exception exception, Context context) {
			if (context.ContainsKey("retryData")) {
				// When the caller passed no RetryErrorsData, nothing is collected.
				var retryData = context["retryData"] as RetryErrorsData;
				if (retryData != null) {
					object customValue = null;

					// Only the exception's type name and an optional custom value are recorded,
					// not the exception itself or its message.
					if (exception is ICustomExceptionValueProvider provider) {
						customValue = provider.GetCustomExceptionValue();
					}

					// A null Errors list is skipped without error.
					retryData.Errors?.Add(
						new RetryErrorDetails(exception.GetType().Name, customValue)
					);
				}
			}
		}
	}
}
