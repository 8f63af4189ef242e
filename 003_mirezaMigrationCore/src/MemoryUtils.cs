using System;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.InteropServices;
using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Helpers to deal with memory and memory based issues
    /// </summary>
    public class MemoryUtils
    {
        /// <summary>
        /// Sets the process working size
        /// </summary>
        /// <param name="proc">Current process handle</param>
        /// <param name="min">Minimum working size</param>
        /// <param name="max">Maximum working size</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        /// <summary>
        /// Call FlushMemory only if the process memory is above 256MB
        /// </summary>
        public static void FlushMemoryLow()
        {
            FlushMemoryLow(null);
        }

        /// <summary>
        /// Call FlushMemory only if the process memory is above 256MB
        /// </summary>
        /// <param name="logger">Optional logger to dump information on the process, memory and flush if available</param>
        public static void FlushMemoryLow(NLog.Logger logger)
        {
            // PrivateMemorySize64 counts this process's private bytes only, so the flush is driven
            // by the tool's own footprint and not by how much memory the machine has left.
            if (Process.GetCurrentProcess().PrivateMemorySize64 > FileSize.BYTES_256MB )
            {
                // The overload taking a logger always trims the working set, and it passes the
                // logger on so the trace shows the size left after the flush.
                FlushMemory(true, logger);
            }
        }

        /// <summary>
        /// Flushes memory, call the GC, and set the working size to require garbage collection
        /// </summary>
        public static void FlushMemory(bool setWorkingSet)
        {
            FlushMemory(setWorkingSet, null);
        }

        /// <summary>
        /// Flushes memory, call the GC, and set the working size to require garbage collection
        /// </summary>
        /// <param name="logger">Optional logger to dump information on the process, memory and flush</param>
        public static void FlushMemory(bool setWorkingSet, NLog.Logger logger)
        {
            var proc = Process.GetCurrentProcess();
            
            // Actual memory clean up
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            // The large object heap compaction mode applies to this collection only; the runtime
            // sets it back to default once the compacting collection has run.
            GC.Collect();
            // Finalizers run after the collection, so objects they release are freed only by a
            // later collection and not by this one.
            GC.WaitForPendingFinalizers();
            
            if (setWorkingSet)
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Passing -1 for both sizes asks Windows to trim the working set as far as it
                    // can. The call is made only on Win32NT because the import comes from
                    // kernel32.
                    SetProcessWorkingSetSize(proc.Handle, -1, -1);
                }
            }

            // The process object was captured before the collection, and its memory figures may
            // stay at that snapshot unless it is refreshed.
            logger?.Trace("Memory Flush called on process '{0}' with memory '{1}'", proc.ProcessName, proc.PrivateMemorySize64);
        }

        /// <summary>
        /// Check if the memory needed to perform an operation is available.
        /// </summary>
        public static void CheckMemoryAvailableToPerformOperation(Configuration configuration, NLog.Logger logger, string id)
        {

            // When the check is switched off the method returns at once and never waits.
            if (configuration.MemoryUsageCheck)
            {
                try
                {
                    // A value of -1 means the counter could not be read. The method then treats
                    // memory as sufficient and goes on without waiting.
                    var availableMemory = GetAvailableMemory();
                    // Check if this process already reached the available memory limit and wait
                    if (availableMemory != -1 && availableMemory <= configuration.MemoryUsageMinimumAvailableMemoryInMBytes)
                    {
                        // The loop makes at most 20 tries. Each try flushes memory, reads the
                        // counter again and backs off, with the delay bounded between the values
                        // 2000 and 600000 passed to RetryHelper.Backoff.
                        int attempts = 1;
                        do
                        {
                            // Attempt to flush memory before throttling the process.
                            FlushMemory(true);
                            availableMemory = GetAvailableMemory();

                            if (availableMemory != -1 && availableMemory <= configuration.MemoryUsageMinimumAvailableMemoryInMBytes)
                            {
                                logger.Trace("Memory usage for {0} at {1}MB is below minimum configured threshold at {2}MB. Attempt {3}", id, availableMemory, configuration.MemoryUsageMinimumAvailableMemoryInMBytes,attempts);
                                RetryHelper.Backoff(attempts, 2000, 600000);
                                attempts++;
                            }
                            else
                            {
                                // The method returns as soon as memory is above the threshold or
                                // the counter fails, so the warning below is logged only after all
                                // 20 tries have been used.
                                return;
                            }
                        } while (attempts <= 20);
                        // After the warning, control goes back to the caller and the operation
                        // carries on even though memory is still low.
                        logger.Warn("Memory usage for {0} at {1}MB is below minimum configured threshold at {2}MB. Process will run out of memory after {3} attempts.", id, availableMemory, configuration.MemoryUsageMinimumAvailableMemoryInMBytes, 20);
                    }
                }
                catch (Exception exp)
                {
                    // Exceptions are logged and swallowed, so a failure in the throttle never
                    // stops the operation it was guarding.
                    logger.Error(exp, "MemoryUsageCheck Failed");
                }
            }
        }

        /// <summary>
        /// <para>Returns the amount of available memory</para>
        /// <para>Unlike GC.GetTotalMemory, this counter returns the amount of physical memory available in the OS
        /// and not the managed memory available to your application, which is very useful if you wish to throttle
        /// your consumer as fast as possible without throwing OutOfMemory exceptions</para>
        /// <para>Warning: This is a rather slow call ~1-3ms depending on the machine. Cache the value when
        /// possible.</para>
        /// </summary>
        /// <returns>
        /// The amount in mbytes of the physical memory available on the system. This value will equal -1
        /// if an exception has occurred while performing the memory performance counter lookup.
        /// </returns>
        public static float GetAvailableMemory()
        {
            try
            {
                // A new counter is created on every call, which is part of why the call costs
                // about 1-3ms.
                using (var memoryFreeCounter = new PerformanceCounter("Memory", "Available MBytes"))
                {
                    return memoryFreeCounter.NextValue();
                }
            }
            catch
            {
                // Any failure to read the counter returns -1, and callers must treat -1 as
                // "unknown" and not as zero memory.
                return -1;
            }

        }




    }
}
