/*
 * Frees process memory on request and holds work back while free system memory is low. FlushMemory
 * forces a full garbage collection that compacts the large object heap once and waits for
 * finalizers. On Windows NT it can also trim the working set through the kernel32 import.
 * FlushMemoryLow flushes only when private memory is above 256 MB.
 * CheckMemoryAvailableToPerformOperation polls GetAvailableMemory and retries flush-and-backoff
 * rounds until enough memory is free or the retries run out. It never throws to its caller.
 */
namespace mireza.Migration.Core
{
    using System;
    using System.Diagnostics;
    using System.Runtime;
    using System.Runtime.InteropServices;

    using mireza.Common;

    using NLog;
    using PlatformID = System.PlatformID;

    public class MemoryUtils
    {
        #region Public Methods

        /// <summary>
        /// A Windows-only native import, which is why FlushMemory calls it only on the Win32NT
        /// platform.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern bool SetProcessWorkingSetSize(
            IntPtr proc,
            int min,
            int max);

        #endregion Public Methods

        #region Public Classes

        public static void FlushMemoryLow()
        {
            FlushMemoryLow(null);
        }

        public static void FlushMemoryLow(Logger logger)
        {
            var p = Process.GetCurrentProcess();

            if (p.PrivateMemorySize64 > FileSize.BYTES_256MB)
            {
                FlushMemory(true, logger);
            }
        }

        public static void FlushMemory(bool setWorkingSet)
        {
            FlushMemory(setWorkingSet, null);
        }

        public static void FlushMemory(bool setWorkingSet, Logger logger)
        {
            var p = Process.GetCurrentProcess();

            // CompactOnce applies to the next blocking full collection and then reverts, so it
            // must be set before GC.Collect for this collection to compact the large object heap.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (setWorkingSet
                && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both the minimum and the maximum asks Windows to remove as many
                // pages as possible from the working set.
                SetProcessWorkingSetSize(p.Handle, -1, -1);
            }

            logger?.Trace(
                $"Process: {p.ProcessName}, Memory usage: {p.PrivateMemorySize64} Bytes Flushed");
        }

        public static void CheckMemoryAvailableToPerformOperation(Configuration configuration, Logger logger, string id)
        {
            if (configuration.MemoryUsageCheck is false)
            {
                return;
            }

            try
            {
                var availableMemoryInMbytes = GetAvailableMemory();

                // -1 means the counter could not be read; it is treated like enough memory, so the
                // operation goes ahead.
                if (availableMemoryInMbytes == -1f || availableMemoryInMbytes > configuration.MemoryUsageMinimumAvailableMemoryInMBytes)
                {
                    return;
                }

                // With a configured minimum of 500 MB and 300 MB free, each round flushes, reads
                // the counter again and backs off, for at most 20 rounds.
                var attempt = 1;
                const int MaxRetry = 20;

                do
                {
                    FlushMemory(true);
                    availableMemoryInMbytes = GetAvailableMemory();

                    if (availableMemoryInMbytes == -1f || availableMemoryInMbytes > configuration.MemoryUsageMinimumAvailableMemoryInMBytes)
                    {
                        return;
                    }

                    logger.Trace($"id: {id} - available memory is not enough. Current: {availableMemoryInMbytes} Mb, Expected: {configuration.MemoryUsageMinimumAvailableMemoryInMBytes} Mb - go to sleep, attempt: {attempt}");
                    RetryHelper.Backoff(attempt, 2000, 600000);
                    attempt++;
                } while (attempt <= MaxRetry);

                // After all retries fail it only logs a warning and returns, so the caller
                // continues despite low memory.
                logger.Warn($"id: {id} - not enough available memory after several retry attempts. Current: {availableMemoryInMbytes} Mb, Expected: {configuration.MemoryUsageMinimumAvailableMemoryInMBytes} Mb - number of attempts: {MaxRetry}");
            }
            catch(Exception exc)
            {
                // Any exception inside the check is logged and swallowed, so the caller still
                // proceeds.
                logger.Error(exc, $"Can't get system memory status.");
            }
        }

        public static float GetAvailableMemory()
        {
            var availableMem = -1f;

            try
            {
                // Reads the system-wide "Available MBytes" counter. Any failure, such as a missing
                // counter on a non-Windows host, is swallowed and leaves the -1 result.
                using (var counter = new PerformanceCounter("Memory", "Available MBytes"))
                {
                    availableMem = counter.NextValue();
                }
            }
            catch
            {
            }

            return availableMem;
        }

        #endregion Public Classes
    }
}
