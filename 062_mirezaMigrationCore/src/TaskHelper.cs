using NLog;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Runs asynchronous work from synchronous code. The work is started on the thread pool, so
    /// a captured synchronization context (WinForms, ASP.NET) cannot deadlock the wait; the first
    /// exception of the task is thrown as itself, not wrapped in an AggregateException.
    /// </summary>
    public static class TaskHelper
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(TaskHelper));

        public static T ExecuteSyncTask<T>(Func<Task<T>> work)
        {
            if (work == null) throw new ArgumentNullException(nameof(work));
            return Task.Run(work).GetAwaiter().GetResult();
        }

        public static void ExecuteSyncTask(Func<Task> work)
        {
            if (work == null) throw new ArgumentNullException(nameof(work));
            Task.Run(work).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits for the task; a failure is logged with the given message and not thrown.
        /// </summary>
        public static void SafeTaskWait(Task task, string failureMessage)
        {
            if (task == null) return;
            try
            {
                task.GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, failureMessage);
            }
        }
    }
}
