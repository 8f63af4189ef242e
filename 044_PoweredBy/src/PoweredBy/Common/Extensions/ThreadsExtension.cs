using System;
using System.Threading.Tasks;
using NLog;

namespace PoweredBy.Common.Extensions
{
    /// <summary>
    /// Starts work without awaiting it ("fire and forget") while still observing its failure:
    /// an exception of the task is logged instead of being lost.
    /// </summary>
    public static class ThreadsExtension
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(ThreadsExtension));

        public static void NoWaiting(this Task task)
        {
            if (task == null)
            {
                return;
            }

            task.ContinueWith(
                t => Logger.Error(t.Exception?.GetBaseException(), "A task that was not awaited failed."),
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
