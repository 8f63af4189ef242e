using System.Threading;

namespace mireza.Common
{
    /// <summary>
    /// Runs work under a named mutex, so only one thread (or process, where the platform shares
    /// named mutexes; ExecuteIfLockObtained on every platform) works on the same resource at a
    /// time. A mutex left abandoned by a thread that ended while holding it counts as acquired.
    /// </summary>
    public static class MutexLocker
    {
        private const string GlobalPrefix = "Global\\";

        public static string GetDomainDbMutexName(string domain)
        {
            return $"{GlobalPrefix}DomainDb.{domain}";
        }

        public static string GetDeleteArchivedProjectMutexName(Guid id)
        {
            return $"{GlobalPrefix}DeleteArchivedProject.{id}";
        }

        /// <summary>
        /// Opens the named mutex and waits until this thread owns it. The caller releases it
        /// (ReleaseMutex) and disposes it.
        /// </summary>
        public static Mutex GetAndWait(string mutexName)
        {
            var mutex = new Mutex(false, GetSafeName(mutexName));
            Wait(mutex, Timeout.InfiniteTimeSpan);
            return mutex;
        }

        public static void LockAndExecute(Action action, string mutexName)
        {
            LockAndExecute(() => { action(); return true; }, mutexName, Timeout.InfiniteTimeSpan);
        }

        public static void LockAndExecute(Action action, string mutexName, TimeSpan timeout)
        {
            LockAndExecute(() => { action(); return true; }, mutexName, timeout);
        }

        public static T LockAndExecute<T>(Func<T> function, string mutexName)
        {
            return LockAndExecute(function, mutexName, Timeout.InfiniteTimeSpan);
        }

        /// <summary>The timeout in milliseconds; a negative one waits without limit.</summary>
        public static T LockAndExecute<T>(Func<T> function, string mutexName, int timeoutMilliseconds)
        {
            return LockAndExecute(function, mutexName, timeoutMilliseconds < 0 ? Timeout.InfiniteTimeSpan : TimeSpan.FromMilliseconds(timeoutMilliseconds));
        }

        /// <summary>
        /// Waits up to the timeout for the mutex; not getting it throws TimeoutException naming the
        /// mutex. The mutex is released even when the work throws.
        /// </summary>
        public static T LockAndExecute<T>(Func<T> function, string mutexName, TimeSpan timeout)
        {
            using (var mutex = new Mutex(false, GetSafeName(mutexName)))
            {
                if (!Wait(mutex, timeout))
                {
                    throw new TimeoutException($"Could not obtain the lock {mutexName} within {timeout}.");
                }

                try
                {
                    return function();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Runs the work only when the mutex is free right now, in this process and in any other
        /// of this machine (e.g. one instance of a program); false means another holder has it
        /// and nothing ran.
        /// </summary>
        public static bool ExecuteIfLockObtained(Action action, string mutexName)
        {
            using (var mutex = new Mutex(false, GetSafeName(mutexName)))
            {
                if (!Wait(mutex, TimeSpan.Zero))
                {
                    return false;
                }

                try
                {
                    if (!LockAcrossProcesses(mutexName, out var file))
                    {
                        return false;
                    }

                    using (file)
                    {
                        action();
                        return true;
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Windows shares a named mutex between processes; Mono keeps it to its own process, so
        /// elsewhere the lock also takes a lock on a file named after the mutex in the temp folder
        /// (fcntl, which every process sees, and which ends with the file or the process). False
        /// when another process holds it.
        /// </summary>
        private static bool LockAcrossProcesses(string mutexName, out FileStream file)
        {
            file = null;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return true;
            }

            var name = Path.GetInvalidFileNameChars().Aggregate(GetSafeName(mutexName), (n, c) => n.Replace(c, '_'));
            file = new FileStream(Path.Combine(Path.GetTempPath(), name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                file.Lock(0, 1);
                return true;
            }
            catch (IOException)
            {
                file.Dispose();
                return false;
            }
        }

        private static bool Wait(Mutex mutex, TimeSpan timeout)
        {
            try
            {
                return mutex.WaitOne(timeout);
            }
            catch (AbandonedMutexException)
            {
                return true;
            }
        }

        /// <summary>
        /// Only the Global\ or Local\ prefix may hold a backslash; any other one becomes '_'.
        /// </summary>
        private static string GetSafeName(string mutexName)
        {
            if (string.IsNullOrEmpty(mutexName))
            {
                throw new ArgumentNullException(nameof(mutexName));
            }

            var prefix = string.Empty;
            var name = mutexName;
            foreach (var p in new[] { GlobalPrefix, "Local\\" })
            {
                if (name.StartsWith(p, StringComparison.OrdinalIgnoreCase))
                {
                    prefix = name.Substring(0, p.Length);
                    name = name.Substring(p.Length);
                    break;
                }
            }

            return prefix + name.Replace('\\', '_');
        }
    }
}
