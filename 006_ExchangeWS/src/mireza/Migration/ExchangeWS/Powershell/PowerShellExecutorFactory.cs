/*
 * Keeps a process-wide cache of PowerShellExecuter pools, keyed by domain. Single and multi pools
 * for the same domain live under different keys. A get call creates the pool on first use and
 * returns the next executer from the pool's RoundRobin, or all of its executers. A dispose call
 * disposes every executer in the pool and drops the key, so the next get builds fresh executers
 * with new runspaces. All access to the dictionary happens under one static lock.
 */
using mireza.Common;
using System.Collections.Generic;

namespace mireza.Migration.ExchangeWS.Powershell
{
    public class PowerShellExecutorFactory
    {
        public const int MAX_EXECUTORS = 2;

        /// <summary>
        /// Static and shared by every caller in the process. Entries live until a dispose call
        /// removes them.
        /// </summary>
        private static readonly Dictionary<string, RoundRobin<PowerShellExecuter>> executors =
                new Dictionary<string, RoundRobin<PowerShellExecuter>>();

        private static readonly object safetyLock = new object();

        public static PowerShellExecuter GetSingleExecutor(
            string domain)
        {
            // Interpolating a null domain gives an empty string, so null and "" share the same
            // pool.
            string tenantKey = $"{domain}";

            return DoGetExecutor(
                tenantKey,
                maxExecutors: 1);
        }

        /// <summary>
        /// maxExecutors matters only when the pool is first created. If the first call passes 3,
        /// three executers are built, and a later call passing 5 still gets that same pool of
        /// three.
        /// </summary>
        public static PowerShellExecuter GetMultiExecutor(
            string domain,
            int maxExecutors = 1)
        {
            // The "/MULTI" suffix keeps this pool apart from the single pool of the same domain,
            // so the two never share executers.
            string tenantKey = $"{domain}/MULTI";

            return DoGetExecutor(
                tenantKey,
                maxExecutors);
        }

        public static IEnumerable<PowerShellExecuter> GetAllSingleExecutors(
            string domain)
        {
            string tenantKey = $"{domain}";

            return DoGetAllExecutors(
                tenantKey,
                maxExecutors: 1);
        }

        public static IEnumerable<PowerShellExecuter> GetAllMultiExecutors(
            string domain,
            int maxExecutors = 1)
        {
            string tenantKey = $"{domain}/MULTI";

            return DoGetAllExecutors(
                tenantKey,
                maxExecutors);
        }

        /// <summary>
        /// Release the PSH rSpaces for this tenant.  Ensures a fresh connection.
        /// </summary>
        /// <param name="domain"></param>

        public static void DisposeSingleExecutor(string domain)
        {
            string tenantKey = $"{domain}";

            DoDisposeExecutor(tenantKey);
        }

        public static void DisposeMultiExecutor(string domain)
        {
            string tenantKey = $"{domain}/MULTI";

            DoDisposeExecutor(tenantKey);
        }

        private static PowerShellExecuter DoGetExecutor(string tenantKey, int maxExecutors)
        {
            // The lock covers only the lookup, the creation and the handing out. Scripts run on
            // the returned executer after the lock is released.
            lock (safetyLock)
            {
                if (!executors.ContainsKey(tenantKey))
                {
                    // With a maxExecutors of zero or less, the list passed to RoundRobin is empty.
                    executors[tenantKey] = CreateNewExecutor(maxExecutors);
                }

                return executors[tenantKey].GetNextItem();
            }
        }

        private static IEnumerable<PowerShellExecuter> DoGetAllExecutors(string tenantKey, int maxExecutors)
        {
            lock (safetyLock)
            {
                if (!executors.ContainsKey(tenantKey))
                {
                    executors[tenantKey] = CreateNewExecutor(maxExecutors);
                }

                return executors[tenantKey].GetAllItems();
            }
        }

        private static void DoDisposeExecutor(string tenantKey)
        {
            lock (safetyLock)
            {
                if (executors.ContainsKey(tenantKey))
                {
                    // References callers already hold still point at these executers. Any such
                    // executer reopens a runspace if it is used again.
                    foreach (PowerShellExecuter executor in executors[tenantKey].GetAllItems())
                    {
                        executor.Dispose();
                    }

                    executors.Remove(tenantKey);
                }
            }
        }

        private static RoundRobin<PowerShellExecuter> CreateNewExecutor(int maxExecutors)
        {
            List<PowerShellExecuter> executorlist = new List<PowerShellExecuter>();
            for (int i = 0; i < maxExecutors; ++i)
            {
                executorlist.Add(new PowerShellExecuter());
            }

            return new RoundRobin<PowerShellExecuter>(executorlist);
        }
    }
}
