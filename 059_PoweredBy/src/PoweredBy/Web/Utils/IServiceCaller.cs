/*
 * Wraps service calls: value-returning functions with optional timeout and timed-out-call limits,
 * and plain actions with no result.
 */
using System;

namespace PoweredBy.Web.Utils
{
	public interface IServiceCaller
	{
		T SendMessage<T>(Func<T> action, int? timeout = null, int? maxCountOfTimeoutCalls = null);

		T SendMessageAsync<T>(Func<System.Threading.Tasks.Task<T>> action, int? timeout = null, int? maxCountOfTimeoutCalls = null);

		void SendCommand(Action action);
	}
}
