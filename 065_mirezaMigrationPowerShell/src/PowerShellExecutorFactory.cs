/*
 * Hands out shared PowerShellExecuter instances, pooled under a key built from a domain with
 * either the single or the multi key format. A static dictionary guarded by one lock maps each key
 * to a RoundRobin of executors created on first request. Get methods return the next executor or
 * all of them. The Dispose methods dispose a key's executors and drop the key, so the next request
 * builds a new set.
 */
namespace mireza.Migration.PowerShell
{
    using mireza.Common;
    using System;
    using System.Collections.Generic;
    using CommonEnums = mireza.Common.Enums;

    public class PowerShellExecutorFactory
    {
        /// <summary>
        /// Default pool size; single pools always use it.
        /// </summary>
        public const Int32 MAX_EXECUTORS = 1;

        public PowerShellExecutorFactory() {}

        /// <summary>
        /// Static, so pools live for the whole process and all callers share them. It is only read
        /// or changed inside the lock on lockableObject.
        /// </summary>
        private static readonly Dictionary<String, RoundRobin<PowerShellExecuter>> keyExecutors = new Dictionary<string, RoundRobin<PowerShellExecuter>>();

        private static readonly object lockableObject = new object();

        public static PowerShellExecuter GetSingleExecutor(string domain)
        {
            return GetExecutor(
                string.Format(CommonEnums.EnumText.POWERSHELL_SINGLE_KEYFORMAT, domain),
                PowerShellExecutorFactory.MAX_EXECUTORS);
        }

        /// <summary>
        /// maxExecutors takes effect only when the key's pool is first created. A later call with a
        /// different count gets the existing pool: after a call with 3, a call with 5 still draws
        /// from three executors.
        /// </summary>
        public static PowerShellExecuter GetMultiExecutor(string domain, Int32 maxExecutors = PowerShellExecutorFactory.MAX_EXECUTORS)
        {
            return GetExecutor(
                string.Format(CommonEnums.EnumText.POWERSHELL_MULTI_KEYFORMAT, domain),
                maxExecutors);
        }

        public static IEnumerable<PowerShellExecuter> GetAllSingleExecutors(string domain)
        {
            return GetAllExecutors(
                string.Format(CommonEnums.EnumText.POWERSHELL_SINGLE_KEYFORMAT, domain),
                PowerShellExecutorFactory.MAX_EXECUTORS);
        }

        public static IEnumerable<PowerShellExecuter> GetAllMultiExecutors(string domain, Int32 maxExecutors = PowerShellExecutorFactory.MAX_EXECUTORS) => GetAllExecutors(
                string.Format(CommonEnums.EnumText.POWERSHELL_MULTI_KEYFORMAT, domain),
                maxExecutors);

        public static void DisposeSingleExecutor(string domain)
        {
            DisposeExecutor(
                string.Format(CommonEnums.EnumText.POWERSHELL_SINGLE_KEYFORMAT, domain));
        }

        public static void DisposeMultiExecutor(string domain)
        {
            DisposeExecutor(
                string.Format(CommonEnums.EnumText.POWERSHELL_MULTI_KEYFORMAT, domain));
        }

        private static PowerShellExecuter GetExecutor(string key, Int32 maxExecutors)
        {
            lock (lockableObject)
            {
                // Creating the pool inside the lock means two concurrent first requests for a key
                // build only one pool.
                if (!keyExecutors.ContainsKey(key))
                {
                    keyExecutors[key] = CreateExecutors(maxExecutors);
                }

                // Returns whichever executor RoundRobin.GetNextItem yields for this key.
                return keyExecutors[key].GetNextItem();
            }
        }

        private static IEnumerable<PowerShellExecuter> GetAllExecutors(string key, Int32 maxExecutors)
        {
            lock (lockableObject)
            {
                if (!keyExecutors.ContainsKey(key))
                {
                    keyExecutors[key] = CreateExecutors(maxExecutors);
                }

                return keyExecutors[key].GetAllItems();
            }
        }

        private static void DisposeExecutor(string key)
        {
            lock (lockableObject)
            {
                // Unknown keys are ignored.
                if (!keyExecutors.ContainsKey(key))
                {
                    return;
                }

                // Dispose of All Executors
                foreach (PowerShellExecuter psFunctionExecutor in keyExecutors[key].GetAllItems())
                {
                    psFunctionExecutor.Dispose();
                }

                // Removing the key lets the next Get build fresh executors instead of returning
                // disposed ones.
                keyExecutors.Remove(key);
            }
        }

        private static RoundRobin<PowerShellExecuter> CreateExecutors(Int32 maxExecutors)
        {
            List<PowerShellExecuter> executors = new List<PowerShellExecuter>();
            // Zero or negative counts add no executors.
            for (int index = 0; index < maxExecutors; index++)
            {
                executors.Add(new PowerShellExecuter());
            }

            return new RoundRobin<PowerShellExecuter>(executors);
        }
    }
}
