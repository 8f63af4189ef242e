/*
 * Runs a delegate and retries failed calls, sleeping longer each time through RetryHelper.Backoff,
 * until one succeeds or the configured count is used up; it then throws the last failure. The
 * synchronous path records each attempt in a RetryAttemptResult and lets NonRetryableException
 * through at once. The async path catches every exception type, that one included. The Action
 * overloads wrap the call in a function that returns true.
 */
using System;
using System.Threading.Tasks;
using NLog;

namespace mireza.Common
{
	public class RetryExecuterBase : IRetryExecuter
	{
		/// <summary>
		/// Public and replaceable; each loop pass reads RetryCount and the sleep times from it
		/// again.
		/// </summary>
		public IRetryExecuterConfiguration _config;
		private static readonly Logger _logger = LogManager.GetLogger("RetryExecuterBase");

		public RetryExecuterBase()
		{
			// Default: retry count 20 with a 250 ms base sleep.
			_config = new RetryExecuterManualConfiguration(20, 250);
		}

		public RetryExecuterBase(IRetryExecuterConfiguration config)
		{
			_config = config;
		}

		public TResult Execute<TResult>(Func<TResult> action, string actionInfo)
		{
			RetryAttemptResult<TResult> result;
			int retries = 0;

			// At most RetryCount attempts and at least one. With RetryCount 3, attempts run at
			// retries 0, 1 and 2, and even the last failure backs off before the throw.
			do {
				result = TryOneInvocation(action, actionInfo);

				if (!result.GetSucceeded()) {
					_logger.Debug("Retrying action '{1}' with attempt number: {0}", retries + 1, actionInfo);
					RetryHelper.Backoff(retries, _config.SleepTime, _config.MaxSleep);
					retries++;
				}
			} while (result.GetSucceeded() == false && retries < _config.RetryCount);

			if (result.GetSucceeded()) {
				return result.GetResult();
			}

			_logger.Warn(result.GetException(), "Exceeded retry count for action '{0}'", actionInfo);
			throw result.GetException();
		}

		public void Execute(Action action, string actionInfo)
		{
			this.Execute(() => { action(); return true; }, actionInfo);
		}


		private RetryAttemptResult<TResult> TryOneInvocation<TResult>(Func<TResult> action, string actionInfo)
		{
			try {
				var res = action();
				var result = new RetryAttemptResult<TResult>();
				result.SetSucceeded(true);
				result.SetResult(res);
				return result;
			} catch (NonRetryableException e) {
				_logger.Warn(e, "Non-retryable error executing action: '" + actionInfo + "'");
				//Non retry-able exceptions are useful to alert the upper caller and avoid retries (e.g. using bad data such as an incorrect login credentials that a retry won't fix),
				throw;
			} catch (Exception e) {
				_logger.Warn(e, "Error executing action '" + actionInfo + "'");
				var result = new RetryAttemptResult<TResult>();
				result.SetException(e);
				result.SetSucceeded(false);
				return result;
			}
		}

		public async Task ExecuteAsync(Func<Task> action, string actionInfo)
		{
			await this.ExecuteAsync<bool>(async () => { await action(); return true; }, actionInfo);
		}

		public async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> action, string actionInfo)
		{
			int retries = 0;

			do {
				try {
					return await action();
				} catch (Exception ex) {
					RetryExecuterBase._logger.Debug(string.Format("RetryExecuter error details: {0}", ex));
					// Here attempts are RetryCount plus one: with RetryCount 3, the failure at
					// retries 3 (the fourth) is rethrown.
					if (retries >= this._config.RetryCount) {
						RetryExecuterBase._logger.Warn(ex, "Exceeded retry count for action '{0}'", actionInfo);
						throw;
					}
				}
				_logger.Debug("Retrying action '{1}' with attempt number: {0}", retries + 1, actionInfo);
				// The ceiling here is always RetryHelper.MAX_SLEEP_TIME, not the configuration's
				// MaxSleep.
				RetryHelper.Backoff(retries, _config.SleepTime, RetryHelper.MAX_SLEEP_TIME);
				retries++;
			} while (true);
		}

		/// <summary>
		/// Outcome of one synchronous attempt: the result on success, the caught exception on
		/// failure.
		/// </summary>
		private sealed class RetryAttemptResult<T>
		{
			private bool _succeeded;

			private T _result;

			private Exception _exception;

			public bool GetSucceeded()
			{
				return _succeeded;
			}

			public void SetSucceeded(bool succeeded)
			{
				_succeeded = succeeded;
			}

			public T GetResult()
			{
				return _result;
			}

			public void SetResult(T result)
			{
				_result = result;
			}

			public Exception GetException()
			{
				return _exception;
			}

			public void SetException(Exception exception)
			{
				_exception = exception;
			}
		}
	}
}
