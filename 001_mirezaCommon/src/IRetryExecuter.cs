/*
 * Runs synchronous or asynchronous work under a retry policy, with a text description of each
 * action.
 */
#region

using System;
using System.Threading.Tasks;

#endregion

namespace mireza.Common {
  public interface IRetryExecuter {
    TResult Execute<TResult>(Func<TResult> action, string actionInfo);
    void Execute(Action action, string actionInfo);
    Task ExecuteAsync(Func<Task> action, string actionInfo);
  }
}
