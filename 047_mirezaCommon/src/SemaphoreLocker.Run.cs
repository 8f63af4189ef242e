namespace mireza.Common
{
    /// <summary>
    /// The rest of SemaphoreLocker: the calls that run a function under the named system
    /// semaphore.
    /// </summary>
    public partial class SemaphoreLocker
    {
        /// <summary>
        /// Runs the function holding one of maxCount slots of the named semaphore. With no eval, a
        /// maxCount of -1, or eval returning false, it runs at once without any limit.
        /// </summary>
        public static T LockAndExecute<T>(string name, int maxCount, Func<T> action, Func<bool> eval,
            string traceUser = "", int waitTime = -1)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (eval == null || maxCount == -1 || !eval())
            {
                return action();
            }

            return LockAndLoop(action, maxCount, name, traceUser, waitTime);
        }

        /// <summary>
        /// Runs the function holding one of maxCount slots of the named semaphore; a maxCount of -1
        /// runs it at once without any limit.
        /// </summary>
        public static T LockAndExecute<T>(string name, int maxCount, Func<T> action, string traceUser = "",
            int waitTime = -1)
        {
            return LockAndExecute(name, maxCount, action, () => true, traceUser, waitTime);
        }
    }

    /// <summary>
    /// Waiting helpers for polling loops.
    /// </summary>
    public static class ThreadingUtil
    {
        /// <summary>
        /// Milliseconds slept per poll.
        /// </summary>
        public const int PollInterval = 50;

        /// <summary>
        /// Sleeps one poll interval and adds it to waitedMilliseconds; true once waitTime (in
        /// milliseconds) has run out. A negative waitTime never runs out.
        /// </summary>
        public static bool ThreadWaited(int waitTime, ref int waitedMilliseconds)
        {
            if (waitTime >= 0 && waitedMilliseconds >= waitTime)
            {
                return true;
            }

            Thread.Sleep(PollInterval);
            waitedMilliseconds += PollInterval;
            return waitTime >= 0 && waitedMilliseconds >= waitTime;
        }
    }
}
