/*
 * Runs an action while holding a named system semaphore, so at most maxCount holders across
 * processes run guarded code at once. The static security grants every account full control, so
 * processes under other identities can open the same name. The Action overloads wrap the action in
 * a function that returns 0 and forward everything else unchanged. LockAndLoop opens or creates
 * the semaphore, polls until it gets a slot, runs the action, then releases and disposes it.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using NLog;


namespace mireza.Common
{
    public partial class SemaphoreLocker
    {
        private static readonly Logger _logger = LogManager.GetLogger("SemaphoreLocker");
        private static SemaphoreSecurity _semaphoreSecurity;

        static SemaphoreLocker()
        {
            // The world SID stands for every account, so this rule lets any process open and
            // signal the semaphore.
            var semaphoreAccessRule = new SemaphoreAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                SemaphoreRights.FullControl,
                AccessControlType.Allow);
            _semaphoreSecurity = new SemaphoreSecurity();
            _semaphoreSecurity.AddAccessRule(semaphoreAccessRule);
        }

        public static void LockAndExecute(string name, int maxCount, Action action, Func<bool> eval,
            string traceUser = "", int waitTime = -1)
        {
            LockAndExecute(name, maxCount, () =>
            {
                action();
                return 0;
            }, eval, traceUser, waitTime);
        }

        public static void LockAndExecute(string name, int maxCount, Action action, string traceUser = "",
            int waitTime = -1)
        {
            LockAndExecute(name, maxCount, () =>
            {
                action();
                return 0;
            }, traceUser, waitTime);
        }

        private static T LockAndLoop<T>(Func<T> action, int maxCount, string name, string traceUser, int waitTime)
        {
            bool createdNew;
            // If a semaphore with this name already exists, that object is opened and its counts
            // are kept; createdNew is then false and maxCount does not change it.
            var semaphore = new Semaphore(maxCount, maxCount, name, out createdNew, _semaphoreSecurity);

            try
            {
                LoopSemaphore(name, traceUser, waitTime, semaphore);
                try
                {
                    return action();
                }
                finally
                {
                    // The release happens only after a successful wait, so a timeout never
                    // releases a slot it did not take.
                    semaphore.Release();
                }
            }
            finally
            {
                semaphore.Dispose();
            }
        }

        private static void LoopSemaphore(string name, string traceUser, int waitTime, Semaphore semaphore)
        {
            if (!string.IsNullOrEmpty(traceUser))
            {
                _logger.Trace("[{TraceUser}] Waiting on Semaphore: {Name}", traceUser, name);
            }

            var waitedMillisonseconds = 0;
            // WaitOne(0) never blocks. After each failed poll, ThreadingUtil.ThreadWaited is asked
            // with the wait time and the running total, and a true answer ends the wait with
            // TimeoutException.
            while (!semaphore.WaitOne(0, false))
            {
                if (ThreadingUtil.ThreadWaited(waitTime, ref waitedMillisonseconds))
                {
                    throw new TimeoutException("Timed out waiting on Semaphore: " + name);
                }
            }

            if (!string.IsNullOrEmpty(traceUser))
            {
                _logger.Trace("[{TraceUser}] Semaphore proceeded: {Name}", traceUser, name);
            }

        }
    }
}
